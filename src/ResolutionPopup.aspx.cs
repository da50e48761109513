using System.Data.SqlClient;
using System;
using Welririx.UI.Web.Controls;
using Welririx.CRM;
using Welririx.Core;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Summary description for ResolutionPopup.
	/// </summary>
	public class ResolutionPopup : Welririx.UI.Web.Controls.Page
	{
		protected GroupBox GroupBox1;
		protected EditBox EditBox1;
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			base.HeaderTitle = "Service Request: Resolution Code";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
