namespace Welririx.Admin.Admin
{
	using System;
	using Welririx.UI.Web.Controls;

	public class CallCentreCreateDetailPage : Page
	{
		protected EditBox ebDescription;
		protected EditBox ClassName;
		protected EditBox eventNameEditBox;
		protected EditBox ebEffectiveDate;
		protected EditBox ebExpireDate;
		protected GroupBox DetailGroupBox;
		protected Grid gdProblemTypes;
		protected GridColumn ServiceRequestTypeKey;
		protected GridColumn ServiceRequestTypeCode;
		protected CheckBox CheckBox1;
		protected EditBox ebTabPaneID;
		protected NavigationBar NavigationBar1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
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
