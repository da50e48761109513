namespace Welririx.CRM.CallCentre
{
	using System;
	using Welririx.UI.Web.Controls;
	using hc = Welririx.CRM.CallCentre;

	public class SearchPage : System.Web.UI.UserControl
	{
		protected DropDownItem dropDownItem1;
		protected CheckBox cbPromptIfSaved;
		protected EditBox ebPromptIfSavedMessage;
		protected GridColumn ControlID;
		protected EditBox ebRadius;
		protected EditBox ebJobAge;
		protected EditBox EBCaseManagementFormula;
		protected EditBox EBCaseManagementRadius;
		protected GroupBox gbCaseManagement;
		protected EditBox EBWaterOffFormula;
		protected EditBox EBWaterOffRadius;
		protected GroupBox gbWaterOff;
		protected EditBox EBHistoryFormula;
		protected GroupBox gbHistory;
		protected GroupBox gbExcludedRequestTypes;
		protected Button btnAddExcludedRequestType;
		protected EditBox ebExcludedRequestType;
		protected Grid gdExcludedRequestTypes;
		protected GridColumn RequestTypeKey;
		protected DropDownItem dropDownItem2;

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
