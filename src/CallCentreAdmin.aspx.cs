namespace Welririx.CRM.CallCentre
{
	using System;
	using Welririx.UI.Web.Controls;

	public class CallCentreAdmin	: Page
	{
		protected Button	btnSave;
		protected TabPane	tbAdmin;
		protected TabPage	Map;
		protected TabPage ScriptTree;
        protected TabPage Details;
		protected NavigationBar NBCallCentreAdmin ;
		private void Page_Load(object sender, System.EventArgs e)
		{
			HeaderTitle = "CallCentreApplet";
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
