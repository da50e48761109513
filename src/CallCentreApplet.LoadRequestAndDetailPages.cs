using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Xsl;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

using Welririx.Search;

using Welririx.CRM;
using System.Linq;

namespace Welririx.CRM.CallCentre
{
	public partial class CallCentreApplet
	: Welririx.Search.SearchApplet
	{

            #region Private_Methods

            /// <summary>
            /// Process a Save event on a Service Request. This checks the Request Type for auto resolution
            /// and graphical resoltion processing
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>Result of operation (success or failure)</returns>
            public Result ProcessAutoResolveRequestSave(params object[] args)
            {
                Result res = Result.Success;

                // get the request, may have been passed in as an argument.
                IServiceRequest request = null;

                if (args.Length == 0)
                {
                    request = (IServiceRequest) CompList.GetByID(@"ServiceRequest");
                }
                else
                {
                    request = args[0] as IServiceRequest;
                }

                if (request != null)
                {
                    // save the service request
                    if (request.RequestType.IsAutoResolve())
                    {
                        res = this.AutoResolveRequest();
                    }
                    else if (request.RequestType.IsAutoResolveAfterConfirmation())
                    {
                        this.SaveStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE, PAGE_NAME_AUTORESCONFIRMATION);
                        res = this.OpenModalWindow(this.PagePath + @"/AutoResConfirmation.aspx", 400, 236, @"Auto Resolution Confirmation");
                    }
                    else
                    {
                        res = this.ContinueSaveAfterDuplicateRequests();
                    }
                }
                else
                {
                    res = this.HandleSessionExpiration();
                }

                return res;
            }


            /// <summary>
            /// Either sets the address key for the request being saved
            /// or simple closes the modal window and continue save process.
            /// 
            /// No logic is performed on the data here.  It is entered already in the
            /// appropriate fields.
            /// </summary>
            /// <returns>result</returns>
            public Result OnSelectParcelAddressContinue()
            {
                Result res = Result.Success;

                // get the grid control cancontain of the selection for selection key
                GridState gs = (GridState) this.GetControlValue("gdParcelAddress");
                
                if (gs != null)
                {
                    IServiceRequest request = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");

                    if (request != null)
                    {
                        // update the key if a selection was made
                        if (gs.SelectedKey != null)
                        {
                            request.Address.AddressKey = Converter.CastToInt(gs.SelectedKey);
                        }

                        // close the windows and reprocess the save
                        res = this.CloseModalView(@"ProcessAutoResolveRequestSave");
                    }
                    else
                    {
                        //handle session expiration
                        res = this.HandleSessionExpiration();
                    }
                }
                return res;
            }



            /// <summary>
            /// Sets the resolved property of a service request to true and resolved
            /// date to today. Assumes all validations are handled by RequestResoltuion
            /// applet.
            /// Calls a common method to continue processing after duplicate service 
            /// requests are determined in regaurds to hte save request processing
            /// </summary>
            /// <returns>A <see cref="Result"/> value indicating success or failure in attempt to switch.</returns>
            public Result OnResolutionPopupOk()
            {
                Result res = Result.Success;

                if (ValidatePageControls())
                {
                    // update teh data on the service request
                    IServiceRequest request = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");

                    if (request != null)
                    {
                        request.ResolvedDateTime = ServerApplication.GetDateNow();
                        request.IsResolved = true;

                        // continue on in the saving process
                        res = this.CloseModalView(@"ContinueSaveAfterDuplicateRequests");
                    }
                    else
                    {
                        //handle session expiration
                        res = this.HandleSessionExpiration();
                    }
                }
                    
                return res;
            }

            /// <summary>
            /// Loads an existing request in to the call centre applet.
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestFromHistory(params object[] args)
            {
                Result res = Result.Success;

                IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                if (serviceRequest != null)
                {
                    res = this.LoadServiceRequest((int) args[0]);
                    if (res.IsSuccess)
                    {
                        this.GetCurrentImpactsAndSeverities(serviceRequest.RequestType);
                    }

                    if (res.IsSuccess)
                    {
                        res = this.LoadCustomerCall();
                    }

                    if (res.IsSuccess)
                    {
                        res = this.ReloadPrimaryCallTabDetail();
                    }
                }

                this.SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                this.RefreshDetailPages();
                this.ToggleNonEditableControls();

                return res;
            }

