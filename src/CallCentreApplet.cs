/*
 * Builds the call centre search applet, which prepares a new service request and customer call as
 * bound components, shows or hides association grids by license, and loads tab content and linked
 * requests into the page. SetDefaultValues seeds the component list and several state keys, and
 * CleanUpStateSettings later clears most of those same keys. InitView stamps the call start time
 * before showing the page at PageUrl. All methods share per-instance values through SaveStateValue
 * and GetStateValue, keyed by the string constants declared below. Tab contents are loaded by
 * PreloadTabPane, which matches tab page IDs against the TAB_PAGE_ID constants.
 */
namespace Welririx.CRM.CallCentre
{
	using System;
	using System.Collections;
	using System.Xml.Xsl;
	using System.Web;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Data;
	using Welririx.Core.Data.Paging;
	using Welririx.CRM;
	using Welririx.Resources;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.Search;
	using System.Web.UI;
	using Welririx.Property;
	using Welririx.AssetManagement;
	using Welririx.Billing;
	using Welririx.CDR.CodeEnforcement;
	using Welririx.Core.ConfigurationNew.Derived.CallCentre;
	using System.Linq;
	using Welririx.Incident;
	public partial class CallCentreApplet : SearchApplet
	{
		#region Constant Declaration... 

		private const string CONFIGURATION_NODE_ITEM	= "ITEM";
		private const string CONFIGURATION_NODE_SUBITEM = "SUBITEM";
		private const string CONTROL_TREE_PROBLEM		= "theProblemTree";
		/// <summary>
		/// Built by appending the page name to PagePath, so a PagePath of P gives
		/// P/CallCentre.aspx; InitView passes this to SetViewPage.
		/// </summary>
		protected override string PageUrl
		{
			get { return PagePath + "/" + PAGE_NAME_CALLCENTRE; }
		}

		/// <summary>
		/// Only forwards to the base property; the constructor sets both search flags to true
		/// through these overrides.
		/// </summary>
		public override bool SearchPerformFromWindow
		{
			get { return base.SearchPerformFromWindow; }
			set { base.SearchPerformFromWindow = value; }
		}
		public override bool SearchPerformToWindow
		{
			get { return base.SearchPerformToWindow; }
			set { base.SearchPerformToWindow = value; }
		}
		/// <summary>
		/// The key is scoped to this applet instance by its InstanceId, so an id of X gives the key
		/// X_SOURCE.
		/// </summary>
		protected string SessionPopupSource
		{
			get { return VContext.InstanceId + "_SOURCE"; }
		}
		#region Control Declaration...

		private const string m_Root_ID = "Root";
		private const int m_RootNodeKey = 1;

		#endregion Control Declaration...

		#region Component Declaration...
		private const string BOUND_SERVICE_REQUEST = "ServiceRequest";
        /// <summary>
        /// Holds the same string as BOUND_SERVICE_REQUEST, so both names reach the same bound
        /// component.
        /// </summary>
        private const string m_ServiceRequest =  "ServiceRequest";
		/// <summary>
		/// Component ID under which SetDefaultValues adds the loaded request type global settings.
		/// </summary>
		private const string m_RequestTypeGlobal = "RequestTypeGlobal";
		private const string BOUND_WORK_ORDERS = "WorkOrders";
		/// <summary>
		/// Holds a second ServiceRequestCollection, kept separate from
		/// BOUND_SERVICE_REQUEST_COLLECTION by its own ID so linked requests and search results do
		/// not share one collection.
		/// </summary>
		private const string BOUND_LINKED_SERVICE_REQUESTS = "LinkedServiceRequests";
		private const string BOUND_INCIDENTS = "Incidents";
		private const string m_WorkOrdersGrid = "gdWorkOrders1";
		private const string BOUND_SERVICE_REQUEST_COLLECTION = "ServiceRequestCollection";
		#endregion Component Declaration...


		#region Constant Declaration...

		private const string CONTROL_CHECKBOX_CONTACT_REQUESTED = "cbContactRequested";

		//Controls inherited from SearchApplet
		private const string CONTROL_UCC_RIGHT_PANEL = "uccRightPanel";
		private const string CONTROL_HTMLCOMMENTS_SCRIPT = "htScriptContent";
		private const string CONTROL_SEARCH_GRID = "gdSRSearch";
		private const string CONTROL_DROPDOWNBOX_PROBLEM = "ddbProblem";
		private const string CONTROL_DROPDOWNBOX_IMPACT = "DDImpact";
		private const string CONTROL_DROPDOWNBOX_SEVERITY = "DDSeverity";
		private const string CONTROL_TEXT_TEMPLATE_LINKS = "ttScriptLinks";
		private const string CONTROL_LABEL_LINK = "ScriptLink";
		private const string CONTROL_GROUP_AREA_PROBLEM = "gaProblemCode";
		private const string CONTROL_GROUPBOX_SCRIPT = "gbScript";

