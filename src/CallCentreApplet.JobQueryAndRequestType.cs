/*
 * Builds the call-centre job-list query and reacts to request-type and employee changes on the
 * service request being taken. PerformSearchByCustomQuery extends the caller's service-request
 * select and where lists, and may build a matching work-order query through
 * GetWorkOrderEquivalent. The two run as a union when an address key is given, with an optional
 * GPS bounding-box filter and completion-date cutoffs. The request-type handlers reload the
 * request's RequestType, then push required flags, responsibility, priority, notify flag and due
 * date to the page and child applets. The TakenBy and Inspector handlers load the chosen employee
 * onto the shared "ServiceRequest" component.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

using Welririx.CRM;
using Welririx.Resources;
using Welririx.Property;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Resources;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;

namespace Welririx.CRM.CallCentre
{    
    public partial class CallCentreApplet : SearchApplet
    {
        #region private functions

        /// <summary>
        /// oSelects and oWhere are extended in place, so the caller's collections gain the extra
        /// columns and conditions. An addrkey above 1 turns on the service request plus work order
        /// union, and a positive radius with that key adds a distance filter. A minDate above
        /// DateTime.MinValue adds completion cutoffs. dtp stays null unless the final select
        /// succeeds.
        /// </summary>
        private Result PerformSearchByCustomQuery(ref DBOperativeCollection oSelects, ref DBOperativeCollection oWhere, int addrkey, int primaryCallerContactKey, double radius, DateTime minDate, out DataTablePager dtp, bool fromJobListSearch)
        {
            Result hr = Result.Success;
            dtp = null;

            double minGPSX = 0;
            double minGPSY = 0;
            double maxGPSX = 0;
            double maxGPSY = 0;
            double gpsx = 0;
            double gpsy = 0;
            bool bRadiusSearch = false;
            // Defaults to 1 so that, with no ServiceRequest component, the "job list for a later
            // request" test below is false and the full query is built.
            int requestNumber = 1;
            DBOperativeCollection orderBy = null;
            DBOperativeCollection oSelectsWO = null;
            DBOperativeCollection oWhereWO = null;

            IServiceRequest req = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
            if (req != null)
            {
                requestNumber = req.ServiceRequestNumber;
                // A job-list search for a request whose number is above 1 never gets the radius
                // filter, the work-order union or the service-request date cutoff.
                if (!(fromJobListSearch && requestNumber > 1))
                {
                    // The radius is in the same units as the stored GPS coordinates and gives a
                    // square box: gpsx 100 with radius 5 gives GPSX between 95 and 105.
                    if (addrkey > 1 && radius > 0)
                    {
                        gpsx = req.Address.GPSXCoordinate;
                        gpsy = req.Address.GPSYCoordinate;

                        minGPSX = gpsx - radius;
                        maxGPSX = gpsx + radius;
                        minGPSY = gpsy - radius;
                        maxGPSY = gpsy + radius;


                        bRadiusSearch = true;
                    }
                }
            }

            //get informaton for job list
            string strQuery = "";
            string crmMoniker = "CRM";
            string serviceRequestGen = "ServiceRequest";
            string workMgtMoniker = "WorkManagement";
            string workOrderGen = "WorkOrder";

            // The main branch builds the union of service requests and work orders. The else
            // branch keeps a service-request-only query but adds the same trailing columns, so
            // results have one shape.
            if (!(fromJobListSearch && requestNumber > 1) && addrkey > 1)
            {
                #region main query

                oSelectsWO = new DBOperativeCollection();
                oWhereWO = new DBOperativeCollection();
                // The work-order where list starts with a condition on WorkOrder.ServiceRequest
                // equal to 1, before any other work-order conditions are added.
                oWhereWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".ServiceRequest", ComparisonOperator.Equals, 1));
                // Must run before the extra columns below are appended. It maps only the columns
                // already in oSelects, and the union lines up columns by position.
                GetWorkOrderEquivalent(oSelects, oWhere, ref oSelectsWO, ref oWhereWO);

                // Free-form text is appended after existing columns, hence the leading comma.
                // HISTKEY here sits in the same position as WorkOrderNumber in the work-order
                // list.
                strQuery = ", null as HISTKEY";
                oSelects.Add(new IDOpFreeForm(strQuery));

                // Oracle joins strings with ||, while SQL Server needs + and an explicit cast of
                // the numeric SERVNO, so each vendor gets its own JOBNUMBER expression.
                if (base.CurrentUser.GetProvider().PlatformVendor == PlatformVendor.ORACLE)
                {
                    strQuery = ", 'SR' || CUSTPROB.SERVNO as JOBNUMBER";
                }
                else
                {        // Sql DB
                    strQuery = ",'SR' + cast(CUSTPROB.SERVNO as varchar) as JOBNUMBER";
                }

                oSelects.Add(new IDOpFreeForm(strQuery));

                if (bRadiusSearch)
                {
                    // Straight-line distance in coordinate units, rounded to 2 places. A row at
                    // (103,104) from a request at (100,100) gives 5. Invariant culture keeps the
                    // decimal point a dot whatever the server culture is.
                    strQuery = ", ROUND(SQRT(POWER(ADDRESS.GPSX - " + gpsx.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + gpsy.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                    oSelects.Add(new IDOpFreeForm(strQuery));

                    // This is a box test, not a circle: with radius 5 a corner row at (105,105)
                    // passes with DISTANCE 7.07, so DISTANCE can exceed the radius.
                    strQuery = "ADDRESS.GPSX >= " + minGPSX.ToString(CultureInfo.InvariantCulture) + " AND ADDRESS.GPSX <= " + maxGPSX.ToString(CultureInfo.InvariantCulture);
                    strQuery += " AND ADDRESS.GPSY >= " + minGPSY.ToString(CultureInfo.InvariantCulture) + " AND ADDRESS.GPSY <= " + maxGPSY.ToString(CultureInfo.InvariantCulture);

                    // The box condition is inserted at the front of the where list instead of
                    // appended after the caller's conditions.
                    oWhere.Insert(0, new IDOpFreeForm(strQuery));
                }

                // Any RESFLAG other than 'N', including NULL, shows as 'Closed'.
                string caseStatus = ", CASE WHEN CUSTPROB.RESFLAG='N' THEN 'Opened' ELSE 'Closed' END AS STATUS";
                oSelects.Add(new IDOpFreeForm(caseStatus));

                // Occupies the slot that HISTKEY holds in the service-request list, keeping the
                // union columns aligned.
                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".WorkOrderNumber"));

                if (base.CurrentUser.GetProvider().PlatformVendor == PlatformVendor.ORACLE)
                {
                    strQuery = ", 'WO' || HISTORY.HISTKEY as JOBNUMBER";
                }
                else
                {        // Sql DB
                    strQuery = ",'WO' + cast(HISTORY.HISTKEY as varchar) as JOBNUMBER";
                }

                // Added in the same order as the service-request JOBNUMBER, DISTANCE and STATUS
                // columns so each union position matches.
                oSelectsWO.Add(new IDOpFreeForm(strQuery));

                if (bRadiusSearch)
                {
                    strQuery = ", ROUND(SQRT(POWER(ADDRESS.GPSX - " + gpsx.ToString(CultureInfo.InvariantCulture) + ", 2) + POWER(ADDRESS.GPSY - " + gpsy.ToString(CultureInfo.InvariantCulture) + ", 2)),2) AS DISTANCE";
                    oSelectsWO.Add(new IDOpFreeForm(strQuery));

                    strQuery = "ADDRESS.GPSX >= " + minGPSX.ToString(CultureInfo.InvariantCulture) + " AND ADDRESS.GPSX <= " + maxGPSX.ToString(CultureInfo.InvariantCulture);
                    strQuery += " AND ADDRESS.GPSY >= " + minGPSY.ToString(CultureInfo.InvariantCulture) + " AND ADDRESS.GPSY <= " + maxGPSY.ToString(CultureInfo.InvariantCulture);

                    oWhereWO.Insert(0, new IDOpFreeForm(strQuery));
                }

                // Mirrors the service-request STATUS column, using COMPFLAG instead of RESFLAG.
                caseStatus = ", CASE WHEN HISTORY.COMPFLAG='N' THEN 'Opened' ELSE 'Closed' END AS STATUS";
                oSelectsWO.Add(new IDOpFreeForm(caseStatus));
                #endregion

                // if this job list, don't want to load all completed work orders, add only for completed work orders after (days to search)
                if (minDate > DateTime.MinValue)
                {
                    // Builds (IsCompleted = 'Y' AND CompletedDateTime > minDate), nested with the
                    // concatinator arguments alongside IsCompleted = 'N'. Open work orders stay,
                    // and completed ones only after minDate.
                    DBOperativeCollection where1WO = new DBOperativeCollection();
                    where1WO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".IsCompleted", ComparisonOperator.Equals, "Y"));
                    where1WO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".CompletedDateTime", ComparisonOperator.GreaterThan, minDate));

                    DBOperativeCollection where2WO = new DBOperativeCollection();
                    where2WO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".IsCompleted", ComparisonOperator.Equals, "N"));

                    where1WO.Add(new IDOpNestCollection(where2WO, Concatinator.AND, Concatinator.OR));

                    oWhereWO.Add(new IDOpNestCollection(where1WO, Concatinator.AND, Concatinator.AND));
                }

                // An empty order collection is given to the union select. In the else branch
                // orderBy stays null.
                orderBy = new DBOperativeCollection();

            }
            else
            {
                // The service-request-only query has no work-order half, so DISTANCE is a constant
                // 0 and HISTKEY is null to keep the same columns as the job list.
                if (base.CurrentUser.GetProvider().PlatformVendor == PlatformVendor.ORACLE)
                {
                    strQuery = ", 'SR' || CUSTPROB.SERVNO as JOBNUMBER";
                    strQuery += ", CASE WHEN CUSTPROB.RESFLAG='N' THEN 'Opened' ELSE 'Closed' END AS STATUS";
                    strQuery += ", 0 AS DISTANCE";
                    strQuery += ", null as HISTKEY";
                }
                else
                {        // Sql DB
                    strQuery = ",'SR' + cast(CUSTPROB.SERVNO as varchar) as JOBNUMBER";
                    strQuery += ", CASE WHEN CUSTPROB.RESFLAG='N' THEN 'Opened' ELSE 'Closed' END AS STATUS";
                    strQuery += ", 0 AS DISTANCE";
                    strQuery += ", null as HISTKEY";
                }
                oSelects.Add(new IDOpFreeForm(strQuery));
            }


            // if this job list, don't want to load all completed SRs, add only for completed SRs after (days to search)
            if (minDate > DateTime.MinValue)
            {
                // Same open-or-recently-resolved rule as for work orders, applied to IsResolved
                // and ResolvedDateTime. It is skipped for job-list searches on a request numbered
                // above 1.
                if (!(fromJobListSearch && requestNumber > 1))
                {
                    DBOperativeCollection where1SR = new DBOperativeCollection();
                    where1SR.Add(new IDOperativeByCommonID(crmMoniker, serviceRequestGen + ".IsResolved", ComparisonOperator.Equals, "Y"));
                    where1SR.Add(new IDOperativeByCommonID(crmMoniker, serviceRequestGen + ".ResolvedDateTime", ComparisonOperator.GreaterThan, minDate));

                    DBOperativeCollection where2SR = new DBOperativeCollection();
                    where2SR.Add(new IDOperativeByCommonID(crmMoniker, serviceRequestGen + ".IsResolved", ComparisonOperator.Equals, "N"));

                    where1SR.Add(new IDOpNestCollection(where2SR, Concatinator.AND, Concatinator.OR));

                    oWhere.Add(new IDOpNestCollection(where1SR, Concatinator.AND, Concatinator.AND));
                }
            }



            // Comma-separated request types to exclude, applied only to the service-request where
            // list. "A,B" gives RequestType NOT IN (A, B), and the items are not trimmed.
            if (Config.JobsListExcludedRequestTypes != "")
            {
                string[] allExclusions = Config.JobsListExcludedRequestTypes.Split(',');


                ArrayList excList = new ArrayList(allExclusions);

                if (allExclusions.Length > 0)
                {
                    oWhere.Add(new IDOperativeByCommonID(crmMoniker, serviceRequestGen + ".RequestType", ComparisonOperator.NotIn, excList));
                }
            }
            DataSource ds = new DataSource();
            if (ds != null)
            {
                // The service-request schema starts from Priority and adds RequestType, TakenBy,
                // the request type's Category and the address tables. Each step runs only while hr
                // is still a success.
                SchemaLoader loader = ServerApplication.GetSchemaLoader(base.CurrentUser.GetProvider());

                SchemaLoader loader2 = null;
                CDBSchema schema = null;
                CDBSchema schema2 = null;

                hr = loader.GenerateSchemaByCommonID(crmMoniker, serviceRequestGen + ".Priority", out  schema);
                if (hr.IsSuccess) hr = loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".RequestType", ref schema);
                if (hr.IsSuccess) hr = loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".TakenBy", ref schema);
                if (hr.IsSuccess) hr = loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".RequestType.Category", ref schema);
                if (hr.IsSuccess)
                {
                    IAddress addressFinder = (IAddress)NewComponent("Welririx.Property.Address");
                    if (addressFinder != null) hr = addressFinder.AddTablesToSchema(loader, crmMoniker, serviceRequestGen + ".Address", ref schema);
                }
                // Caller contact tables are joined only when a contact key above 1 is given. The
                // second result is combined into hr instead of replacing it.
                if (hr.IsSuccess && primaryCallerContactKey > 1)
                {

                    hr = loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".CustomerCalls", ref schema);
                    hr += loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".CustomerCalls.Contact", ref schema);
                }

                // The asset table is joined only when the page has an ACAssetParam_ddl control
                // value.
                if (hr.IsSuccess && GetControlValContaining("ACAssetParam_ddl") != null)
                {
                    hr = loader.AddToSchemaByCommonID(crmMoniker, serviceRequestGen + ".Asset", ref schema);
                }

                // The work-order schema uses its own loader and starts from WorkOrder.Activity,
                // which the work-order select list relies on for activity code and description.
                if (addrkey > 1)
                {
                    if (hr.IsSuccess)
                    {
                        loader2 = ServerApplication.GetSchemaLoader(base.CurrentUser.GetProvider());
                        hr = loader2.GenerateSchemaByCommonID(workMgtMoniker, workOrderGen + ".Activity", out schema2);
                    }
                    if (hr.IsSuccess)
                    {
                        IAddress addressFinder = (IAddress)NewComponent("Welririx.Property.Address");
                        if (addressFinder != null) hr = addressFinder.AddTablesToSchema(loader2, workMgtMoniker, workOrderGen + ".Address", ref schema2);
                    }
                }

                if (hr.IsSuccess)
                {
                    // In the address-key case the data source gets no schema, because each union
                    // part is added with its own schema below. Otherwise the service-request
                    // schema is used.
                    if (addrkey > 1)
                    {
                        hr = ds.Init(null, base.CurrentUser.GetProvider());
                    }
                    else
                    {
                        hr = ds.Init(schema, base.CurrentUser.GetProvider());
                    }

                }
                if (hr.IsSuccess)
                {

                    // Unpaged selects have no row limit of their own, so the system's maximum
                    // unpaged lookup count caps the result.
                    ds.MaxRecords = ServerApplication.SysConfig.MaximumUnPagedLookups;
                    // Need to set this as there is no max rows constraint when non paged querying
                    DataSetPager dsp = null;

                    if (addrkey > 1)
                    {
                        // oSelectsWO is only created in the main branch. With an address key on a
                        // job-list search for a request above number 1, it stays null and only
                        // service requests are queried.
                        if (oSelectsWO != null) //job list query, a union of SR and WO queries
                        {
                            DBUnionCollection dbuc = new DBUnionCollection();
                            dbuc.AddUnion(oSelects, oWhere, schema);
                            dbuc.AddUnion(oSelectsWO, oWhereWO, schema2);
                            hr = ds.Select_AsSingleTable(dbuc, orderBy, out dsp);
                        }
                        else
                        {
                            hr = ds.Select_AsSingleTable(oSelects, oWhere, orderBy, out dsp);
                        }
                    }
                    else //recently used queries only from SR
                    {
                        hr = ds.Select_AsSingleTable(oSelects, oWhere, orderBy, out dsp);
                    }

                    if (hr.IsSuccess)
                    {
                        // Only the first table of the pager is returned, and it is null if that
                        // table is not a DataTablePager.
                        dtp = dsp.Tables[0] as DataTablePager;
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// For each IDOperativeByCommonID in the service-request select list, adds one work-order
        /// column in the same position. Entries of other types add nothing. Address paths keep
        /// everything from ".Address" on, so "ServiceRequest.Address.X" becomes
        /// "WorkOrder.Address.X". Named fields map to their work-order counterparts, and anything
        /// else becomes a null placeholder.
        /// </summary>
        private void GetWorkOrderEquivalent(DBOperativeCollection oSelectsSR, DBOperativeCollection oWheresSR, ref DBOperativeCollection oSelectsWO, ref DBOperativeCollection oWheresWO)
        {
            string workMgtMoniker = "WorkManagement";
            string workOrderGen = "WorkOrder";

            int colNo = 0;
            foreach (object o in oSelectsSR)
            {
                if (o is IDOperativeByCommonID)
                {
                    IDOperativeByCommonID opObj = (IDOperativeByCommonID)o;
                    int iGenIndex = -1;

                    if ((iGenIndex = opObj.QualifiedCommonID.IndexOf(".Address")) > -1)
                    {
                        oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + opObj.QualifiedCommonID.Substring(iGenIndex)));
                    }
                    else
                    {
                        switch (opObj.QualifiedCommonID)
                        {
                            case "ServiceRequest.ServiceRequestNumber":
                                // SERVNO has no work-order counterpart, so a null is selected. The
                                // leading comma is added only if the work-order list already has
                                // columns, because free-form text is concatenated.
                                if (oSelectsWO.Count > 0) oSelectsWO.Add(new IDOpFreeForm(", null AS SERVNO"));
                                else oSelectsWO.Add(new IDOpFreeForm("null AS SERVNO")); continue;
                            case "ServiceRequest.InitiatedDateTime":
                                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".InitiatedDateTime")); continue;
                            case "ServiceRequest.Priority.Code":
                                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".Priority")); continue;
                            case "ServiceRequest.RequestType.RequestType":
                                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".Activity.ActivityCode")); continue;
                            case "ServiceRequest.RequestType.RequestDescription":
                                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".Activity.Description")); continue;
                            case "ServiceRequest.ResolvedDateTime":
                                oSelectsWO.Add(new IDOperativeByCommonID(workMgtMoniker, workOrderGen + ".CompletedDateTime")); continue;
                            default:
                                {
                                    // Unmapped columns become null placeholders. colNo counts only
                                    // these, so two unmapped columns give COL0 and COL1.
                                    if (oSelectsWO.Count > 0) oSelectsWO.Add(new IDOpFreeForm(", null AS COL" + colNo.ToString()));
                                    else oSelectsWO.Add(new IDOpFreeForm("null AS COL" + colNo.ToString())); colNo++;
                                    break;
                                }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Loads the script for the problem tree's selected action node and marks the applet as not
        /// clean, but only while the current service request is unsaved. Exceptions are returned as
        /// Result values.
        /// </summary>
        public Result ProblemNodeSelected()
        {
            Result hr = Result.Success;
            try
            {
                // Only load the script if the current SR is not saved
                TreeSelectionState stateTree = GetProblemTreeState();
                bool isCurrentSRSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                if (!isCurrentSRSaved)
                {
                    IsClean = false;
                    LoadScript(stateTree.ActionNodeId);
                }

            }
            catch (WelririxException hex)
            {
                hr = hex.Res;
            }
            catch (Exception ex)
            {
                hr = new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return hr;
        }

        /// <summary>
        /// Reloads the request's RequestType and sets the address and caller-contact required flags
        /// from it. It then sets account required, responsibility, priority, notify flag and due
        /// date on the page.
        /// </summary>
        public Result SetControlsBasedOnRequestType()
        {
            Result hr = Result.Success;
            bool doFailTest = false;
            //get servicerequest request type object
            IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");

            if (serv != null)
            {
                hr += serv.RequestType.LoadByID();
                if (hr.IsSuccess && !hr.IsNoDataFound)
                {
                    //address applet
                    VisualDelegate child = null;
                    child = base.FindChild(ADDRESS_CONTROL_MONIKER);
                    if ((child != null) && hr.IsSuccess)
                    {
                        hr += base.CallChildApplet(child, "SetRequiredAppearance", serv.RequestType.IsAddressRequired);
                    }
                    //Caller info contact control
                    child = base.FindChild("Welririx.Resources.ContactControlApplet");
                    if ((child != null) && hr.IsSuccess)
                    {
                        //Set the appearance for the controls based on the request type
                        hr += base.CallChildApplet(child, "SetRequired", serv.RequestType.IsCallerInfoRequired);
                    }
                }
                else
                {
                    // A failed load or a no-data result falls through to the reset block below,
                    // which marks both child controls as not required.
                    doFailTest = true;
                }
            }
            else
            {
                doFailTest = true;
            }

            // The reset calls run only while hr is still a success, for example when the
            // ServiceRequest component is missing.
            if (doFailTest)
            {
                //address applet
                VisualDelegate child = null;
                child = base.FindChild(ADDRESS_CONTROL_MONIKER);
                if ((child != null) && hr.IsSuccess)
                {
                    hr += base.CallChildApplet(child, "SetRequiredAppearance", false);
                }
                //Caller info contact control
                child = base.FindChild("Welririx.Resources.ContactControlApplet");
                if ((child != null) && hr.IsSuccess)
                {
                    //Set the appearance for the controls based on the request type
                    hr += base.CallChildApplet(child, "SetRequired", false);
                }

            }

            // The remaining settings all read the request type, so they are skipped when there is
            // no service request.
            if (serv == null) return hr;

            //account number.
            if (base.GetDecoratedName(CONTROL_EDITBOX_ACCOUNT_NUMBER) != null)
            {
                // The account box is marked required only when the request type requires an
                // account and the current user passes the HasAccess check.
                hr += base.Page.AddCommand(new CmdSetControlAttribute(base.GetDecoratedName(CONTROL_EDITBOX_ACCOUNT_NUMBER), "Required", (serv.RequestType.IsAccountRequired && base.CurrentUser.HasAccess(17415))));
            }

            //responsibility
            hr += base.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName(CONTROL_EDITBOX_RESPONSIBILITY_IN_PROBLEM_DETAILS_PANEL), serv.RequestType.Responsibility.Code.ToString()));
            //priority
            hr += base.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName("SearchEdit_ebPriority"), serv.RequestType.Priority.Code.ToString()));

            bool doNotify = false;

            //notify customer
            IServiceRequestTypeGlobalSetting srGlobalSetting = (IServiceRequestTypeGlobalSetting)base.CompList.GetByID(m_RequestTypeGlobal);

            // A request type with OverrideGlobalSetting uses its own notify flag, and otherwise
            // the global setting applies. The checkbox value is set from bool.ToString(), giving
            // "True" or "False".
            if (srGlobalSetting != null && serv.RequestType != null )
            {
                if (serv.RequestType.OverrideGlobalSetting)
                {
                    doNotify = serv.RequestType.NotifyCustomerForSRProgress;
                }
                else
                {
                    doNotify = srGlobalSetting.NotifyCustomerForSRProgress;
                }
                hr += base.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName("cbNotifyCustomer"), doNotify.ToString()));
            }

            // Get initial call start time
            DateTime dtDueDate;
            dtDueDate = DateTime.MinValue;
            // The due date starts at DateTime.MinValue and is filled by CalculateResolveDueDate
            // through ref, from the call start time kept in state.
            DateTime dtCallTime = (DateTime)GetStateValue(m_CallStartTime);
            serv.RequestType.CalculateResolveDueDate(dtCallTime, ref dtDueDate);

            hr += base.SetControlValue(base.GetDecoratedName(CONTROL_EDITBOX_DUE_DATE), dtDueDate);

            return hr;
        }

        public Result OnTakenByPopup()
        {
            // Opens the system popup search. OnTakenByPopupClosed receives the selection when the
            // popup closes.
            return base.SystemPopupSearch(new EventDelegate(OnTakenByPopupClosed));
        }

        /// <summary>
        /// Acts only when the first argument is a GridState with a selected key. The key is cast
        /// with "as string", so a non-string key sets EmployeeID to null before Load. With no
        /// usable selection the result stays a success.
        /// </summary>
        public Result OnTakenByPopupClosed(params object[] info)
        {
            Result hr = Result.Success;
            if (info.Length > 0)
            {
                if (info[0] is GridState)
                {
                    GridState state = (info[0] as GridState);
                    if (state.SelectedKey != null)
                    {
                        IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
                        if (serv != null)
                        {
                            serv.TakenBy.EmployeeID = state.SelectedKey as string;
                            hr = serv.TakenBy.Load();
                        }
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Reloads TakenBy only when its EmployeeID is non-empty, so clearing the field triggers no
        /// load.
        /// </summary>
        public Result OnTakenByChanged()
        {
            Result hr = Result.Success;
            //get the servicerequest;
            IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
            if (serv != null)
            {
                if (serv.TakenBy.EmployeeID.Length > 0)
                {
                    hr = serv.TakenBy.Load();
                }
            }
            return hr;
        }



        public Result OnInspectorPopup()
        {
            // Same flow as the TakenBy popup, routed to OnInspectorPopupClosed.
            return base.SystemPopupSearch(new EventDelegate(OnInspectorPopupClosed));
        }

        /// <summary>
        /// Mirrors OnTakenByPopupClosed but writes the selected key to the Inspector employee.
        /// </summary>
        public Result OnInspectorPopupClosed(params object[] info)
        {
            Result hr = Result.Success;
            if (info.Length > 0)
            {
                if (info[0] is GridState)
                {
                    GridState state = (info[0] as GridState);
                    if (state.SelectedKey != null)
                    {
                        IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
                        if (serv != null)
                        {
                            serv.Inspector.EmployeeID = state.SelectedKey as string;
                            hr = serv.Inspector.Load();
                        }
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Reloads the Inspector only when its EmployeeID is non-empty, matching OnTakenByChanged.
        /// </summary>
        public Result OnInspectorChanged()
        {
            Result hr = Result.Success;
            //get the servicerequest;
            IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
            if (serv != null)
            {
                if (serv.Inspector.EmployeeID.Length > 0)
                {
                    hr = serv.Inspector.Load();
                }
            }
            return hr;
        }

        // *******************  SERVICE REQUEST TYPE LOGIC *******************************

        public Result OnServiceRequestTypeChangedPopup()
        {
            // The popup variant opens the request-type lookup whenever the entered code does not
            // lead to a refresh.
            return OnServiceRequestTypeChanged(true);
        }

        public Result OnServiceRequestTypeChanged()
        {
            return OnServiceRequestTypeChanged(false);
        }

        /// <summary>
        /// Reads the typed code and loads it when it is non-empty. A refresh happens only if the
        /// type is loaded, effective and differs from the "LastRequestType" state value, compared
        /// case-insensitively, where a missing state value counts as a change. Otherwise showPopup
        /// opens the lookup. So with "ab" stored and "AB" typed there is no refresh, and the popup
        /// variant opens the lookup.
        /// </summary>
        public Result OnServiceRequestTypeChanged(bool showPopup)
        {
            Result retVal = Result.Success;
            try
            {
                string typeCode = (string)GetControlValue(CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL);

                IServiceRequest serv = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
                if (serv != null)
                {
                    bool requestTypeChanged = false;
                    // LastRequestType is only read here; this method does not write it.
                    if (base.GetStateValue<string>("LastRequestType") == null || (!base.GetStateValue<string>("LastRequestType").Equals(typeCode, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        requestTypeChanged = true;
                    }
                    if (!string.IsNullOrEmpty(typeCode))
                    {
                        //set and load the requesttype
                        serv.RequestType.RequestType = typeCode ;
                        retVal = serv.RequestType.Load();
                        CheckResult(retVal, "Loading request type");
                    }
                    if (serv.RequestType.IsLoaded  && serv.RequestType.IsEffective && requestTypeChanged != false)
                    {
                        RefreshOnRequestTypeChange(serv);
                    }
                    else if (showPopup)
                    {
                        retVal = this.OnServiceRequestTypePopup();
                    }

                    // update the description.
                    retVal += this.SetControlValue(GetDecoratedName(CONTROL_EDITBOX_PROBLEM_DESCRIPTION), serv.RequestType.RequestDescription);
                }

                // Checks the combined result of the load, refresh or popup and description update.
                // Exceptions are turned into a returned Result below.
                CheckResult(retVal, "Request type changed");
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return retVal;
        }

        /// <summary>
        /// Opens the request-type lookup applet seeded with the code currently in the problem code
        /// box. OnServiceRequestTypePopupClosed is the callback for its result.
        /// </summary>
        public Result OnServiceRequestTypePopup()
        {
            Result retVal = Result.Success;
            try
            {
                string typeCode = (string)GetControlValue(CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL);

                retVal = base.CallChildApplet("Welririx.CRM.RequestTypeLookupApplet", new EventDelegate(OnServiceRequestTypePopupClosed), new object[] { typeCode });
                CheckResult(retVal);
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.Error, e.Message, e);
            }
            return retVal;
        }
    }
}
