/*
 * Code-behind for a user control of settings controls: script lookup, prompt-on-save, drop-down
 * placement, home page URL, formula edit boxes, and grids of always-editable and always-disabled
 * controls. It has no logic beyond wiring an empty Load handler.
 */
namespace Welririx.CRM.CallCentre
{
	using System;
	using Welririx.UI.Web.Controls;
	using hc = Welririx.CRM.CallCentre;

	public class UIPage : System.Web.UI.UserControl
	{
		/// <summary>
		/// No field is initialised here. ASP.NET assigns each one from the markup control sharing
		/// its ID, and an ID missing from the markup leaves the field null.
		/// </summary>
		protected DropDownItem dropDownItem1;
		protected DropDownBox ddbScriptLookupMethod;
		protected CheckBox cbPromptIfSaved;
		protected EditBox ebPromptIfSavedMessage;
		protected EditBox ebCantEditControl;
		protected Button Button1;
		protected GridColumn ControlID;
		protected CheckBox cbDisableAfterSave;
		protected GroupBox gbScriptWindowFrame;
		protected EditBox ebScriptWindowHeight;
		protected EditBox ebDropDownWidth;
		protected EditBox ebDropDownSpace;
		protected EditBox ebDropDownTop;
		protected EditBox ebDropDownLeft;
		protected GroupBox gbDropDownProperties;
		protected GroupBox gbHomePage;
		protected EditBox ebHomePageUrl;
		protected DropDownBox ddHomePageUrlType;
		protected Label lblHomepageUrlType;
		protected EditBox ebDropDownBlankSelection;
		protected Label Label1;
		protected GroupBox gbScript;
		protected GroupBox gbFormulae;
		protected EditBox EBDefaultValueFormula;
		protected Grid gdAlwaysEditableControls;
		protected GroupBox gbAlwaysEditableControls;
		protected EditBox EBOnSavePromptFormula;
		protected EditBox EBAddCallFormula;
		protected EditBox EBSwitchToDetail;
		protected EditBox ebFromAddressFormula;
		protected EditBox ebFromContactFormula;
		protected EditBox ebBeforeSaveFormula;
		protected GroupBox Groupbox1;
		protected Grid gdAlwaysDisabledControls;
		protected EditBox ebAddAlwaysDisabledControl;
		protected Button btnAddAlwaysDisabledControl;
		protected DropDownItem dropDownItem2;
		protected Button btnHomePageUrlPopup;

		/// <summary>
		/// Does nothing on any request; it is kept only as the Load target.
		/// </summary>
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
			// Calling InitializeComponent first attaches the Load handler before the base class
			// initialises the control.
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