		private const string CONTROL_EDITBOX_PROBLEM_CODE = "ebRequestType";
		private const string CONTROL_EDITBOX_PROBLEM_DESCRIPTION = "ebRequestTypeDescription";
		private const string CONTROL_GROUPBOX_SRDETAILS = "gbSRDetails";
		private const string CONTROL_TABPANE_CALLCENTRE = "tbCallCentre";
		private const string CONTROL_TABPANE_JOBSLIST = "TabPane2";
		private const string CONTROL_TABPANE_PROBLEMDETAILS = "tpProblemDetailsPanel"; //These are tabPanes

		private const string CONTROL_UCC_DETAILPAGE = "UCCDetailPage";
		private const string CONTROL_TABPANE_CONTACTS = "tpContacts"; 
		private const string CONTROL_TABPANE_COMMENTS = "tpComments";
		private const string CONTROL_TABPANE_COMMENTS1 = "tpComments1"; 

		private const string CONTROL_GRID_IMPACTS = "gdImpact";
		private const string CONTROL_GRID_SEVERITIES = "gdSeverity";
		private const string CONTROL_EDITBOX_IMPACT = "EBImpact";
		private const string CONTROL_EDITBOX_SEVERITY = "EBSeverity";

		private const string CONTROL_EDITBOX_TAKEN_BY_FIRSTNAME = "ebTakenByFirstName";
		private const string CONTROL_EDITBOX_TAKEN_BY_LASTNAME = "ebTakenByLastName";
		private const string CONTROL_EDITBOX_INSPECTED_BY_LASTNAME = "ebInspectedByLastName";
     
		private const string CONTROL_EDITBOX_INCIDENT_DATE = "ebIncidentDate";
		private const string CONTROL_EDITBOX_INCIDENT_TIME = "ebIncidentTime";
		private const string CONTROL_EDITBOX_DUE_DATE = "ebDueDateTime";
		private const string CONTROL_GRID_HISTORY = "gdHistory";
		private const string CONTROL_GRID_DUPLICATE_REQUESTS = "gdDuplication";
		private const string CONTROL_BUTTON_FROM_ADDRESS = "btnFromAddress";
		private const string CONTROL_BUTTON_FROM_CONTACT = "btnFromContact";

		private const string CONTROL_TABPANE_LOCATION = "tpLocation"; //located on the LocationCaller TabPane

		private const string TAB_PAGE_ID_ADDRESS = "tpAddress";
		private const string TAB_PAGE_ADDRESS = "/LocationCallerPage_Address.ascx"; 

		private const string PATH_TO_EDIT_REQUEST_TYPE_ACCESS_ITEM = "CRM/Customer Service/Call Centre/Call Centre Applet/Edit Request Type";
		private const string CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL			 =  "SearchEdit_ebRequestType";
        private const string CONTROL_EDITBOX_ACCOUNT_NUMBER = "ebAccountNumber";
		private const string CONTROL_EDITBOX_RESPONSIBILITY_IN_PROBLEM_DETAILS_PANEL		=  "ebResponsibility";

		private const string CONTROL_UCC_LOCATION = "uccLocation";

		/// <summary>
		/// State key that caches the container's decorated name; LoadUserControlContainer fills it
		/// on the first call that resolves, and CleanUpStateSettings clears it.
		/// </summary>
		private const string STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME = "uccLocationDecoratedName";
		private const string TAB_PAGE_ID_WORK_ORDERS = "WorkOrders";

		private const string CONTROL_GRID_COLUMN_OPEN_WO = "gcWorkOrderKey";
		private const string CONTROL_EDITBOX_TAKEN_BY = "SearchEdit_ebTakenByFirstName";

		private string m_MapID = "Map1";
		private string m_GridID = "gdSRSearch";

		//Map Related
        private ArrayList m_PreviousMappedList = new ArrayList();

		private string LoadWaterOffFlag = "ON";
		private string LoadCaseManagementFlag = "ON";
		private string LoadMapFlag = "ON";
		private string JobListSearchFlag = "ON";
		private string LoadHistoryFlag = "ON";

