using System.Data.SqlClient;
using System;
using Welririx.UI.Web.Controls;
using Welririx.CRM;
using Welririx.Core;
namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Summary description for ProblemDetailsPanelPage.
	/// </summary>
	public class ProblemDetailsPanelPage : System.Web.UI.UserControl
	{
		protected EditBox ebRequestType;
		protected EditBox ebDueDateTime;
		protected Tree theProblemTree;
		protected DropDownItem dropDownItem1;
		protected DropDownItem dropDownItem2;
		protected GroupArea gaProblemCode;
		protected DropDownItem dropDownItem3;
		protected EditBox EditBox2;
		protected EditBox EditBox4;
		protected EditBox ebRequestTypeDescription;
		protected Button testbutton;
		protected GroupBox gbSRDetails;
		protected EditBox SearchEdit_ebServiceRequestNumber;
		protected EditBox ebPriority;
		protected EditBox ebTakenByFirstName;
		protected EditBox ebTakenByLastName;
		protected EditBox ebCallDate;
		protected DropDownBox DDImpact;
		protected TabPane tpComments;
		protected TabPage tabCustomerComments;
		protected TabPage tabServiceRequestComments;
		protected DropDownBox DDSeverity;
		protected NavigationBar navBar;
	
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
