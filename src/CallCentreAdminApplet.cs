/*
 * Keeps an editable clone of the shared call-centre configuration and a ScriptTreeContent model in
 * applet state, and lets tabs, popups and tree events change them until OnSave writes them back.
 * InitialLoad runs SaveConfigToState to put both into state. Each Swap handler fills a tab and
 * copies config values into its controls. Each Select handler first runs SetLastEditedValues, so
 * the tab being left is read back. Tree handlers edit CurrentNode and send matching client
 * commands, while removals only queue access IDs and script page files. OnSave deletes the queued
 * access items in a transaction, replaces the SCRIPTNODES children, saves the configuration and
 * deletes the queued files.
 */
#region Using Directives

#endregion

namespace Welririx.CRM.CallCentre
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Welririx.Core;    
    using Welririx.Core.AccessControl;
    using Welririx.Core.Business;
    using Welririx.Core.ConfigurationNew;
    using Welririx.Core.Administration;
    using Welririx.Core.ConfigurationNew.Derived.CallCentre;
    using Welririx.Core.Data;
    using Welririx.CRM;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Welririx.UI.Web.Events;
    
    #endregion

    /// <summary>
    ///     Applet class for the Call Centre Admin applet.
    ///     It configures the call centre script tree, the UI,
    ///     search and map settings and the call centre formulas.
    /// </summary>
    public partial class CallCentreAdminApplet : VisualApplet
    {
        /// <summary>
        /// Target name for validation messages on the excluded request type grid. SwapSearch builds
        /// it from the grid ID plus "!RequestTypeKey", and OnExcludedRequestTypeAddClosed uses it.
        /// As an instance field it is carried between requests by SaveStateSettings and
        /// RetrieveStateSettings under the literal key "gridExcludedRequestTypes". Until the search
        /// tab has been swapped in, it holds only the empty string or null.
        /// </summary>
        private string gridExcludedRequestTypes = "";

        #region Constants

        // These are strings which identify the controls on the user interface.

        /// <summary>
        /// Tree problem
        ///  </summary>
        private const string CONTROL_TREE_PROBLEM = "theProblemTree";

        /// <summary>
        /// Edit box name
        ///  </summary>
        private const string CONTROL_EDITBOX_NAME = "ebName";

        /// <summary>
        /// Edit box icon
        ///  </summary>
        private const string CONTROL_EDITBOX_ICON = "ebIcon";

        /// <summary>
        /// Edit box url
        ///  </summary>
        private const string CONTROL_EDITBOX_URL = "ebUrl";

        /// <summary>
        /// Edit box problem code
        ///  </summary>
        private const string CONTROL_EDITBOX_PROBLEM_CODE = "ebProblemCode";

        /// <summary>
        /// Checkbox initially expanded
        ///  </summary>
        private const string CONTROL_CHECKBOX_ISINITIALLYEXPANDED = "cbIsInitiallyExpanded";

        /// <summary>
        /// Drop down box url type
        ///  </summary>
        private const string CONTROL_DROPDOWNBOX_URLTYPE = "ddUrlType";

        /// <summary>
        /// Edit box access key
        ///  </summary>
        private const string CONTROL_EDITBOX_ACCESSKEY = "ebAccessControlID";

        /// <summary>
        /// Edit box filter request type
        ///  </summary>
        private const string CONTROL_EDITBOX_FILTER_REQUESTTYPE = "EBFilterProblemType";

        /// <summary>
        /// Edit box filter request type priority
        ///  </summary>
        private const string CONTROL_EDITBOX_FILTER_REQUESTTYPE_PRIORITY = "EBFilterProblemTypePriority";

        /// <summary>
        /// Edit box filter request type category
        ///  </summary>
        private const string CONTROL_EDITBOX_FILTER_REQUESTTYPE_CATEGORY = "EBFilterProblemTypeCategory";

        /// <summary>
        /// Button create access control ID
        ///  </summary>
        private const string CONTROL_BUTTON_CREATE_ACCESS_ID = "btnCreateAccessID";

        /// <summary>
        /// Drop drop box script lookup method
        ///  </summary>
        private const string CONTROL_DROPDOWNBOX_SCRIPTLOOKUPMETHOD = "ddbScriptLookupMethod";

        /// <summary>
        /// Checkbox Prompt if saved
        ///  </summary>
        private const string CONTROL_CHECKBOX_PROMPTIFSAVED = "cbPromptIfSaved";

        /// <summary>
        /// Checkbox disable after save 
        ///  </summary>
        private const string CONTROL_CHECKBOX_DISABLEAFTERSAVE = "cbDisableAfterSave";

        /// <summary>
        /// Edit box prompt if saved message 
        ///  </summary>
        private const string CONTROL_EDITBOX_PROMPTIFSAVEDMESSAGE = "ebPromptIfSavedMessage";

        /// <summary>
        /// Edit box always editable control 
        ///  </summary>
        private const string CONTROL_EDITBOX_ALWAYSEDITABLECONTROL = "ebCantEditControl";

        /// <summary>
        /// Grid always editable control 
        ///  </summary>
        private const string CONTROL_GRID_ALWAYSEDITABLECONTROLS = "gdAlwaysEditableControls";

        /// <summary>
        /// Edit box always disabled control 
        ///  </summary>
        private const string CONTROL_EDITBOX_ALWAYSDISABLEDCONTROL = "ebAddAlwaysDisabledControl";

        /// <summary>
        /// grid always disabled controls 
        ///  </summary>
        private const string CONTROL_GRID_ALWAYSDISABLEDCONTROLS = "gdAlwaysDisabledControls";

        /// <summary>
        /// Edit box script window height 
        ///  </summary>
        private const string CONTROL_EDITBOX_SCRIPTWINDOWHEIGHT = "ebScriptWindowHeight";

        /// <summary>
        /// Edit box script window width 
        ///  </summary>
        private const string CONTROL_EDITBOX_SCRIPTWINDOWWIDTH = "ebScriptWindowWidth";

        /// <summary>
        /// Edit box script window left 
        ///  </summary>
        private const string CONTROL_EDITBOX_SCRIPTWINDOWLEFT = "ebScriptWindowLeft";

        /// <summary>
        /// Edit box script window top 
        ///  </summary>
        private const string CONTROL_EDITBOX_SCRIPTWINDOWTOP = "ebScriptWindowTop";

        /// <summary>
        /// Edit box drop down box left 
        ///  </summary>
        private const string CONTROL_EDITBOX_DROPDOWNLEFT = "ebDropDownLeft";

        /// <summary>
        /// Edit box drop down box top 
        ///  </summary>
        private const string CONTROL_EDITBOX_DROPDOWNTOP = "ebDropDownTop";

        /// <summary>
        /// Edit box drop drop box space 
        ///  </summary>
        private const string CONTROL_EDITBOX_DROPDOWNSPACE = "ebDropDownSpace";

        /// <summary>
        /// Edit box drop down box width 
        ///  </summary>
        private const string CONTROL_EDITBOX_DROPDOWNWIDTH = "ebDropDownWidth";

        /// <summary>
        /// Edit box blank text 
        ///  </summary>
        private const string CONTROL_EDITBOX_DROPDOWNBLANKTEXT = "ebDropDownBlankSelection";

        /// <summary>
        /// Drop down box home page type 
        ///  </summary>
        private const string CONTROL_DROPDOWNBOX_HOMEPAGEURLTYPE = "ddHomePageUrlType";

        /// <summary>
        /// edit box home page url 
        ///  </summary>
        private const string CONTROL_EDITBOX_HOMEPAGEURL = "ebHomePageUrl";

        /// <summary>
        /// Edit box default value formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_DEFAULTVALUEFORMULA = "EBDefaultValueFormula";

        /// <summary>
        /// Edit box on save prompt formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_ONSAVEPROMPTFORMULA = "EBOnSavePromptFormula";

        /// <summary>
        /// Edit box add call formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_ADDCALLFORMULA = "EBAddCallFormula";

        /// <summary>
        /// edit box switch to detail formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_SWITCHTODETAILFORMULA = "EBSwitchToDetail";

        /// <summary>
        /// edit box from contact formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_FROMCONTACTFORMULA = "ebFromContactFormula";

        /// <summary>
        /// edit box from address formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_FROMADDRESSFORMULA = "ebFromAddressFormula";

        /// <summary>
        /// edit box before save formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_BEFORESAVEFORMULA = "ebBeforeSaveFormula";

        /// <summary>
        /// Edit box radius 
        ///  </summary>
        private const string CONTROL_EDITBOX_RADIUS = "ebRadius";

        /// <summary>
        /// Edit box jop age 
        ///  </summary>
        private const string CONTROL_EDITBOX_JOBAGE = "ebJobAge";

        /// <summary>
        /// Edit box case management radius 
        ///  </summary>
        private const string CONTROL_EDITBOX_CASE_MANAGEMENT_RADIUS = "EBCaseManagementRadius";

        /// <summary>
        /// Edit box case formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_CASE_FORMULA = "EBCaseManagementFormula";

        /// <summary>
        /// Edit box water off radius 
        ///  </summary>
        private const string CONTROL_EDITBOX_WATER_OFF_RADIUS = "EBWaterOffRadius";

        /// <summary>
        /// Edit box water off formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_WATER_OFF_FORMULA = "EBWaterOffFormula";

        /// <summary>
        /// Edit box history formula 
        ///  </summary>
        private const string CONTROL_EDITBOX_HISTORY_FORMULA = "EBHistoryFormula";

        /// <summary>
        /// Edit box exclude request type 
        ///  </summary>
        private const string CONTROL_EDITBOX_EXCLUDE_REQUEST_TYPE = "ebExcludedRequestType";

        /// <summary>
        /// Grid exclude request types 
        ///  </summary>
        private const string CONTROL_GRID_EXCLUDE_REQUEST_TYPES = "gdExcludedRequestTypes";

        /// <summary>
        /// Edit box drawer default zoom 
        ///  </summary>
        private const string CONTROL_EDITBOX_MAPDRAWER_DEFAULTZOOM = "ebMapDrawerDefaultZoom";

        /// <summary>
        /// Physical path 
        ///  </summary>
        private const string CONTROL_PHYSICAL_PATH = "physicalPath";

        /// <summary>
        /// utl path 
        ///  </summary>
        private const string CONTROL_URL_PATH = "urlPath";

        /// <summary>
        /// Page url path 
        ///  </summary>
        protected override string PageUrl
        {
            // The admin view lives under the applet's base page path. InitView passes it to
            // SetViewPage, and the tabs are loaded from the same PagePath plus the TAB_PAGE
            // constants.
            get { return base.PagePath + "/Admin/CallCentreAdmin.aspx"; }
        }

        /// <summary>
        /// Root node 
        ///  </summary>
        private const string m_Root_ID = "Root";

        /// <summary>
        /// The m_ root node key 
        ///  </summary>
        private const int m_RootNodeKey = 1;

        /// <summary>
        /// State variable script tree content 
        ///  </summary>
        private const string STATE_VARIABLE_SCRIPT_TREE_CONTENT = "ScriptTreeContent";

        /// <summary>
        /// state variable config
        ///  </summary>
        private const string STATE_VARIABLE_CONFIG = "Config";
        
        /// <summary>
        /// state variable current page 
        ///  </summary>
        private const string STATE_VARIABLE_CURRENTPAGE = "CurrentPage";

        /// <summary>
        /// state variable session popup 
        ///  </summary>
        private const string STATE_VARIABLE_SESSION_POPUP = "PopupSession";

        /// <summary>
        /// state variable edited nodes 
        ///  </summary>
        private const string STATE_VARIABLE_EDITEDNODES = "EditedNodes";

        /// <summary>
        /// state variable to be removed access id list 
        ///  </summary>
        private const string STATE_VARIABLE_TO_BE_REMOVED_ACCESSID_LIST = "ToBeRemovedAccessIDList";

        /// <summary>
        /// node attribute url 
        ///  </summary>
        private const string NODE_ATTRIBUTE_URL = "URL";

        /// <summary>
        /// The applet instance name stored in the CardConfig.Config
        /// </summary>
        public const string NODE_NAME = "CALLCENTRE";

        /// <summary>
        /// config filename 
        ///  </summary>
        private const string CONFIG_FILENAME = "CallCentre.config";

        /// <summary>
        /// tab page map config 
        ///  </summary>
        private const string TAB_PAGE_MAP_CONFIG = "/Admin/MapConfigPage.ascx";

        /// <summary>
        /// tab page script tree 
        ///  </summary>
        private const string TAB_PAGE_SCRIPT_TREE = "/Admin/ScriptTreePage.ascx";

        /// <summary>
        /// tab page ui 
        ///  </summary>
        private const string TAB_PAGE_UI = "/Admin/UIPage.ascx";

        /// <summary>
        /// tab page search 
        ///  </summary>
        private const string TAB_PAGE_SEARCH = "/Admin/SearchPage.ascx";

        /// <summary>
        /// tab page details 
        ///  </summary>
        private const string TAB_PAGE_DETAILS= "/Admin/Details.ascx";
        
        /// <summary>
        /// bound service request 
        ///  </summary>
        private const string BOUND_SERVICE_REQUEST = "ServiceRequest";

        /// <summary>
        /// bound detail pages 
        ///  </summary>
        private const string BOUND_DETAILPAGES = "DetailPages";

        /// <summary>
        /// state variable to be removed scriptpages list 
        ///  </summary>
        private const string STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST = "ToBeRemovedScriptPagesList";

        /// <summary>
        /// state variable callcentre not configured 
        ///  </summary>
        private const string STATE_VARIABLE_CALLCENTRE_NOT_CONFIGURED = "CallCentreNotConfigured";

        /// <summary>
        /// state variable url base 
        ///  </summary>
        private const string STATE_VARIABLE_URL_BASE = "UrlBase";

        /// <summary>
        /// History formula 
        ///  </summary>
        private const string HISTORY_FORMULA = "HistoryFormula";

        /// <summary>
        /// case management formula 
        ///  </summary>
        private const string CASE_MANAGEMENT_FORMULA = "CaseManagementFormula";

        /// <summary>
        /// water off formula 
        ///  </summary>
        private const string WATER_OFF_FORMULA = "WaterOffFormula";

        /// <summary>
        /// populate from address formula 
        ///  </summary>
        private const string POPULATE_FROM_ADDRESS_FORMULA = "PopulateFromAddressFormula";

        /// <summary>
        /// populate from contact formula 
        ///  </summary>
        private const string POPULATE_FROM_CONTACT_FORMULA = "PopulateFromContactFormula";

        /// <summary>
        /// before save formula 
        ///  </summary>
        private const string BEFORE_SAVE_FORMULA = "BeforeSaveFormula";

        /// <summary>
        /// hash table empty formula 
        ///  </summary>
        private const string HASH_TABLE_EMPTY_FORMULA = "EmptyFormula";

        #endregion

        /// <summary>
        /// Default scriptpages path 
        ///  </summary>
        private string DEFAULT_SCRIPTPAGES_PATH = ServerApplication.Path + "CRM\\CallCentreApplet\\Scripts";

        #region Constructor

        /// <summary>
        /// Constructor for the applet, remember that visual applets must have the inherit the VisualApplet class.
        /// 
        /// </summary>
        public CallCentreAdminApplet()
        {
            // Nothing to do here: use the Initialise event for initialisation.
        }

        #endregion

        #region Applet Overrides

        /// <summary>
        /// Sets the default values.
        /// 
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            // Base defaults come first, then the service request component is registered under
            // BOUND_SERVICE_REQUEST. SelectNode, OnRemoveRequestType and both request type lookup
            // callbacks fetch it back with CompList.GetByID using that same ID. The two callbacks
            // treat a missing component as an expired session.
            Result r = base.SetDefaultValues();

            // Component List
            CompList.Add("Welririx.CRM.ServiceRequest", BOUND_SERVICE_REQUEST);

            // Set the validation mode - Server validation required to handle the grid interaction.
            PageValidationMode = PageValidationMode.ExplicitClient;

            return r;
        }

        /// <summary>
        /// cleans up the state of the current applet.
        /// 
        /// </summary>/// <returns></returns>
        protected override void CleanUpStateSettings()
        {
            // Base CleanUpStateSettings.
            base.CleanUpStateSettings();

            // Variables
            ClearStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            // The config clone and the script tree exist only in state, so clearing these keys
            // discards every edit not yet written by OnSave.
            ClearStateValue(STATE_VARIABLE_CONFIG);
            ClearStateValue(STATE_VARIABLE_CURRENTPAGE);
            ClearStateValue(STATE_VARIABLE_SESSION_POPUP);
            // These two literal keys carry the formula last picked in a popup. SelectEventKey,
            // SavePopupSelectionToState, ClearSelectedFormulas and every PopupClosed handler use
            // the same strings, so a rename must touch all of them.
            ClearStateValue("SelectedFormulaKeyStateID");
            ClearStateValue("SelectedFormulaNameStateID");
            ClearStateValue(STATE_VARIABLE_EDITEDNODES);
            ClearStateValue(STATE_VARIABLE_TO_BE_REMOVED_ACCESSID_LIST);
            // CONTROL_BUTTON_CREATE_ACCESS_ID is also used as a state key: SelectNode caches the
            // button's client ID under it the first time the button is found.
            ClearStateValue(CONTROL_BUTTON_CREATE_ACCESS_ID);
            ClearStateValue(STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST);
            ClearStateValue(STATE_VARIABLE_URL_BASE);
            // Key of the Hashtable that DetermineEmptyFormulas builds and LoadDefaultFormulas
            // reads.
            ClearStateValue(HASH_TABLE_EMPTY_FORMULA);
            // Must match the literal key used in SaveStateSettings, RetrieveStateSettings and
            // SwapSearch.
            ClearStateValue("gridExcludedRequestTypes");
        }

        /// <summary>
        /// Saves all state settings.
        /// 
        /// </summary>
        protected override void SaveStateSettings()
        {
            base.SaveStateSettings();

            // The field is written on every state save, so the value SwapSearch computed is still
            // there on later postbacks such as OnExcludedRequestTypeAddClosed.
            SaveStateValue("gridExcludedRequestTypes", gridExcludedRequestTypes);
        }

        /// <summary>
        /// Retrieves the state settings.
        /// 
        /// </summary>
        /// /// <returns></returns>
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();

            // The cast leaves the field null when nothing has been saved under this key yet.
            gridExcludedRequestTypes = (string)GetStateValue("gridExcludedRequestTypes");

            return res;
        }

        #endregion

        #region Response Implementations

        /// <summary>
        /// Inits the view.
        /// 
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            // Only sets the page; InitialLoad later puts the config and the tree into state.
            Result r = SetViewPage(PageUrl);

            return r;
        }


        /// <summary>
        /// Initial load custom defined tasks to create the form.
        /// 
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            Result res = base.InitialLoad();

            // Fill in local variables with data.
            if (res.IsSuccess)
            {
                // Puts the config clone, the script tree and the URL base into state. Nearly every
                // handler reads them and returns early or fails when they are absent, so this runs
                // only after a successful base load.
                SaveConfigToState();
            }

            return res;
        }

        /// <summary>
        /// Sets the UI defaults.
        /// 
        /// </summary>
        public void SetUIDefaults()
        {
            
            // Copies the UI settings of the config clone in state into the controls of the UI tab.
            // SwapUI calls it right after FillTab, so every control looked up here must exist on
            // that tab.
            CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
            Grid gridAlwaysEditableControls = (Grid)FindControl(CONTROL_GRID_ALWAYSEDITABLECONTROLS);
            DataTable dtAlwaysEditableControls = new DataTable();
            // The column name must match the grid column on the UI tab. OnAlwaysEditableControlAdd
            // builds a table with the same single column when it refreshes this grid.
            dtAlwaysEditableControls.Columns.Add("ControlID");

            Grid gridAlwaysDisabledControls = (Grid)FindControl(CONTROL_GRID_ALWAYSDISABLEDCONTROLS);
            DataTable dtAlwaysDisabledControls = new DataTable();
            // Same schema rule as above, mirrored by OnAlwaysDisabledControlAdd.
            dtAlwaysDisabledControls.Columns.Add("gcAlwaysDisabledControlID");

            // Exit if we don't have a config to use.
            if (callcenterConfig == null)
            {
                // With no config, the grids get no data and no field is set.
                return;
            }

            // Set the fields from our local config variable.
            DropDownBox ddbox_ScriptLookupMethod = (DropDownBox)FindControl(CONTROL_DROPDOWNBOX_SCRIPTLOOKUPMETHOD);
            // The enum member name is the dropdown value. SetLastEditedValues turns the selected
            // value back into the enum with Enum.Parse, so the option values must be exactly the
            // enum member names.
            ddbox_ScriptLookupMethod.SelectedValue = callcenterConfig.UIProperties.ProblemLookupType.ToString();
            CheckBox cb_DisableAfterSave = (CheckBox)FindControl(CONTROL_CHECKBOX_DISABLEAFTERSAVE);
            cb_DisableAfterSave.Checked = callcenterConfig.UIProperties.DisableControlsAfterSave;
            // The setting is a comma-separated list of control IDs. Empty pieces are skipped, so
            // "txtA,,txtB," fills two rows.
            string[] alwaysEditableControls = callcenterConfig.AlwaysEditableControls.Split(',');
            foreach (string strControlID in alwaysEditableControls)
            {
                if (strControlID.Trim() != "")
                {
                    // Only the blank test trims; the ID goes into the row as stored, so " txtB"
                    // keeps its leading space.
                    dtAlwaysEditableControls.Rows.Add(new object[] { strControlID });
                }
            }
            gridAlwaysEditableControls.AddData(dtAlwaysEditableControls);

            string[] alwaysDisabledControls = callcenterConfig.AlwaysDisabledControls.Split(',');
            foreach (string strControlID in alwaysDisabledControls)
            {
                if (strControlID.Trim() != "")
                {
                    dtAlwaysDisabledControls.Rows.Add(new object[] { strControlID });
                }
            }
            gridAlwaysDisabledControls.AddData(dtAlwaysDisabledControls);
            CheckBox cb_promptIfSaved = (CheckBox)FindControl(CONTROL_CHECKBOX_PROMPTIFSAVED);
            cb_promptIfSaved.Checked = callcenterConfig.UIProperties.PromptIfAlreadySaved;
            ((EditBox)FindControl(CONTROL_EDITBOX_PROMPTIFSAVEDMESSAGE)).Text = callcenterConfig.UIProperties.PromptIfAlreadySavedMessage;
            SetControlAttribute(CONTROL_EDITBOX_PROMPTIFSAVEDMESSAGE, "Enabled", "enabled", callcenterConfig.UIProperties.PromptIfAlreadySaved.ToString().ToLower());
            
            EditBox eb_ScriptWindowHeight = (EditBox)FindControl(CONTROL_EDITBOX_SCRIPTWINDOWHEIGHT);
            // Shown here as text, but SetLastEditedValues reads it back by unboxing the control
            // value to int, so the edit box must return an int.
            eb_ScriptWindowHeight.Text = callcenterConfig.ScriptFrameHeight.ToString();

            EditBox eb_DropDownLeft = (EditBox)FindControl(CONTROL_EDITBOX_DROPDOWNLEFT);
            EditBox eb_DropDownTop = (EditBox)FindControl(CONTROL_EDITBOX_DROPDOWNTOP);
            EditBox eb_DropDownSpace = (EditBox)FindControl(CONTROL_EDITBOX_DROPDOWNSPACE);
            EditBox eb_DropDownWidth = (EditBox)FindControl(CONTROL_EDITBOX_DROPDOWNWIDTH);
            EditBox eb_DropDownText = (EditBox)FindControl(CONTROL_EDITBOX_DROPDOWNBLANKTEXT);
            eb_DropDownLeft.Text = callcenterConfig.DDBoxLeft.ToString();
            eb_DropDownTop.Text = callcenterConfig.DDBoxTop.ToString();
            eb_DropDownSpace.Text = callcenterConfig.DDBoxSpace.ToString();
            eb_DropDownWidth.Text = callcenterConfig.DDBoxWidth.ToString();
            eb_DropDownText.Text = callcenterConfig.DDBoxBlankSelectionText;

            EditBox eb_HomePageUrl = (EditBox)FindControl(CONTROL_EDITBOX_HOMEPAGEURL);
            DropDownBox ddbox_HomePageUrl = (DropDownBox)FindControl(CONTROL_DROPDOWNBOX_HOMEPAGEURLTYPE);
            eb_HomePageUrl.Text = callcenterConfig.HomePageUrl;
            ddbox_HomePageUrl.SelectedValue = callcenterConfig.HomePageUrlType.ToString();
            EditBox eb;
            // A formula key of 0 means no formula, and its edit box is left as the page supplied
            // it. Any other key is turned into a display name by GetEventHandlerNameByKey, which
            // throws through CheckResult when the handler cannot be loaded. SwapUI catches that
            // and returns the error.
            if (callcenterConfig.DefaultValueFormulaKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_DEFAULTVALUEFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.DefaultValueFormulaKey);
            }
            if (callcenterConfig.OnSavePromptEventKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_ONSAVEPROMPTFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.OnSavePromptEventKey);
            }
            if (callcenterConfig.AddCallEventKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_ADDCALLFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.AddCallEventKey);
            }
            if (callcenterConfig.SwitchToDetailFormulaKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_SWITCHTODETAILFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.SwitchToDetailFormulaKey);
            }
            if (callcenterConfig.PopulateFromAddressFormulaKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_FROMADDRESSFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.PopulateFromAddressFormulaKey);
            }
            if (callcenterConfig.PopulateFromContactFormulaKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_FROMCONTACTFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.PopulateFromContactFormulaKey);
            }
            if (callcenterConfig.BeforeSaveEventKey != 0)
            {
                eb = (EditBox)this.FindControl(CONTROL_EDITBOX_BEFORESAVEFORMULA);
                eb.Text = GetEventHandlerNameByKey(callcenterConfig.BeforeSaveEventKey);
            }
        }

        /// <summary>
        /// Sets the search default values.
        /// 
        /// </summary>
        public void SetSearchDefaultValues()
        {
            // Get a local copy
            CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
            // Runs after FillTab in SwapSearch. It copies the search radii, the job age, three
            // formula names and the excluded request type list into the search tab.
            Grid gridRequestTypes = (Grid)FindControl(CONTROL_GRID_EXCLUDE_REQUEST_TYPES);
            DataTable dt = new DataTable();
            dt.Columns.Add("RequestTypeKey");
            dt.Columns.Add("RequestTypeCode");

            // Exit if we don't have a config to use.
            if (callcenterConfig == null)
            {
                // Even without a config, the grid is bound to an empty two-column table, so it
                // always has the RequestTypeKey and RequestTypeCode columns.
                gridRequestTypes.AddData(dt);
                return;
            }

            // Set the search fields from our local config variable.
            EditBox eb_Radius = (EditBox)FindControl(CONTROL_EDITBOX_RADIUS);
            // Numbers are shown with ToString and read back in SetLastEditedValues with int.Parse
            // and double.Parse, all in the current culture. A radius of 2.5 therefore displays and
            // parses with the same decimal separator.
            eb_Radius.Text = callcenterConfig.RadiusFromAddress.ToString();

            // Set the search fields from our local config variable.
            EditBox eb_JobAge = (EditBox)FindControl(CONTROL_EDITBOX_JOBAGE);
            eb_JobAge.Text = callcenterConfig.SRExpireDays.ToString();

            // Set the search fields from our local config variable.
            EditBox eb_CaseManagementRadius = (EditBox)FindControl(CONTROL_EDITBOX_CASE_MANAGEMENT_RADIUS);
            eb_CaseManagementRadius.Text = callcenterConfig.CaseManagementRadiusFromAddress.ToString();

            // Set the search fields from our local config variable.
            EditBox eb_CaseManagementFormula = (EditBox)FindControl(CONTROL_EDITBOX_CASE_FORMULA);
            // These three formula keys are looked up whatever their value, unlike the UI tab,
            // which skips keys of 0.
            eb_CaseManagementFormula.Text = GetEventHandlerNameByKey(callcenterConfig.CaseManagementEventHandlerKey);

            // Set the search fields from our local config variable.
            EditBox eb_WaterOffRadius = (EditBox)FindControl(CONTROL_EDITBOX_WATER_OFF_RADIUS);
            eb_WaterOffRadius.Text = callcenterConfig.WaterOffRadiusFromAddress.ToString();

            // Set the search fields from our local config variable.
            EditBox eb_WaterOffFormula = (EditBox)FindControl(CONTROL_EDITBOX_WATER_OFF_FORMULA);
            eb_WaterOffFormula.Text = GetEventHandlerNameByKey(callcenterConfig.WaterOffEventHandlerKey);

            // Set the search fields from our local config variable.
            EditBox eb_HistoryFormula = (EditBox)FindControl(CONTROL_EDITBOX_HISTORY_FORMULA);
            eb_HistoryFormula.Text = GetEventHandlerNameByKey(callcenterConfig.HistorySearchEventHandlerKey);

            // lets load the request types and add them
            int iKey = -1;
            // Excluded types are stored as a comma-separated list of request type keys, for
            // example "12,40". Each piece goes through Convert.ToInt32, which throws
            // FormatException on non-numeric text; SwapSearch catches it and returns the error.
            string[] ExcludedRequestTypes = callcenterConfig.JobsListExcludedRequestTypes.Split(',');
            foreach (string strRequestTypeKey in ExcludedRequestTypes)
            {

                if (strRequestTypeKey.Trim() != "")
                {
                    iKey = Convert.ToInt32(strRequestTypeKey);
                    IServiceRequestType serviceRequestType = (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);
                    serviceRequestType.PrimaryKey = iKey;
                    // A key whose type no longer loads is left out of the grid, but the config
                    // list keeps it.
                    Result res = serviceRequestType.LoadByKey();
                    if (res.IsSuccess && !res.IsNoDataFound)
                        dt.Rows.Add(new object[] { iKey, serviceRequestType.RequestType });
                }

            }
            gridRequestTypes.AddData(dt);

        }

        /// <summary>
        /// Sets the map drawer default values.
        /// 
        /// </summary>
        public void SetMapDrawerDefaultValues()
        {
            // Get a local copy
            CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

            // Exit if we don't have a config to use.
            if (callcenterConfig == null)
            {
                return;
            }
            EditBox eb_DefaultZoomLevel = (EditBox)FindControl(CONTROL_EDITBOX_MAPDRAWER_DEFAULTZOOM);
            // SetLastEditedValues reads DefaultZoomLevel back by unboxing the control value to
            // int.
            eb_DefaultZoomLevel.Text = callcenterConfig.DefaultZoomLevel.ToString();
        }

        #endregion

        #region Event Handlers

        #region Swap Event Handlers
        /// <summary>
        /// Swaps map.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SwapMap(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // keys[0] comes from the caller and is handed to FillTab together with the source
                // ID and the map page path. CheckResult turns a failed Result into an exception,
                // and the catch blocks below turn it back into a returned Result.
                r = FillTab(VContext.SourceID, (string)keys[0], PagePath + TAB_PAGE_MAP_CONFIG);
                CheckResult(r);

                // Set defaults.
                SetMapDrawerDefaultValues();

            }
            catch (WelririxException e)
            {
                // All Swap, Select and event handlers share this shape. The exception CheckResult
                // raises carries its own Result and is returned as is. Any other exception is
                // wrapped as an error Result with its message, so these handlers return errors
                // instead of throwing.
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// Swap script tree.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SwapScriptTree(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // The tab must be filled before LoadProblemTree, which looks up the tree control
                // on it, and before SelectNode, which writes into the tab's edit boxes.
                r = FillTab(VContext.SourceID, (string)keys[0], PagePath + TAB_PAGE_SCRIPT_TREE);
                CheckResult(r);
                LoadProblemTree();

                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // Selecting the root at once makes CurrentNode valid for the edit handlers and
                // shows the root's values, with the access key box reading "N/A".
                SelectNode(scriptTree.RootNode.NodeId);

                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

                // Set the search fields from our local config variable.
                if(callcenterConfig !=null)
                {
                    // An empty physical path falls back to the application path, and an empty URL
                    // path falls back to the URL base saved by SaveConfigToState. The names are
                    // decorated here and passed straight to the base setter, bypassing the local
                    // wrapper.
                    base.SetControlValue(GetDecoratedName(CONTROL_PHYSICAL_PATH), callcenterConfig.ScriptPathPhysicalPath.Length>0?callcenterConfig.ScriptPathPhysicalPath:ServerApplication.Path);
                    base.SetControlValue(GetDecoratedName(CONTROL_URL_PATH), callcenterConfig.ScriptPathUrlPath.Length>0? callcenterConfig.ScriptPathUrlPath : (string)GetStateValue(STATE_VARIABLE_URL_BASE));
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }
        
        /// <summary>
        /// Swaps UI tab.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SwapUI(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // FillTab runs first so that the UI controls exist when SetUIDefaults looks them
                // up.
                r = FillTab(VContext.SourceID, (string)keys[0], PagePath + TAB_PAGE_UI);
                CheckResult(r);

                // Set defaults.
                SetUIDefaults();

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// Swaps search tab.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SwapSearch(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // Same order as the other Swap handlers: fill the search tab, then copy the config
                // into it.
                r = FillTab(VContext.SourceID, (string)keys[0], PagePath + TAB_PAGE_SEARCH);
                CheckResult(r);
                // Set defaults.
                SetSearchDefaultValues();
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            // Reached only when filling succeeded, since both catch blocks return. The grid ID
            // plus "!RequestTypeKey" becomes the target for the validation messages shown when an
            // excluded request type is added.
            Grid gridRequestTypes = base.FindControl<Grid>(CONTROL_GRID_EXCLUDE_REQUEST_TYPES);
            gridExcludedRequestTypes = gridRequestTypes.ID + "!RequestTypeKey";
            SaveStateValue("gridExcludedRequestTypes", gridExcludedRequestTypes);

            return r;
        }

        #endregion

        #region Select Event Handlers

        /// <summary>
        /// Select map tab.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SelectMap(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // CURRENTPAGE still names the tab being left, so SetLastEditedValues must run
                // before it is overwritten. In the other order, the switch would match the new tab
                // and read controls that are not on the page. A parse error thrown there returns
                // early and leaves CURRENTPAGE unchanged.
                SetLastEditedValues();
                SaveStateValue(STATE_VARIABLE_CURRENTPAGE, TAB_PAGE_MAP_CONFIG);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Select script tree tab.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SelectScriptTree(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // Same order as SelectMap: the values of the tab being left are captured before
                // the new page name is stored.
                SetLastEditedValues();
                SaveStateValue(STATE_VARIABLE_CURRENTPAGE, TAB_PAGE_SCRIPT_TREE);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Select UI Tab.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SelectUI(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // When the UI tab is the one being left, ten values are read. Any control that
                // yields null makes GetControlValue throw, and the tab switch is abandoned with
                // that error.
                SetLastEditedValues();
                SaveStateValue(STATE_VARIABLE_CURRENTPAGE, TAB_PAGE_UI);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Custom method to handle job -> select search.
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result SelectSearch(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                // Whichever tab is current is read here, not the search tab; the search values are
                // read when the user later leaves that tab.
                SetLastEditedValues();
                SaveStateValue(STATE_VARIABLE_CURRENTPAGE, TAB_PAGE_SEARCH);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        #endregion

        #region Utility Selection Methods

        /// <summary>
        /// Sets the last edited values.
        /// 
        /// </summary>
        private void SetLastEditedValues()
        {
            // Null before any Select handler has run; that falls to the default branch, which only
            // saves the config again.
            string currentPage = (string)GetStateValue(STATE_VARIABLE_CURRENTPAGE);
            // Get a local copy
            CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

            // Exit if we don't have a config to use.
            if (callcenterConfig == null) 
            {
                return;
            }

            // Only the map, search and UI tabs have values to read back. The script tree handlers
            // write each change into state as it happens, so that tab has no case.
            switch (currentPage)
            {
                case TAB_PAGE_MAP_CONFIG:
                    // The map and UI values are unboxed straight to int, while the search values
                    // are parsed from strings. Each branch therefore relies on the value type its
                    // control returns; a mismatch raises InvalidCastException.
                    callcenterConfig.DefaultZoomLevel = (int)GetControlValue(CONTROL_EDITBOX_MAPDRAWER_DEFAULTZOOM);
                    break;

                case TAB_PAGE_SEARCH:
                    // Set the search fields from our local config variable.
                    callcenterConfig.SRExpireDays = int.Parse((string)GetControlValue(CONTROL_EDITBOX_JOBAGE));
                    callcenterConfig.RadiusFromAddress = double.Parse((string)GetControlValue(CONTROL_EDITBOX_RADIUS));
                    callcenterConfig.CaseManagementRadiusFromAddress = double.Parse((string)GetControlValue(CONTROL_EDITBOX_CASE_MANAGEMENT_RADIUS));
                    callcenterConfig.WaterOffRadiusFromAddress = double.Parse((string)GetControlValue(CONTROL_EDITBOX_WATER_OFF_RADIUS));
                    break;

                case TAB_PAGE_UI:
                    callcenterConfig.DisableControlsAfterSave = (bool)GetControlValue(CONTROL_CHECKBOX_DISABLEAFTERSAVE);
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a value
                    // that is not a member name of ProblemLookupMethod.
                    callcenterConfig.ProblemLookupType = (CallCentreConfig.ProblemLookupMethod)Enum.Parse(typeof(CallCentreConfig.ProblemLookupMethod), (string)GetControlValue(CONTROL_DROPDOWNBOX_SCRIPTLOOKUPMETHOD));
                    callcenterConfig.ScriptFrameHeight = (int)GetControlValue(CONTROL_EDITBOX_SCRIPTWINDOWHEIGHT);

                    callcenterConfig.DDBoxLeft = (int)GetControlValue(CONTROL_EDITBOX_DROPDOWNLEFT);
                    callcenterConfig.DDBoxTop = (int)GetControlValue(CONTROL_EDITBOX_DROPDOWNTOP);
                    callcenterConfig.DDBoxWidth = (int)GetControlValue(CONTROL_EDITBOX_DROPDOWNWIDTH);
                    callcenterConfig.DDBoxSpace = (int)GetControlValue(CONTROL_EDITBOX_DROPDOWNSPACE);
                    callcenterConfig.DDBoxBlankSelectionText = (string)GetControlValue(CONTROL_EDITBOX_DROPDOWNBLANKTEXT);

                    callcenterConfig.HomePageUrl = (string)GetControlValue(CONTROL_EDITBOX_HOMEPAGEURL);
                    // The home page URL type is parsed as CallCentreConfig.ScriptURLType, while
                    // OnUrlTypeChanged parses node URL types as ScriptURLType.
                    callcenterConfig.HomePageUrlType = (CallCentreConfig.ScriptURLType)Enum.Parse(typeof(CallCentreConfig.ScriptURLType), (string)GetControlValue(CONTROL_DROPDOWNBOX_HOMEPAGEURLTYPE));
                   break;
                default:
                    break;
            }

            // Save the new config.
            SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
        }

        #endregion
        #endregion

        #region Formula Popup Methods

        /// <summary>
        /// Selects the event key.
        /// 
        /// </summary>
        /// <param name="BusinessObjectMoniker">The business object moniker.</param>
        /// <param name="MethodSignature">The method signature.</param>
        /// <param name="ScreenTitle">The screen title.</param>
        /// <param name="oDelegate">The delegate.</param>
        /// <returns></returns>
        public void SelectEventKey(string BusinessObjectMoniker, string MethodSignature, string ScreenTitle, EventDelegate oDelegate)
        {
            // Stores the page's source ID under the popup session key, then opens the formula
            // popup with the component moniker, the method signature and the title. The last two
            // arguments are the same literal key names that SavePopupSelectionToState writes and
            // the PopupClosed handlers read. oDelegate is the handler that receives the popup's
            // result.
            Result r = Result.Success;
            // set the key for the popup to save the selected key before closing.
            SaveStateValue(STATE_VARIABLE_SESSION_POPUP, this.VContext.SourceID);
            //open the popup with 
            r = base.CallChildApplet("Welririx.CRM.CallCentre.CallCentreFormulaPopupApplet", oDelegate, new object[] { true, BusinessObjectMoniker, MethodSignature, -1, ScreenTitle, 0, 0, 0, "SelectedFormulaKeyStateID", "SelectedFormulaNameStateID" });
        }

        /// <summary>
        /// Saves the popup selection to state.
        /// 
        /// </summary>
        /// <param name="oGridState">State of the grid.</param>
        /// <returns></returns>
        public void SavePopupSelectionToState(GridState oGridState)
        {
            // only process selection if an item has been selected.
            if (oGridState != null && oGridState.SelectedKey != null)
            {
                // Runs only when the popup returned a selected row; otherwise the key and name
                // in state are reset to 0 and "" below, which is what the caller reads next.
                int SelectedFormulaKey;
                string SelectedFormulaName = "";
                // The key is converted through its string form, so a selected key of 57 of any
                // numeric type becomes the int 57. A non-numeric key throws FormatException.
                SelectedFormulaKey = int.Parse(oGridState.SelectedKey.ToString());
                // The display name comes from the "dispName" cell of the first selected row, so
                // the popup grid must have that column.
                SelectedFormulaName = oGridState.SelectedRows[0].Cells["dispName"].Value.ToString();
                //save formula key and name to state for processing when the popup closes.
                SaveStateValue("SelectedFormulaKeyStateID", SelectedFormulaKey);
                SaveStateValue("SelectedFormulaNameStateID", SelectedFormulaName);
            }
            else
            {
                // a popup closed with no row selected gives no formula, not an earlier popup's
                SaveStateValue("SelectedFormulaKeyStateID", 0);
                SaveStateValue("SelectedFormulaNameStateID", "");
            }
        }

        /// <summary>
        /// Called when the history formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnHistoryFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // Opens the formula picker for the history search; HistoryFormulaPopupClosed
                // writes the chosen key into HistorySearchEventHandlerKey.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreSearch", "History Search Formula", this.HistoryFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// History formula popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result HistoryFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                // An empty argument array means the popup returned nothing, and the config is left
                // as it was.
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Missing state values default to 0 and "". The key is stored even when it is
                    // 0, so this handler can clear the history formula. The default value, on-save
                    // prompt, switch to detail and add call handlers instead keep the old key when
                    // the key is 0.
                    callcenterConfig.HistorySearchEventHandlerKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    // The edit box shows the picked name; the key is what OnSave persists.
                    SetControlValue(CONTROL_EDITBOX_HISTORY_FORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the water off formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnWaterOffFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // The water off picker uses its own method signature, the same event that
                // DetermineEmptyFormulas pairs with WATER_OFF_FORMULA.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreWaterOffSearch", "Water Off Properties Formula", this.WaterOffFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the remove request type link is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnRemoveRequestType()
        {
            Result r = Result.Success;
            try
            {

                // get the scripttree from state
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // set the new values in the scripttree
                scriptTree.CurrentNode.ProblemCodeKey = 0;
                // A key of 0 and an empty code mark the current node as having no request type.
                // ValidateEndNodes reports an end node in that state, so the node needs a type
                // again before that check passes.
                scriptTree.CurrentNode.ProblemCode = "";
                // get the service requests from state
                IServiceRequest serviceRequest = (IServiceRequest)CompList.GetByID(BOUND_SERVICE_REQUEST);
                // clear the request type
                serviceRequest.RequestType.Clear();
                // save the scripttree to state
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;

        }
        /// <summary>
        /// Water off formula popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result WaterOffFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Same flow as HistoryFormulaPopupClosed: an empty selection stores 0 and
                    // clears the water off formula.
                    callcenterConfig.WaterOffEventHandlerKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    SetControlValue(CONTROL_EDITBOX_WATER_OFF_FORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the default formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnDefaultFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // The picked key goes into DefaultValueFormulaKey, which SetUIDefaults shows only
                // when it is not 0.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreSetDefaults", "Set Default Value Formula", this.DefaultFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Default formula  popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result DefaultFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // Here the argument count is checked before the config, the reverse of the history
                // and water off handlers; either way nothing changes when either is missing.
                if (val.Length > 0)
                {
                    // get the config from state
                    CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                    // if config is not null save other wise just return
                    if (callcenterConfig == null)
                        // do Nothing
                        return r;
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = (int)GetStateValue("SelectedFormulaKeyStateID"); 
                    //only save if the formula key is not zero
                    if (iKey != 0)
                    {
                        // The state key is unboxed without a null test, so
                        // SavePopupSelectionToState or ClearSelectedFormulas must have written it
                        // earlier. A key of 0 leaves the previous formula in place, while the name
                        // box is still overwritten.
                        callcenterConfig.DefaultValueFormulaKey = iKey;
                    }
                    //set the display name on the control
                    string sName = (string)GetStateValue("SelectedFormulaNameStateID"); 
                    SetControlValue(CONTROL_EDITBOX_DEFAULTVALUEFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }


        /// <summary>
        /// Called when the OnSavePrompt formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnOnSavePromptFormulaSelected()
        {
            Result r = Result.Success;
            try
            {
                // The chosen key reaches OnSavePromptEventKey through
                // OnOnSavePromptFormulaPopupClosed.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreOnSavePrompt", "On Save Prompt Formula", this.OnOnSavePromptFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On save prompt popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnOnSavePromptFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                if (val.Length > 0)
                {
                    // get the config from state
                    CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                    // if config is not null save other wise just return
                    if (callcenterConfig == null)
                        // do Nothing
                        return r;
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = (int)GetStateValue("SelectedFormulaKeyStateID");
                    //only save if the formula key is not zero
                    if (iKey != 0)
                    {
                        // As in DefaultFormulaPopupClosed, a key of 0 keeps the existing on-save
                        // prompt formula.
                        callcenterConfig.OnSavePromptEventKey = iKey;
                    }
                    //set the display name on the control
                    string sName = (string)GetStateValue("SelectedFormulaNameStateID");
                    SetControlValue(CONTROL_EDITBOX_ONSAVEPROMPTFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the switch to detail formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnSwitchToDetailFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // The chosen key reaches SwitchToDetailFormulaKey through
                // OnSwitchToDetailFormulaPopupClosed.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreSwitchToDetailPage", "Switch To Detail Formula", this.OnSwitchToDetailFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// switch to detail popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnSwitchToDetailFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                if (val.Length > 0)
                {
                    // get the config from state
                    CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                    // if config is not null save other wise just return
                    if (callcenterConfig == null)
                        // do Nothing
                        return r;
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = (int)GetStateValue("SelectedFormulaKeyStateID");
                    //only save if the formula key is not zero
                    if (iKey != 0)
                    {
                        // A key of 0 keeps the existing switch to detail formula.
                        callcenterConfig.SwitchToDetailFormulaKey = iKey;
                    }
                    //set the display name on the control
                    string sName = (string)GetStateValue("SelectedFormulaNameStateID");
                    SetControlValue(CONTROL_EDITBOX_SWITCHTODETAILFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the add call formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnAddCallFormulaSelected()
        {
            Result r = Result.Success;
            try
            {
                // The chosen key reaches AddCallEventKey through OnAddCallFormulaPopupClosed.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreAddCall", "On Add Call Formula", this.OnAddCallFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// add call popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnAddCallFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                if (val.Length > 0)
                {
                    // get the config from state
                    CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                    // if config is not null save other wise just return
                    if (callcenterConfig == null)
                        // do Nothing
                        return r;
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = (int)GetStateValue("SelectedFormulaKeyStateID");
                    //only save if the formula key is not zero
                    if (iKey != 0)
                    {
                        // A key of 0 keeps the existing add call formula.
                        callcenterConfig.AddCallEventKey = iKey;
                    }
                    //set the display name on the control
                    string sName = (string)GetStateValue("SelectedFormulaNameStateID");
                    SetControlValue(CONTROL_EDITBOX_ADDCALLFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }


        /// <summary>
        /// Called when the populate from address formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnPopulateFromAddressFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // The address formula is picked against the contact component, and the contact
                // formula against the address component. CreateDefaultEventHandler pairs each
                // formula with the same component, so a picked formula and a generated one target
                // the same event.
                SelectEventKey("Welririx.Resources.Contact", "CallCentrePopulateFromAddress", "Populate from Address", this.OnPopulateFromAddressFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// population from address popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnPopulateFromAddressFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Stored even when 0, so an empty selection clears the populate-from-address
                    // formula.
                    callcenterConfig.PopulateFromAddressFormulaKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    SetControlValue(CONTROL_EDITBOX_FROMADDRESSFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the populate from contact formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnPopulateFromContactFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // Uses the address component, matching the pairing CreateDefaultEventHandler
                // applies to POPULATE_FROM_CONTACT_FORMULA.
                SelectEventKey("Welririx.Property.Address", "CallCentrePopulateFromContact", "Populate from Contact", this.OnPopulateFromContactPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// population from contact popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnPopulateFromContactPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Stored even when 0, like the address handler.
                    callcenterConfig.PopulateFromContactFormulaKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    SetControlValue(CONTROL_EDITBOX_FROMCONTACTFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the before save formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnBeforeSaveFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // The before save formula uses the service request component, the same component
                // and event CreateDefaultEventHandler uses for BEFORE_SAVE_FORMULA.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreBeforeSave", "Before Save", this.OnBeforeSavePopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// before save popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result OnBeforeSavePopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Stored even when 0, so an empty selection clears the before save formula.
                    callcenterConfig.BeforeSaveEventKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    SetControlValue(CONTROL_EDITBOX_BEFORESAVEFORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }
        #region ClearMethods

        /// <summary>
        /// Called when the clear case management formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearCaseManagementFormula(params object[] val)
        {
            Result r = Result.Success;
            // Each clear handler passes the ID of its formula's edit box. ClearSelectedFormulas
            // uses that ID both to choose which config key to zero and to blank the box.
            this.ClearSelectedFormulas(CONTROL_EDITBOX_CASE_FORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear water off formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearWaterOffFormula(params object[] val)
        {
            Result r = Result.Success;
            // Every clear handler ignores its val arguments and returns success, since
            // ClearSelectedFormulas returns no Result.
            this.ClearSelectedFormulas(CONTROL_EDITBOX_WATER_OFF_FORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear history formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearHistoryFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_HISTORY_FORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear value formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearValueFormula(params object[] val)
        {
            Result r = Result.Success;
            // With DefaultValueFormulaKey at 0, the next SetUIDefaults leaves this box alone,
            // because it skips keys of 0.
            this.ClearSelectedFormulas(CONTROL_EDITBOX_DEFAULTVALUEFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear on save prompt formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearSavePromptFormula(params object[] val)
        {
            Result r = Result.Success;
            // Zeroes OnSavePromptEventKey and blanks its box.
            this.ClearSelectedFormulas(CONTROL_EDITBOX_ONSAVEPROMPTFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear add call formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearAddCallFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_ADDCALLFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear switch to detail formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearSwitchToDetailFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_SWITCHTODETAILFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear from address formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearFromAddressFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_FROMADDRESSFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear from contact formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearFromContactFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_FROMCONTACTFORMULA);
            return r;
        }

        /// <summary>
        /// Called when the clear before save formula link is pressed
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result OnClearBeforeSaveFormula(params object[] val)
        {
            Result r = Result.Success;
            this.ClearSelectedFormulas(CONTROL_EDITBOX_BEFORESAVEFORMULA);
            return r;
        }

        /// <summary>
        /// Clears the selected formulas.
        /// 
        /// </summary>
        /// /// <param name="controlId">The control id.</param>
        private void ClearSelectedFormulas(string controlId)
        {
            // get the config from state
            CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
            // if config is not null save otherwise just return
            if (callcenterConfig != null)
            {
                // clear the state keys
                SaveStateValue("SelectedFormulaKeyStateID", 0);
                // The shared selection keys go back to 0 and "", as after a popup closed without a
                // selection. The history, water off, case management, populate and before save
                // handlers then store 0. The default value, on-save prompt, switch to detail and add
                // call handlers keep their key.
                SaveStateValue("SelectedFormulaNameStateID", "");
                //depending on which formula, clear the relevant formula key
                switch (controlId)
                {
                    // The switch matches the edit box constants; any other ID only clears the box
                    // and the selection keys.
                    case CONTROL_EDITBOX_DEFAULTVALUEFORMULA:
                        callcenterConfig.DefaultValueFormulaKey = 0;
                        break;
                    case CONTROL_EDITBOX_ONSAVEPROMPTFORMULA:
                        callcenterConfig.OnSavePromptEventKey = 0;
                        break;
                    case CONTROL_EDITBOX_ADDCALLFORMULA:
                        callcenterConfig.AddCallEventKey = 0;
                        break;
                    case CONTROL_EDITBOX_SWITCHTODETAILFORMULA:
                        callcenterConfig.SwitchToDetailFormulaKey = 0;
                        break;
                    case CONTROL_EDITBOX_FROMCONTACTFORMULA:
                        callcenterConfig.PopulateFromContactFormulaKey = 0;
                        break;
                    case CONTROL_EDITBOX_FROMADDRESSFORMULA:
                        callcenterConfig.PopulateFromAddressFormulaKey = 0;
                        break;
                    case CONTROL_EDITBOX_BEFORESAVEFORMULA:
                        callcenterConfig.BeforeSaveEventKey = 0;
                        break;
                    case CONTROL_EDITBOX_CASE_FORMULA:
                        callcenterConfig.CaseManagementEventHandlerKey = 0;
                        break;
                    case CONTROL_EDITBOX_WATER_OFF_FORMULA:
                        callcenterConfig.WaterOffEventHandlerKey = 0;
                        break;
                    case CONTROL_EDITBOX_HISTORY_FORMULA:
                        callcenterConfig.HistorySearchEventHandlerKey = 0;
                        break;
                }
                // SetControlValue throws when the box rejects the value, which skips the config
                // save below; the clear handlers do not catch it.
                SetControlValue(controlId, "");
                //save the config changes to state
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
        }

        #endregion
        #endregion

        #region UI Events

        /// <summary>
        /// On check change.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnPromptIfSavedChanged()
        {
            Result r = Result.Success;
            try
            {
                // Get a local copy
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                {
                    return r;
                }
                // The checkbox value is unboxed to bool; GetControlValue has already thrown if the
                // control yields null.
                callcenterConfig.UIProperties.PromptIfAlreadySaved = (bool) GetControlValue(CONTROL_CHECKBOX_PROMPTIFSAVED);          
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                // Enables or disables the message box on both server and client. The bool is
                // lowercased for the client, so True becomes "true".
                SetControlAttribute(CONTROL_EDITBOX_PROMPTIFSAVEDMESSAGE, "Enabled", "enabled", callcenterConfig.UIProperties.PromptIfAlreadySaved.ToString().ToLower());
        }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;

        }

        /// <summary>
        /// On text change.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnPromptIfSavedMessageChanged()
        {
            Result r = Result.Success;
            try
            {
                // Get a local copy
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                {
                    return r;
                }
                callcenterConfig.UIProperties.PromptIfAlreadySavedMessage = (string)GetControlValue(CONTROL_EDITBOX_PROMPTIFSAVEDMESSAGE);
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;

        }


        /// <summary>
        /// On name changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnNameChanged()
        {
            // r gets its first value from AddCommand below; if anything throws first, a catch
            // block returns before r is read.
            Result r;
            string oldName="";
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // The old name is captured before the node is renamed, because UpdateScriptPage
                // replaces that text with the new name in the node's script page.
                oldName = scriptTree.CurrentNode.Name;
                scriptTree.CurrentNode.Name = (string)GetControlValue(CONTROL_EDITBOX_NAME);
                scriptTree.CurrentNode.DisplayText = scriptTree.CurrentNode.Name;
                // DisplayText mirrors Name, and the client tree label is updated with a command
                // rather than by reloading the tree.
                r = Page.AddCommand(new CmdTreeSetNodeText(GetDecoratedName(CONTROL_TREE_PROBLEM), scriptTree.CurrentNode.NodeId, scriptTree.CurrentNode.DisplayText));
                // Update the script page if necessary.
                r += UpdateScriptPage(scriptTree.CurrentNode, oldName);

                // Update State
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// On icon changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnIconChanged()
        {
            Result r = Result.Success;
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                string iconName = (string)GetControlValue(CONTROL_EDITBOX_ICON);
                // The raw edit box text becomes both IconUrl and IconName. OnBrowseIconReturn
                // instead stores a "CRM/CallCentre/" path as IconUrl and the bare file stem as
                // IconName.
                scriptTree.CurrentNode.IconUrl = iconName;
                scriptTree.CurrentNode.IconName = iconName;
                // The client tree icon is set from the same raw text.
                r = Page.AddCommand(new CmdSetTreeNodeIcon(GetDecoratedName(CONTROL_TREE_PROBLEM), scriptTree.CurrentNode.NodeId, iconName));
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// On url changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnUrlChanged()
        {
            Result r = Result.Success;
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // Only the state copy changes; the URL is not shown in the tree, so no client
                // command is sent.
                scriptTree.CurrentNode.Url = (string)GetControlValue(CONTROL_EDITBOX_URL);
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// On physical path base changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnPhysicalPathBaseChanged()
        {
            Result r = Result.Success;
            try
            {
                // Get a local copy
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                {
                    return r;
                }
                // Stored in the config clone. OnSave also reads the decorated path boxes again
                // before saving, so both routes set the same property.
                callcenterConfig.ScriptPathPhysicalPath = (string)GetControlValue(CONTROL_PHYSICAL_PATH);
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On url path base changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnUrlPathBaseChanged()
        {
            Result r = Result.Success;
            try
            {
                // Get a local copy
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                {
                    return r;
                }
                // Same pairing as the physical path, for the URL path.
                callcenterConfig.ScriptPathUrlPath = (string)GetControlValue(CONTROL_URL_PATH);
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// Called when [service request type popup].
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnServiceRequestTypePopup()
        {
            Result r = Result.Success;
            try
            {
                // Get the key, which is the problem code in the request type textbox.
                string key = "";
                // The current problem code is passed to the lookup as its starting value. ToString
                // passes any non-string control value in its text form.
                object requestType = GetControlValue(CONTROL_EDITBOX_PROBLEM_CODE);
                key = requestType.ToString();
                // The lookup's result goes to OnServiceRequestTypePopupClosed.
                r = base.CallChildApplet("Welririx.CRM.RequestTypeLookupApplet", this.OnServiceRequestTypePopupClosed, new object[] { key });
                CheckResult(r);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when [service request type popup closed].
        /// 
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result OnServiceRequestTypePopupClosed(params object[] keys)
        {
            Result r = Result.Success;
            try
            {
                if (keys != null && keys.Length > 0)
                {
                    // keys[0] is the request type code returned by the lookup, trimmed before use.
                    string code = keys[0].ToString().Trim();
                    IServiceRequest request = (IServiceRequest)CompList.GetByID(BOUND_SERVICE_REQUEST);

                    // A missing bound component is handled as an expired session.
                    if (request != null)
                    {
                        request.RequestType.RequestType = code;
                        // LoadByID loads by the code set on the line above. CheckResult throws
                        // only on failure, so a code that matches nothing reaches the NoDataFound
                        // test and raises an error naming the code. A match is passed on to
                        // OnServiceRequestTypeChanged.
                        r = request.RequestType.LoadByID();
                        CheckResult(r);
                        if (r.IsNoDataFound)
                        {
                            throw new WelririxException(new Result(0, ResultSeverity.Error, "The service request type with a key of " + code + " does not exist in the system"));
                        }
                        else
                            OnServiceRequestTypeChanged(request.RequestType.RequestType);
                    }
                    else
                        r = HandleSessionExpiration();

                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Shows an expiry message, and closes the view only if the message box was opened
        /// successfully. Both lookup callbacks call it when the bound service request component is
        /// missing.
        /// </summary>
        protected Result HandleSessionExpiration()
        {
            Result r = Result.Success;
            r = OpenMessageBox("Your session has expired.");

            //close the calling applet as well since it's pretty useless.
            if (r.IsSuccess)
                r = CloseView();
            return r;
        }

        /// <summary>
        /// Called when [problem code filter].
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnProblemCodeFilter()
        {
            // Loads the single request type whose code equals the filter text, then hides every
            // client tree node whose subtree does not reach that type.
            Result r = Result.Success;
            try
            {
                // Read the value in.
                string reqType = (string)GetControlValue(CONTROL_EDITBOX_FILTER_REQUESTTYPE);

                IServiceRequestType obj = (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);
                DBOperativeCollection oOps = new DBOperativeCollection();
                // The equality filter on ServiceRequestType.RequestType selects by code; the key
                // is then read from the loaded object.
                oOps.Add(new IDOperativeByCommonID("CRM", "ServiceRequestType.RequestType", ComparisonOperator.Equals, reqType));
                r = obj.Load(oOps);
                CheckResult(r, "loading the request type.");

                int requestTypeKey = (int)obj.PrimaryKey;
                // Recursively traverse the tree, deleting any end nodes that do not reach the child.

                ScriptTreeContent oContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // FilterNodes lists every node below the root whose own key and whose descendants'
                // keys are all outside this list. Example: with Root > A (key 5) and Root > B > B1
                // (key 7), filtering on 7 lists A only, since B reaches B1.
                ArrayList FilterIDs = new ArrayList(new int[] { requestTypeKey });
                ArrayList RemoveNodes = new ArrayList();
                FilterNodes(oContent.RootNode, FilterIDs, ref RemoveNodes);
                // ArrayList.Sort compares the nodes through their IComparable implementation. The
                // delete commands then go out from the last entry back to the first.
                RemoveNodes.Sort();
                // Only the client tree loses nodes; the tree in state is untouched, so later
                // selections and saves still see every node. r keeps only the result of the last
                // delete command.
                for (int i = RemoveNodes.Count - 1; i >= 0; i--)
                {
                    ScriptTreeNode removeNode = (ScriptTreeNode)RemoveNodes[i];
                    r = Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName(CONTROL_TREE_PROBLEM), removeNode.NodeId));
                }

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }
        /// <summary>
        /// Called when [problem code priority filter].
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnProblemCodePriorityFilter()
        {
            Result r = Result.Success;
            try
            {
                // Read the value in.
                string prioriy = (string)GetControlValue(CONTROL_EDITBOX_FILTER_REQUESTTYPE_PRIORITY);

                // Loads every request type with the given priority, and all their keys go into the
                // filter list. A priority that matches no type leaves the list empty, so every
                // node below the root is listed for deletion.
                IServiceRequestTypeCollection obj = (IServiceRequestTypeCollection)NewComponent("Welririx.CRM.ServiceRequestTypeCollection", CurrentUser);
                DBOperativeCollection oOps = new DBOperativeCollection();
                oOps.Add(new IDOperativeByCommonID("CRM", "ServiceRequestType.Priority", ComparisonOperator.Equals, prioriy));
                r = obj.Load(oOps);
                CheckResult(r, "loading the request types.");
                ArrayList FilterIDs = new ArrayList();
                foreach (IServiceRequestType srt in obj)
                {
                    // PrimaryKey is added as returned. FilterNodes matches with ArrayList.IndexOf,
                    // which compares boxed values with Equals, so these keys must box to the same
                    // type as ProblemCodeKey to match.
                    FilterIDs.Add(srt.PrimaryKey);
                }

                // Recursively traverse the tree, deleting any end nodes that do not reach the child.

                ScriptTreeContent oContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                ArrayList RemoveNodes = new ArrayList();
                FilterNodes(oContent.RootNode, FilterIDs, ref RemoveNodes);
                RemoveNodes.Sort();
                for (int i = RemoveNodes.Count - 1; i >= 0; i--)
                {
                    ScriptTreeNode removeNode = (ScriptTreeNode)RemoveNodes[i];
                    r = Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName(CONTROL_TREE_PROBLEM), removeNode.NodeId));
                }

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Filters the nodes.
        /// 
        /// </summary>
        /// /// <param name="rootNode">The root node.</param>
        /// /// <param name="RequestTypeKeys">The request type keys.</param>
        /// /// <param name="RemoveNodes">The remove nodes.</param>
        /// <returns></returns>
        private void FilterNodes(ScriptTreeNode rootNode, ArrayList RequestTypeKeys, ref ArrayList RemoveNodes)
        {
            // For each child of rootNode, tests the child's whole subtree with
            // NodeHasChildProblemType and lists the child when nothing matches. It then recurses
            // into the child either way, so a listed node's descendants are tested too, and the
            // list can hold both a node and its children.
            bool bHasChildren;
            foreach (ScriptTreeNode oNode in rootNode.Children)
            {
                bHasChildren = false;
                NodeHasChildProblemType(oNode, RequestTypeKeys, ref bHasChildren);
                if (bHasChildren == false)
                    RemoveNodes.Add(oNode);
                FilterNodes(oNode, RequestTypeKeys, ref RemoveNodes);

            }
        }

        /// <summary>
        /// Nodes the has child problem type.
        /// 
        /// </summary>
        /// /// <param name="rootNode">The root node.</param>
        /// /// <param name="RequestTypeKeys">The request type keys.</param>
        /// /// <param name="Value">if set to <c>true</c> [value].</param>
        /// <returns></returns>
        private void NodeHasChildProblemType(ScriptTreeNode rootNode, ArrayList RequestTypeKeys, ref bool Value)
        {

            // Sets Value to true when rootNode's own key is in the list; otherwise searches the
            // children depth first. Value is only ever set to true, so callers must reset it
            // before each call, as FilterNodes does. The break stops at the first matching direct
            // child; a match found deeper down lets the loop go on through the remaining siblings.
            if (RequestTypeKeys.IndexOf(rootNode.ProblemCodeKey) == -1)
            {
                foreach (ScriptTreeNode oNode in rootNode.Children)
                {
                    if (RequestTypeKeys.IndexOf(oNode.ProblemCodeKey) != -1)
                    {
                        Value = true;
                        break;
                    }
                    NodeHasChildProblemType(oNode, RequestTypeKeys, ref Value);
                }
            }
            else
            {
                Value = true;
            }
        }

        /// <summary>
        /// Called when [service request type changed].
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnServiceRequestTypeChanged()
        {
            Result r = Result.Success;
            try
            {
                // Passing null makes the overload read the code from the problem code edit box.
                r = OnServiceRequestTypeChanged(null);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when [service request type changed].
        /// 
        /// </summary>
        /// /// <param name="ServiceRequestTypeCode">The service request type code.</param>
        /// <returns></returns>
        public Result OnServiceRequestTypeChanged(string ServiceRequestTypeCode)
        {
            Result r = Result.Success;
            try
            {
                string serviceRequestType;
                // A non-empty argument wins over the edit box; OnServiceRequestTypePopupClosed
                // passes the code it has just loaded.
                if (ServiceRequestTypeCode != null && ServiceRequestTypeCode != "")
                    serviceRequestType = ServiceRequestTypeCode;
                else
                    serviceRequestType = (string)GetControlValue(CONTROL_EDITBOX_PROBLEM_CODE);
                IServiceRequestType obj = (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);
                DBOperativeCollection oOps = new DBOperativeCollection();
                // Same equality lookup by code as OnProblemCodeFilter.
                oOps.Add(new IDOperativeByCommonID("CRM", "ServiceRequestType.RequestType", ComparisonOperator.Equals, serviceRequestType));
                r = obj.Load(oOps);
                CheckResult(r, "loading the request type.");

                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // Both the code and the key are copied onto the current node. The key is what
                // FilterNodes, SelectNode and ValidateEndNodes test.
                scriptTree.CurrentNode.ProblemCode = obj.RequestType;
                scriptTree.CurrentNode.ProblemCodeKey = (int)obj.PrimaryKey;
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On initially expanded changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnIsExpandedChanged()
        {
            Result r = Result.Success;
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // Stored only in state; the client tree is not changed.
                bool isExpanded = (bool)GetControlValue(CONTROL_CHECKBOX_ISINITIALLYEXPANDED);
                scriptTree.CurrentNode.IsInitiallyExpanded = isExpanded;
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);

            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On url type changed.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnUrlTypeChanged()
        {
            Result r = Result.Success;
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                string urlScriptType = (string)GetControlValue(CONTROL_DROPDOWNBOX_URLTYPE);
                // Enum.Parse throws ArgumentException when the dropdown value is not a member name
                // of ScriptURLType.
                scriptTree.CurrentNode.UrlType = (ScriptURLType)Enum.Parse(typeof(ScriptURLType), urlScriptType);
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On node selected.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnNodeSelected()
        {
            Result r = Result.Success;
            try
            {
                // SetLastEditedNodeValues has an empty body, so this only runs SelectNode with no
                // ID, which takes the node from the tree control's selection state.
                SetLastEditedNodeValues();
                SelectNode(null);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }

        /// <summary>
        /// Sets the last edited node values.
        /// 
        /// </summary>
        public void SetLastEditedNodeValues()
        {
        }

        /// <summary>
        /// Selects the node.
        /// 
        /// </summary>
        /// /// <param name="ActionNodeId">The action node id.</param>
        /// <returns></returns>
        public void SelectNode(string ActionNodeId)
        {
            // r is assigned only by the request type load below, which CheckResult checks.
            Result r = Result.Success;
            ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            TreeSelectionState oProbState;
            // With no ID given, the node is the action node of the tree control's selection state.
            if (ActionNodeId == null || ActionNodeId == "")
            {
                oProbState = (TreeSelectionState)GetControlValue(CONTROL_TREE_PROBLEM);
                ActionNodeId = oProbState.ActionNodeId;

            }
            // Focus and expand go to the client first. SetCurrentNode then makes this node the one
            // that all edit handlers change.
            Page.AddCommand(new CmdTreeSetFocusNode(GetDecoratedName(CONTROL_TREE_PROBLEM), ActionNodeId));
            Page.AddCommand(new CmdTreeExpandNode(GetDecoratedName(CONTROL_TREE_PROBLEM), ActionNodeId));
            scriptTree.SetCurrentNode(ActionNodeId);
            // The edit boxes are filled from the node; each SetControlValue throws if a control
            // rejects its value.
            SetControlValue(CONTROL_EDITBOX_NAME, scriptTree.CurrentNode.Name);
            SetControlValue(CONTROL_EDITBOX_ICON, scriptTree.CurrentNode.IconName);
            SetControlValue(CONTROL_EDITBOX_URL, scriptTree.CurrentNode.Url);
            SetControlValue(CONTROL_DROPDOWNBOX_URLTYPE, scriptTree.CurrentNode.UrlType.ToString());
            SetControlValue(CONTROL_CHECKBOX_ISINITIALLYEXPANDED, scriptTree.CurrentNode.IsInitiallyExpanded);
            // The create-access button's client ID is cached in state the first time the button is
            // found. While the button is not on the page, the ID stays null and its enabled state
            // is left alone.
            string clientId = GetStateValue(CONTROL_BUTTON_CREATE_ACCESS_ID) as string;
            if (clientId == null)
            {
                Button btnAccess = (Button)FindControl(CONTROL_BUTTON_CREATE_ACCESS_ID);
                if (btnAccess != null)
                {
                    clientId = btnAccess.ClientID;
                    SaveStateValue(CONTROL_BUTTON_CREATE_ACCESS_ID, clientId);
                }
            }

            // The root never carries an access entry: its box shows "N/A" and the create button is
            // disabled.
            if (ActionNodeId.Equals(scriptTree.RootNode.NodeId))
            {
                SetControlValue(CONTROL_EDITBOX_ACCESSKEY, "N/A");
                if (clientId != null)
                {
                    base.SetControlAttribute(clientId, "Enabled", "enabled", "false");
                }
            }
            else
            {
                SetControlValue(CONTROL_EDITBOX_ACCESSKEY, scriptTree.CurrentNode.AccessID.ToString());
                if (clientId != null)
                {
                    // The button is enabled only while the node has no access ID: an AccessID of 0
                    // sends "true", and any other ID sends "false".
                    base.SetControlAttribute(clientId, "Enabled", "enabled", (scriptTree.CurrentNode.AccessID == 0).ToString().ToLower());
                }
            }

            // update the Service Request.
            IServiceRequest serviceRequest = (IServiceRequest)CompList.GetByID(BOUND_SERVICE_REQUEST);
            // A node with a request type key loads that type into the bound service request, so
            // its fields show on the form. A key of 0 blanks the request type code and description
            // instead.
            if (scriptTree.CurrentNode.ProblemCodeKey != 0)
            {
                IServiceRequestType serviceRequestType = (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);
                serviceRequestType.PrimaryKey = scriptTree.CurrentNode.ProblemCodeKey;
                r = serviceRequestType.LoadByKey();
                CheckResult(r, "loading the Problem Type.");
                serviceRequest.RequestType = serviceRequestType;
            }
            else
            {
                serviceRequest.RequestType.RequestType = null;
                serviceRequest.RequestType.RequestDescription = null;
            }

            // Saved because SetCurrentNode changed the model.
            SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
        }

        /// <summary>
        /// Collects the positive AccessID of every end node below rootNode by depth-first
        /// recursion. Non-end nodes are only descended into, and their own AccessID is not
        /// collected. For example, a branch whose end nodes carry IDs 31, 0 and 44 adds 31 and 44.
        /// </summary>
        private void ExtractAccessIDsFromTree(ScriptTreeNode rootNode, List<int> accessIDList)
        {
            foreach (ScriptTreeNode node in rootNode.Children)
            {
                if (node.IsEndNode)
                {
                    if (node.AccessID > 0)
                    {
                        accessIDList.Add(node.AccessID);
                    }
                }
                else
                {
                    ExtractAccessIDsFromTree(node, accessIDList);
                }
            }
        }

        /// <summary>
        /// Called when [remove script node].
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnRemoveScriptNode(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                // args[0] is the ID of the node whose context menu was used.
                string nodeId = (string)args[0];
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                ScriptTreeNode oNode = scriptTree.GetNode(nodeId);
                // The root has no parent and is never removed; the call then does nothing and
                // returns success.
                if (oNode.ParentNode != null)
                {
                    // The client tree changes at once, while access items and script page files
                    // are only queued; OnSave deletes them.
                    Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName(CONTROL_TREE_PROBLEM), (string)args[0]));

                    // Remove node from the indexed node table
                    scriptTree.IndexedNodeTable.Remove(oNode.NodeId);

                    //Save the access ID to removal the access ID from the databse only if the save button is pressed
                    List<int> accessIDCollection = GetStateValue(STATE_VARIABLE_TO_BE_REMOVED_ACCESSID_LIST) as List<int>;

                    // The removal list is created on first use and grows across removals until
                    // OnSave reads it.
                    if (accessIDCollection == null)
                        accessIDCollection = new List<int>();

                    // Remove node from end node collection in content
                    if (oNode.IsEndNode)
                    {
                        // An end node contributes its own ID when positive and leaves EndNodes; a
                        // branch contributes the IDs of all end nodes below it.
                        if (oNode.AccessID > 0)
                            accessIDCollection.Add(oNode.AccessID);
                        scriptTree.EndNodes.Remove(oNode);                        
                    }
                    else
                    {
                        ExtractAccessIDsFromTree(oNode, accessIDCollection);
                    }

                    SaveStateValue(STATE_VARIABLE_TO_BE_REMOVED_ACCESSID_LIST, accessIDCollection);

                    //Since removal of a node is by selection, the selected node is always not an end node.
                    //Hence no else needed for above method.
                    if (oNode.ParentNode.Children.Count <= 1)
                    {
                        // If this was the parent's only child, the parent becomes an end node. For
                        // example, removing X from a parent whose children are [X] turns the
                        // parent into an end node. ValidateEndNodes reports it unless it already
                        // has a request type.
                        scriptTree.EndNodes.Add(oNode.ParentNode);
                        ((ScriptTreeNode)oNode.ParentNode).IsEndNode = true;                       
                    }
                    // remove node from its parent's children collection
                    oNode.ParentNode.Children.Remove(oNode);

                    //Add scriptpage path to the haschtable to be removed when save is clicked
                    if(oNode != null)
                    {
                        // Pending script page deletions map the physical file path to the page
                        // URL; only the removed node's own page is queued.
                        Hashtable indexer = (Hashtable)GetStateValue(STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST); 
                        if (indexer == null)
                        {
                            indexer = new Hashtable();
                        }
                        string url;
                        // The URL is the URL base saved at load, then
                        // /CRM/CallCentreApplet/Scripts/ScriptPage_, the node ID and .htm; a node
                        // ID N12 gives ScriptPage_N12.htm.
                        url = (string)GetStateValue(STATE_VARIABLE_URL_BASE) + "/CRM/CallCentreApplet/Scripts/ScriptPage_" + oNode.NodeId + ".htm";
                        // Hashtable.Add throws ArgumentException when the same path is queued
                        // twice, and the catch turns that into an error Result.
                        indexer.Add(DEFAULT_SCRIPTPAGES_PATH + "\\ScriptPage_" + oNode.NodeId + ".htm", url);
                        SaveStateValue(STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST, indexer);
                    }
                    
                    SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when [add script node].
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnAddScriptNode(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // args[0] is the ID of the node that becomes the parent.
                ScriptTreeNode oNode = scriptTree.GetNode((string)args[0]);

                // The new child is named "Blank", takes the parent's icon, has key 0 and an empty
                // code, and sits one level deeper than the parent.
                ScriptTreeNode newChild = new ScriptTreeNode(scriptTree, "Blank", ScriptURLType.URL, "", oNode.IconName, "", 0, false, scriptTree.ContextMenu, oNode.NodeDepth + 1, oNode);
                // Marked as having no children, so the tree does not ask for any when the node is
                // expanded.
                newChild.MightHaveChildren = false;

                newChild.IconUrl = oNode.IconUrl;
                
                string url;
                // Each new node gets a script page URL built from its node ID. This matches the
                // file name UpdateScriptPage creates and OnRemoveScriptNode queues for deletion.
                url = (string)GetStateValue(STATE_VARIABLE_URL_BASE) + "/CRM/CallCentreApplet/Scripts/ScriptPage_" + newChild.NodeId + ".htm";
                newChild.Url = url;
                SetControlValue(CONTROL_EDITBOX_URL, url);

                // The client tree gets the node before the server model is updated.
                Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(CONTROL_TREE_PROBLEM), oNode.NodeId, newChild, true));
                oNode.Children.Add(newChild); // add new node to corresponding parent's children collection
                // Parents holds the full ancestor chain: the child copies the parent's chain and
                // then adds the parent. ExpandToNode walks this chain to open every level.
                foreach(ScriptTreeNode parentNode in oNode.Parents)
                {
                    newChild.Parents.Add(parentNode); // add all parents from old node including new nodes parent to new node
                }
                newChild.Parents.Add(oNode); // add new node parent as new node parent too
                // Update Collection
                if (oNode.IsEndNode)
                {
                    scriptTree.EndNodes.Remove(oNode);
                    oNode.IsEndNode = false;
                }
                scriptTree.EndNodes.Add(newChild);
                // Indexing lets GetNode find the child by ID in later events.
                scriptTree.IndexNode(newChild);
                SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
                // "[base]" is the placeholder that UpdateScriptPage replaces with the node's name
                // in the copied template. A file error is added to r after the tree has already
                // been saved to state.
                r += UpdateScriptPage(newChild, "[base]");
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// On save.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnSave()
        {
            Result r = Result.Success;
            // A random suffix names the transaction, for example "OnSave.1234567"; the same name
            // goes to BeginTransaction, Rollback and Commit.
            string transactionName = "OnSave." + new Random().Next(0, int.MaxValue).ToString();

            //This boolean is used to indicate whether or not we can save the access control data to the system.
            bool ableToCommit = false;

            //Make a collection of all the scriptnode elements which will be inserted below.
            ArrayList scriptNodeCollection = new ArrayList();

            //Lets call the Access Database to save the access items in the config file with the new data.
            IEditableElement oScriptNodesParentElement = null;

            // The config is used through IEditableConfig for saving and cast to CallCentreConfig
            // for its properties. With no config in state, the method returns success and saves
            // nothing.
            IEditableConfig editableConfig = (IEditableConfig)GetStateValue(STATE_VARIABLE_CONFIG);

            // Exit if we don't have a config to use.
            if (editableConfig == null)
            {
                return r;
            }

            try
            {
                // check the tree for invalid end nodes before any access item is deleted
                ScriptTreeContent oContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                ValidateEndNodes(oContent);

                #region Access and Script Save

                // One access item object serves every key and is cleared after each.
                IAccessItem accessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
                //If there were ids removed from the tree earlier then remove all the items from the database.
                //Here if the remove seem to fail because of an id not being found in the database then no exceptions
                //are raised since the CallCentre Admin will realize that the access item is not in the database anymore.
                List<int> accessIDCollection = GetStateValue(STATE_VARIABLE_TO_BE_REMOVED_ACCESSID_LIST) as List<int>;
                // A transaction is opened only when removed nodes have queued access IDs.
                if (accessIDCollection != null && accessIDCollection.Count > 0)
                {
                    r = CurrentUser.GetProvider().BeginTransaction(transactionName);
                    if (r.IsSuccess)
                    {
                        try
                        {
                            foreach (int accessKey in accessIDCollection)
                            {
                                accessItem.AccessId = accessKey;
                                // A key whose item no longer loads is skipped rather than treated
                                // as an error, for example one already deleted by an earlier save.
                                Result loadAccessRes = accessItem.Load();

                                //We care only if the result is success and no data is not found.
                                //We don't want the code to break when data is not found, we know it cannot
                                //be de removed since data is not found in the database.
                                //This code is written for cases where the same config call centre admin
                                //is opened by two users and one user tries to re-save after the other user. 
                                //Thenthe save SP will fail since the AccessItem data has already been removed.
                                if (loadAccessRes.IsSuccess && (loadAccessRes != Result.NoDataFound))
                                {
                                    r = accessItem.Delete();
                                }

                                accessItem.Clear();

                                // CheckResult checks r, which holds the latest delete result, or
                                // the earlier success when a key was skipped. A failed delete
                                // throws, rolls back the transaction and rethrows to the outer
                                // catch, so nothing below runs and the error is returned.
                                CheckResult(r);
                            }

                            // ableToCommit is set only when every delete passed. After a failed
                            // BeginTransaction it stays false and r stays failed; the config is
                            // still saved below, but IsClean is not set.
                            if (r.IsSuccess)
                            {
                                ableToCommit = true;
                            }

                        }
                        catch
                        {
                            try
                            {
                                // Exception caught, something has gone wrong, rollback
                                CurrentUser.GetProvider().Rollback(transactionName);
                            }
                            catch { /* eat rollback errors */ }
                            throw;
                        }
                    }

                }
                if (ableToCommit)
                {
                    // The commit result replaces r. Nothing later reassigns r, so this result
                    // decides whether IsClean is set.
                    r = CurrentUser.GetProvider().Commit(transactionName);
                }
                #endregion

                #region Get the scriptTree

                XmlDocument tmpDoc = new XmlDocument();
                // The tree is serialized to XML, and AssignScriptNodes turns that XML into the new
                // SCRIPTNODES content.
                tmpDoc.LoadXml(oContent.ToXmlString());
                // Pulls the open tab's control values into the config in state before the
                // configuration is saved.
                SetLastEditedValues();

                #endregion

                #region  Removing all the previously saved scriptnodes and assigning the current scriptnodes to the config file.
                // Existing script node elements are collected first and removed afterwards,
                // because removing them while enumerating the same Children collection would
                // change it in the middle of the loop.
                foreach (IEditableElement editableElement in editableConfig.RootElement.Children)
                {
                    if (editableElement.TagName == "SCRIPTNODES")
                    {
                        oScriptNodesParentElement = editableElement;
                        foreach (IEditableElement scriptNodeElement in editableElement.Children)
                        {
                            scriptNodeCollection.Add(scriptNodeElement);
                        }
                    }
                }
                // Without a SCRIPTNODES element nothing is removed; AssignScriptNodes still
                // receives the new tree.
                if (oScriptNodesParentElement != null)
                {
                    foreach (IEditableElement scriptNodeElement in scriptNodeCollection)
                    {
                        oScriptNodesParentElement.RemoveChild(scriptNodeElement);
                    }
                }

                ((CallCentreConfig)editableConfig).AssignScriptNodes(tmpDoc);

                //Put the fields from the screen into our local config variable.
                ((CallCentreConfig)editableConfig).ScriptPathPhysicalPath = (string)GetControlValue(CONTROL_PHYSICAL_PATH);
                ((CallCentreConfig)editableConfig).ScriptPathUrlPath = (string)GetControlValue(CONTROL_URL_PATH);

                // Takes a snapshot of the UI, formula and search properties of the config in state
                // and assigns them again. SaveAndCombineChanges then writes the config out with
                // the given comment.
                SaveByDefaultToConfig();

                // Save the new config.
                editableConfig.SaveAndCombineChanges(String.Format("Saved from CRM > Call Centre Admin"));
                #endregion

                #region Delete script pages

                // Files are deleted only after the configuration save has gone through. If that
                // save throws, the queue stays in state for the next attempt.
                Hashtable indexer = (Hashtable)GetStateValue(STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST); 
                if (indexer == null)
                {
                    indexer = new Hashtable();
                }
                foreach (DictionaryEntry de in indexer)
                {
                    // File.Delete does nothing for a missing file, but throws for a locked or
                    // protected one; the error is then returned with the queue still filled.
                    File.Delete((string)de.Key);
                }
                // Cleared and stored so the same files are not processed again.
                indexer.Clear();
                SaveStateValue(STATE_VARIABLE_TO_BE_REMOVED_SCRIPTPAGES_LIST, indexer); 
                #endregion

                if (r.IsSuccess)
                {
                    // IsClean is set only while r is still a success.
                    IsClean = true;
                }
                return r;
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
        }

        /// <summary>
        /// On browse file system.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnBrowseFileSystem()
        {
            // Passes the dialog title, the mode and both script paths from the config, in that
            // order.
            CallCentreConfig config = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

            Result r = base.CallChildApplet("Welririx.CRM.CallCentre.FileSystemBrowserApplet", this.OnBrowseFileSystemReturn,
            new object[] { "Browse Script Page URL", "BrowseURL", config.ScriptPathPhysicalPath, config.ScriptPathUrlPath });
            return r;
        }

        /// <summary>
        /// On browse file system return.
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnBrowseFileSystemReturn(params object[] args)
        {
            if (args.Length > 1)
            {
                // The chosen URL becomes the current node's URL and fills the edit box.
                string urlReturned = args[1].ToString();
                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                scriptTree.CurrentNode.Url = urlReturned;
                SetControlValue(CONTROL_EDITBOX_URL, urlReturned);
            }

            return Result.Success;
        }

        /// <summary>
        /// On browse icon.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnBrowseIcon()
        {
            // The icon browser opens on the CRM call centre images folder under the application
            // path.
            Result r = base.CallChildApplet("Welririx.CRM.CallCentre.FileSystemBrowserApplet", this.OnBrowseIconReturn,
            new object[] { ServerApplication.Path + "Client\\images\\CRM\\CallCentre" });
            return r;
        }

        /// <summary>
        /// On browse icon return.
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnBrowseIconReturn(params object[] args)
        {
            Result r = Result.Success;
            if (args.Length > 1)
            {
                // Set the field to the selected File name.
                string urlReturned = args[1].ToString();
                // The file name is everything after the last separator, and the icon name is
                // everything before its first dot: "...\CallCentre\phone.gif" gives "phone.gif"
                // and "phone". The returned name must contain a dot; otherwise Substring gets a
                // length of -1 and throws.
                string fileName = urlReturned.Substring(urlReturned.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                string iconName = fileName.Substring(0, fileName.IndexOf('.'));
                SetControlValue(CONTROL_EDITBOX_ICON, iconName);

                ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                if (scriptTree != null)
                {
                    // The tree icon and IconUrl use the "CRM/CallCentre/" prefix with the full
                    // file name, while IconName keeps only the stem.
                    r += Page.AddCommand(new CmdSetTreeNodeIcon(GetDecoratedName(CONTROL_TREE_PROBLEM), scriptTree.CurrentNode.NodeId, "CRM/CallCentre/" + fileName));
                    scriptTree.CurrentNode.IconName = iconName;
                    scriptTree.CurrentNode.IconUrl = "CRM/CallCentre/" + fileName;
                    SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
                }
            }
            return r;
        }

        /// <summary>
        /// On browse home page URL.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnBrowseHomePageUrl()
        {
            // Opens on the script pages folder under the application path, the same folder
            // DEFAULT_SCRIPTPAGES_PATH names.
            Result r = base.CallChildApplet("Welririx.CRM.CallCentre.FileSystemBrowserApplet", this.OnBrowseHomePageUrlReturn,
        new object[] { ServerApplication.Path + "CRM\\CallCentreApplet\\Scripts" });
            return r;
        }

        /// <summary>
        /// On browse home page URL return.
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnBrowseHomePageUrlReturn(params object[] args)
        {
            Result r = Result.Success;

            if (args.Length > 1)
            {
                // Set the field to the selected File name.
                string urlReturned = args[1].ToString();

                System.Web.UI.Page page = (System.Web.UI.Page)Page;
                // The base is always http, followed by the request host and the application path;
                // Url.Host carries no port.
                string url = "http://" + page.Request.Url.Host + page.Request.ApplicationPath.ToString();
                // The physical scripts folder prefix is swapped for the base plus
                // "/CRM/CallCentreApplet/Scripts", and backslashes then become slashes. A file
                // home.htm in that folder comes out as the base followed by
                // /CRM/CallCentreApplet/Scripts/home.htm. A path outside that folder keeps its
                // physical form apart from the slashes.
                string newUrl = urlReturned.Replace(ServerApplication.Path + "CRM\\CallCentreApplet\\Scripts", url + "/CRM/CallCentreApplet/Scripts");
                newUrl = newUrl.Replace("\\", "/");
                SetControlValue(CONTROL_EDITBOX_HOMEPAGEURL, newUrl);

                CallCentreConfig config = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // The config is updated here directly, so the value is kept even if the UI tab is
                // never left through a Select handler.
                config.HomePageUrl = newUrl;
                SaveStateValue(STATE_VARIABLE_CONFIG, config);
            }
            return r;
        }

        /// <summary>
        /// Validates the end nodes.
        /// 
        /// </summary>
        /// /// <param name="oContent">The o content.</param>
        /// <returns></returns>
        private void ValidateEndNodes(ScriptTreeContent oContent)
        {
            // First pass: a node that is not an end node but still has a request type key raises a
            // warning naming its path joined with " -> ", for example "Root -> Water -> Leaks".
            string nodePath;
            foreach (ScriptTreeNode oEndNode in oContent.IndexedNodeTable.Values)
            {
                if (oEndNode.IsEndNode == false)
                {
                    if (oEndNode.ProblemCodeKey != 0)
                    {
                        nodePath = ScriptTreeContent.GetFullNodePath(oEndNode, " -> ");
                        throw new WelririxException(new Result(0, ResultSeverity.Warning, "The node " + '"' + nodePath + '"' + " has a Request Type but is not an end node. Remove the Request Type on this node."));
                    }
                }
            }

            // Second pass: every end node must have a request type. Both passes throw on the first
            // offending node, so only one problem is reported at a time.
            foreach (ScriptTreeNode oEndNode in oContent.EndNodes)
            {
                if (oEndNode.ProblemCodeKey == 0)
                {
                    nodePath = ScriptTreeContent.GetFullNodePath(oEndNode, " -> ");
                    throw new WelririxException(new Result(0, ResultSeverity.Warning, "The node " + '"' + nodePath + '"' + " does not have a Request Type."));
                }
            }
        }

        /// <summary>
        /// Called when [always editable control deleted].
        /// 
        /// </summary>
        /// /// <param name="args">The args.</param>
        /// <returns></returns>
        public Result OnAlwaysEditableControlDeleted(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                // DeletedKeys holds the IDs removed from the grid on the client, and each one is
                // removed from the comma list in the config.
                GridState alwaysEditableControlState = (GridState)GetControlValue(CONTROL_GRID_ALWAYSEDITABLECONTROLS);
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;
                //each removed method delete that from the config
                foreach (string strControlID in alwaysEditableControlState.DeletedKeys)
                {
                    callcenterConfig.AlwaysEditableControls_Remove(strControlID);
                }
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when [always editable control add].
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnAlwaysEditableControlAdd()
        {
            Result r = Result.Success;
            try
            {
                GridState alwaysEditableControlState = (GridState)GetControlValue(CONTROL_GRID_ALWAYSEDITABLECONTROLS);
                // Only the first added row is used; its first cell is the typed control ID.
                string cntrlID = alwaysEditableControlState.AddedRows[0].Cells[0].Value.ToString();
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;
                DataTable dtAlwaysEditableControls = new DataTable();
                dtAlwaysEditableControls.Columns.Add("ControlID");

                // A null list counts as empty; splitting the empty string gives one blank piece,
                // which is skipped.
                string[] alwaysEditableControls = callcenterConfig.AlwaysEditableControls != null ? 
                    callcenterConfig.AlwaysEditableControls.Split(',') : string.Empty.Split(',');
                foreach (string strControlID in alwaysEditableControls)
                {
                    if (strControlID.Trim() != "")
                    {
                        dtAlwaysEditableControls.Rows.Add(new object[] { strControlID });
                    }
                }
                // The grid data is rebuilt from the stored list plus the new ID: stored "txtA"
                // plus "txtB" gives rows txtA and txtB.
                dtAlwaysEditableControls.Rows.Add(new object[] { cntrlID });
                // AddData gets the full list; CheckResult throws on failure before the config is
                // changed.
                r = alwaysEditableControlState.AddData(dtAlwaysEditableControls, false);
                CheckResult(r);
                //Add new event to Always editable contorlls
                callcenterConfig.AlwaysEditableControls_Add(cntrlID);
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when [always disabled control add].
        /// </summary>
        /// <returns></returns>
        public Result OnAlwaysDisabledControlAdd()
        {
            Result r = Result.Success;
            try
            {
                GridState alwaysDisabledControlState = (GridState)GetControlValue(CONTROL_GRID_ALWAYSDISABLEDCONTROLS);
                // Same flow as the editable list: the first cell of the first added row is the new
                // ID.
                string cntrlID = alwaysDisabledControlState.AddedRows[0].Cells[0].Value.ToString();
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;
                DataTable dtAlwaysDisabledControls = new DataTable();
                dtAlwaysDisabledControls.Columns.Add("gcAlwaysDisabledControlID");

                // A null disabled list is treated as empty, as in the editable case.
                string[] alwaysDisabledControls = callcenterConfig.AlwaysDisabledControls != null ? 
                    callcenterConfig.AlwaysDisabledControls.Split(',') : string.Empty.Split(',');
                foreach (string strControlID in alwaysDisabledControls)
                {
                    if (strControlID.Trim() != "")
                    {
                        dtAlwaysDisabledControls.Rows.Add(new object[] { strControlID });
                    }
                }
                dtAlwaysDisabledControls.Rows.Add(new object[] { cntrlID });
                // The config gains the ID only after the grid accepted the rebuilt table.
                r = alwaysDisabledControlState.AddData(dtAlwaysDisabledControls, false);
                CheckResult(r);
                callcenterConfig.AlwaysDisabledControls_Add(cntrlID);
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;

        }

        /// <summary>
        /// Called when [always disabled control deleted].
        /// </summary>
        /// <returns></returns>
        public Result OnAlwaysDisabledControlDeleted(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                // Same as the editable grid: each key deleted on the client is removed from the
                // disabled list.
                GridState alwaysDisabledControlState = (GridState)GetControlValue(CONTROL_GRID_ALWAYSDISABLEDCONTROLS);
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;
                //each removed method delete that from the config
                foreach (string strControlID in alwaysDisabledControlState.DeletedKeys)
                {
                    callcenterConfig.AlwaysDisabledControls_Remove(strControlID);
                }
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }


        /// <summary>
        /// Called when the request type lookup for the excluded request types closes.
        /// </summary>
        /// /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result OnExcludedRequestTypeAddClosed(params object[] keys)
        {
            // iKey is reused for each stored key while the grid data is rebuilt.
            Result r = Result.Success;
            int iKey = -1;
            try
            {
                // Get a local copy
                GridState grid_ExcludedRequestTypes = (GridState)GetControlValue(CONTROL_GRID_EXCLUDE_REQUEST_TYPES);
                // Nothing happens when the grid state or the config is missing.
                if (grid_ExcludedRequestTypes == null)
                    return r;
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;

                if (keys != null && keys.Length > 0)
                {
                    // keys[0] is the request type code chosen in the lookup.
                    string requestTypeCode = keys[0].ToString().Trim();
                    IServiceRequest request = (IServiceRequest)CompList.GetByID(BOUND_SERVICE_REQUEST);
                    if (request != null)
                    {
                        // The code is loaded into the request type object of the bound service
                        // request, the same object SelectNode fills for the current node.
                        request.RequestType.RequestType = requestTypeCode;
                        r = request.RequestType.LoadByID();
                        CheckResult(r);
                        // The stored list is split now; the duplicate check and the grid rebuild use it.
                        string[] ExcludedRequestTypes = callcenterConfig.JobsListExcludedRequestTypes != null ? 
                            callcenterConfig.JobsListExcludedRequestTypes.Split(',') : string.Empty.Split(',');
                        // An unknown code puts the localized "errNoDataFound" message, with the
                        // code filled in, on the grid's validation target, and returns without
                        // changing anything.
                        if (r.IsNoDataFound)
                        {
                            // Set validation marker for invalid request type
                            Page.AddCommand(new CmdSetValidationMsg(gridExcludedRequestTypes, LoadLocalString("errNoDataFound", new string[] { requestTypeCode })));
                            return r;
                        }
                        if (callcenterConfig.JobsListExcludedRequestTypes != null)
                        {
                            // A key already among the stored keys shows the localized
                            // "errAlreadyExists" message and stops.
                            if (Array.IndexOf(ExcludedRequestTypes, request.RequestType.RequestTypeKey.ToString()) >= 0)
                            {
                                // Set validation marker for duplicates
                                Page.AddCommand(new CmdSetValidationMsg(gridExcludedRequestTypes, LoadLocalString("errAlreadyExists", new string[] { requestTypeCode })));
                                return r;
                            }
                        }
                        // The grid data is rebuilt: every stored key is loaded again to get its
                        // code, then the new type is appended last.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("RequestTypeKey");
                        dt.Columns.Add("RequestTypeCode");
                        foreach (string strRequestTypeKey in ExcludedRequestTypes)
                        {

                            if (strRequestTypeKey.Trim() != "")
                            {
                                iKey = Convert.ToInt32(strRequestTypeKey);
                                IServiceRequestType serviceRequestType = (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);
                                serviceRequestType.PrimaryKey = iKey;
                                r = serviceRequestType.LoadByKey();
                                // A stored key that fails to load is left out of the grid but
                                // stays in the config list.
                                if (r.IsSuccess && !r.IsNoDataFound)
                                    dt.Rows.Add(new object[] { iKey, serviceRequestType.RequestType });
                            }

                        }
                        dt.Rows.Add(new object[] { request.RequestType.RequestTypeKey, request.RequestType.RequestType });
                        r = grid_ExcludedRequestTypes.AddData(dt, false);
                        CheckResult(r);
                        // The key joins the config list only after the grid accepted the new data.
                        callcenterConfig.JobsListExcludedRequestTypes_Add(request.RequestType.RequestTypeKey);
                        SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                    }
                    else
                        r = HandleSessionExpiration();

                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Opens the request type lookup to add an excluded request type.
        /// </summary>
        /// <returns></returns>
        public Result OnExcludedRequestTypeAdd()
        {
            Result r = Result.Success;
            try
            {
                // No initial request type is passed to the lookup.
                string key = "";
                // The lookup opens with no starting code.
                r = base.CallChildApplet("Welririx.CRM.RequestTypeLookupApplet", this.OnExcludedRequestTypeAddClosed, new object[] { key });
                CheckResult(r);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when excluded request types are deleted from the grid.
        /// </summary>
        /// <returns></returns>
        public Result OnExcludedRequestTypeDeleted(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                // Each deleted grid key is the text of the grid's (untyped) key column, parsed to int.
                GridState exluded_RequestTypes_GcState = (GridState)GetControlValue(CONTROL_GRID_EXCLUDE_REQUEST_TYPES);
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // Exit if we don't have a config to use.
                if (callcenterConfig == null)
                    return r;
                //each removed request type should be removed from the config
                foreach (string strRequestTypeKey in exluded_RequestTypes_GcState.DeletedKeys)
                {
                    callcenterConfig.JobsListExcludedRequestTypes_Remove(int.Parse(strRequestTypeKey));
                }
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        #region Create Access ID

        /// <summary>
        /// Asks for confirmation before creating the access ID and saving.
        /// </summary>
        /// <returns></returns>
        public Result OnCreateAccessID()
        {
            Result r = Result.Success;
            // Asks a yes/no question with the localized "ForcedSaveConfirmation" text; the reply
            // goes to CreateAccessIDandSave.
            r = OpenMessageBox(Welririx.Core.ServerApplication.Strings.LoadLocalString("ForcedSaveConfirmation", this),
                CmdShowMessageBox.MessageBoxType.YesNo, CreateAccessIDandSave, new CmdShowMessageBox.MessageBoxButton[] { (CmdShowMessageBox.MessageBoxButton)19 });
            CheckResult(r);
            return r;
        }

        /// <summary>
        /// Answers the forced save confirmation: on Yes, gives the current node an access item and saves.
        /// </summary>
        /// <param name="args">The button pressed.</param>
        /// <returns></returns>
        public Result CreateAccessIDandSave(params object[] args)
        {
            Result r = Result.Success;
            try
            {
                if (args.Length > 0 && (CmdShowMessageBox.MessageBoxButton)args[0] == CmdShowMessageBox.MessageBoxButton.Yes)
                {
                    ScriptTreeContent scriptTree = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                    IAccessItem accessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
                    accessItem.AccessName = "Call Centre Script: " + ScriptTreeContent.GetFullNodePath(scriptTree.CurrentNode, " -> ");
                    r = accessItem.Add();
                    CheckResult(r, "creating the access item.");

                    scriptTree.CurrentNode.AccessID = accessItem.AccessId;
                    SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);
                    SetControlValue(CONTROL_EDITBOX_ACCESSKEY, accessItem.AccessId.ToString());

                    r = OnSave();
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Called when the case management formula select button is pressed
        /// </summary>
        /// <returns></returns>
        public Result OnCaseManagementFormulaSelect()
        {
            Result r = Result.Success;
            try
            {
                // Uses the same "CallCentreSearch" signature as the history formula, so both
                // pickers list handlers of one event. DetermineEmptyFormulas pairs both formulas
                // with that event too.
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreSearch", "Case Managed Properties Formula", this.CaseManagementFormulaPopupClosed);
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Case management formula popup closed.
        /// 
        /// </summary>
        /// /// <param name="val">The value.</param>
        /// <returns></returns>
        public Result CaseManagementFormulaPopupClosed(params object[] val)
        {
            Result r = Result.Success;
            try
            {
                // get the config from state
                CallCentreConfig callcenterConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                // if config is not null save other wise just return
                if (callcenterConfig == null)
                    //do nothing
                    return r;
                if (val.Length > 0)
                {
                    //save the selection to state
                    SavePopupSelectionToState((GridState)val[0]);
                    // set the selected key on the config
                    int iKey = GetStateValue("SelectedFormulaKeyStateID") != null ? (int)GetStateValue("SelectedFormulaKeyStateID") : 0;
                    // Stored even when 0, like the history handler.
                    callcenterConfig.CaseManagementEventHandlerKey = iKey;
                    //set the display name on the control
                    string sName = GetStateValue("SelectedFormulaNameStateID") != null ? (string)GetStateValue("SelectedFormulaNameStateID") : "";
                    SetControlValue(CONTROL_EDITBOX_CASE_FORMULA, sName);
                    //save the config to state
                    SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Creates the view access item for a detail page.
        /// </summary>
        /// <param name="oDetailPage"></param>
        private void CreateDetailPageAccessID(IDetailPage oDetailPage)
        {
            // Walks the access group hierarchy one level at a time by name: "CRM", then "Customer
            // Service" under it, then "Service Requests", then "Detail Pages". Each load reuses
            // the same object and filters on the name and on the key of the level above, so the
            // order of the four loads matters.
            Result r = Result.Success;

            IAccessGroup accessGroup = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup");
            DBOperativeCollection oOpsLevel = new DBOperativeCollection();
            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupName", ComparisonOperator.Equals, "CRM"));
            r = accessGroup.Load(oOpsLevel);
            CheckResult(r);
            // The operatives are cleared before each level so that the previous name does not stay
            // in the filter.
            oOpsLevel.Clear();

            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupName", ComparisonOperator.Equals, "Customer Service"));
            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupParent", ComparisonOperator.Equals, accessGroup.AccessGroupKey));
            r = accessGroup.Load(oOpsLevel);
            CheckResult(r);
            oOpsLevel.Clear();

            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupName", ComparisonOperator.Equals, "Service Requests"));
            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupParent", ComparisonOperator.Equals, accessGroup.AccessGroupKey));
            r = accessGroup.Load(oOpsLevel);
            CheckResult(r);
            oOpsLevel.Clear();

            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupName", ComparisonOperator.Equals, "Detail Pages"));
            oOpsLevel.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupParent", ComparisonOperator.Equals, accessGroup.AccessGroupKey));
            r = accessGroup.Load(oOpsLevel);
            CheckResult(r);

            // A new access item named after the detail page's class is added to the "Detail Pages"
            // group and then set as the page's view access entry.
            IAccessItem oAccessItem_View = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
            oAccessItem_View.AccessGroup = accessGroup;
            oAccessItem_View.AccessName = oDetailPage.ClassName;
            r = oAccessItem_View.Add();
            CheckResult(r);

            oDetailPage.AccessIDView = oAccessItem_View;
            r = oDetailPage.Update();
            // On failure CheckResult raises the error with this message placed before the Result's
            // description.
            CheckResult(r, "Error setting view access id on detail page.");
        }

        /// <summary>
        /// Sets the script page url from the uploaded file name.
        /// </summary>
        /// <returns></returns>
        public Result SelectUrl()
        {

            Result r = Result.Success;
            // The uploaded path is cut after its last backslash, so "C:\scripts\page1.htm" gives
            // "page1.htm". A name with no backslash is kept whole, because LastIndexOf returns -1.
            string strFilePath = (string)GetControlValue("FileUpload1");
            string strFilename = strFilePath.Substring(strFilePath.LastIndexOf("\\") + 1, strFilePath.Length - strFilePath.LastIndexOf("\\") - 1);
            // The upload control's full name is found by its suffix among the posted control
            // values, and the bare file name is written back to it.
            SetControlValue(GetControlName("FileUpload1"), strFilename);
            // The URL edit box gets a fixed script server prefix followed by the file name.
            SetControlValue(CONTROL_EDITBOX_URL, "http://scriptserver.example/WelririxScript/" +
                           strFilename);
            return r;

        }

        /// <summary>
        /// Gets the full control name that ends with the given name.
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        private string GetControlName(string sName)
        {
            // Returns the first posted control name that ends with sName, or "" when none does.
            // When several names share the ending, the enumeration order decides which one is
            // returned.
            string sdata = "";
            IDictionaryEnumerator de = this.VContext.ControlValues.GetEnumerator();
            if (de != null)
            {
                while (de.MoveNext())
                {
                    if (de.Key.ToString().EndsWith(sName))
                    {
                        sdata = de.Key.ToString();
                        break;
                    }
                }
            }
            return sdata;
        }

        #endregion
        #endregion

        #region Functions
        /// <summary>
        /// Gets the name of the event handler by key.
        /// 
        /// </summary>
        /// /// <param name="EventKey">The event key.</param>
        /// <returns></returns>
        private string GetEventHandlerNameByKey(int EventKey)
        {
            // Loads the event handler with this key and returns its display name; CheckResult
            // throws when the load fails.
            Result r;
            IEventHandler EventHandler = (IEventHandler)NewComponent("Welririx.Core.EventHandler");
            EventHandler.PrimaryKey = EventKey;
            r = EventHandler.LoadByKey();
            CheckResult(r);
            return EventHandler.HandlerDisplayName;
        }

        /// <summary>
        /// Update the contents of the script page if the name of the node has changed.
        /// 
        /// </summary>
        /// /// <param name="scriptNode">The script node.</param>
        /// /// <param name="scriptNodeOldName">Old name of the script node.</param>
        /// <returns></returns>
        private Result UpdateScriptPage(ScriptTreeNode scriptNode, string scriptNodeOldName)
        {
            Result r = Result.Success;

            // The page path depends only on the node ID under DEFAULT_SCRIPTPAGES_PATH, so
            // renaming a node does not move its file.
            string url = DEFAULT_SCRIPTPAGES_PATH + "\\ScriptPage_" + scriptNode.NodeId + ".htm";

            StringBuilder updatedFile = new StringBuilder();
            string newLine = "";
            string[] existingFile;
            try
            {
                // If the script page doesn't exist, create a new one with the new name.
                if (File.Exists(url))
                    existingFile = File.ReadAllLines(url);
                else
                {
                    // A missing page is first created by copying ScriptPage_Template.htm to this
                    // path, so the template must exist; File.Copy throws when it does not.
                    File.Copy(DEFAULT_SCRIPTPAGES_PATH + "\\ScriptPage_Template.htm", url);
                    existingFile = File.ReadAllLines(url);
                }
                foreach (string line in existingFile)
                {
                    // Every line that contains the old name has all its occurrences replaced with
                    // the current name; an old name of "[base]" fills in a fresh template. An
                    // empty old name makes String.Replace throw ArgumentException, which comes
                    // back as an error Result.
                    if (line.Contains(scriptNodeOldName))
                    {
                        newLine = line.Replace(scriptNodeOldName, scriptNode.Name);
                        updatedFile.Append(newLine + "\r\n");
                    }
                    else
                        updatedFile.Append(line + "\r\n");
                }
                // Lines are joined again with "\r\n" and the whole file is rewritten. No exception
                // leaves this method; callers combine its Result with +=.
                File.WriteAllText(url, updatedFile.ToString());
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return r;
        }

        /// <summary>
        /// Expands all parent nodes of the given node and focuses it.
        /// 
        /// </summary>
        /// /// <param name="oNode">The o node.</param>
        /// <returns></returns>
        public void ExpandToNode(ScriptTreeNode oNode)
        {
            // Try to expand the node.
            foreach (ScriptTreeNode oParentNode in oNode.Parents)
            {
                // Expands every ancestor in the order held in Parents, then the node itself, and
                // finally focuses it, so the node is visible in the client tree.
                Page.AddCommand(new CmdTreeExpandNode(GetDecoratedName(CONTROL_TREE_PROBLEM), oParentNode.NodeId));
            }

            Page.AddCommand(new CmdTreeExpandNode(GetDecoratedName(CONTROL_TREE_PROBLEM), oNode.NodeId));
            Page.AddCommand(new CmdTreeSetFocusNode(GetDecoratedName(CONTROL_TREE_PROBLEM), oNode.NodeId));

        }

        /// <summary>
        /// Checks the result.
        /// 
        /// </summary>
        /// /// <param name="res">The res.</param>
        /// /// <param name="Message">The message.</param>
        /// <returns></returns>
        private void CheckResult(Result res, String Message)
        {

            // On failure, a non-empty Message goes before the description with a blank line
            // between, for example "loading the request type." followed by two line breaks and the
            // description. The new Result is combined with the original and thrown. A success
            // returns without any effect.
            if (res.IsSuccess == false)
            {
                string sMessage = null;
                if (Message.Length > 0)
                {
                    sMessage = Message + "\r\n\r\n" + res.Description;
                }
                else
                {
                    sMessage = res.Description;
                }

                Result combinedRes = new Result(res.Code, res.Severity, sMessage, res.Exception);
                combinedRes += res;
                throw new WelririxException(combinedRes);
            }
        }

        /// <summary>
        /// Checks the result.
        /// 
        /// </summary>
        /// /// <param name="res">The res.</param>
        /// <returns></returns>
        private void CheckResult(Result res)
        {
            // The empty message leaves the description as it is.
            CheckResult(res, "");
        }

        /// <summary>
        /// Resets the UI, formula and search settings of the config and
        /// assigns their current values again, so that the config
        /// contains the not specified formulas with actual values.
        /// </summary>
        private void SaveByDefaultToConfig()
        {
            // Every UI and formula property is read into a local, set to its zero or NullDefault
            // value, then set back to the stored value. The final values equal the originals, so
            // the effect is that each setter runs again, including for settings nobody edited. The
            // home page URL type and the script paths are not part of this.
            IEditableConfig editableConfig = GetStateValue(STATE_VARIABLE_CONFIG) as IEditableConfig;
            int DefaultValueFormulaKey = ((CallCentreConfig)editableConfig).DefaultValueFormulaKey;
            int OnSavePromptEventKey = ((CallCentreConfig)editableConfig).OnSavePromptEventKey;
            int AddCallEventKey = ((CallCentreConfig)editableConfig).AddCallEventKey;
            int SwitchToDetailFormulaKey = ((CallCentreConfig)editableConfig).SwitchToDetailFormulaKey;
            int PopulateFromAddressFormulaKey = ((CallCentreConfig)editableConfig).PopulateFromAddressFormulaKey;
            int PopulateFromContactFormulaKey = ((CallCentreConfig)editableConfig).PopulateFromContactFormulaKey;
            int BeforeSaveEventKey = ((CallCentreConfig)editableConfig).BeforeSaveEventKey;
            CallCentreConfig.ProblemLookupMethod ProblemLookupType = ((CallCentreConfig)editableConfig).ProblemLookupType;
            int ScriptFrameHeight = ((CallCentreConfig)editableConfig).ScriptFrameHeight;
            string HomePageUrl = ((CallCentreConfig)editableConfig).HomePageUrl;
            int DDBoxLeft = ((CallCentreConfig)editableConfig).DDBoxLeft;
            int DDBoxSpace = ((CallCentreConfig)editableConfig).DDBoxSpace;
            int DDBoxTop = ((CallCentreConfig)editableConfig).DDBoxTop;
            int DDBoxWidth = ((CallCentreConfig)editableConfig).DDBoxWidth;
            string DDBoxBlankSelectionText = ((CallCentreConfig)editableConfig).DDBoxBlankSelectionText;
            bool DisableControlsAfterSave = ((CallCentreConfig)editableConfig).DisableControlsAfterSave;
            string AlwaysDisabledControls = ((CallCentreConfig)editableConfig).AlwaysDisabledControls;
            string AlwaysEditableControls = ((CallCentreConfig)editableConfig).AlwaysEditableControls;
            
            ((CallCentreConfig)editableConfig).ProblemLookupType = CallCentreConfig.ProblemLookupMethod.TextEntry;
            ((CallCentreConfig)editableConfig).ScriptFrameHeight = 0;
            ((CallCentreConfig)editableConfig).HomePageUrl = NullDefault.StringDefault;
            ((CallCentreConfig)editableConfig).DDBoxLeft = 0;
            ((CallCentreConfig)editableConfig).DDBoxSpace = 0;
            ((CallCentreConfig)editableConfig).DDBoxTop = 0;
            ((CallCentreConfig)editableConfig).DDBoxWidth = 0;
            ((CallCentreConfig)editableConfig).DDBoxBlankSelectionText = NullDefault.StringDefault;
            ((CallCentreConfig)editableConfig).DefaultValueFormulaKey = 0;
            ((CallCentreConfig)editableConfig).OnSavePromptEventKey = 0;
            ((CallCentreConfig)editableConfig).AddCallEventKey = 0;
            ((CallCentreConfig)editableConfig).SwitchToDetailFormulaKey = 0;
            ((CallCentreConfig)editableConfig).PopulateFromAddressFormulaKey = 0;
            ((CallCentreConfig)editableConfig).PopulateFromContactFormulaKey = 0;
            ((CallCentreConfig)editableConfig).BeforeSaveEventKey = 0;
            ((CallCentreConfig)editableConfig).DisableControlsAfterSave = NullDefault.BoolDefault;
            ((CallCentreConfig)editableConfig).AlwaysDisabledControls = NullDefault.StringDefault;
            ((CallCentreConfig)editableConfig).AlwaysEditableControls = NullDefault.StringDefault;
            
            ((CallCentreConfig)editableConfig).DefaultValueFormulaKey = DefaultValueFormulaKey;
            ((CallCentreConfig)editableConfig).OnSavePromptEventKey = OnSavePromptEventKey;
            ((CallCentreConfig)editableConfig).AddCallEventKey = AddCallEventKey;
            ((CallCentreConfig)editableConfig).SwitchToDetailFormulaKey = SwitchToDetailFormulaKey;
            ((CallCentreConfig)editableConfig).PopulateFromAddressFormulaKey = PopulateFromAddressFormulaKey;
            ((CallCentreConfig)editableConfig).PopulateFromContactFormulaKey = PopulateFromContactFormulaKey;
            ((CallCentreConfig)editableConfig).BeforeSaveEventKey = BeforeSaveEventKey;
            ((CallCentreConfig)editableConfig).ProblemLookupType = ProblemLookupType;
            ((CallCentreConfig)editableConfig).ScriptFrameHeight = ScriptFrameHeight;
            ((CallCentreConfig)editableConfig).HomePageUrl = HomePageUrl;
            ((CallCentreConfig)editableConfig).DDBoxLeft = DDBoxLeft;
            ((CallCentreConfig)editableConfig).DDBoxSpace = DDBoxSpace;
            ((CallCentreConfig)editableConfig).DDBoxTop = DDBoxTop;
            ((CallCentreConfig)editableConfig).DDBoxWidth = DDBoxWidth;
            ((CallCentreConfig)editableConfig).DDBoxBlankSelectionText = DDBoxBlankSelectionText;
            ((CallCentreConfig)editableConfig).DisableControlsAfterSave = DisableControlsAfterSave;
            ((CallCentreConfig)editableConfig).AlwaysDisabledControls = AlwaysDisabledControls;
            ((CallCentreConfig)editableConfig).AlwaysEditableControls = AlwaysEditableControls;

            // Same snapshot, reset and reassignment for the search properties.
            double RadiusFromAddress = ((CallCentreConfig)editableConfig).RadiusFromAddress;
            int SRExpireDays = ((CallCentreConfig)editableConfig).SRExpireDays;
            double CaseManagementRadiusFromAddress = ((CallCentreConfig)editableConfig).CaseManagementRadiusFromAddress;
            int CaseManagementEventHandlerKey = ((CallCentreConfig)editableConfig).CaseManagementEventHandlerKey;
            double WaterOffRadiusFromAddress = ((CallCentreConfig)editableConfig).WaterOffRadiusFromAddress;
            int WaterOffEventHandlerKey = ((CallCentreConfig)editableConfig).WaterOffEventHandlerKey;
            int HistorySearchEventHandlerKey = ((CallCentreConfig)editableConfig).HistorySearchEventHandlerKey;
            string JobsListExcludedRequestTypes = ((CallCentreConfig)editableConfig).JobsListExcludedRequestTypes;
    
            ((CallCentreConfig)editableConfig).CaseManagementEventHandlerKey = 0;
            ((CallCentreConfig)editableConfig).CaseManagementRadiusFromAddress = 0;
            ((CallCentreConfig)editableConfig).HistorySearchEventHandlerKey = 0;
            ((CallCentreConfig)editableConfig).JobsListExcludedRequestTypes = NullDefault.StringDefault;
            ((CallCentreConfig)editableConfig).RadiusFromAddress = 0;
            ((CallCentreConfig)editableConfig).SRExpireDays = 0;
            ((CallCentreConfig)editableConfig).WaterOffEventHandlerKey = 0;
            ((CallCentreConfig)editableConfig).WaterOffRadiusFromAddress = 0;

            ((CallCentreConfig)editableConfig).CaseManagementEventHandlerKey = CaseManagementEventHandlerKey;
            ((CallCentreConfig)editableConfig).CaseManagementRadiusFromAddress = CaseManagementRadiusFromAddress;
            ((CallCentreConfig)editableConfig).HistorySearchEventHandlerKey = HistorySearchEventHandlerKey;
            ((CallCentreConfig)editableConfig).JobsListExcludedRequestTypes = JobsListExcludedRequestTypes;
            ((CallCentreConfig)editableConfig).RadiusFromAddress = RadiusFromAddress;
            ((CallCentreConfig)editableConfig).SRExpireDays = SRExpireDays;
            ((CallCentreConfig)editableConfig).WaterOffEventHandlerKey = WaterOffEventHandlerKey;
            ((CallCentreConfig)editableConfig).WaterOffRadiusFromAddress = WaterOffRadiusFromAddress;

            // Saved back under the config key, from which OnSave took editableConfig.
            SaveStateValue(STATE_VARIABLE_CONFIG, editableConfig);
        }

        /// <summary>
        /// Saves the config to state.
        /// 
        /// </summary>
        private void SaveConfigToState()
        {
            // Reads the "CallCentre" configuration for the application path and the current
            // culture, and works on a writable clone of it.
            ConfigContext context = new ConfigContext(ServerApplication.Path, System.Globalization.CultureInfo.CurrentCulture, ConfigurationInfo.Instance);
            IEditableConfig callcenterConfig = context.GetConfig("CallCentre");
            callcenterConfig = callcenterConfig.CreateWritableClone();

            // The clone is kept in state only when its root XML contains each of the eight section
            // names as text. This is a substring test, not a structural one.
            if (callcenterConfig.RootElement.OuterXml.Contains("CONFIG")
                && callcenterConfig.RootElement.OuterXml.Contains("HOMEPAGE")
                && callcenterConfig.RootElement.OuterXml.Contains("SCRIPTPATH")
                && callcenterConfig.RootElement.OuterXml.Contains("SEARCH")
                && callcenterConfig.RootElement.OuterXml.Contains("MAPDRAWING")
                && callcenterConfig.RootElement.OuterXml.Contains("FORMULAE")
                && callcenterConfig.RootElement.OuterXml.Contains("UI")
                && callcenterConfig.RootElement.OuterXml.Contains("SCRIPTNODES"))
            {
                SaveStateValue(STATE_VARIABLE_CONFIG, callcenterConfig);
            }

            else
            {
                // Without the config in state most handlers return early, but the script tree
                // below is still built from the clone.
                OpenMessageBox("To Continue Updating Call Centre Admin, Call Centre must be configured");
            }

            // Create the script tree from the xml configuration
            MenuCommandCollection mnuItems = new MenuCommandCollection();
            // The menu items name their handlers by string, so renaming OnAddScriptNode or
            // OnRemoveScriptNode breaks the tree's context menu.
            mnuItems.Add(new MenuCommand("Add Script Node", "OnAddScriptNode"));
            mnuItems.Add(new MenuCommand("Remove Script Node", "OnRemoveScriptNode"));
            ScriptTreeContent scriptTree;
            // The tree is built from the config's script nodes as XML, with icons under the
            // CRM/CallCentre image path, the menu above and the current user.
            scriptTree = new ScriptTreeContent(((CallCentreConfig)callcenterConfig).ConvertScriptNodesToXml(), Page.ImagePath + "CRM/CallCentre/", mnuItems, CurrentUser);

            // Check to see if the current user has access to each node. Flag a warning to the user if they don't.
            if (scriptTree.UserHasAllNodeAccess == false)
            {
                // Only a warning; loading continues.
                OpenMessageBox("The current user does not have access to every node in the script tree. If the current user saves this document, script data will be lost. Exit the CallCentre Admin page and ensure that access is given to each script node before saving. ");
            }
            this.SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTree);

            System.Web.UI.Page page = (System.Web.UI.Page)Page;
            // The URL base is http, the request host and the application path. OnAddScriptNode and
            // OnRemoveScriptNode build script page URLs from it.
            string url = "http://" + page.Request.Url.Host + page.Request.ApplicationPath.ToString();
            this.SaveStateValue(STATE_VARIABLE_URL_BASE, url);
         }

        /// <summary>
        /// Loads the default formulas. Any formula that is not specified as an
        /// event handler key will be created with an empty event handler. The script processor does not allow
        /// for null (not specified) event keys as a return value from GetScriptNodeConfiguration, so it 
        /// must be corrected in the configuration before it is saved. This method creates the default
        /// formulas and sets the event values in the configuration.
        /// </summary>
        /// <returns></returns>
        public Result LoadDefaultFormulas()
        {
            Result r = Result.Success;
            // The table of unset formulas is rebuilt first; each entry maps a formula constant to
            // its event name.
            r += DetermineEmptyFormulas();

            if (r.IsSuccess)
            {
                IEditableConfig editableConfig = (IEditableConfig)GetStateValue(STATE_VARIABLE_CONFIG);
                Hashtable hashTableEmptyFormula = (Hashtable)GetStateValue(HASH_TABLE_EMPTY_FORMULA);
                foreach (DictionaryEntry dictEntry in hashTableEmptyFormula)
                {
                    // For each entry a handler is generated from the event's default comment, and
                    // its key is written to the config. Hashtable order is not defined, so the
                    // handlers are created in no fixed order.
                    if (dictEntry.Key.ToString() != "")
                        r += CreateDefaultEventHandler(dictEntry.Value.ToString(), dictEntry.Key.ToString(), CurrentUser);
                }
                // The configuration is saved even when creating some handler failed; r carries the
                // combined errors.
                editableConfig.SaveAndCombineChanges(String.Format("Saved from CRM\\Call Centre Admin\\Initial Load"));
            }
            return r;
        }

        /// <summary>
        /// Determines the empty formulas. If any formula event key is null (not assigned) in the configuration,
        /// the name of the event handler should be null in the load default formulas method to allow a default
        /// event handler to be created for that formula.
        /// </summary>
        /// <returns></returns>
        private Result DetermineEmptyFormulas()
        {
            Result r = Result.Success;
            Hashtable hashTableEmptyFormula = new Hashtable();
            CallCentreConfig editableConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);
            // Keys of 0 and 1 both count as unset, so a key of 1 is generated again while a key of
            // 2 is kept. Only these six formulas are covered.
            if (editableConfig.CaseManagementEventHandlerKey <= 1)
            {
                // History and case management share the "CallCentreSearch" event.
                hashTableEmptyFormula.Add(CASE_MANAGEMENT_FORMULA, "CallCentreSearch");
            }
            if (editableConfig.WaterOffEventHandlerKey <= 1)
            {
                hashTableEmptyFormula.Add(WATER_OFF_FORMULA, "CallCentreWaterOffSearch");
            }
            if (editableConfig.HistorySearchEventHandlerKey <= 1)
            {
                hashTableEmptyFormula.Add(HISTORY_FORMULA, "CallCentreSearch");
            }
            if (editableConfig.BeforeSaveEventKey <= 1)
            {
                hashTableEmptyFormula.Add(BEFORE_SAVE_FORMULA, "CallCentreBeforeSave");
            }
            if (editableConfig.PopulateFromAddressFormulaKey <= 1)
            {
                hashTableEmptyFormula.Add(POPULATE_FROM_ADDRESS_FORMULA, "CallCentrePopulateFromAddress");
            }
            if (editableConfig.PopulateFromContactFormulaKey <= 1)
            {
                hashTableEmptyFormula.Add(POPULATE_FROM_CONTACT_FORMULA, "CallCentrePopulateFromContact");
            }
            SaveStateValue(HASH_TABLE_EMPTY_FORMULA, hashTableEmptyFormula);
            return r;
        }

        /// <summary>
        /// This bit of code was taken from the EvtHndExEditor user control in the AnsApplets. This
        /// method is called in the load default formulas method to create a new empty event handler.
        /// </summary>
        /// <param name="currEvent"></param>
        /// <param name="controlFormula"></param>
        /// <param name="CurrentUser"></param>
        /// <returns></returns>
        private Result CreateDefaultEventHandler(string currEvent, string controlFormula, IAccessUser CurrentUser)
        {
            Result r = Result.Success;
            string factoryDefinedComment = "";
            // The handler's display name is the formula constant plus "Default", for example
            // "HistoryFormulaDefault". SaveUserMethodAndRebuildDLL finds an earlier generated
            // handler by this name.
            string defaultFormulaName = controlFormula + "Default";
            int handlerKey = 0;
            string handlerDisplayName = "";
            string buscompMoniker = "";

            CallCentreConfig editableConfig = (CallCentreConfig)GetStateValue(STATE_VARIABLE_CONFIG);

            // Each formula maps to the component whose event it handles; an unknown constant
            // leaves the moniker empty.
            switch (controlFormula)
            {
                case HISTORY_FORMULA:
                case CASE_MANAGEMENT_FORMULA:
                case WATER_OFF_FORMULA:
                case BEFORE_SAVE_FORMULA:
                    buscompMoniker = "Welririx.CRM.ServiceRequest";
                    break;
                case POPULATE_FROM_ADDRESS_FORMULA:
                    buscompMoniker = "Welririx.Resources.Contact";
                    break;
                case POPULATE_FROM_CONTACT_FORMULA:
                    buscompMoniker = "Welririx.Property.Address";
                    break;
            }
            
            // A moniker must have three dot-separated parts: the second is the product family and
            // the third the component. An empty moniker splits into one part, so nothing is
            // created and success is returned.
            string[] moniker = buscompMoniker.Split('.');

            if (moniker.Length == 3)
            {
                String prodName = moniker[1];
                String busComp = moniker[2];
                IWelririxEvent oBusinessObjectEvent = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", CurrentUser);
                oBusinessObjectEvent.ProductFamilyName = prodName;
                oBusinessObjectEvent.BusinessObjectName = busComp;
                oBusinessObjectEvent.Name = currEvent;
                r += oBusinessObjectEvent.Load();
                if (r.IsSuccess)
                {
                    // The event's default comment is used only when the event loaded; otherwise
                    // the text stays empty.
                    factoryDefinedComment = oBusinessObjectEvent.DefaultComment;
                }
                // After StripHTML, the history formula keeps the text from the "' History" marker
                // to the end, and case management keeps the text before it. Both need that marker,
                // since IndexOf returns -1 without it and Substring then throws.
                factoryDefinedComment = StripHTML(factoryDefinedComment);
                    //Remove the description and history snippets
                if (controlFormula == HISTORY_FORMULA)
                    factoryDefinedComment = factoryDefinedComment.Substring(factoryDefinedComment.IndexOf("' History"), factoryDefinedComment.Length - factoryDefinedComment.IndexOf("' History"));
                else if (controlFormula == CASE_MANAGEMENT_FORMULA)
                    factoryDefinedComment = factoryDefinedComment.Substring(0, factoryDefinedComment.IndexOf("' History"));
                // StripHTML leaves bare "\r" line breaks; they become "\r\n" here before the text
                // becomes the handler's source code.
                factoryDefinedComment = factoryDefinedComment.Replace("\r", "\r\n");
                // The stripped comment is stored as the handler's source code; handlerKey stays 0
                // unless the commit succeeds.
                r += SaveUserMethodAndRebuildDLL(buscompMoniker, currEvent, "", defaultFormulaName, factoryDefinedComment, out handlerKey, out handlerDisplayName, CurrentUser);
                // Only a committed handler's key is written to the config, and only then is the
                // default name shown in the matching edit box.
                if (r.IsSuccess && handlerKey != 0)
                {
                    switch (controlFormula)
                    {
                        case HISTORY_FORMULA:
                            editableConfig.HistorySearchEventHandlerKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_HISTORY_FORMULA, defaultFormulaName);
                            break;
                        case CASE_MANAGEMENT_FORMULA:
                            editableConfig.CaseManagementEventHandlerKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_CASE_FORMULA, defaultFormulaName);
                            break;
                        case WATER_OFF_FORMULA:
                            editableConfig.WaterOffEventHandlerKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_WATER_OFF_FORMULA, defaultFormulaName);
                            break;
                        case BEFORE_SAVE_FORMULA:
                            editableConfig.BeforeSaveEventKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_BEFORESAVEFORMULA, defaultFormulaName);
                            break;
                        case POPULATE_FROM_ADDRESS_FORMULA:
                            editableConfig.PopulateFromAddressFormulaKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_FROMADDRESSFORMULA, defaultFormulaName);
                            break;
                        case POPULATE_FROM_CONTACT_FORMULA:
                            editableConfig.PopulateFromContactFormulaKey = handlerKey;
                            SetControlValue(CONTROL_EDITBOX_FROMCONTACTFORMULA, defaultFormulaName);
                            break;

                    }
                }
            }
            return r;
        }

        /// <summary>
        /// This method was taken from the EvtHndExEditor user control in AnsApplets.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private string StripHTML(string source)
        {
            // Any exception in the chain below makes the result an empty string.
            String result ="";
            try
            {
                //Remove HTML Development formatting
                //Replace line breaks with space
                //because browsers inserts space
                result = source.Replace("\r", " ");
                //Replace line breaks with space
                //because browsers inserts space
                result = result.Replace("\n", " ");
                //Remove step-formatting
                result = result.Replace("\t", string.Empty);
                //Remove repeating spaces because browsers ignore them
                result = Regex.Replace(result,
                                    @"( )+", " ");

                //Remove the header (prepare first by clearing attributes)
                result = Regex.Replace(result,
                    @"<( )*head([^>])*>", "<head>",
                    RegexOptions.IgnoreCase);
                // Line breaks were turned into spaces above, so '.' matches everything, and the
                // greedy ".*" in the next step removes everything from the first <head> to the
                // last </head>.
                result = Regex.Replace(result,
                    @"(<( )*(/)( )*head( )*>)", "</head>",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    "(<head>).*(</head>)", string.Empty,
                    RegexOptions.IgnoreCase);

                //remove all scripts (prepare first by clearing attributes)
                result = Regex.Replace(result,
                    @"<( )*script([^>])*>", "<script>",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    @"(<( )*(/)( )*script( )*>)", "</script>",
                    RegexOptions.IgnoreCase);

                // Same greedy match for scripts: everything from the first <script> to the last
                // </script> is removed.
                result = Regex.Replace(result,
                         "(<script>).*(</script>)", string.Empty,
                         RegexOptions.IgnoreCase);

                //remove all styles (prepare first by clearing attributes)
                result = Regex.Replace(result,
                    @"<( )*style([^>])*>", "<style>",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    @"(<( )*(/)( )*style( )*>)", "</style>",
                    RegexOptions.IgnoreCase);
                // Style blocks are removed the same way.
                result = Regex.Replace(result,
                    "(<style>).*(</style>)", string.Empty,
                        RegexOptions.IgnoreCase);

                //insert tabs in spaces of <td> tags
                result = Regex.Replace(result,
                         @"<( )*td([^>])*>", "\t",
                         RegexOptions.IgnoreCase);

                //insert line breaks in places of <BR> and <LI> tags
                result = Regex.Replace(result,
                         @"<( )*br( )*>", "\r",
                         RegexOptions.IgnoreCase);
                // List items become one break, like br; div, tr and p become two.
                result = Regex.Replace(result,
                         @"<( )*li( )*>", "\r",
                         RegexOptions.IgnoreCase);

                //insert line paragraphs (double line breaks) in place
                //if <P>, <DIV> and <TR> tags
                result = Regex.Replace(result,
                         @"<( )*div([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"<( )*tr([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"<( )*p([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);

                //Remove remaining tags like <a>, links, images,
                //comments etc - anything thats enclosed inside < >
                result = Regex.Replace(result,
                         @"<[^>]*>", string.Empty,
                         RegexOptions.IgnoreCase);

                //replace special characters:
                result = Regex.Replace(result,
                         @" ", " ",
                         RegexOptions.IgnoreCase);

                // Named entities become text equivalents; any other entity with two to six
                // characters between & and ; is dropped afterwards.
                result = Regex.Replace(result,
                         @"&bull;", " * ",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&lsaquo;", "<",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&rsaquo;", ">",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&trade;", "(tm)",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&frasl;", "/",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&lt;", "<",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&gt;", ">",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&copy;", "(c)",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                         @"&reg;", "(r)",
                         RegexOptions.IgnoreCase);
                // Remove all others.
                result = Regex.Replace(result,
                         @"&(.{2,6});", string.Empty,
                         RegexOptions.IgnoreCase);

                //make line breaking consistent
                result = result.Replace("\n", "\r");

                //Remove extra line breaks and tabs:
                //replace over 2 breaks with 2 and over 4 tabs with 4.
                //Prepare first to remove any whitespaces in between
                //the escaped characters and remove redundant tabs in between line breaks
                result = Regex.Replace(result,
                    "(\r)( )+(\r)", "\r\r",
                    RegexOptions.IgnoreCase);
                // Spaces between breaks and tabs are removed so that the runs can be collapsed
                // below.
                result = Regex.Replace(result,
                    "(\t)( )+(\t)", "\t\t",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    "(\t)( )+(\r)", "\t\r",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    "(\r)( )+(\t)", "\r\t",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    "(\r)(\t)+(\r)", "\r\r",
                    RegexOptions.IgnoreCase);
                result = Regex.Replace(result,
                    "(\r)(\t)+", "\r\t",
                    RegexOptions.IgnoreCase);

                //Remove redundant tabs
                string breaks = "\r\r\r";
                string tabs = "\t\t\t\t\t";
                // result.Length is read again on each pass as the string shrinks. Each pass
                // replaces runs of the current pattern lengths, and both patterns then grow by one
                // character.
                for (int index = 0; index < result.Length; index++)
                {
                    result = result.Replace(breaks, "\r\r");
                    result = result.Replace(tabs, "\t\t\t\t");
                    breaks = breaks + "\r";
                    tabs = tabs + "\t";
                }


            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// This method is taken from the EvtHndExEditor user control in AnsApplets.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="eventName"></param>
        /// <param name="extraDLLs"></param>
        /// <param name="defaultFormulaName"></param>
        /// <param name="defaultFormulaCode"></param>
        /// <param name="handlerKey"></param>
        /// <param name="handlerDisplayName"></param>
        /// <param name="CurrentUser"></param>
        /// <returns></returns>
        public Result SaveUserMethodAndRebuildDLL(string owner, string eventName, string extraDLLs, string defaultFormulaName, string defaultFormulaCode, out int handlerKey, out string handlerDisplayName, IAccessUser CurrentUser)
        {
            // r starts as a success, so the block below always runs.
            Result r = Result.Success;
            // The DLL name is the agency name, an underscore, the family and component names from
            // the moniker joined by a dot, and ".dll".
            string current_dllName = ServerApplication.AgencyName + "_" + Moniker.GetFamilyName(owner) + "." + Moniker.GetCompName(owner) + ".dll";
            string enhancementDir = ServerApplication.GetEnhancementDirectory();
            // The DLL sits in the bin folder of the enhancement directory under the application
            // path.
            string current_targetPath =  ServerApplication.Path + "\\" + enhancementDir + "\\bin\\"+ current_dllName;
            string newDLLName = null;
            string newVersion = null;
            IWelririxEvent welririxEvent = null;
            IEventHandler oEventHandler = null;
            handlerKey = 0;
            handlerDisplayName = "";
            bool eventAlreadyExists = false;
            if (r.IsSuccess)
            {
                oEventHandler = null;
                welririxEvent = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", CurrentUser);
                welririxEvent.ProductFamilyName = Moniker.GetFamilyName(owner);
                welririxEvent.BusinessObjectName = Moniker.GetCompName(owner); // event comp
                welririxEvent.Name = eventName; // event name
                r += welririxEvent.Load();
                // check if it already exist before going through
                if (r.IsSuccess)
                {
                    // An earlier generated handler is recognized by its exact comment text and
                    // display name; the loop stops at the first match.
                    welririxEvent.AssociatedEvents.Load();
                    IEventHandlerCollection evtHandlerCollection = welririxEvent.AssociatedEvents;
                    for (int j = 0; j < evtHandlerCollection.Count && oEventHandler == null; j++)
                    {
                        IEventHandler eh = (IEventHandler)evtHandlerCollection[j];
                        if (eh.Comments == "Automatically generated default formula" && eh.HandlerDisplayName == defaultFormulaName)
                        {
                            oEventHandler = eh;
                             eventAlreadyExists = true;
                        }
                    }
                }
                // A new handler is attached to the event and starts with the event's default
                // method prefix as its method name.
                if (oEventHandler == null) // if the old event handler doesn't exist then create a new one
                {
                    oEventHandler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", CurrentUser);
                    oEventHandler.Event = welririxEvent;
                    oEventHandler.MethodName = welririxEvent.DefaultMethodPrefix;  // method_name
                }
                oEventHandler.Comments = "Automatically generated default formula";
                oEventHandler.DllName = current_dllName; // dll_name
                oEventHandler.HandlerDisplayName = defaultFormulaName; // formula name
                oEventHandler.SourceCode = defaultFormulaCode;
                oEventHandler.ExtraDLLsToInclude = extraDLLs; // extra_dll
                // The transaction name "CodeEventAppletEvtHnd" is reused for the commit and the
                // rollback below.
                r += oEventHandler.BeginTransaction("CodeEventAppletEvtHnd");
                try
                {
                    if (eventAlreadyExists) // if it already exists, then just update it
                    {
                        r += oEventHandler.Update();
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                    }
                    else // if it doesn't already exist, add it and give it a handler name
                    {
                        // A new handler is activated and added first, because its HandlerKey
                        // exists only afterwards. The key is then appended to the method name, so
                        // prefix P and key 88 give P88, and a second update stores it.
                        oEventHandler.Active = true; 
                        r += oEventHandler.Add(); 
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                        oEventHandler.MethodName = oEventHandler.MethodName + oEventHandler.HandlerKey;
                        r += oEventHandler.Update();
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                    }
                    if (r.IsSuccess)
                    {
                        // The out values are set only after a successful commit.
                        r += oEventHandler.CommitTransaction("CodeEventAppletEvtHnd");
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                        handlerKey = oEventHandler.HandlerKey;
                        handlerDisplayName = oEventHandler.HandlerDisplayName;
                    }
                    else
                    {
                        r += oEventHandler.RollBackTransaction("CodeEventAppletEvtHnd");
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception rolls back and is added to r as an error; the method then goes
                    // on to the DLL step.
                    oEventHandler.RollBackTransaction("CodeEventAppletEvtHnd");
                    r += new Result(this, 0, ResultSeverity.Error, ex.Message, ex);
                }
            }
            // find a free numbered dll name, deleting an existing file with that name where possible.
            bool looping = true;
            int sufixVar = 0;

            // Looks for a free three-digit suffix: for base name X.dll it tries X000.dll, then
            // X001.dll and so on. A missing file ends the search. An existing file is deleted and
            // its suffix used; a file that cannot be deleted moves the search on to the next
            // number.
            while (looping)
            {
                if (System.IO.File.Exists(current_targetPath.Replace(".dll", Convert.ToString(sufixVar).PadLeft(3, '0') + ".dll")) == true)
                {
                    // newVersion is still null at this point, so this condition always holds and
                    // every existing file is tried for deletion.
                    if (newVersion == null || newVersion.Length == 0 ||
                        newVersion.ToUpper().CompareTo(current_dllName.Replace(".dll", Convert.ToString(sufixVar).PadLeft(3, '0') + ".dll")) != 0)
                    {
                        try
                        {
                            System.IO.File.Delete(current_targetPath.Replace(".dll", Convert.ToString(sufixVar).PadLeft(3, '0') + ".dll"));
                        }
                        catch
                        {
                            sufixVar++;
                            continue;
                        }
                        break;
                    }
                }

                else
                {
                    break;
                }
            }



            //prepare the new files to rename 

            newDLLName = current_dllName.Replace(".dll", Convert.ToString(sufixVar).PadLeft(3, '0') + ".dll");
            string newTargetPath = current_targetPath.Replace(".dll", Convert.ToString(sufixVar).PadLeft(3, '0') + ".dll");


            // The handler is pointed at the suffixed DLL; a failed update throws ResultException
            // out of this method.
            oEventHandler.DllName = newDLLName;

            r += oEventHandler.Update();
            if (!r.IsSuccess)
            {
                throw new Welririx.Core.ResultException(r);
            }

            // Builds the suffixed DLL from the handlers registered under the base DLL name.
            r += this.BuildDll(current_dllName, newDLLName, owner, CurrentUser);


            if (r.IsSuccess)
            {
                try
                {
                    IEventHandlerCollection sameDllList = null;
                    sameDllList = (IEventHandlerCollection)ServerApplication.NewComponent("Welririx.Core.EventHandlerCollection", CurrentUser);
                    // Every handler sharing the base DLL name gets the new DLL name and a version
                    // one above the highest numeric one: versions "3", "7" and "" give 8.
                    // Non-numeric versions are ignored.
                    r += sameDllList.LoadSameDllHandlers(current_dllName);
                    if (r.IsSuccess)
                    {
                        int highestDllVersion = 0;
                        for (int i = 0; i < sameDllList.Count; i++)
                        {
                            IEventHandler eh = (IEventHandler)sameDllList[i];

                            if (eh.DllVersion.Length > 0)
                            {
                                try
                                {
                                    highestDllVersion = Math.Max(highestDllVersion, int.Parse(eh.DllVersion));
                                }
                                catch { } // Ignore
                            }
                        }
                        highestDllVersion++;
                        for (int i = 0; i < sameDllList.Count; i++)
                        {
                            IEventHandler eh = (IEventHandler)sameDllList[i];
                            //set names
                            eh.DllName = newDLLName;
                            eh.DllVersion = highestDllVersion.ToString();
                        }
                        r += sameDllList.Update();
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception in this step becomes an error Result with code 21.
                    r += new Result(21L, ResultSeverity.Error, ex.Message);
                }
            }

            if (r.IsSuccess)
            {
                // The agency rule handler cache is cleared only when every step succeeded.
                r += Welririx.Core.ServerApplication.ClearAgencyRuleHandlerCache();
            }
            return r;
        }

        /// <summary>
        /// This method is taken from the EvtHndExEditor user control in AnsApplets.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="assemblyNameWithSuffix"></param>
        /// <param name="sProdFamily"></param>
        /// <param name="CurrentUser"></param>
        /// <returns></returns>
        private Result BuildDll(string assemblyName, string assemblyNameWithSuffix, string sProdFamily, IAccessUser CurrentUser)
        {
            // BuildEntireDll receives the base name, the suffixed name and sProdFamily, which
            // SaveUserMethodAndRebuildDLL fills with the full moniker. Any exception becomes an
            // error Result.
            Result r = Result.Success;
            try
            {
                IRebuildFormulas rebuilder = new RebuildFormulas(ServerApplication.Path, CurrentUser.ProviderName, CurrentUser.UserName);

                if (rebuilder != null)
                {
                    string rebuildMessage = "";
                    r += rebuilder.BuildEntireDll(assemblyName, assemblyNameWithSuffix, sProdFamily);
                    if (rebuildMessage.Length > 0)
                    {
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                        r = new Result(21L, ResultSeverity.Error, rebuildMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                r += new Result(this, 0, ResultSeverity.Error, ex.Message, ex);
            }
            return r;
        }

        /// <summary>
        /// Rebuilds all formulas.
        /// </summary>
        /// <param name="CurrentUser"></param>
        /// <returns></returns>
        private Result RebuildAllFormulas(IAccessUser CurrentUser)
        {
            // Rebuilds every formula. A non-empty rebuild message turns a success into an error
            // Result with code 21 that carries the message; a failure with a message throws and is
            // caught as an error.
            Result r = Result.Success;
            try
            {
                IRebuildFormulas rebuilder = new RebuildFormulas(ServerApplication.Path, CurrentUser.ProviderName, CurrentUser.UserName);

                if (rebuilder != null)
                {
                    string rebuildMessage = "";
                    r += rebuilder.RebuildAllFormulas(ref rebuildMessage);
                    if (rebuildMessage.Length > 0)
                    {
                        if (!r.IsSuccess)
                        {
                            throw new Welririx.Core.ResultException(r);
                        }
                        r = new Result(21L, ResultSeverity.Error, rebuildMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                r += new Result(this, 0, ResultSeverity.Error, ex.Message, ex);
            }
            return r;
        }


        #endregion

        #region Control Accessors

        /// <summary>
        /// Gets the problem tree state.
        /// 
        /// </summary>
        /// <returns></returns>
        private TreeSelectionState GetProblemTreeState()
        {
            return (TreeSelectionState)GetControlValue(CONTROL_TREE_PROBLEM);
        }

        #endregion

        #region Control Methods

        /// <summary>
        /// Retrieves the decorated control value.
        /// 
        /// </summary>
        /// /// <param name="ControlName">Name of the control.</param>
        /// <returns></returns>
        private object GetControlValue(string ControlName)
        {
            // Names are decorated before they reach the base. A name that cannot be decorated and
            // a control that yields null both throw, so handlers never receive a null value.
            string DecoratedName = GetDecoratedName(ControlName);
            if (DecoratedName != null)
            {
                object oValue = base.GetControlValue(DecoratedName);

                if (oValue != null)
                {
                    return oValue;
                }
                else
                {
                    throw new WelririxException(new Result(0, ResultSeverity.Error, "Error obtaining the value of control " + ControlName + "."));
                }

            }
            else
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error, "Error obtaining the decorated name of control " + ControlName + "."));
            }

        }

        /// <summary>
        /// Sets the decorated control value.
        /// 
        /// </summary>
        /// /// <param name="ControlName">Name of the control.</param>
        /// /// <param name="Value">The value.</param>
        /// <returns></returns>
        private void SetControlValue(string ControlName, object Value)
        {
            Result r;
            // A failed set throws, but a name that cannot be decorated is only logged at Info
            // level, and the call returns without error.
            string DecoratedName = GetDecoratedName(ControlName);
            if (DecoratedName != null)
            {
                r = base.SetControlValue(DecoratedName, Value);
                if (r.IsSuccess)
                {
                    return;
                }
                else
                {
                    throw new WelririxException(r);
                }
            }
            else
            {
                ServerApplication.LogEntry("CallCentreAdminApplet.SetControlValue", ResultSeverity.Info, 0, "Could not get the decorated control name for " + ControlName);
            }
        }

        /// <summary>
        /// Sets the decorated control attribute.
        /// 
        /// </summary>
        /// /// <param name="ID">The ID.</param>
        /// /// <param name="Attribute">The attribute.</param>
        /// /// <param name="Value">The value.</param>
        /// <returns></returns>
        private void SetControlAttribute(string ID, string Attribute, object Value)
        {
            Result r;
            // Unlike SetControlValue, a name that cannot be decorated throws here.
            string DecoratedName = GetDecoratedName(ID);
            if (DecoratedName != null)
            {
                r = base.SetControlAttribute(DecoratedName, Attribute, Value);

                if (r.IsSuccess)
                {
                    return;
                }
                else
                {
                    throw new WelririxException(r);
                }

            }
            else
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error, "Error obtaining the decorated name of control " + ID + "."));
            }
        }

        /// <summary>
        /// Sets the control attribute.
        /// 
        /// </summary>
        /// /// <param name="id">The id.</param>
        /// /// <param name="srvprop">The srvprop.</param>
        /// /// <param name="clientprop">The clientprop.</param>
        /// /// <param name="val">The val.</param>
        /// <returns></returns>
        private void SetControlAttribute(string id, string srvprop, string clientprop, object val)
        {
            Result r;
            // Sets a server property and a client property on one control, for example "Enabled"
            // and "enabled" with "false".
            string DecoratedName = GetDecoratedName(id);
            if (DecoratedName != null)
            {
                r = base.SetControlAttribute(DecoratedName, srvprop, clientprop, val);
                if (r.IsSuccess)
                {
                    return;
                }
                else
                {
                    throw new WelririxException(r);
                }

            }
            else
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error, "Error obtaining the decorated name of control " + id + "."));
            }
        }

        /// <summary>
        /// Finds control with the specified ID
        /// 
        /// </summary>
        /// /// <param name="ID">The ID.</param>
        /// <returns></returns>
        private object FindControl(string ID)
        {
            // Returns null when the name cannot be decorated or the control is absent; callers
            // cast the result and use it directly.
            object ctrl = null;
            string DecoratedName = GetDecoratedName(ID);
            if (DecoratedName != null)
            {
                ctrl = base.FindControl(DecoratedName);
            }
            return ctrl;
        }
        #endregion

        #region Problem Tree Methods

        /// <summary>
        /// Loads the problem tree.
        /// 
        /// </summary>
        private void LoadProblemTree()
        {
            // Adds the root of the tree in state under the tree control's own root node.
            // SwapScriptTree calls this after FillTab, so the control exists.
            ScriptTreeContent content = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            // Set up the tree
            Tree tree = (Tree)FindControl(CONTROL_TREE_PROBLEM);
            tree.RootNode.Children.Add(content.RootNode);
        }

        /// <summary>
        /// Moves the child nodes to collection.
        /// 
        /// </summary>
        /// /// <param name="oNode">The o node.</param>
        /// <returns></returns>
        private ArrayList MoveChildNodesToCollection(ref ScriptTreeNode oNode)
        {
            ArrayList oChildList = new ArrayList();

            for (int i = 0; i < oNode.Children.Count; i++)
            {
                oChildList.Add(oNode.Children[i]);
                oNode.Children.Remove(oNode.Children[i]);
            }

            return oChildList;
        }

        /// <summary>
        /// Restores the child nodes to node.
        /// 
        /// </summary>
        /// /// <param name="oNode">The o node.</param>
        /// /// <param name="ChildNodes">The child nodes.</param>
        /// <returns></returns>
        private void RestoreChildNodesToNode(ref ScriptTreeNode oNode, ArrayList ChildNodes)
        {
            // Children are appended in list order.
            foreach (ScriptTreeNode oChild in ChildNodes)
            {
                oNode.Children.Add(oChild);
            }
        }

        /// <summary>
        /// This gets fired when the tree needs to have children for a particular node.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnScriptTreeNeedsChildren()
        {
            Result r = Result.Success;

            try
            {
                // Add the children:
                //      Get the tree from state.
                //      Get the ID of the clicked node.
                //      Get the title name, and icon of the clicked node.
                //      Add a reset of the node, and all children are removed.
                //      Scan the rest of the tree for a node with the same name as the title (ID).
                //      Get a new branch from the path after the matched node to the end, and setup the tree state.
                //
                ScriptTreeContent script = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                // The action node is the node being expanded.
                TreeSelectionState tState = GetControlValue(CONTROL_TREE_PROBLEM) as TreeSelectionState;

                ScriptTreeNode selectedNode = script.GetNode(tState.ActionNodeId);
                // Remove all the nodes - replacing them with new nodes
                r = this.Page.AddCommand(new CmdResetNode(GetDecoratedName(CONTROL_TREE_PROBLEM), tState.ActionNodeId));
                CheckResult(r);

                // Copy all the children to the new node.
                for (int childIndex = 0; childIndex < selectedNode.Children.Count; childIndex++)
                {
                    ScriptTreeNode child = (ScriptTreeNode)selectedNode.Children[childIndex];
                    // Each child is sent without its own children, and its state entry takes the
                    // clone's ID, so later events from the client tree find it with GetNode.
                    ScriptTreeNode clonedChild = child.CloneWithoutChildren();
                    r = this.Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(CONTROL_TREE_PROBLEM), selectedNode.NodeId, clonedChild, true));
                    CheckResult(r);
                    script.ChangeNodeId(child, clonedChild.NodeId);
                }
            }
            catch (WelririxException e)
            {
                return e.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }

            return r;
        }
        #endregion

        /// <summary>
        /// Result codes of the applet.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNull;
        }
    }
}