		#endregion Constant Declaration...

        #region License Declaration...
        
        /// <summary>
        /// SetDefaultValues and SetComponentVisibilityInAssociationTab pass these license names to
        /// CurrentUser.HasLicense to decide which components are created and which grids are shown.
        /// </summary>
        private const string m_licWorkMgmt	     = "Work Management";
		private const string m_licCDR		     = "CDR";

        private const string m_LicIncident       = "Incident";
        private const string m_licCDRCodeEnforcement = "CDR Code Enforcement";
		private const string m_licAssetInsp		 = "Asset Management";
		private const string m_licOneOffCharge   = "Billing";

        #endregion License Declaration...

		#region Linked Service Request Dec ...

		private const string m_LinkedRequest_Grid_ID = "gdLinkedRequests";
		/// <summary>
		/// Fetched from the configuration context on every access and cast with 'as', so it is null
		/// whenever the stored entry is not a CallCentreConfig.
		/// </summary>
		private CallCentreConfig Config => ServerApplication.ConfigContext.GetConfig("CallCentre") as CallCentreConfig;

		#endregion Linked Service Request Dec ...

			//Asset Inspections
		protected const string m_AssetInspectionServiceRequestCollection = "AssetInspectionServiceRequest";
		protected const string m_AssetInspectionCollection = "AssetInspection"; 
		private const string m_AssetInspGrid = "gdAssetInsp";
        
		//Case Management
		protected const string m_CaseCollection = "Case"; 
		protected const string m_Case_Grid_ID = "gdCases";

		//Service Type/One Off Charge
        protected const string m_OOCServiceRequestCollection = "OOCServiceRequest";
		protected const string m_OneOffChargeCollection = "OneoffChargeCollection"; 
		protected const string m_OneOffChargeGrid = "gdOneOffCharges";
		protected const string m_IncidentGrid = "gdIncidents";
		#endregion Constant Declaration...

		#region State Variables Declaration...

		private const string UCC_PAGE_MAP = "MapPage.ascx";
		private const string UCC_PAGE_MAPERROR = "MapPageError.ascx";
		private const string UCC_PAGE_SCRIPT = "ScriptPage.ascx"; 
		private const string UCC_PAGE_HOMEPAGE = "HomePage.ascx"; 
		private const string UCC_PAGE_CASEMANAGEMENT = "CaseManagementPage.ascx";
		private const string UCC_PAGE_WATEROFF = "WaterOffPage.ascx";

		/// <summary>
		/// Tab page paths begin with a slash because PreloadTabPane appends them directly to
		/// PagePath, e.g. PagePath + "/LocationCallerPage.ascx".
		/// </summary>
		private const string TAB_PAGE_LOCATION_CALLER = "/LocationCallerPage.ascx"; 

		private const string TAB_PAGE_PROBLEM_DETAILS = "/ProblemDetailsPage.ascx"; 
		private const string TAB_PAGE_PROBLEM_DETAILS_PANEL = "/ProblemDetailsPanelPage.ascx"; 
		private const string TAB_PAGE_WORKORDERS = "/WorkOrdersPage.ascx"; 
		private const string TAB_PAGE_ASSOCIATIONS = "/AssociationsPage.ascx"; 
		private const string TAB_PAGE_DETAIL = "/DetailPage.ascx"; 
		private const string TAB_PAGE_PRIMARYCALLER = "/PrimaryCallerPage.ascx";
		private const string TAB_PAGE_OTHERCALLERS = "/OtherCallersPage.ascx"; 
		private const string TAB_PAGE_CUSTOMER_COMMENTS = "/CustomerCommentsPage.ascx";  
		private const string TAB_PAGE_SR_COMMENTS = "/ServiceRequestCommentsPage.ascx";  
		private const string TAB_PAGE_CUSTOMER_COMMENTS_ONDETAILSTAB = "/CustomerCommentsPageOnDetailsTab.ascx";   
		private const string TAB_PAGE_SR_COMMENTS_ONDETAILSTAB = "/ServiceRequestCommentsPageOnDetailsTab.ascx";   
        
		/// <summary>
		/// These hold the same file names as TAB_PAGE_CUSTOMER_COMMENTS and TAB_PAGE_SR_COMMENTS,
		/// so a tab loaded from either constant gets the same control.
		/// </summary>
		private const string TAB_PAGE_CUSTOMER_COMMENTS1 = "/CustomerCommentsPage.ascx";  
		private const string TAB_PAGE_SR_COMMENTS1 = "/ServiceRequestCommentsPage.ascx";  

