/*
 * Fills in the call-centre form's address, impact and severity data, and loads the history,
 * case-management and water-off search grids for a partial class of the applet. A contact's
 * addresses come from a configured formula, and the row count decides what happens: none shows a
 * message, one loads that address directly, and several open a popup whose callback loads the
 * chosen key. Grid loading lets a formula fill query containers, adds a GPS bounding box and
 * distance column around the current address, runs the query, and pushes the rows to a grid only
 * when the current page matches. The bound "ServiceRequest" component in CompList is the state
 * these methods share. Control access goes through decorated names, and non-warning failures
 * become WelririxException through CheckResult.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Property;
using Welririx.Resources;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CRM.CallCentre
{
    public partial class CallCentreApplet : Welririx.Search.SearchApplet
    {
        #region Populate Address from Contact
        /// <summary>
        /// Saves caller comments before the lookup, then asks the configured formula for the
        /// contact's addresses. The formula is expected to put a DataSet at index 0 of the
        /// parameter list, and its first table holds one row per address.
        /// </summary>
        private void PopulateAddressFromContact()
        {
            // Load the DataSet containing the data
            Result oResult;


            IContact oContact = GetContact();

            // attempt to retrieve the addresses from the selected contact

            SetCallerComments();
            
            // A contact key or formula key of 1 or less skips the whole lookup without any
            // message.
            if ((oContact.ContactKey > 1) && (Config.PopulateFromContactFormulaKey > 1))
            {
                ArrayList oParamsArray = new ArrayList();
                object o;
                // The parameter list is passed in so the formula can fill it. The out value is not
                // read.
                oResult = ServerApplication.InvokeSpecificEvent(Config.PopulateFromContactFormulaKey, CurrentUser, out o, oParamsArray, oContact);
                // CheckResult throws for any failure that is not a warning, so the IsSuccess test
                // below only filters out warnings.
                CheckResult(oResult);
                if (oResult.IsSuccess)
                {
                    DataSet ds = null;
                    DataTable dt = null;
                    int iCountDataRow = 0;

                    // The count stays 0 when the list is empty or the DataSet has no tables or
                    // rows, and that sends control to the "no addresses" message. A non-DataSet
                    // first element makes the cast throw.
                    if ((oParamsArray != null) && (oParamsArray.Count > 0))
                    {
                        ds = (DataSet) oParamsArray[0];
                        if ((ds.Tables != null) && (ds.Tables.Count > 0))
                        {
                            dt = ds.Tables[0];
                            if ((dt.Rows != null) && (dt.Rows.Count > 0))
                            {
                                iCountDataRow = dt.Rows.Count;
                            }
                        }
                    }


                    // The row count picks the path. For example, 0 rows shows a message, 1 row
                    // loads that address straight away, and 3 rows open the selection popup.
                    if (iCountDataRow == 0)
                    {
                        string strMessage = "There are no addresses associated with this contact.";
                        // The literal above is replaced at once by the localized resource text.
                        strMessage = LoadLocalString("NoAssociatedAddressesForContact");

                        OpenMessageBox(strMessage);
                    }
                    else if (iCountDataRow == 1)
                    {
                        DataRow oDataRow = dt.Rows[0];
                        // The "AddressKey" column must hold a boxed int, otherwise the cast
                        // throws.
                        int iAddressKey = (int) oDataRow["AddressKey"];
                        IAddress oAddress = (IAddress) NewComponent("Welririx.Property.Address", CurrentUser);
                        oAddress.AddressKey = iAddressKey;
                        oAddress.LoadByKey();

                        // Load the selected address' information 
                        oResult = LoadAddessGeneral(oAddress.AddressKey);

                        GetOwnerStatus(oContact.ContactKey, oAddress.AddressKey);

                        // The loaded address is attached to the shared bound service request so
                        // that later steps see the same address.
                        IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID("ServiceRequest");
                        oServiceRequest.Address = oAddress;
                    }
                    else
                    {
                        // more than one address detected -> open Address Popupwindow
                        try
                        {
                            // The popup receives the whole address table. When the user picks a
                            // row, BackFromAddressSelection is called with the chosen key. Any
                            // exception here, including one from CheckResult, is shown in a
                            // message box instead of being passed up.
                            oResult = CallChildApplet("Welririx.CRM.CallCentre.AddressPopupApplet", new Welririx.UI.Web.Events.EventDelegate(BackFromAddressSelection), dt);
                            CheckResult(oResult);
                        }
                        catch (Exception exc)
                        {
                            OpenMessageBox("Error: " + exc.Message);
                        }
                    }

                }
            }
        }
        

        /// <summary>
        /// Popup-closed handler that always reruns the address search, without first checking
        /// whether an address is loaded.
        /// </summary>
        public Result OnAddressPopupClosed(params object[] args)
        {
            return (ValidateAddressAndUpdateGIS(false));
        }

        /// <summary>
        /// Reads the service request comments first, then triggers "PerformSearch" on the address
        /// child control. When the control is absent, or the address key cannot be read, no search
        /// runs and the accumulated result is returned.
        /// </summary>
        Result ValidateAddressAndUpdateGIS(bool verifyAddressIsLoaded)
        {
            Result oResult = Result.Success;
            GetServiceRequestComments();

            VisualDelegate oAddressControl = this.FindChild(ADDRESS_CONTROL_MONIKER);
            if (oAddressControl != null)
            {
                int iAddressKey;
                // The += merges the key lookup outcome into the running result instead of
                // replacing it.
                oResult += GetAddressKey(out iAddressKey);
                if (oResult.IsSuccess)
                {
                    // When verifyAddressIsLoaded is false, the search always runs. When it is
                    // true, the search runs only when the key is 1. For example, true with key 57
                    // skips the search, and true with key 1 runs it.
                    if ((verifyAddressIsLoaded && iAddressKey == 1) || (!verifyAddressIsLoaded))
                    {
                        oResult = CallChildApplet(oAddressControl, "PerformSearch", null);
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Popup callback that mirrors the single-row branch of PopulateAddressFromContact: it
        /// loads the address, computes owner status and binds the address to the service request.
        /// An empty args array returns Success and changes nothing, and args[0] must be a boxed
        /// int.
        /// </summary>
        public Result BackFromAddressSelection(params object[] args)
        {
            Result oResult = Result.Success;


            if (args.Length > 0)
            {
                int iSelectedAddressKey = (int) args[0];

                IAddress oAddress = (IAddress) NewComponent("Welririx.Property.Address", CurrentUser);
                oAddress.AddressKey = iSelectedAddressKey;
                oAddress.LoadByKey();

                // Load the selected address' information 
                oResult = LoadAddessGeneral(iSelectedAddressKey);

                // The contact is fetched again here because the callback receives only the
                // selected address key.
                IContact oContact = GetContact();
                GetOwnerStatus(oContact.ContactKey, oAddress.AddressKey);

                IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID("ServiceRequest");
                oServiceRequest.Address = oAddress;
            }

            return (oResult);
        }
        #endregion


        #region Impact and Severity codes
        /// <summary>
        /// Loads the impact and severity records linked to the request type and queues two dropdown
        /// commands on the page. Each list starts with a blank entry valued "1" and then adds only
        /// codes whose date window includes now.
        /// </summary>
        private void GetCurrentImpactsAndSeverities(IServiceRequestType oServiceRequestType)
        {
            Result oResult;
            IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID("ServiceRequest");

            IServiceRequestImpactCollection oImpacts = (IServiceRequestImpactCollection) NewComponent("Welririx.CRM.ServiceRequestImpactCollection", CurrentUser);

            // This gets the impact codes that relate to this service request type
            DBOperativeCollection dbops = new DBOperativeCollection();
            // Restricts impacts to those whose ServiceRequestType equals the given type key. The
            // severities below use the same filter.
            dbops.Add(new IDOperativeByCommonID("CRM", "ServiceRequestImpact.ServiceRequestType", ComparisonOperator.Equal, oServiceRequestType.RequestTypeKey));

            oResult = oImpacts.Load(dbops);
            CheckResult(oResult);

            CmdSetDropDownBoxSelections oImpactCommand = new CmdSetDropDownBoxSelections(GetDecoratedName(CONTROL_DROPDOWNBOX_IMPACT));
            // The blank entry's value "1" matches the key 1 that new requests are reset to at the
            // end of this method, so that the blank entry is the one selected.
            oImpactCommand.AddSelection("", "1");
            foreach (IServiceRequestImpact oImpact in oImpacts)
            {
                // DateTime.MinValue means the date is not set. The effective date is inclusive and
                // the expiry date is exclusive. For example, a code expiring exactly now is left
                // out, while one becoming effective exactly now is included.
                if ((oImpact.EffectiveDate == DateTime.MinValue) || (oImpact.EffectiveDate <= ServerApplication.GetDateNow()))
                {
                    if ((oImpact.ExpireDate == DateTime.MinValue) || (oImpact.ExpireDate > ServerApplication.GetDateNow()))
                    {
                        oImpactCommand.AddSelection(oImpact.Code, oImpact.ServiceRequestImpactKey.ToString());
                    }
                }
            }
            // The selections reach the dropdown only through this queued page command. The
            // control's value is not set directly.
            Page.AddCommand(oImpactCommand);

            IServiceRequestSeverityCollection oSeverities = (IServiceRequestSeverityCollection)NewComponent("Welririx.CRM.ServiceRequestSeverityCollection", CurrentUser);
            dbops = new DBOperativeCollection();
            dbops.Add(new IDOperativeByCommonID("CRM", "ServiceRequestSeverity.ServiceRequestType", ComparisonOperator.Equal, oServiceRequestType.RequestTypeKey));
            oResult = oSeverities.Load(dbops);
            CheckResult(oResult);

            CmdSetDropDownBoxSelections oSeverityCommand = new CmdSetDropDownBoxSelections(GetDecoratedName(CONTROL_DROPDOWNBOX_SEVERITY));
            oSeverityCommand.AddSelection("", "1");
            foreach (IServiceRequestSeverity oSeverity in oSeverities)
            {
                if ((oSeverity.EffectiveDate == DateTime.MinValue) || (oSeverity.EffectiveDate <= ServerApplication.GetDateNow()))
                {
                    if ((oSeverity.ExpireDate == DateTime.MinValue) || (oSeverity.ExpireDate > ServerApplication.GetDateNow()))
                    {
                        oSeverityCommand.AddSelection(oSeverity.Code, oSeverity.ServiceRequestSeverityKey.ToString());
                    }
                }
            }
            Page.AddCommand(oSeverityCommand);

            // A request numbered 0 or 1 gets impact and severity key 1, the blank entry. Requests
            // with any other number keep their current selections.
            if ((oServiceRequest.ServiceRequestNumber == 0) || (oServiceRequest.ServiceRequestNumber == 1))
            {
                oServiceRequest.Impact.ServiceRequestImpactKey = 1;
                oServiceRequest.Severity.ServiceRequestSeverityKey = 1;
            }
        }
        #endregion


        #region Utilities

        /// <summary>
        /// Returns false whenever reading or unboxing the value throws, for example when the
        /// control value is null or is not a bool.
        /// </summary>
        private bool IsCheckBoxChecked(string controlid)
        {
            bool result = false;
            try
            {
                result = (bool) GetControlValue(controlid);
            }
            catch (WelririxException)
            {
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Lets the same criteria code feed either container type. Standard adds to a
        /// DBOperativeCollection, and Union adds the operative as the second argument of
        /// DBUnion.Add with null first. Any other type adds nothing. The container must match the
        /// type, otherwise the cast throws.
        /// </summary>
        private void AddIDOperative(IDOperativeType ot, object operativeCollection, IDOperative operative)
        {
            switch (ot)
            {
                case IDOperativeType.Standard:
                    ((DBOperativeCollection) operativeCollection).Add(operative);
                    break;
                case IDOperativeType.Union:
                    ((DBUnion)operativeCollection).Add(null, operative);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The free-form SQL overload uses the opposite DBUnion slot: the SQL goes as the first
        /// argument, with null second.
        /// </summary>
        private void AddIDOperative(IDOperativeType ot, object operativeCollection, string FreeFormSql)
        {
            switch (ot)
            {
                case IDOperativeType.Standard:
                    ((DBOperativeCollection) operativeCollection).Add(new IDOpFreeForm(FreeFormSql));
                    break;
                case IDOperativeType.Union:
                    ((DBUnion)operativeCollection).Add(new IDOpFreeForm(FreeFormSql), null);
                    break;
                default:
                    break;
            }

        }

        #endregion


        #region Load Grid Functions

        /// <summary>
        /// Load the Grid Data using the given search formula.
        /// </summary>
        /// <param name="radius">Search radius around the current address</param>
        /// <param name="PageName">PageName will be either UCC_PAGE_CASEMANAGEMENT or UCC_PAGE_WATEROFF</param>
        /// <returns>Returns the Grid Rows Record Count</returns>
        private int LoadData(double radius, int FormulaKey, DataLoadingType dataLoadingType, string PageName, string GridName)
        {
            // Both override flags default to false, so whether the grid is filled depends on the
            // current-page state.
            return LoadData(radius, FormulaKey, dataLoadingType, PageName, GridName, false, false);
        }
        /// <summary>
        /// Function to load data on the grid. The two extra parameters allow overriding whether the data is added to the grid.
        /// </summary>
        /// <param name="overideDefaultAddDataToGrid">Set to true to override the default</param>
        /// <param name="andAddDataToGrid">Whether the data is added to the grid when overriding</param>
        /// <returns></returns>
        private int LoadData(double radius, int FormulaKey, DataLoadingType dataLoadingType, string PageName, string GridName, bool overideDefaultAddDataToGrid, bool andAddDataToGrid)
        {
            // The steps run in this order: read the address key, let the formula fill the source,
            // event and post-filter containers, add GPS or address-key criteria, run the select,
            // then fill the grid when the page matches. The return value counts rows only for some
            // loading types, described at the recordsCount assignment.
            Result oResult = Result.Success;
            DateTime dtStart = DateTime.Now;
            int recordsCount = 0;
            string distanceFilter = "";

            string schemaName = "CRM";
            string sr_soName = "ServiceRequest";

            IDOperativeType ot;
            DataTablePager oPager = null;

            // This starting value is always overwritten by GetAddressKey below. 1 is the key that
            // the checks in this method treat as "no address".
            int drAddressKey = 1;

            DBOperativeCollection oPostFilter = new DBOperativeCollection();
            DBUnionCollection dp = new DBUnionCollection();

            IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID("ServiceRequest");
            // A missing bound service request is an error, because the formula receives it as an
            // argument.
            if (oServiceRequest == null)
                throw new WelririxException(new Result(0, ResultSeverity.SEVERITY_ERROR, "Bound service request returned null"));

            oResult = GetAddressKey(out drAddressKey);
            CheckResult(oResult, "Error getting address key");

            // A formula key of 1 or less skips the query entirely. oPager stays null and is still
            // handed to the grid loader further down.
            if (FormulaKey > 1)
            {
                // Case management needs a real address key, above 1, before it queries. History
                // and water-off run without one.
                if ((dataLoadingType != DataLoadingType.CaseManagement) || (drAddressKey > 1))
                {
                    object sqlContext = null;
                    object oSources;
                    object oEvent;
                    // Water-off builds two DBUnion containers and registers them in dp, which is
                    // what gets queried. The other types use plain operative collections, and dp
                    // stays empty.
                    switch (dataLoadingType)
                    {
                        case DataLoadingType.WaterOff:
                                ot = IDOperativeType.Union;

                                oSources = new DBUnion();
                                oEvent = new DBUnion();
                                dp.AddUnion((DBUnion) oSources);
                                dp.AddUnion((DBUnion) oEvent);
                                break;
                        default:
                                ot = IDOperativeType.Standard;

                                oSources = new DBOperativeCollection();
                                oEvent = new DBOperativeCollection();
                                break;
                    }

                    // The formula fills the containers it is given. Its out value is used later as
                    // the query schema for every type except water-off.
                    oResult = ServerApplication.InvokeSpecificEvent(FormulaKey, CurrentUser, out sqlContext, oServiceRequest, oSources, oEvent, oPostFilter);
                    CheckResult(oResult);

                    // A positive radius adds a square GPS box and a distance column. History
                    // passes 0, so it gets neither, and case management without a radius falls
                    // back to matching the exact address key.
                    if (radius > 0)
                    {
                        //Build the GIS Event filter

                        //first, get the the center point of the filter
                        if ((dataLoadingType != DataLoadingType.WaterOff) || (drAddressKey > 1))
                        {
                            IAddress oAddress = (IAddress) NewComponent("Welririx.Property.Address", CurrentUser);
                            if (oAddress == null)
                                throw new WelririxException(new Result(0, ResultSeverity.SEVERITY_ERROR, "Error creating address object"));

                            oAddress.AddressKey = drAddressKey;
                            oResult = oAddress.LoadByKey();
                            CheckResult(oResult);

                            // When the address record is not found, no GPS criteria or distance
                            // column are added.
                            if (!oResult.IsNoDataFound)
                            {
                                double dbXCoord = oAddress.GPSXCoordinate;
                                double dbYCoord = oAddress.GPSYCoordinate;

                                //bounding box for the filter
                                double dbBoxXStart = dbXCoord - radius;
                                // The box is square around the address. For example, X=1000 and
                                // radius=50 allow 950 to 1050 inclusive, and Y is handled the same
                                // way. Points near the corners, up to radius×√2 away, still pass.
                                double dbBoxXEnd = dbXCoord + radius;
                                double dbBoxYStart = dbYCoord - radius;
                                double dbBoxYEnd = dbYCoord + radius;
                                // Build the Distance column filter / calculation

                                switch (dataLoadingType)
                                {
                                    case DataLoadingType.WaterOff:
                                            // Builds a Euclidean distance column rounded to 2
                                            // decimals and formatted with the invariant culture so
                                            // the decimal separator is a dot. A leading comma is
                                            // added only when the union already has selects, so
                                            // the column is appended to an existing select list.
                                            // For example, X=1000 and Y=2000 give
                                            // "ROUND(SQRT(POWER(ADDRESS.GPSX - 1000, 2) +
                                            // POWER(ADDRESS.GPSY - 2000, 2)),2) AS DISTANCE".
                                            if (((DBUnion) oSources).GetSelects().Count > 0)
                                                distanceFilter = ", ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                                            else
                                                distanceFilter = " ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                                            break;
                                    default:
                                            // This is the same comma rule for the standard path,
                                            // based on how many entries the source collection
                                            // already holds.
                                            if (((DBOperativeCollection) oSources).Count > 0)
                                                distanceFilter = ", ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                                            else
                                                distanceFilter = " ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                                            break;
                                }


                                // Add the distance calculation to the criteria.  We have to do it for both DBOperativeCollection and DBUnion, so a helper method is needed

                                AddIDOperative(ot, oSources, distanceFilter);

                                // Build the Address Key filter for the sources.
                                if (ot == IDOperativeType.Union)
                                    ((DBUnion) oSources).Add(new IDOperativeByCommonID(schemaName, sr_soName + ".Address.AddressKey"), null);
                                else
                                    ((DBOperativeCollection) oSources).Add(new IDOperativeByCommonID(schemaName, sr_soName + ".Address.AddressKey"));

                                // Build the GPSX filter for the event
                                AddIDOperative(ot, dataLoadingType != DataLoadingType.CaseManagement ? oSources : oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSXCoordinate", ComparisonOperator.GreaterEqualThan, dbBoxXStart));
                                // The four box predicates go on the source container for every
                                // type except case management, which puts them on the event
                                // container.
                                AddIDOperative(ot, dataLoadingType != DataLoadingType.CaseManagement ? oSources : oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSXCoordinate", ComparisonOperator.LessEqualThan, dbBoxXEnd));
                                // Build the GPSY filter for the event
                                AddIDOperative(ot, dataLoadingType != DataLoadingType.CaseManagement ? oSources : oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSYCoordinate", ComparisonOperator.GreaterEqualThan, dbBoxYStart));
                                AddIDOperative(ot, dataLoadingType != DataLoadingType.CaseManagement ? oSources : oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSYCoordinate", ComparisonOperator.LessEqualThan, dbBoxYEnd));

                                // Build the Event criteria


                                if (dataLoadingType == DataLoadingType.WaterOff)
                                {
                                    // For water-off, the event side repeats the distance column
                                    // and box against work order addresses, using the
                                    // WorkManagement schema instead of CRM.
                                    schemaName = "WorkManagement";
                                    sr_soName = "WorkOrder";

                                    // The comma decision here depends on the event union's own
                                    // select count, which is independent of the source union.
                                    if (((DBUnion) oEvent).GetSelects().Count > 0)
                                        distanceFilter = ", ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                                    else
                                        distanceFilter = " ROUND(SQRT(POWER(ADDRESS.GPSX - " + dbXCoord.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + dbYCoord.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";

                                    AddIDOperative(ot, oEvent, distanceFilter);

                                    // Build the GPSX filter for the event
                                    AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSXCoordinate", ComparisonOperator.GreaterEqualThan, dbBoxXStart));
                                    AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSXCoordinate", ComparisonOperator.LessEqualThan, dbBoxXEnd));
                                    // Build the GPSY filter for the event
                                    AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSYCoordinate", ComparisonOperator.GreaterEqualThan, dbBoxYStart));
                                    AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.GPSYCoordinate", ComparisonOperator.LessEqualThan, dbBoxYEnd));
                                }
                            }
                        }
                    }
                    else if (dataLoadingType == DataLoadingType.CaseManagement)
                    {
                        // Without a radius, case management restricts events to the exact current
                        // address key.
                        if (drAddressKey > 1)
                            AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.AddressKey", ComparisonOperator.Equal, drAddressKey));
                        else
                            AddIDOperative(ot, oEvent, new IDOperativeByCommonID(schemaName, sr_soName + ".Address.AddressKey", ComparisonOperator.Equal, -1));
                    }

                    // Only use the Event SQL if the soure has sql as well.
                    // This is a bit tricky, but it is required so that all search filters are used.

                    CDBSchema soSchema = null;
                    // Water-off queries with a null schema. The other types cast the formula's out
                    // value to CDBSchema, so their formula must return one.
                    if (dataLoadingType != DataLoadingType.WaterOff)
                    {
                        soSchema = (CDBSchema) sqlContext;
                    }

                    DataSource dsMapSourceRows = new DataSource();

                    if (dsMapSourceRows != null)
                    {
                        // When Init fails, the select is skipped, CheckResult is not called on
                        // that result, and oPager stays null.
                        oResult = dsMapSourceRows.Init(soSchema, CurrentUser.GetProvider());

                        if (oResult.IsSuccess)
                        {
                            // Caps the number of rows a single unpaged query may return, using the
                            // system configuration.
                            dsMapSourceRows.MaxRecords = ServerApplication.SysConfig.MaximumUnPagedLookups;

                            DataSetPager oDataSet = null;
                            switch (dataLoadingType)
                            {
                                case DataLoadingType.WaterOff:
                                        // The post-filter overload is used only when the formula
                                        // added post-filter entries. The two overloads return the
                                        // DataSet through out and ref respectively.
                                        if ((oPostFilter != null) && (oPostFilter.Count > 0))
                                            oResult = dsMapSourceRows.Select_AsSingleTable(dp, oPostFilter, out oDataSet);
                                        else
                                            oResult = dsMapSourceRows.Select_AsSingleTable(dp, ref oDataSet);
                                        break;
                                default:
                                        // For standard types, the event criteria are used only
                                        // when the source has criteria. With an empty source, no
                                        // select runs and oDataSet stays null.
                                        if (((DBOperativeCollection) oSources).Count > 0)
                                        {
                                            if ((oPostFilter != null) && (oPostFilter.Count > 0))
                                                oResult = dsMapSourceRows.Select_AsSingleTable((DBOperativeCollection) oSources, (DBOperativeCollection) oEvent, oPostFilter, out oDataSet);
                                            else
                                                oResult = dsMapSourceRows.Select_AsSingleTable((DBOperativeCollection) oSources, (DBOperativeCollection) oEvent, ref oDataSet);
                                        }
                                        break;
                            }

                            CheckResult(oResult);

                            if (oDataSet != null)
                            {
                                oPager = oDataSet.Tables[0];
                                // The count is returned only for case management, or for water-off
                                // with a radius and an address. History always returns 0, even
                                // when its grid receives rows.
                                if ((dataLoadingType == DataLoadingType.CaseManagement) || (dataLoadingType == DataLoadingType.WaterOff && radius > 0 && drAddressKey > 1))
                                {
                                    recordsCount = oPager.Rows.Count;
                                }
                            }
                        }
                    }
                }
            }
            // History always fills its grid. For other types, the caller's override flags decide,
            // otherwise the grid is filled only when the current page equals PageName.
            bool addDataToGrid = true;
            switch (dataLoadingType)
            {
                case DataLoadingType.History:
                {
                    addDataToGrid = true;
                    break;
                }
                default:
                {
                    if (overideDefaultAddDataToGrid)
                        addDataToGrid = andAddDataToGrid;
                    else
                        addDataToGrid = ((string) GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT)) == PageName;
                    break;
                }
            }
            if (addDataToGrid)
            {
                // The grid is filled even when oPager is null, for example when the formula key
                // was 1.
                oResult = LoadDataTableToGrid(oPager, GridName);
                CheckResult(oResult);
            }
            DateTime dtEnd = DateTime.Now;
            TimeSpan tsDiff = dtEnd.Subtract(dtStart);

            // The duration is truncated to whole seconds, so 2.9 s is logged as 2 s.
            ServerApplication.LogEntry("CallCentre.Performance", ResultSeverity.SEVERITY_INFORMATION, 0, "Load " + dataLoadingType.ToString() + " , start = " + dtStart + " , end = " + dtEnd + " , duration = " + (int)tsDiff.TotalSeconds + " s");

            
            return recordsCount;
        }


        /// <summary>
        /// Load history Data into Grid
        /// </summary>

        private int LoadHistoryData()
        {
            // A radius of 0 skips the GPS criteria. The empty page name does not matter because
            // history ignores the page check.
            return LoadData(0d, Config.HistorySearchEventHandlerKey, DataLoadingType.History, "", CONTROL_GRID_HISTORY);
        }


        private int LoadCaseManagementData(bool overideDefaultAddDataToGrid, bool andAddDataToGrid)
        {
            double radius = 0;
            int FormulaKey = 0;

            radius = Config.CaseManagementRadiusFromAddress;
            FormulaKey = Config.CaseManagementEventHandlerKey;
            // Radius and formula come from the case-management configuration, and results go to
            // the case-management grid.
            return LoadData(radius, FormulaKey, DataLoadingType.CaseManagement, UCC_PAGE_CASEMANAGEMENT, "gdCaseManagementSearch", overideDefaultAddDataToGrid, andAddDataToGrid);
        }

        private int LoadCaseManagementData()
        {
            return LoadCaseManagementData(false, false);
        }

        private int LoadWaterOffData()
        {
            return LoadWaterOffData(false, false);
        }

        /// <summary>
        /// Water-off loading that does not call LoadData. The formula receives the service request,
        /// address, radius and an empty DataSet, and does all the querying itself.
        /// </summary>
        private int LoadWaterOffData(bool overideDefaultAddDataToGrid, bool andAddDataToGrid)
        {
            Result oResult = Result.Success;
            DateTime dtStart = DateTime.Now;
            Log("In LoadWaterOffData - Start");

            bool addDataToGrid = true;
            // The page check is decided before the query, and the formula still runs even when the
            // grid will not be filled.
            if (overideDefaultAddDataToGrid)
                addDataToGrid = andAddDataToGrid;
            else
                addDataToGrid = ((string) GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT)) == UCC_PAGE_WATEROFF;

            object sqlContext = null;
            int iAddressKey = 1;
            int recordsCount = 0;

            double radius = Config.WaterOffRadiusFromAddress;
            int FormulaKey = Config.WaterOffEventHandlerKey;

            IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID("ServiceRequest");
            if (oServiceRequest == null)
                throw new WelririxException(new Result(0, ResultSeverity.SEVERITY_ERROR, "Bound service request returned null"));

            oResult = GetAddressKey(out iAddressKey);
            CheckResult(oResult, "Error getting address key");

            // The address object is always created. When the key is 1 or less, it is passed to the
            // formula without being loaded.
            IAddress oAddress = (IAddress) NewComponent("Welririx.Property.Address", CurrentUser);
            if (iAddressKey > 1)
            {
                Log("In LoadWaterOffData - Before Load Address");
                oAddress.AddressKey = iAddressKey;
                oAddress.LoadByKey();

                Log("In LoadWaterOffData - After Load Address");
            }

            DataSet ds = new DataSet();
            Log("In LoadWaterOffData - Before Invoke Formula");

            // The formula fills ds, and only its first table is read afterwards.
            oResult = ServerApplication.InvokeSpecificEvent(FormulaKey, CurrentUser, out sqlContext, oServiceRequest, oAddress, radius, ds);
            CheckResult(oResult);
            Log("In LoadWaterOffData - After Invoke Formula");

            if (ds.Tables.Count > 0)
            {
                recordsCount = ds.Tables[0].Rows.Count;
            }
            // The grid is filled only when there are rows, so an empty result leaves the grid's
            // previous contents in place. The grid loader's result is not checked here.
            if (addDataToGrid && recordsCount > 0 && oResult.IsSuccess && !oResult.IsNoDataFound)
                LoadDataTableToGrid(ds.Tables[0], "gdWaterOffSearch");

            DateTime dtEnd = DateTime.Now;
            TimeSpan tsDiff = dtEnd.Subtract(dtStart);
            ServerApplication.LogEntry("CallCentre.Performance", ResultSeverity.SEVERITY_INFORMATION, 0, "Load WaterOff , start = " + dtStart + " , end = " + dtEnd + " , duration = " + (int)tsDiff.TotalSeconds + " s");

            Log("In LoadWaterOffData - End");

            return recordsCount;
        }


        #endregion

        #region Utility Methods


        /// <summary>
        /// Lets successes and warnings pass. Any other failure throws a WelririxException whose
        /// text is the message, a blank line, then the original description. Message must not be
        /// null.
        /// </summary>
        private void CheckResult(Result res, string Message)
        {
            if (!res.IsSuccess && res.Severity != ResultSeverity.SEVERITY_WARNING)
            {
                string strMessage = null;
                if (Message.Length > 0)
                {
                    strMessage = Message + "\r\n\r\n" + res.Description;
                }
                else
                {
                    strMessage = res.Description;
                }
                // The new result keeps the original code, severity and exception, and the original
                // result is merged into it as well.
                Result resn = new Result(res.Code, res.Severity, strMessage, res.Exception);
                resn += res;
                throw new WelririxException(resn);
            }
        }

        private void CheckResult(Result res)
        {
            CheckResult(res, "");
        }
        #endregion

        #region Methods

        /// <summary>
        /// Make sure the Call Centre Applet is configured properly
        /// </summary>
        private void VerifyConfig()
        {
            // A missing configuration section only shows a message box, and execution continues to
            // build the script tree.
            if (Config.Config.Formulae == null || Config.Config.HomePage == null || Config.Config.ScriptNodes == null || Config.Config.Search == null || Config.Config.MapDrawing == null || Config.Config.UI == null || Config.Config.ScriptPath == null)
            {
                OpenMessageBox("To Continue Log Customer Call, Call Centre must be configured");
            }

            ScriptTreeContent scriptTreeContent = new ScriptTreeContent(Config.ConvertScriptNodesToXml(), Page.ImagePath + "CRM/CallCentre/", CurrentUser);
            // One slot is reserved per tree level. For example, a deepest depth of 3 gives 4
            // slots, indexed 0 to 3.
            string[] selectedItemsList = new string[scriptTreeContent.DeepestNodeDepth + 1];

            this.SaveStateValue(CallCentreApplet.STATE_VARIABLE_DROP_DOWN_SELECTION_LIST, selectedItemsList);
            this.SaveStateValue(CallCentreApplet.STATE_VARIABLE_SCRIPT_TREE_CONTENT, scriptTreeContent);
        }



        #endregion


        #region Controls

        /// <summary>
        /// Creates a hidden, absolutely positioned dropdown whose ID is the text followed by the
        /// number. Each box sits Space pixels below the previous one: Top 100, Space 30 and number
        /// 2 give a top of 160. Left and top are written as bare numbers with no unit.
        /// </summary>
        private DropDownBox NewDropDownList(DDBoxConfigElement ddbp, string IDText, int IDNumber)
        {
            DropDownBox oDDBox = new DropDownBox();
            oDDBox.IsVisible = false;
            oDDBox.ID = IDText + IDNumber.ToString();
            oDDBox.Enabled = true;
            oDDBox.Width = new Unit(ddbp.Width);
            oDDBox.Style.Add("POSITION", "absolute");
            oDDBox.Style.Add("LEFT", ddbp.Left.ToString());
            oDDBox.Style.Add("TOP", (ddbp.Top + (IDNumber * ddbp.Space)).ToString());
            oDDBox.OnSelectRule = CONTROL_EVENT_PROBLEM_DD_SELECTED;
            oDDBox.UseExtendedValues = false;

            // Create the blank "no selection" item and add it to the dropdown box.
            DropDownItem oNoneValue = new DropDownItem(ddbp.BlankSelectionText, CONTROL_VALUE_DROPDOWN_NO_SELECTION, "");
            // The blank entry is both the first item and the box's NoneValue.
            oDDBox.Items.Add(oNoneValue);
            oDDBox.NoneValue = oNoneValue;
            return oDDBox;
        }


        #endregion

        #region Helper Methods
        private TreeSelectionState GetProblemTreeState()
        {
            // Reads the tree value through the decorated-name wrapper. The cast throws if the
            // value is not a TreeSelectionState.
            return ((TreeSelectionState) GetControlValue(CONTROL_TREE_PROBLEM));
        }
        #endregion

        #region Get and Set Control Info

        // Generic and decorated versions of controlling and managing
        // controls, attributes and values (i.e. to be non compact friendly or compact friendly
        private object GetControlValue(string ControlName)
        {
            // An unresolved decorated name returns null without an error, unlike the setters
            // below, which throw.
            object value = null;

            string strControlNameDecorated = GetDecoratedName(ControlName);
            if (strControlNameDecorated != null)
            {
                value = base.GetControlValue(strControlNameDecorated);
            }
            return value;
        }

        /// <summary>
        /// Throws both when the set fails and when the decorated name cannot be resolved.
        /// </summary>
        private void SetControlValueEx(string ControlName, object Value)
        {
            Result result;
            string strControlNameDecorated = GetDecoratedName(ControlName);

            if (strControlNameDecorated != null)
            {
                result = SetControlValue(strControlNameDecorated, Value);
                if (result.IsSuccess == true)
                {
                    return;
                }

                throw new WelririxException(result);
            }

            throw new WelririxException(new Result(0, ResultSeverity.SEVERITY_ERROR,
                "Error obtaining the decorated name of control " + ControlName + "."));
        }

        private void SetControlAttribute(string ID, string Attribute, object Value)
        {
            SetControlAttribute(ID, Attribute, Value, false);
        }

        /// <summary>
        /// When PageCommandOnly is true, the change is queued as a page command instead of going
        /// through the base setter. Either way, a failure throws.
        /// </summary>
        private void SetControlAttribute(string ID, string Attribute, object Value, bool PageCommandOnly)
        {
            Result result;
            string controlDecoratedName = GetDecoratedName(ID);

            if (controlDecoratedName != null)
            {
                if (PageCommandOnly == true)
                {
                    result = Page.AddCommand(new CmdSetControlAttribute(controlDecoratedName, Attribute, Value));
                }
                else
                {
                    result = base.SetControlAttribute(controlDecoratedName, Attribute, Value);
                }
                if (result.IsSuccess == true)
                {
                    return;
                }

                throw new WelririxException(result);
            }
            throw new WelririxException(new Result(0, ResultSeverity.SEVERITY_ERROR,
                "Error obtaining the decorated name of control " + ID + "."));
        }

        /// <summary>
        /// Returns null when the decorated name cannot be resolved.
        /// </summary>
        private object FindControl(string ID)
        {
            object oChildObject = null;
            string controlDecoratedName = GetDecoratedName(ID);

            if (controlDecoratedName != null)
            {
                oChildObject = base.FindControl(controlDecoratedName);
            }


            return oChildObject;
        }
        #endregion

        #region Load Page Functions

        private void LoadHomePage()
        {
            // find the control, add an IFRAME literal with the URL
            Welririx.UI.Web.Controls.GroupBox aGbControl = FindControl("gbHomePage") as GroupBox;
            if (aGbControl!=null)
            {
                System.Web.UI.WebControls.Literal oLiteral = new System.Web.UI.WebControls.Literal();
                // The configured URL is placed as-is into the iframe's src attribute, sized to
                // fill the group box. When the group box is not found, nothing is added.
                oLiteral.Text = string.Format("<IFRAME style='position:absolute' width=100% height=100% src='{0}' ></IFRAME>",Config.HomePageUrl);
                aGbControl.Controls.Add(oLiteral);
            }
        }

        #endregion
    }
}