            /// <summary>
            /// Loads an existing request in to the call centre applet from the Jobs List tab
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestFromJobList(params object[] args)
            {
                Result res = Result.Success;

                IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                if (serviceRequest != null)
                {
                    res = this.LoadServiceRequest((int) args[0]);
                    this.CheckResult(res);

                    this.GetCurrentImpactsAndSeverities(serviceRequest.RequestType);

                    int newAddressKey = serviceRequest.Address.AddressKey;

                    res = this.LoadAddressChildAppletFromKey(newAddressKey);
                    CheckResult(res);

                    this.SetWaterSewerFlags(newAddressKey);
                    this.HasSelectedAddressChanged(newAddressKey);

                    res = this.LoadCustomerCall();
                    CheckResult(res);

                    res = this.ReloadPrimaryCallTabDetail();
                    CheckResult(res);
                }

                this.SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                this.RefreshDetailPages();
                this.ToggleNonEditableControls();

                return res;
            }

             /// <summary>
            /// Loads an existing request in to the call centre applet from the Active Cases tab
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestFromCaseManagedList(params object[] args)
            {

                if (this.IsAddressLoaded())
                {
                    return this.LoadRequestFromJobList(args);
                }
                else
                {
                    return this.LoadRequestGeneral(args);
                }

            }

            /// <summary>
            /// Loads an existing request in to the call centre applet from the Water Off list
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestFromWaterOffList(params object[] args)
            {
                if (this.IsAddressLoaded())
                {
                    return this.LoadRequestFromJobList(args);
                }
                else
                {
                    return this.LoadRequestGeneral(args);
                }
            }

            /// <summary>
            /// Loads an existing request in to the call centre applet
            /// </summary>
            /// <param name="servno">Service Request Number</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestGeneral(int servno)
            {
                object[] args = new object[1];
                args[0] = servno;
                return this.LoadRequestGeneral(args);
            }

            /// <summary>
            /// Loads an existing request in to the call centre applet
            /// </summary>
            /// <param name="args">Invocation list of arguments</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadRequestGeneral(params object[] args)
            {
                Result res = Result.Success;
                int AdvisoryCountCaseManaged = 0;
                int AdvisoryCountWaterOff = 0;

                IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                if (serviceRequest != null)
                {
                    res = this.LoadServiceRequest((int) args[0]);
                    CheckResult(res);
                    this.GetCurrentImpactsAndSeverities(serviceRequest.RequestType);

                    int newAddressKey = serviceRequest.Address.AddressKey;

                    res = this.LoadAddressChildAppletFromKey(newAddressKey);
                    CheckResult(res);

                    this.SetWaterSewerFlags(newAddressKey);
                    bool addressChanged = this.HasSelectedAddressChanged(newAddressKey);

                    if (addressChanged)
                    {
                        AdvisoryCountCaseManaged = LoadCaseManagementData(true, false);
                        AdvisoryCountWaterOff = LoadWaterOffData(true, false);

                        DataTablePager results = null;

                        res =  this.SearchForJobs(out results);
                        CheckResult(res);
                        res = this.SwitchToJobsListTab();
                        CheckResult(res);

                        res = this.LoadDataTableToGrid(results, CONTROL_SEARCH_GRID);

                        CheckResult(res);

                        if ((string) GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT) != UCC_PAGE_MAP)
                        {
                            res = this.Rule_swapPages(UCC_PAGE_MAP, null, true);
                            CheckResult(res);
                        }
                    }
  
                    res = this.DisplayAddressWarning(AdvisoryCountCaseManaged, AdvisoryCountWaterOff);
 
                    CheckResult(res);


                    res = this.LoadCustomerCall();
                    CheckResult(res);

                    res = this.ReloadPrimaryCallTabDetail();
                    CheckResult(res);
                }


                this.SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                this.RefreshDetailPages();
                this.ToggleNonEditableControls();