		/// <summary>
		/// PreloadTabPane compares TabPage.ID with these IDs in its switch; a tab whose ID is not
		/// listed there gets no content.
		/// </summary>
		private const string TAB_PAGE_ID_LOCATIONCALLER = "LocationCaller"; 
		private const string TAB_PAGE_ID_PROBLEMDETAILS = "ProblemDetails"; 
		private const string TAB_PAGE_ID_PROBLEMDETAILSPANEL = "tabProblemDetailsPanel"; 
		private const string TAB_PAGE_ID_JOBSTATUSPANEL	= "tabJobStatusPanel"; 
		/// <summary>
		/// Holds the same value as TAB_PAGE_ID_WORK_ORDERS and BOUND_WORK_ORDERS; the
		/// PreloadTabPane switch uses this one.
		/// </summary>
		private const string TAB_PAGE_ID_WORKORDERS = "WorkOrders"; 
		private const string TAB_PAGE_ID_ASSOCIATIONS = "Associations"; 
		private const string TAB_PAGE_ID_DETAIL = "DetailPage"; 
		private const string TAB_PAGE_ID_JOBSRESULTS = "tpJobsList"; 
		private const string TAB_PAGE_ID_ADDRESSSEARCHRESULTS = "tpAddrSearchResults";
		private const string TAB_PAGE_ID_HISTORY_SEARCH = "tpHistorySearch";

		private const string TAB_PAGE_ID_OTHERCALLERS = "tpOtherCallers"; 
		private const string TAB_PAGE_ID_PRIMARYCALLER = "tpPrimaryCaller";
		private const string TAB_PAGE_ID_COMMENTS_CUSTOMER = "tabCustomerComments";
		private const string TAB_PAGE_ID_COMMENTS_CUSTOMER_ONDETAILSTAB = "tabCustomerCommentsOnDetailsTab";
		private const string TAB_PAGE_ID_COMMENTS_SERVICEREQUEST = "tabServiceRequestComments";
		private const string TAB_PAGE_ID_COMMENTS_SERVICEREQUEST_ONDETAILSTAB = "tabServiceRequestCommentsOnDetailsTab";
		private const string TAB_PAGE_ID_COMMENTS_CUSTOMER1 = "tabCustomerComments1";
		private const string TAB_PAGE_ID_COMMENTS_SERVICEREQUEST1 = "tabServiceRequestComments1";

		private const string BOUND_CUSTOMER_CALL = "CustomerCall";
		/// <summary>
		/// Alias of BOUND_CUSTOMER_CALL, so both names address the same component in CompList.
		/// </summary>
		private const string m_CustomerCall = BOUND_CUSTOMER_CALL;
		private const string BOUND_CUSTOMER_CALL_COLLECTION = "CustomerCallCollection";

		private const string m_OtherCalls_Grid_ID = "gdOtherCalls";

		/// <summary>
		/// State keys used with SaveStateValue and GetStateValue; CleanUpStateSettings clears most
		/// of them, so a new key added here usually needs a matching ClearStateValue there.
		/// </summary>
		private const string STATE_VARIABLE_SCRIPT_TREE_CONTENT = "ScriptTreeContent";
		private const string STATE_VARIABLE_UCC_PAGE_CURRENT = "CurrentPage";
		private const string STATE_VARIABLE_SEARCH_CRITERIA = "SearchCriteria";
		private const string STATE_VARIABLE_DROP_DOWN_SELECTION_LIST = "DropDownSelectionList"; 
		/// <summary>
		/// SetDefaultValues sets the swap count and the node link table together, and only when no
		/// node link table exists yet.
		/// </summary>
		private const string STATE_VARIABLE_SWAP_COUNT = "SwapCount"; 
		private const string STATE_VARIABLE_LAST_URL_TYPE = "LastURLType"; 
		private const string STATE_VARIABLE_CONTROL_NODE_LINKS = "ControlNodeLinks"; 
		private const string STATE_VARIABLE_CURRENT_SR_SAVED = "CurrentSRSaved"; 
		private const string STATE_VARIABLE_CONTROL_TABPANE_CALLCENTRE_DECORATEDNAME = "CallCentreTabPaneDecoratedName"; 

		private const string STATE_VARIABLE_CURRENT_DISPLAY_PAGE = "CurrentDisplayPage"; 
		private const string STATE_VARIABLE_VALIDATE_SAVE = "ValidateChildOnSave"; 
		/// <summary>
		/// SetDefaultValues resets this to 1 for each new call.
		/// </summary>
		private const string STATE_VARIABLE_CURRENT_LOCATION = "CurrentLoadedAddress"; 

		private const string STATE_VARIABLE_DETAIL_PAGES_EXT = "DetailPageStateInfo"; 

		private const string STATE_VARIABLE_MAP_LOADED = "MapLoaded";

		#endregion State Variables Declaration...

		#region Field Declaration...
		private const string CONTROL_VALUE_DROPDOWN_NO_SELECTION = "BLANK";

		private const string CONFIG_FILENAME = "CallCentre.config";

		private const string CONTROL_EVENT_PROBLEM_DD_SELECTED = "ProblemDDSelected";
		private const string CONTROL_EVENT_PROBLEM_SCRIPT_CLICKED = "ProblemScriptClicked";

		private const string NODE_ATTRIBUTE_BLANK_URL = "BlankUrl";
		private const string TAB_PAGE_ADDR_SEARCH_RESULTS = "/AddrSearchResultsPage.ascx"; 
		private const string TAB_PAGE_JOB_LIST = "/JobListPage.ascx"; 
		private const string TAB_PAGE_HISTORY_SEARCH = "/HistorySearchPage.ascx"; 
		private const string PAGE_NAME_CALLCENTRE = "CallCentre.aspx";
		private const string PAGE_NAME_IMPACTPOPUP = "ImpactPopup.aspx";
		private const string PAGE_NAME_SEVERITYPOPUP = "SeverityPopup.aspx";
		private const string PAGE_NAME_DUPLICATEREQUESTS = "DuplicateRequests.aspx";
		private const string PAGE_NAME_RESOLUTIONPOPUP = "ResolutionPopup.aspx";
		private const string PAGE_NAME_AUTORESCONFIRMATION = "AutoResConfirmation.aspx";
		private const string PAGE_NAME_SELECTPARCELADDRESS = "SelectParcelAddress.aspx";
		private const string ADDRESS_CONTROL_MONIKER = "Welririx.Property.AddressCompactApplet";

		private const string CONTROL_ADDRESS_SEARCH_GRID = "AddrGrid";
		private const string cbOwnerID = "CB_Owner";
		private const string cbTenantID = "CB_Tenant";
		private const string  cbWaterID = "CB_Water";
		private const string cbSewerID = "CB_Sewer";
		private const string ebPhone = "ebDayPhone";
		private const string ebMobile = "ebMobile";

		private const string ctrlCustomerComments = "CustomerComments";
		private const string ctrlCustomerCommentsOnDetailsTab = "CustomerCommentsOnDetailsTab";
		private const string ctrlSRComments = "SRComments";
		private const string ctrlSRCommentsOnDetailsTab = "SRCommentsOnDetailsTab";

		/// <summary>
		/// State key for the call start time; InitView stores the server's current date under it
		/// and CleanUpStateSettings removes it.
		/// </summary>
		private const string m_CallStartTime = "CallStart";
		#endregion Field Declaration...

		/// <summary>
		/// Turns on both search window flags; the overrides above pass the values straight to the
		/// base class.
		/// </summary>
		public CallCentreApplet() : base()
		{
            this.SearchPerformFromWindow = true;
            this.SearchPerformToWindow = true;
        }

		/// <summary>
		/// Resets the applet for a new call. It captures any service request and customer call
		/// already in CompList, runs the base defaults, seeds state, and clears the list. It then
		/// re-adds the captured components or new ones created by moniker, resets the request's
		/// fields, and adds license-dependent collections. Failures come back as a Result rather
		/// than as an exception.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result retRes = Result.Success;

			try
			{

                // These are captured before CompList.Clear below, which would otherwise discard
                // them; when CompList is null both stay null and new components are created by
                // moniker.
                IServiceRequest srQuery = null;
                ICustomerCall calQuery = null;
				if(CompList != null)
				{
                    srQuery = CompList.GetByID(BOUND_SERVICE_REQUEST) as IServiceRequest;
                    calQuery = CompList.GetByID(BOUND_CUSTOMER_CALL) as ICustomerCall;
                   
				}

                retRes = base.SetDefaultValues();

                SaveStateValue("AssociationsTabAdded", false);
                SaveStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE, PAGE_NAME_CALLCENTRE);
                SaveStateValue(STATE_VARIABLE_LAST_URL_TYPE, ScriptURLType.File);           