                return res;
            }


            /// <summary>
            /// Loads an existing request for the purposes of looking up a request and adding a caller to it.
            /// This method does NOT search for jobs for nearby map display.  It just loads up the request
            /// and lets hte user add hte info to the call and save the request.
            /// </summary>
            /// <param name="servno">Service Request Number</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadExistingRequestForAddingCallerFromDuplicateRequestCheck(int servno)
            {

                Result res = Result.Success;

                IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                if (serviceRequest != null)
                {
                    res = this.LoadServiceRequest(servno);
                    CheckResult(res);
                    
                    this.GetCurrentImpactsAndSeverities(serviceRequest.RequestType);

                    int newAddressKey = serviceRequest.Address.AddressKey;

                    res = this.LoadAddressChildAppletFromKey(newAddressKey);
                    CheckResult(res);

                    this.SetWaterSewerFlags(newAddressKey);
                                         
                    res = this.LoadCustomerCall();
                    CheckResult(res);
                    
                    res = this.ReloadPrimaryCallTabDetail();
                    CheckResult(res);
                }

                this.SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                this.RefreshDetailPages();
                this.ToggleNonEditableControls();

                return res;
            }




            /// <summary>
            /// Handles double click events on either the Jobs List or the address list
            /// If a Service Request has been selected, it is cleared
            /// If a valid address has been double clicked, it is re-loaded
            /// </summary>
            /// <returns>A <see cref="Result"/> value indicating success or failure in attempt to switch.</returns>
            public Result DoubleClickOnAddress()
            {
                Result res = Result.Success; 

                // if someone double clicked on an address prior to clicking the continue button
                // we need to clear out the loaded the service request pages.
                if (this.GetStateValue("ServiceRequestNumber") != null)
                {
                    this.ClearFromAddress();
                }

                int nAddressKey;
                this.GetAddressKeyFromGrid(out nAddressKey);

                if (nAddressKey == 1)
                {
                    return res;
                }

                res = this.LoadAddessGeneral(nAddressKey);

                this.CheckResult(res);

                return res;
            }

            /// <summary>
            /// Determines if the current address is loaded
            /// </summary>
            /// <returns>True if an address is loaded.</returns>
            private bool IsAddressLoaded()
            {
                bool ret = false;
                if ((int) this.GetStateValue(STATE_VARIABLE_CURRENT_LOCATION) > 1)
                {
                    ret = true;
                }
                return ret;
            }


            /// <summary>
            /// Saves the service request number to state
            /// </summary>
            /// <param name="val">The service request number.</param>
            private void SaveSelectedServiceRequestToState(object val)
            {
                this.SaveStateValue("ServiceRequestNumber", val);
            }


            /// <summary>
            /// Method for logging debug information to log file.  Can be called from JS control
            /// </summary>
            /// <param name="action">The text to log.</param>
            public static void Log(string action)
            {
                ServerApplication.LogEntry("CallCentre.Log", ResultSeverity.Info, 0, action);
            }



            /// <summary>
            /// Changes the current tab page to the Primary Problem Detail tab page.
            /// </summary>
            public void SwitchToPrimaryCallerTab()
            {
            }

            
            /// <summary>
            /// Changes the current tab page to the Primary Problem Detail Location tab page.
            /// </summary> 
            public void SwitchToLocationCallerTab()
            {
                Page.AddCommand(new CmdSetCurrentTab(CONTROL_TABPANE_CALLCENTRE, TAB_PAGE_ID_LOCATIONCALLER));
            }


            /// <summary>
            /// Changes the current tab page to the Jobs List tab page.
            /// </summary> 
            public Result SwitchToJobsListTab()
            {
                return Page.AddCommand(new CmdSetCurrentTab(CONTROL_TABPANE_JOBSLIST, @"Jobs List"));
            }

            /// <summary>
            /// Retrieves the Address Key value based on the Address Search Grid control's SelectedKey
            /// property.  This value is returned as an int via the passed in address key parameter.
            /// </summary>
            /// <param name="key">Address key.</param>
            private void GetAddressKeyFromGrid(out int key)
            {
                key = 1;

                // grab the address key
                GridState gs = (GridState) this.GetControlValueContaining(CONTROL_ADDRESS_SEARCH_GRID);

                if(gs != null)
                {
                    if(gs.SelectedKey is String)
                    {
                        String selKey = (string) gs.SelectedKey;
                        if(selKey != null && selKey.Length > 0)
                        {
                            key = (Int32.Parse(selKey));
                        }   
                    }
                    else if (gs.SelectedKey is int)
                    {
                        key = (int) gs.SelectedKey;
                    }
                }
            }


            /// <summary>
            /// Uses the Address Key to interface with the Address applet and DoubleClick on an address
            /// </summary>
            /// <returns>A Result object indicating success or failure.</returns>
            private Result LoadAddressChildAppletFromKey(int nAddressKey)
            {
                Result res = Result.Success;

                VisualDelegate addressChildApplet = FindChild(ADDRESS_CONTROL_MONIKER);
                if (addressChildApplet != null)
                {
                    res = CallChildApplet(addressChildApplet, @"LoadAddress", nAddressKey);
                }

                return res;
            }


            /// <summary>
            /// Sets the bWaterAsset and bSewerAsset member variables by calling GetAssetType()
            /// </summary>
            /// <param name="nAddressKey">The Address Key.</param>
            private void SetWaterSewerFlags(int nAddressKey)
            {
                if (nAddressKey > 1)
                {
                    this.GetAssetType(nAddressKey);
                }
            }


            /// <summary>
            /// Returns true if the selected address has changed!
            /// </summary>
            /// <param name="nAddressKey">The Address Key.</param>
            /// <returns>Returns TRUE result if the selected address does not equal the state saved address.</returns>
            private bool HasSelectedAddressChanged(int nAddressKey)
            {
                Result res = Result.Success;
                bool bAddressIsNew = false;
                if ((int) this.GetStateValue(STATE_VARIABLE_CURRENT_LOCATION) != nAddressKey)
                {
                    bAddressIsNew = true;
                    IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                    serviceRequest.Address = GetAddress();
                }

                this.SaveStateValue(STATE_VARIABLE_CURRENT_LOCATION, nAddressKey);

                return bAddressIsNew;
            }

            private Result DisplayAddressWarning(int AdvisoryCountCaseManaged, int AdvisoryCountWaterOff)
            {
                Result res = Result.Success;
                if (AdvisoryCountCaseManaged > 0 || AdvisoryCountWaterOff > 0)
                {
                    string sWarningMsg = "Warning: ";
                    if (AdvisoryCountCaseManaged > 0)
                    {
                        sWarningMsg += "[" + AdvisoryCountCaseManaged.ToString() + "] case managed requests ";
                    }

                    if (AdvisoryCountWaterOff > 0)
                    {
                        if (AdvisoryCountCaseManaged > 0)
                        {
                            sWarningMsg += "and ";       
                        }
                        sWarningMsg += "[" + AdvisoryCountWaterOff.ToString() + "] water off jobs ";  
                    }
                    sWarningMsg += " in proximity of this address.";

                    res = this.OpenMessageBox(sWarningMsg, CmdShowMessageBox.MessageBoxType.Warning);
                }
                return res;
            }


            /// <summary>
            /// Searches the Service Request table for all 'open' requests tht a caller has associated to.
            /// All Request Types and Service Request Numbers are accepted so long as the service request 
            /// has a CallRequestRole of Caller
            /// by the user.  If no callers have the key it does nothing.
            /// </summary>
            /// <returns>Result The result from the search</returns>
            public Result SearchForJobs(out DataTablePager dtpRequests)
            {
                return SearchForJobs(out dtpRequests, false);
            }


            /// <summary>
            /// Searches the Service Request table for all 'open' requests tht a caller has associated to.
            /// All Request Types and Service Request Numbers are accepted so long as the service request 
            /// has a CallRequestRole of Caller
            /// by the user.  If no callers have the key it does nothing.
            /// </summary>
            /// <returns>Result The result from the search</returns>
            public Result SearchForJobs(out DataTablePager dtpRequests, Boolean excludeFormCriteria)
            {

                Result res = Result.Success;
                dtpRequests = null;

                try
                {
                    int addrKey = 1;
                    int callerKey = 1;
                    double radius = (double) Config.RadiusFromAddress;
                    
                    if (radius == 0)
                    {
                        return res; 
                    }

                    double dDaysExpiredDefined = Config.SRExpireDays;
                    DateTime lastUpdateDate = DateTime.MinValue;
                                       
                    if (dDaysExpiredDefined > 0)
                    {
                        lastUpdateDate = System.DateTime.Now.AddDays(-1 * dDaysExpiredDefined);
                    }

                    DBOperativeCollection overrideSelects = new DBOperativeCollection();
                    DBOperativeCollection overrideWheres = new DBOperativeCollection();

                    //is the currently loaded request in the detail area?? check for that first
                    IServiceRequest request = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                    if (request.ServiceRequestNumber > 1)
                    {
                        //just go with this service request number if one is shown.
                        overrideWheres.Add(new IDOperativeByCommonID(@"CRM", @"ServiceRequest.ServiceRequestNumber", ComparisonOperator.Equal, request.ServiceRequestNumber));
                        excludeFormCriteria = true;
                    }
                    else
                    {
                        this.GetAddressKey(out addrKey);
                        res = AssignAddressKey(addrKey);
                        this.CheckResult(res);

                        //do we just want to do a search for the jobs based on the selected address key?
                        if (!excludeFormCriteria)
                        {
                            this.GetContactKey(out callerKey, false);
                            if (callerKey > 1)
                            {
                                overrideSelects.IsDistinctSelection = true;
                                overrideWheres.Add(new IDOperativeByCommonID(@"CRM", @"ServiceRequest.CustomerCalls.Contact.ContactKey", ComparisonOperator.Equal, callerKey));
                            }
                        }

                    }



                    Log("START PERFORM QUERY FOR JOBS");

                    res = this.GetDerivedSelectsAndWheres(ref overrideSelects, ref overrideWheres, excludeFormCriteria);
                    if (res.IsSuccess)
                    {
                        res = this.PerformSearchByCustomQuery(ref overrideSelects, ref overrideWheres, addrKey, callerKey, radius, lastUpdateDate, out dtpRequests);
                    }
                }
                catch(WelririxException e)
                {
                    res = e.Res;
                }
                catch(Exception e)
                {
                    res = new Result(0, ResultSeverity.Severe, e.Message, e);
                }

                return res;
            }


            /// <summary>
            /// Loads an address general from an address lookup map
            /// </summary>
            /// <param name="nAddressKey">The Address Key.</param>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadAddessGeneral(int nAddressKey)
            {
                Result res = Result.Success;

                Log("in LoadAddessGeneral - start");

                res = this.LoadAddressChildAppletFromKey(nAddressKey);
                CheckResult(res);

                Log("in LoadAddessGeneral - after loadaddress");

                
                Log("in LoadAddessGeneral - before SetWaterSewerFlags");
                this.SetWaterSewerFlags(nAddressKey);
                Log("in LoadAddessGeneral - after SetWaterSewerFlags");

                Log("in LoadAddessGeneral - before  HasSelectedAddressChanged");
                bool addressChanged = this.HasSelectedAddressChanged(nAddressKey);
                Log("in LoadAddessGeneral - after  HasSelectedAddressChanged");

                int AdvisoryCountCaseManaged = 0;
                int AdvisoryCountWaterOff = 0;
                if (addressChanged)
                {
                    Log("in LoadAddessGeneral - before  LoadCaseManagementData");
                    AdvisoryCountCaseManaged = LoadCaseManagementData(true, false);
                    Log("in LoadAddessGeneral - after LoadCaseManagementData");
                    
                    Log("in LoadAddessGeneral - before LoadWaterOffData");
                    AdvisoryCountWaterOff = LoadWaterOffData(true, false);
                    Log("in LoadAddessGeneral - after LoadWaterOffData");
                }

                res = this.SwitchToJobsListTab();
                CheckResult(res);

                Log("in LoadAddessGeneral - before SearchForJobs");

                DataTablePager results;
                res = this.SearchForJobs(out results, true);
                CheckResult(res);

                Log("in LoadAddessGeneral - after SearchForJobs");

                Log("in LoadAddessGeneral - before  LoadDataTableToGrid");
                res = this.LoadDataTableToGrid(results, CONTROL_SEARCH_GRID);
                CheckResult(res);
                Log("in LoadAddessGeneral - after  LoadDataTableToGrid");


                if (addressChanged || (string) GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT) != UCC_PAGE_MAP)
                {

                    Log("in LoadAddessGeneral - before LoadMap");
                    res = this.Rule_swapPages(UCC_PAGE_MAP, null, true);
                    CheckResult(res);
                    Log("in LoadAddessGeneral - after LoadMap");
                }


                res = this.DisplayAddressWarning(AdvisoryCountCaseManaged, AdvisoryCountWaterOff);

                CheckResult(res);

                Log("End LoadAddessGeneral ");

                return res;
            
            }

            /// <summary>
            /// Searches for jobs which match the criteria on the problem detail page
            /// </summary>
            /// <returns>A <see cref="Result"/> value indicating success or failure in attempt to switch.</returns>
            public Result SearchUsingProblemDetails()
            {
                Result res = Result.Success;

                res = this.SwitchToJobsListTab();
                CheckResult(res);

                DataTablePager results;
                res = this.SearchForJobs(out results);

                CheckResult(res);

                if (results == null)
                {
                    GridState gsJobsGrid = this.GetControlValue(base.GetDecoratedName(CONTROL_SEARCH_GRID)) as GridState;                        
                    if (gsJobsGrid != null)
                    {
                        gsJobsGrid.ClearData();
                    }


                }
                else if (results.Rows.Count == 1)
                {
                    // we have a hit
                    int servno = Convert.ToInt32(results.Rows[0]["SERVNO"]);

                    int AdvisoryCountCaseManaged = 0;
                    int AdvisoryCountWaterOff = 0;

                    IServiceRequest serviceRequest = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                    if (serviceRequest != null)
                    {
                        res = this.LoadServiceRequest(servno);
                        this.CheckResult(res);
                        this.GetCurrentImpactsAndSeverities(serviceRequest.RequestType);

                        int newAddressKey = serviceRequest.Address.AddressKey;

                        res = this.LoadAddressChildAppletFromKey(newAddressKey);
                        CheckResult(res);

                        this.SetWaterSewerFlags(newAddressKey);
                        bool addressChanged = this.HasSelectedAddressChanged(newAddressKey);


                        if (addressChanged)
                        {
                            AdvisoryCountCaseManaged = LoadCaseManagementData(true, false);
                            AdvisoryCountWaterOff = LoadWaterOffData(true, false);
                            
                            res = this.SearchForJobsAroundAddress(servno, out results);
                            this.CheckResult(res);

                            res = this.LoadDataTableToGrid(results, CONTROL_SEARCH_GRID);
                            this.CheckResult(res);


                            if ((string) GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT) != UCC_PAGE_MAP)
                            {
                                res = this.Rule_swapPages(UCC_PAGE_MAP, null, true);
                                CheckResult(res);
                            }
                        }


                        res = this.DisplayAddressWarning(AdvisoryCountCaseManaged, AdvisoryCountWaterOff);
                        CheckResult(res);

                        res = this.LoadCustomerCall();
                        CheckResult(res);
                        
                        res = this.ReloadPrimaryCallTabDetail();
                        CheckResult(res);
                    }


                    this.SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                    this.RefreshDetailPages();
                    this.ToggleNonEditableControls();
                }
                else
                {
                    // we have multiple hits
                    res = this.LoadDataTableToGrid(results, CONTROL_SEARCH_GRID);
                    CheckResult(res);
                }

                return res;
            }


            /// <summary>
            /// Searches for existing jobs within a radius without linking any data to the main search form
            /// </summary>
            /// <returns>A <see cref="Result"/> value indicating success or failure in attempt to switch.</returns>
            public Result SearchForJobsAroundAddress(int servno, out DataTablePager dtpRequests)
            {
                Result res = Result.Success;
                dtpRequests = null;

                try
                {
                    double radius = (double) Config.RadiusFromAddress;
                    double dDaysExpiredDefined = Config.SRExpireDays;
                    DateTime lastUpdateDate = DateTime.MinValue;
                    int addrKey = 1;
                    int callerKey = 1;

                    if (dDaysExpiredDefined > 0)
                    {
                        lastUpdateDate = System.DateTime.Now.AddDays(-1 * dDaysExpiredDefined);
                    }


                    DBOperativeCollection whereConditions = new DBOperativeCollection();

                    IServiceRequest request = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");
                    request.ServiceRequestNumber = servno;
                    request.LoadByKey();
                    addrKey = request.Address.AddressKey;


                    DBOperativeCollection overrideSelects = new DBOperativeCollection();
                    DBOperativeCollection overrideWheres = new DBOperativeCollection();


                    res = this.GetDerivedSelectsAndWheres(ref overrideSelects, ref overrideWheres, false);
                    if (res.IsSuccess)
                    {
                        res = this.PerformSearchByCustomQuery(ref overrideSelects, ref whereConditions, addrKey, callerKey, radius, lastUpdateDate, out dtpRequests, false);
                    }
                }
                catch(WelririxException e)
                {
                    res = e.Res;
                }
                catch(Exception e)
                {
                    res = new Result(0, ResultSeverity.Severe, e.Message, e);
                }

                return res;
            }

            #endregion

            #region Detail_Sections

            /// <summary>
            /// Reloads the details pages
            /// </summary>
            private void RefreshDetailPages()                                                                                                                                                      
            {
                RefreshDetailPages(false);
            }

            private void RefreshDetailPages(bool keepGlobal) 
            {         
                Result res = Result.Success;

                // Get the Service Request component
                IServiceRequest request = (IServiceRequest) this.CompList.GetByID(@"ServiceRequest");

                // Clear out the existing items
                this.ClearAllDetails(request, keepGlobal);

                // get the detail page records for the given criteria
                IDetailPageCollection detailPages = (IDetailPageCollection)this.NewComponent(@"Welririx.CRM.DetailPageCollection", this.CurrentUser);

                if (detailPages != null)
                {
                    res+= request.GetAllDetailPageRecords(ref detailPages);

                    if (detailPages.Count > 0)
                    {
                        AddDetailRecords(detailPages);

                        if (!((GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED) as bool?) ?? false))
                        {
                            if (res.IsSuccess)
                            {
                                Result resProcessor =  request.ProcessesDataMiners("Welririx.CRM.CallCentre.CallCentreApplet:SubmittalQuestionnaire", "GIS");
                                if(resProcessor.IsSuccess == false)
                                {
                                    OpenErrorBox(resProcessor);
                                }
                            }
                        }
                    }

                }
            }


            /// <summary>
            /// Adds the detail records to the tabpanel which holds the 'detail' tab.  If no
            /// detail exists, the tab is removed.
            /// </summary>
            /// <param name="detailPages">The data table of page extensions.</param>
            private void AddDetailRecords(IDetailPageCollection detailPages)
            {
                Result res = Result.Success;
                Dictionary<AgencyPageExtension, bool> pageExtDictionary = new Dictionary<AgencyPageExtension, bool>();

                AgencyPageExtensionColl pageExtensionCollection = new AgencyPageExtensionColl();
                detailPages.Sort(delegate(IComponent x, IComponent y) { return ((IDetailPage)x).DisplayOrder.CompareTo(((IDetailPage)y).DisplayOrder); });

                AgencyPageExtension pageExtension = default(AgencyPageExtension);
                //For each detail page found in the database
                //  Load the AgencyPageExtension
                //  Add the AgencyPageExtension to a temporary cache
                foreach (IDetailPage detailPage in detailPages)
                {
                    res = ServerApplication.GetPageExtension(detailPage.ClassName, ref pageExtension);
                    if (res.HasFailed)
                    {
                        break;
                    }

                    pageExtensionCollection.Add(pageExtension);

                    if (detailPage.DisplayOnLoad)
                    {
                        pageExtDictionary.Add(pageExtension, true);
                    }
                    else
                    {
                        pageExtDictionary.Add(pageExtension, false);
                    }
                }


                if (res.IsSuccess)
                {
                    //save it in state
                    SaveStateValue(STATE_VARIABLE_DETAIL_PAGES_EXT, pageExtDictionary);

                    //Depending on the configuration, add/swap the details
                    if(InViewPage)
                    {
                        res = AddDetailsToViewPage(pageExtensionCollection);
                        CheckResult(res);
                    }
                    else
                    {
                        res = SwapDetailPages(pageExtensionCollection);
                        CheckResult(res);
                    }
                }

                CheckResult(res);
            }


            /// <summary>
            /// Swaps a series of detail extension Pages.
            /// </summary>
            /// <param name="pageExtensionCollection">A collection of detail extension pages.</param>
            private Result SwapDetailPages(AgencyPageExtensionColl pageExtensionCollection)
            {
                Result res = Result.Success;

                CmdFillTab cmdClickTab = null;
                ArrayList extensibleChildControls = new ArrayList();

                res += AddDetailTab();

                if (res.IsSuccess)
                {
                    cmdClickTab = new CmdFillTab(GetDecoratedName(CONTROL_TABPANE_CALLCENTRE), @"tpDetail", PagePath + TAB_PAGE_DETAIL, false, "");
                    res += this.Page.AddCommand(cmdClickTab);

                    if (res.IsSuccess)
                    {
                        res += cmdClickTab.PreloadChildControls();
                    }

                }

                if (res.IsSuccess)
                {
                    UserControlContainer AppletAgencyExtensionPages = (UserControlContainer)cmdClickTab.Content.FindControl(CONTROL_UCC_DETAILPAGE);

                    //for each extension page, create an agency extension container, add it to the array, and add it to ucc_DetailPage
                    AgencyExtensionContainer pageExtControl;
                    foreach (AgencyPageExtension extension in pageExtensionCollection)
                    {
                        pageExtControl = new AgencyExtensionContainer(AppletAgencyExtensionPages.ClientID, extension);
                        pageExtControl.ID = "SwappedContent_" + extension.AppletMoniker.Replace(@".", @"_");
                        pageExtControl.Style.Add("POSITION", "absolute");
                        pageExtControl.Style.Add("LEFT", "0px");
                        pageExtControl.Style.Add(@"TOP", @"0px");
                        pageExtControl.FollowsBottomEdge = true;
                        pageExtControl.FollowsRightEdge = true;
                        extensibleChildControls.Add(pageExtControl);
                    }


                    CmdSwapAgencyView swapCmd = null;
                    if (res.IsSuccess)
                    {
                        //get the swap command and call it to swap the pages
                        res += ServerControlUtils.SwapPageExtensionColl(pageExtensionCollection.List, VContext, AppletAgencyExtensionPages.ClientID, extensibleChildControls, out swapCmd);
                    }

                    //if this is a saved service request, process info viewer
                    //we have already neatly setup the extension controls, so we will
                    //give that to the info viewer to process for us.
                    if ((bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED) && res.IsSuccess)
                    {
                        InfoViewerPage.InitControlForInfoViewer(swapCmd);
                    }
                }


                return res;
            }
    

            /// <summary>
            /// Add a series of detail extension pages to the detail page placeholder control of a 
            /// view page.  This function would be used when the service request form is loaded in 
            /// a view page [and to the service request tree].
            /// </summary>
            /// <param name="pageExtensionCollection">A collection of detail extension pages.</param>
            /// <returns>A result indicating success or failure to add the extensions to the view page.</returns>
            private Result AddDetailsToViewPage(AgencyPageExtensionColl pageExtensionCollection)
            {
                Result res = AddDetailTab();
                UserControlContainer AppletAgencyExtensionPages = this.FindControl(CONTROL_UCC_DETAILPAGE) as UserControlContainer;

                if (res.IsSuccess &&  AppletAgencyExtensionPages != null)
                {
                    AppletAgencyExtensionPages.AppletId = VContext.InstanceId;
                    AppletAgencyExtensionPages.AppletMoniker = VContext.Moniker.MonikerName;
                    res += ServerControlUtils.AddPageExtensionCollection(pageExtensionCollection, AppletAgencyExtensionPages.ClientID, AppletAgencyExtensionPages);
                }
                return res;
            }
      



            /// <summary>
            /// Removes the previous Service Request's Details.
            /// </summary>
            /// <param name="request">The ServiceRequest</param>
            /// <param name="keepGlobal">True to keep the extensions that are displayed on load.</param>
            private void ClearAllDetails(IServiceRequest request, bool keepGlobal)
            {
                //Remove old extensions and register script assets
                Dictionary<AgencyPageExtension, bool> pageExtDictionary = (Dictionary<AgencyPageExtension, bool>)GetStateValue(STATE_VARIABLE_DETAIL_PAGES_EXT);
                if (pageExtDictionary != null)
                {
                    ClearStateValue(STATE_VARIABLE_DETAIL_PAGES_EXT);
					
                    foreach (KeyValuePair<AgencyPageExtension, bool> pageExtension in pageExtDictionary)
                    {
                        if (keepGlobal && pageExtension.Value == true)
                        {
                            RemoveExtensionChild(pageExtension.Key, false);
                        }
                        else
                        {
                            RemoveExtensionChild(pageExtension.Key);
                            string child = pageExtension.Key.ChildMoniker + ":" + Moniker.GetCompName(pageExtension.Key.ChildMoniker);
                            ((Component)request).Children.RemoveByRef(((Component)request).Children[child]);
                        }
                    }
                }

                //Remove the Tab from the tab page
                if (!InViewPage)
                {
                    Result res = Page.AddCommand(new CmdRemoveTab(GetDecoratedName(CONTROL_TABPANE_CALLCENTRE), @"tpDetail"));
                    this.CheckResult(res);
                }
            }

            /// <summary>
            /// Adds an extensible tab page to the tabpane. Used for service request detail pages 
            /// </summary>
            /// <returns>A Result object indicating success or failure.</returns>
            private Result AddDetailTab()
            {
                Result res = Result.Success;
                if (this.InViewPage)
                {
                    TabPane tabPane = (TabPane) this.FindControl(this.GetDecoratedName(CONTROL_TABPANE_CALLCENTRE));

                    TabPage detailTabPage = new TabPage(@"tpDetail");
                    detailTabPage.Moniker = this.GetType().ToString();
                    detailTabPage.Title = "Detail";
                    detailTabPage.AppletId = this.VContext.InstanceId;
                    detailTabPage.ID = @"tpDetail";
                    detailTabPage.TabId = @"tpDetail";
                    detailTabPage.OnSelectRule = "DetailLoadRule";
                    detailTabPage.Icon = "CRM/CallCentre/15x13_Detail.gif";

                    tabPane.Pages.Add(detailTabPage);
                    res += detailTabPage.LoadContent(this.PagePath + TAB_PAGE_DETAIL);
                }
                else
                {
                    CmdAddTab cmdAddTab = new CmdAddTab(CallCentreApplet.CONTROL_TABPANE_CALLCENTRE, @"Detail", @"tpDetail", "CRM/CallCentre/15x13_Detail.gif", 0, VContext.InstanceId, GetType().ToString(), "DetailLoadRule");
                    cmdAddTab.SelectRule = "DetailLoadRule";
                    this.Page.AddCommand(cmdAddTab);
                }
                return res;
            }

            /// <summary>
            /// Rule run when the detail tab is selected.
            /// </summary>
            /// <returns>Always success.</returns>
            public Result DetailLoadRule()
            {
                return Result.Success;
            }

            /// <summary>
            /// Loads the problem tree or the problem drop down boxes, then the script of the root node.
            /// </summary>
            /// <returns>A result object indicating success or failure to process.</returns>
            public Result LoadProblemDetailsProblemTree()
            {
                Result res = Result.Success;

                try
                {
                    ScriptTreeContent problemTreeContents = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

                    if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.Tree)
                    {
                        //load the tree
                        LoadProblemTree();
                    }
                    else
                    {
                        //hide the tree!
                        SetControlAttribute(CONTROL_TREE_PROBLEM, @"Visible", @"false");

                        //and load the drop down boxes
                        LoadDropDownBoxes();
                    }

                    SaveStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT, problemTreeContents);

                    LoadScript(problemTreeContents.RootNode.NodeId);
                }
                catch (WelririxException e)
                {
                    return e.Res;
                }
                catch (Exception e)
                {
                    res = new Result(0, ResultSeverity.Severe, e.Message, e);
                }

                return res;
            }




            #endregion


		}
}