                // The swap count and node link table are created only when absent, so an existing
                // link table is kept across repeated defaults.
                if (GetStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS) == null)
                {
                    SaveStateValue(STATE_VARIABLE_SWAP_COUNT, 0);
                    SaveStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS, new Hashtable());
                }

                SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, false);
                SaveStateValue(STATE_VARIABLE_CURRENT_LOCATION, 1);
                SaveStateValue("LastSelectedTab", "");
                // Empties the component list; everything the page binds to is added again after
                // this point.
                retRes = CompList.Clear(); 
                CheckResult(retRes);


                // The captured request goes back under the same ID so bindings still find it;
                // otherwise a new ServiceRequest is created from its moniker.
                if (srQuery != null)
					CompList.Add(srQuery, BOUND_SERVICE_REQUEST);
				else
					CompList.Add("Welririx.CRM.ServiceRequest", BOUND_SERVICE_REQUEST);

                // Both service request collections use the same moniker but different IDs, so
                // search results and linked requests stay separate.
                CompList.Add("Welririx.CRM.ServiceRequestCollection", BOUND_SERVICE_REQUEST_COLLECTION);
				CompList.Add("Welririx.WorkManagement.WorkOrderCollection", BOUND_WORK_ORDERS);
                CompList.Add("Welririx.CRM.ServiceRequestCollection", BOUND_LINKED_SERVICE_REQUESTS);


                if (calQuery != null)
					CompList.Add(calQuery, BOUND_CUSTOMER_CALL);
				else
					CompList.Add("Welririx.CRM.CustomerCall", BOUND_CUSTOMER_CALL);

				// The direct cast turns a wrongly typed component into an InvalidCastException,
				// which the generic catch returns as an error Result; a missing one raises the
				// explicit error below.
				IServiceRequest srBound = (IServiceRequest) CompList.GetByID(BOUND_SERVICE_REQUEST);
				if (srBound == null)
					throw new WelririxException(new Result(0, ResultSeverity.error, "Bound service request was not set"));
				
				// Puts the request, whether reused or new, into a first-call state: number zero,
				// one call received, and every status flag false.
				srBound.ServiceRequestNumber = 0;
				srBound.RequestType.AutoLoad = false;
				srBound.NumberOfCallsReceived = 1;
				srBound.HasCase = false;
				srBound.WasInspected = false;
				srBound.HasIncompleteWork = false;
				srBound.IsResolved = false;
				
				// The taken-by employee comes from the current user. The load result is added to
				// retRes rather than thrown, so a failed load does not stop the setup.
				srBound.TakenBy.EmployeeID = CurrentUser.Employee.EmployeeID;
				retRes += srBound.TakenBy.LoadByID();

				ICustomerCall calBound = (ICustomerCall) CompList.GetByID(BOUND_CUSTOMER_CALL);
				if (calBound == null)
					throw new WelririxException(new Result(0, ResultSeverity.error, "Could not create customer call"));
				// The customer call is marked as both the initial and the primary caller, with
				// automatic loading off for it and its contact.
				calBound.AutoLoad = false;
				calBound.Contact.AutoLoad = false;
				calBound.IsInitialCaller = true;
				calBound.IsPrimaryCaller = true;

                // The global request type settings are loaded once here and kept in CompList under
                // m_RequestTypeGlobal for later lookup.
                IServiceRequestTypeGlobalSetting requestTypeGlobalSetting = (IServiceRequestTypeGlobalSetting)NewComponent("Welririx.CRM.ServiceRequestTypeGlobalSetting", CurrentUser);
                retRes += requestTypeGlobalSetting.LoadGlobalSettingsInstance();
                CompList.Add(requestTypeGlobalSetting, m_RequestTypeGlobal);

                // These collections exist only for licensed users, so code that fetches them by ID
                // must allow for their absence.
                if (CurrentUser.HasLicense(m_licAssetInsp))
                {
                    CompList.Add(NewComponent("Welririx.AssetManagement.AssetInspectionServiceRequestCollection", CurrentUser), m_AssetInspectionServiceRequestCollection);
                    CompList.Add(NewComponent("Welririx.AssetManagement.AssetInspectionCollection", CurrentUser), m_AssetInspectionCollection);
                }
                if (CurrentUser.HasLicense(m_licOneOffCharge))
                {
                    CompList.Add(NewComponent("Welririx.Billing.OOCServiceRequestCollection", CurrentUser), m_OOCServiceRequestCollection);
                    CompList.Add(NewComponent("Welririx.Billing.OneoffChargeCollection", CurrentUser), m_OneOffChargeCollection);
                }
                if (CurrentUser.HasLicense(m_licCDRCodeEnforcement))
                {
                    CompList.Add(NewComponent("Welririx.CDR.CodeEnforcement.CaseCollection", CurrentUser), m_CaseCollection);
                }
                if (CurrentUser.HasLicense(m_LicIncident))
                {
                    CompList.Add(NewComponent
                        ("Welririx.Incident.IncidentCollection", CurrentUser), BOUND_INCIDENTS);
                }
                // The command is added only when the account box exists on the page. Required
                // becomes true only if the request type needs an account and the user also holds
                // access item 17415; for example, a required account without that access gives
                // false.
                if (GetDecoratedName(CONTROL_EDITBOX_ACCOUNT_NUMBER) != null)
                {
                    retRes += Page.AddCommand
                        (new CmdSetControlAttribute
                        (GetDecoratedName(CONTROL_EDITBOX_ACCOUNT_NUMBER), //Name of control
                        "Required",  //Name of attribute to set
                        ((srBound.RequestType.IsAccountRequired == true) //Value of attribute
                        && CurrentUser.HasAccess(17415)))); //If the user has access to account editbox then only set 

                }

				// Sets the page to validate on the client.
				base.PageValidationMode = PageValidationMode.Client;
			}
			catch (WelririxException e)
			
			{
				// A WelririxException returns its own Result; any other exception is wrapped below
				// as an error Result with its message, so nothing thrown inside the try leaves
				// this method.
				return e.Res;
			}
			catch (Exception e)
			{
				return new Result(0, ResultSeverity.error, e.Message);
			}
			return retRes;


		}

		/// <summary>
		/// Calls the base cleanup first, then removes this applet's state, including literal keys
		/// and control IDs used as keys. Any key that SetDefaultValues or PreloadTabPane saves
		/// belongs here too.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT);
			ClearStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
			ClearStateValue(STATE_VARIABLE_DROP_DOWN_SELECTION_LIST);
			ClearStateValue(STATE_VARIABLE_LAST_URL_TYPE);
			ClearStateValue(STATE_VARIABLE_SWAP_COUNT);
			ClearStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS);
			ClearStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
			ClearStateValue(STATE_VARIABLE_CONTROL_TABPANE_CALLCENTRE_DECORATEDNAME);
			ClearStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE);
			ClearStateValue("ServiceRequestNumber");
			ClearStateValue(STATE_VARIABLE_CURRENT_LOCATION);
			ClearStateValue("DuplicateRequestDataTable");
			ClearStateValue(STATE_VARIABLE_VALIDATE_SAVE);
			ClearStateValue("LastSelectedTab");
			ClearStateValue("GBRightPanelID");
			ClearStateValue(CONTROL_BUTTON_FROM_ADDRESS);
			ClearStateValue(CONTROL_BUTTON_FROM_CONTACT);
			ClearStateValue(m_CallStartTime);
			ClearStateValue(STATE_VARIABLE_DETAIL_PAGES_EXT);
			ClearStateValue(STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME);
			ClearStateValue("AssociationsTabAdded");
			ClearStateValue("LastRequestType");
			ClearStateValue(STATE_VARIABLE_MAP_LOADED);
           
		}

		public override Result InitView()
		{
			// The call start time is stored before the view is set, so it reflects when the call
			// screen was opened.
			SaveStateValue(m_CallStartTime, Welririx.Core.ServerApplication.GetDateNow()); 
			Result retRes = SetViewPage(PageUrl);

			return retRes;
		}
		/// <summary>
		/// Swaps viewPage into the container. On the first call where uccID resolves, its decorated
		/// name is cached in state; later calls reuse that cached name whatever uccID they pass. If
		/// the name never resolves, nothing is swapped.
		/// </summary>
		private void LoadUserControlContainer(string uccID, string viewPage)
		{
			Result retRes = Result.Success;

			if(GetStateValue(STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME) == null 
				&& GetDecoratedName(uccID) != null)
				SaveStateValue(STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME, GetDecoratedName(uccID));
			
			if(GetStateValue(STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME) != null)
			{				
				retRes = SwapView((string)GetStateValue(STATE_VARIABLE_UCC_LOCATION_DECORATED_NAME), viewPage);
				CheckResult(retRes);
			}
		}

		/// <summary>
		/// For every tab owned by this applet's moniker, sets AppletId to this instance and loads
		/// the control that matches its ID. Tabs with other monikers are left alone. If the pane is
		/// not found the loop throws a NullReferenceException, and any child that is not a TabPage
		/// throws an InvalidCastException.
		/// </summary>
		private void PreloadTabPane(string TabPaneID)
		{
			var page = VContext.Page;
			Result sRes = null;
			TabPane tabPane = null;

			tabPane = FindControl(TabPaneID) as TabPane;
			foreach (TabPage tpPage in tabPane.Controls)
			{
				if(tpPage.Moniker == "Welririx.CRM.CallCentre.CallCentreApplet")
				{
					tpPage.AppletId = VContext.InstanceId;
					switch(tpPage.ID)
					{
						case TAB_PAGE_ID_LOCATIONCALLER:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_LOCATION_CALLER);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_ADDRESS:							
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_ADDRESS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_DETAIL:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_DETAIL);
							CheckResult(sRes);
							// The detail page's decorated name is looked up after LoadContent,
							// once the detail content is in place, and is then saved for later
							// use.
							SaveStateValue(STATE_VARIABLE_CONTROL_TABPANE_CALLCENTRE_DECORATEDNAME, GetDecoratedName(CONTROL_UCC_DETAILPAGE));
							break;
						case TAB_PAGE_ID_WORKORDERS:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_WORKORDERS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_PROBLEMDETAILS:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_PROBLEM_DETAILS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_JOBSRESULTS:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_JOB_LIST);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_ADDRESSSEARCHRESULTS:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_ADDR_SEARCH_RESULTS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_HISTORY_SEARCH:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_HISTORY_SEARCH);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_PRIMARYCALLER:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_PRIMARYCALLER);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_OTHERCALLERS:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_OTHERCALLERS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_COMMENTS_CUSTOMER:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_CUSTOMER_COMMENTS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_COMMENTS_CUSTOMER_ONDETAILSTAB:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_CUSTOMER_COMMENTS_ONDETAILSTAB);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_COMMENTS_SERVICEREQUEST:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_SR_COMMENTS);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_COMMENTS_SERVICEREQUEST_ONDETAILSTAB:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_SR_COMMENTS_ONDETAILSTAB);
							CheckResult(sRes);
							break;
						case TAB_PAGE_ID_PROBLEMDETAILSPANEL:
							sRes = tpPage.LoadContent(PagePath + TAB_PAGE_PROBLEM_DETAILS_PANEL);
							CheckResult(sRes);
							break;
					}
				}
			}				
		}
		/// <summary>
		/// Each association grid is shown only for users holding its license; the cases grid needs
		/// both the CDR and the CDR Code Enforcement licenses.
		/// </summary>
		private void SetComponentVisibilityInAssociationTab()
		{
			SetGridVisibility(m_WorkOrdersGrid, CurrentUser.HasLicense(m_licWorkMgmt));
			SetGridVisibility(m_AssetInspGrid, CurrentUser.HasLicense(m_licAssetInsp));
			SetGridVisibility(m_Case_Grid_ID, (CurrentUser.HasLicense(m_licCDR) && CurrentUser.HasLicense(m_licCDRCodeEnforcement)));
			SetGridVisibility(m_OneOffChargeGrid, CurrentUser.HasLicense(m_licOneOffCharge));
            SetGridVisibility(m_IncidentGrid, CurrentUser.HasLicense(m_LicIncident));
		}
		/// <summary>
		/// Load Linked service Requests from BoundService request
		/// </summary>
		/// <returns>Result</returns>
		private Result LoadLinkedServiceRequestsToGrid()
		{
			Result retRes = Result.Success;
			//Reusing the same class to load the list of Linked Service requests
			DataSetPager pgrSrDset = null;
			retRes = SearchLinkedServiceRequest(out pgrSrDset);
			// Only the first table of the pager is used, so the search must put its rows in
			// Tables[0].
			if(retRes.IsSuccess && pgrSrDset !=null)
			{
				//ServiceRequestType column needs to be inserted as AST linking for 2 identical service requests would differ between child or parent request so we need to have a common column
				DataTablePager pgrLDTable = MergeRequestTypeColumn(pgrSrDset.Tables[0]);
				//Load the Data to the Grid
				retRes = LoadDataTableToGrid(pgrLDTable,m_LinkedRequest_Grid_ID);
			}
			return retRes;
		}
	}
}
