/*
 * Handles the call-centre screen's events for the problem script tree and drop-downs, for starting
 * a new issue, for clearing the screen and for saving. OnNewIssue opens NewIssueApplet as a child,
 * and OnNewIssueClose reads back the chosen enum to pick one of three paths: a full wipe, a reset
 * that keeps the caller and possibly the location, or a duplicate of the current service request.
 * All paths share the components registered in CompList as "ServiceRequest" and "CustomerCall",
 * plus session values read and written through GetStateValue/SaveStateValue, such as the script
 * tree content, the per-depth drop-down selections and the saved flag. Saving runs in a fixed
 * order: OnSave checks the licence and validates, may show a prompt, then hands off to
 * ContinueSaveAfterFormulaPrompt, then ValidateAndSave, then ContinueSaveAfterValidation.
 */
using System;
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
using Welririx.Property;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CRM.CallCentre
{
    public partial class CallCentreApplet : SearchApplet
    {
        #region FormulaMethods

        #region  _Buttons_/_EventHandlers_/_ControlValue_Changes_
        //--
        public Result OnServiceRequestTypePopupClosed(params object[] keys)
        {
            // The result stays Success when no keys come back from the popup, so closing it
            // without a selection changes nothing.
            Result res = Result.Success;

            try
            {
                if ((keys != null) && (keys.Length > 0))
                {
                    // Only the first key is used. A null first key throws on ToString, and the
                    // general catch below turns that into an error Result.
                    string selectedRequestType = keys[0].ToString().Trim();
                    // A missing ServiceRequest component is treated as an expired session rather
                    // than an error.
                    IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
                    if (sr != null)
                    {
                        sr.RequestType.RequestType = selectedRequestType;
                        // The request type key is set first and then loaded. If that key has no
                        // row, the no-data outcome is raised as a WelririxException, so the catch
                        // returns it as an error Result with the key in the message.
                        res = sr.RequestType.LoadByID();
                        this.CheckResult(res);
                        if (res.IsNoDataFound)
                        {
                            throw new WelririxException(new Result(0, ResultSeverity.Error, "The service request type with a key of " + selectedRequestType + " does not exist in the system"));
                        }

                        // The screen is refreshed only after the lookup has found the type.
                        this.RefreshOnRequestTypeChange(sr);
                    }
                    else
                    {
                        // Reached only when keys were supplied but no ServiceRequest component
                        // exists.
                        res = HandleSessionExpiration();
                    }
                }
            }
            catch (WelririxException hex)
            {
                // A WelririxException already carries a Result, which is returned unchanged. Any
                // other exception is wrapped as code 0 with Error severity.
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }
        private int GetSelectedControlNodeDepth()
        {
            // The session hashtable maps the ID of the control that raised the event to an int. If
            // the ID is missing, unboxing null throws, and callers turn that into an error Result.
            Hashtable controlNodeLinks = (Hashtable)GetStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS);
            // For drop-down events the int is used as the drop-down's depth. For script clicks it
            // is used as an index into the current node's links.
            return ((int)controlNodeLinks[VContext.SourceID]);
        }
        public Result ProblemDDSelected()
        {
            try
            {
                // Resolves the depth of the drop-down that fired, then delegates to the int
                // overload. Any exception becomes a Result, so none escape to the page.
                this.ProblemDDSelected(this.GetSelectedControlNodeDepth());
            }
            catch (WelririxException hex)
            {
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return Result.Success;
        }

        public Result ProblemScriptClicked()
        {
            Result res = Result.Success;
            try
            {
                // Same wrapping as ProblemDDSelected, but the resolved int is used as a link index
                // into the current script node.
                this.ProblemScriptClicked(this.GetSelectedControlNodeDepth());
            }
            catch (WelririxException hex)
            {
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return res;
        }

        // onclick of  the script tree node - loads the corresponding script in the decription pane
        public void ProblemScriptClicked(int NodeElement)
        {
            ScriptTreeContent scriptTreeContent = (ScriptTreeContent)this.GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            // The string array is indexed by node depth and holds the value chosen at each level.
            // It is changed in place and saved back below.
            string[] ddlSelectedValues = (string[])this.GetStateValue(STATE_VARIABLE_DROP_DOWN_SELECTION_LIST);

            string scriptId = "";

            // An index inside LinkNodeIDs selects that link. Any larger index goes to the parent
            // node and blanks the current depth's selection. For example, with 3 links, index 2
            // loads LinkNodeIDs[2], while index 3 loads the parent's NodeId.
            if (NodeElement < scriptTreeContent.LinkNodeIDs.Length)
            {
                scriptId = scriptTreeContent.LinkNodeIDs[NodeElement];
                ddlSelectedValues[scriptTreeContent.CurrentNode.NodeDepth] = scriptId;
            }
            else
            {
                scriptId = scriptTreeContent.CurrentNode.ParentNode.NodeId;
                ddlSelectedValues[scriptTreeContent.CurrentNode.NodeDepth] = "";
            }

            // Written back to session state before loading the script, so the next request sees
            // the updated selections.
            this.SaveStateValue(STATE_VARIABLE_DROP_DOWN_SELECTION_LIST, ddlSelectedValues);
            this.LoadScript(scriptId);
        }
        // on selection change of the dropdown box - loads the script tree
        public void ProblemDDSelected(int SelectedDropDown)
        {
            // The control name is the base name plus the depth, so depth 2 reads the drop-down
            // named CONTROL_DROPDOWNBOX_PROBLEM + "2".
            string controlDropDown = CONTROL_DROPDOWNBOX_PROBLEM + SelectedDropDown.ToString();
            string ctrlValue = (string)GetControlValue(controlDropDown);
            ScriptTreeContent scriptTreeContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            string[] ddlSelectedValues = (string[])GetStateValue(STATE_VARIABLE_DROP_DOWN_SELECTION_LIST);

            // A real choice is recorded at this depth and its script is loaded. Choosing the
            // no-selection entry does not clear anything: the drop-down is set back to the value
            // already stored for this depth.
            if (ctrlValue != CONTROL_VALUE_DROPDOWN_NO_SELECTION)
            {
                ddlSelectedValues[SelectedDropDown] = ctrlValue;
                this.LoadScript(ctrlValue);
            }
            else
            {
                this.SetControlValueEx(CONTROL_DROPDOWNBOX_PROBLEM + SelectedDropDown.ToString(), ddlSelectedValues[SelectedDropDown]);
            }
        }
        // create new SR
        public Result OnNewIssue()
        {
            Result res = Result.Success;

            // Comments are gathered before the child applet opens, while the current screen values
            // are still in place.
            GetServiceRequestComments();

            // The popup's choice comes back through OnNewIssueClose, not through this return
            // value.
            res = CallChildApplet("Welririx.CRM.CallCentre.NewIssueApplet", new EventDelegate(OnNewIssueClose), null);
            return res;
        }
        public Result OnNewIssueClose(params object[] args)
        {
            // Exceptions from GetBlankIssueType are not caught here, so a missing or mistyped
            // return value propagates out of this handler.
            NewIssueApplet.BlankIssueType blankIssueType = GetBlankIssueType(args);

            // call new issue - 
            //      if user selects "Blank", we clear screen
            //      if user selects "Use Same Caller and Location", will DISABLE location fields
            //      if user selects "Use SameCustomer Information", we end up here...
            return NewIssueButtonSelected(blankIssueType);
        }

        /// <summary>
        /// Take the res array that comes back from an applet closing and extract the blank option.
        /// </summary>
        /// <param name="args">Result array</param>
        /// <returns>Blank issue type from the popup vistual control.</returns>
        private NewIssueApplet.BlankIssueType GetBlankIssueType(params object[] args)
        {
            NewIssueApplet.BlankIssueType t = NewIssueApplet.BlankIssueType.Cancel;

            // A valid return needs at least one argument whose first element is a BlankIssueType.
            // Other cases throw: ArgumentException for a wrong type and ArgumentNullException for
            // an empty array.
            if (args.Length > 0)
            {
                object arg1 = args[0];

                if (arg1 is NewIssueApplet.BlankIssueType)
                {
                    t = (NewIssueApplet.BlankIssueType)arg1;
                }
                else
                {
                    throw new System.ArgumentException(string.Format("{0} passed in is not of the expected enumeration type.", arg1.ToString()));
                }
            }
            else
            {
                throw new ArgumentNullException("Unable to find returned value from New Issue Applet.");
            }
            return t;
        }

        //formulaMethods
        public Result ClearFromAddress()
        {
            // Resets the service request, call, problem tree, checkboxes and comments. Unlike
            // ClearAllDisplayedInformation, it does not swap pages, touch the address control or
            // clear grids, and it marks the request as unsaved.
            Result res = Result.Success;
            ClearStateValue("ServiceRequestNumber");

            IServiceRequest oSr = (IServiceRequest)CompList.GetByID("ServiceRequest");
            // Impact and Severity are cleared before the request itself, the same order used by
            // the other reset paths.
            oSr.Impact.Clear();
            oSr.Severity.Clear();
            oSr.Clear();

            RemoveAssociationsTab();
            UpdateGridStates();

            ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID("CustomerCall");
            oCustCall.Clear();
            oCustCall.ClearAgencyChildren();
            // Each step reassigns res, so the returned value reflects only
            // ClearProblemTreeOrDropDowns. Earlier results are not checked.
            res = ReloadPrimaryCallTabDetail();

            oSr.ClearAgencyChildren();

            // Set the records default values.
            res = SetDefaultValues();

            res = ClearProblemTreeOrDropDowns();

            // The owner, tenant, water and sewer checkboxes are all unchecked.
            SetControlValue(GetControlName(cbOwnerID), false);
            SetControlValue(GetControlName(cbTenantID), false);
            SetControlValue(GetControlName(cbWaterID), false);
            SetControlValue(GetControlName(cbSewerID), false);

            ClearImpactsAndSeverities();

            ClearComments();


            // Passes false here, while the other reset paths call the parameterless
            // RefreshDetailPages.
            RefreshDetailPages(false);

            // ReturnFromDataMiner unboxes this flag as a bool, so it must be set before that
            // handler runs.
            SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, false);

            ToggleNonEditableControls();

            return res;
        }
        private void RemoveAssociationsTab()
        {
            Result res = Result.Success;

            // The tab removal is queued as a page command. The "AssociationsTabAdded" flag is
            // reset only when the command is accepted, so a rejected command leaves the flag as it
            // was.
            res = Page.AddCommand(new Welririx.UI.Web.Controls.CmdRemoveTab(GetDecoratedName(CONTROL_TABPANE_CALLCENTRE), "AssociationsTab"));
            if (res.IsSuccess)
            {
                SaveStateValue("AssociationsTabAdded", false);
            }
        }
        public Result NewIssueButtonSelected(NewIssueApplet.BlankIssueType blankIssueType)
        {
            Result res = Result.Success;

            try
            {
                // IsClean is set for every choice, Cancel included.
                this.IsClean = true;

                // Cancel leaves "LastRequestType" in place. Every other choice forgets it.
                if (blankIssueType != NewIssueApplet.BlankIssueType.Cancel)
                {
                    ClearStateValue("LastRequestType");
                }

                // Blank delegates to ClearAllDisplayedInformation, which does its own start-time
                // and page reset. The remaining non-Cancel choices do that reset here, then branch
                // on whether the caller data is kept or the whole request is duplicated.
                if (blankIssueType == NewIssueApplet.BlankIssueType.Blank)
                {
                    // clear all
                    ClearAllDisplayedInformation();
                }
                else if (blankIssueType != NewIssueApplet.BlankIssueType.Cancel)
                {
                    //SET The StartTime to the Current Time Used for Duration of Call
                    this.SaveStateValue(m_CallStartTime, ServerApplication.GetDateNow());
                    // Resets the Page to the HomePage
                    this.Rule_swapPages(UCC_PAGE_HOMEPAGE, null, true);

                    // This is only called from this applet. If the back button is pressed on webbrowser, this is not hit.
                    this.ClearStateValue("ServiceRequestNumber");

                    // call flow when customer calls up and wants to open an issue, and
                    //   they say they want to use exist data for the name or location
                    if (blankIssueType == NewIssueApplet.BlankIssueType.CallerAndLocation || blankIssueType == NewIssueApplet.BlankIssueType.Caller)
                    {
                        // Results are combined with += so that a failure in the initialiser is
                        // carried into the returned Result.
                        res += InitializeForSameCallerAndOrLocation(blankIssueType);
                    }
                    else
                    {
                        // Any non-Cancel choice other than Blank, Caller or CallerAndLocation
                        // takes the duplicate path.
                        res += InitializeForSameInformation();
                    }
                }
            }
            catch (WelririxException hex)
            {
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }
        private Result InitializeForSameCallerAndOrLocation(NewIssueApplet.BlankIssueType blankIssueType)
        {
            Result res = Result.Success;

            IServiceRequest oSr = (IServiceRequest)CompList.GetByID("ServiceRequest");

            // Address and location are captured before Clear wipes them. Only CallerAndLocation
            // puts them back; for Caller they are lost.
            IAddress savedAddress = oSr.Address;
            string savedLocation = oSr.Location;

            // complete clear
            oSr.Impact.Clear();
            oSr.Severity.Clear();
            oSr.Clear();

            if (blankIssueType == NewIssueApplet.BlankIssueType.CallerAndLocation)
            {
                // restore address/location
                oSr.Address = savedAddress;
                oSr.Location = savedLocation;
            }

            RemoveAssociationsTab();
            UpdateGridStates();

            ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID("CustomerCall");
            // A fresh CustomerCall component is built from the current one, with the contact
            // copied separately, and then added to CompList under the same "CustomerCall" ID.
            ICustomerCall temp = (ICustomerCall)ServerApplication.NewComponent("Welririx.CRM.CustomerCall", this.CurrentUser);
            res = temp.CopyFrom(oCustCall, false);
            res += temp.Contact.CopyFrom(oCustCall.Contact);
            CheckResult(res);

            CompList.Add(temp, "CustomerCall");

            // reset the associations
            oSr.ClearAgencyChildren();

            // Set the records default values.
            res = SetDefaultValues();
            CheckResult(res);

            // The address control is told to clear only when the location is not being kept.
            Welririx.UI.Web.VisualDelegate ctrl = FindChild(ADDRESS_CONTROL_MONIKER);

            if ((ctrl != null) && (blankIssueType != NewIssueApplet.BlankIssueType.CallerAndLocation))
            {
                res = CallChildApplet(ctrl, "ClearAddress");
            }

            // Asset parameters and search edit boxes are reset. Each step's result goes to
            // CheckResult before the next step.
            res = ClearAssetControlIfAdded();
            CheckResult(res);


            res = this.ClearProblemTreeOrDropDowns();
            CheckResult(res);

            SetControlAttribute(CONTROL_CHECKBOX_CONTACT_REQUESTED, "Checked", "checked", "false");

            //UCC_LocationCaller:gdSRSearch

            SwitchToLocationCallerTab();
            // reset the UCC
            this.LoadUserControlContainer(CONTROL_UCC_LOCATION, this.PagePath + TAB_PAGE_ADDRESS);
            SwitchToPrimaryCallerTab();

            ClearGrid(CONTROL_SEARCH_GRID);
            // The address search grid keeps its rows when the location is kept. The caller search
            // and history grids are always cleared.
            if (blankIssueType != NewIssueApplet.BlankIssueType.CallerAndLocation)
            {
                ClearGrid(CONTROL_ADDRESS_SEARCH_GRID);
            }
            ClearGrid(CONTROL_GRID_HISTORY);

            SetControlValue(GetControlName(cbOwnerID), false);
            SetControlValue(GetControlName(cbTenantID), false);
            SetControlValue(GetControlName(cbWaterID), false);
            SetControlValue(GetControlName(cbSewerID), false);

            //hide impact, severity and user defined tab
            ClearImpactsAndSeverities();

            //Show comments
            ClearComments();

            //request enquiry
            RefreshDetailPages();

            // OnClickReturn is sent to the address control only when the location was not kept,
            // which matches the earlier ClearAddress call.
            if (blankIssueType != NewIssueApplet.BlankIssueType.CallerAndLocation)
            {
                ctrl = FindChild(ADDRESS_CONTROL_MONIKER);

                if (ctrl != null)
                {
                    res = CallChildApplet(ctrl, "OnClickReturn");
                }
            }

            // reset the responsibility on the Details tab
            SetControlValue(GetDecoratedName(CONTROL_EDITBOX_RESPONSIBILITY_IN_PROBLEM_DETAILS_PANEL), "");

            ToggleNonEditableControls();

            // Taken-by is set to the current user's employee ID, or an empty string when that ID
            // is null. Its result is added to res.
            res = res + SetControlValue(GetDecoratedName(CONTROL_EDITBOX_TAKEN_BY), ((this.CurrentUser.Employee.EmployeeID != null) ? this.CurrentUser.Employee.EmployeeID : string.Empty));

            return res;
        }
        private Result InitializeForSameInformation()
        {
            Result res = Result.Success;

            IServiceRequest oSr = (IServiceRequest)CompList.GetByID("ServiceRequest");

            // AutoLoad is set on the new component before DuplicateFrom copies the existing
            // request into it.
            IServiceRequest newSR = NewComponent<IServiceRequest>();
            newSR.AutoLoad = true;

            // create a deep copy of the existing service request
            res += newSR.DuplicateFrom(oSr);

            // If the duplicate fails, the old request stays registered and the method returns the
            // failure without changing the screen.
            if (res.IsSuccess)
            {
                // remove the old service request from the comp list
                res += CompList.Remove(oSr, "ServiceRequest");

                // tag the new guy on
                if (res.IsSuccess)
                {
                    CompList.Add(newSR, "ServiceRequest");

                    // reload the request type to force the right dynamic tabs to show up
                    //   Because it is a copy, it may 'know' that there is an open issue, and
                    //   not allow SR to be loaded, therefore the dynamic tabs are not created
                    res += newSR.RequestType.LoadByKey();
                    CheckResult(res);

                    // when creating a new sr, need to remove any open associations 
                    RemoveAssociationsTab();

                    // this clears the grid data - not sure this is needed, have not been able to replicate
                    // any scenario where grid state matters as it is not in a 'new' state, but for safety's sake, we'll leave it for now
                    GridState stGrid = this.GetControlValue(GetDecoratedName(m_OtherCalls_Grid_ID)) as GridState;
                    // The other-calls grid may have no state yet; in that case only
                    // UpdateGridStates runs.
                    if (stGrid != null)
                    {
                        res += stGrid.ClearData();
                    }
                    UpdateGridStates();

                    ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID("CustomerCall");
                    ICustomerCall temp = (ICustomerCall)ServerApplication.NewComponent("Welririx.CRM.CustomerCall", this.CurrentUser);
                    // res is reassigned here, so the combined results from earlier steps are
                    // replaced by the copy results.
                    res = temp.CopyFrom(oCustCall, false);
                    res += temp.Contact.CopyFrom(oCustCall.Contact);
                    CheckResult(res);

                    CompList.Add(temp, "CustomerCall");

                    // Set the records default values.
                    res = SetDefaultValues();
                    CheckResult(res);

                    res = ClearProblemTreeOrDropDowns();
                    CheckResult(res);

                    //UCC_LocationCaller:gdSRSearch

                    SwitchToLocationCallerTab();
                    // reset the UCC
                    this.LoadUserControlContainer(CONTROL_UCC_LOCATION, this.PagePath + TAB_PAGE_ADDRESS);
                    SwitchToPrimaryCallerTab();

                    // The address search grid is not cleared here, so the carried-over location's
                    // search results stay visible.
                    ClearGrid(CONTROL_SEARCH_GRID);
                    ClearGrid(CONTROL_GRID_HISTORY);

                    //NOTE: DO NOT CLEAR COMMENTS HERE, THEY ARE SUPPOSED TO BE CARRIED OVER FROM THE PREVIOUS REQUEST...
                    //     Owner/Tenant, Water/Sewer checkboxes are also carried over...
                    //     Also, dont need to call refreshdetailpages - its checked in RefreshDetailPageForNewSR and will just show every tab

                    Welririx.UI.Web.VisualDelegate viz = FindChild(ADDRESS_CONTROL_MONIKER);

                    // Sends OnClickReturn to the address control when it is present, with its
                    // result added to res.
                    if (viz != null)
                    {
                        res += CallChildApplet(viz, "OnClickReturn");
                    }

                    ToggleNonEditableControls();  // need to unlock location tab - remove this if the set nonEditableControls has been removed
                }
            }

            return res;
        }
        public Result ClearButtonSelected(params object[] args)
        {
            Result res = Result.Success;

            try
            {
                // args[0] must be a MessageBoxButton. An empty array or a different type throws,
                // and the catches turn that into an error Result. Only OK clears the screen; any
                // other button returns Success and leaves everything as it is.
                Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton mbClicked = (Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton)args[0];

                if (mbClicked == Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.OK)
                {
                    res = ClearAllDisplayedInformation();
                }
            }
            catch (WelririxException hex)
            {
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }
        /// <summary>
        /// The most complete reset: it restarts the call timer, returns to the home page, clears
        /// both components, the address and asset controls, all three grids, the checkboxes and the
        /// comments. It catches its own exceptions and returns them as a Result.
        /// </summary>
        private Result ClearAllDisplayedInformation()
        {
            Result res = Result.Success;
            try
            {
                //SET The StartTime to the Current Time Used for Duration of Call
                this.SaveStateValue(m_CallStartTime, ServerApplication.GetDateNow());
                // Resets the Page to the HomePage
                this.Rule_swapPages(UCC_PAGE_HOMEPAGE, null, true);

                // This is only called from this applet. If the back button is pressed on webbrowser, this is not hit.
                this.ClearStateValue("ServiceRequestNumber");

                IServiceRequest oSr = (IServiceRequest)CompList.GetByID("ServiceRequest");

                oSr.Impact.Clear();
                oSr.Severity.Clear();
                oSr.Clear();

                RemoveAssociationsTab();
                UpdateGridStates();

                ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID("CustomerCall");
                oCustCall.Clear();
                oCustCall.ClearAgencyChildren();
                // The result of reloading the primary call tab is overwritten by the next
                // assignment. Only results passed to CheckResult can stop the reset.
                res = ReloadPrimaryCallTabDetail();

                oSr.ClearAgencyChildren();

                // Set the records default values.
                res = SetDefaultValues();
                CheckResult(res);

                // The address control is cleared first and later sent OnClickReturn after the
                // detail pages refresh, the same order InitializeForSameCallerAndOrLocation uses
                // when the location is not kept.
                Welririx.UI.Web.VisualDelegate ctrl = FindChild(ADDRESS_CONTROL_MONIKER);

                if (ctrl != null)
                {
                    res = CallChildApplet(ctrl, "ClearAddress");
                }


                res = this.ClearProblemTreeOrDropDowns();
                CheckResult(res);

                SetControlAttribute(CONTROL_CHECKBOX_CONTACT_REQUESTED, "Checked", "checked", "false");

                //UCC_LocationCaller:gdSRSearch

                SwitchToLocationCallerTab();
                // reset the UCC
                this.LoadUserControlContainer(CONTROL_UCC_LOCATION, this.PagePath + TAB_PAGE_ADDRESS);
                SwitchToPrimaryCallerTab();

                ClearGrid(CONTROL_SEARCH_GRID);
                ClearGrid(CONTROL_ADDRESS_SEARCH_GRID);
                ClearGrid(CONTROL_GRID_HISTORY);



                SetControlValue(GetControlName(cbOwnerID), false);
                SetControlValue(GetControlName(cbTenantID), false);
                SetControlValue(GetControlName(cbWaterID), false);
                SetControlValue(GetControlName(cbSewerID), false);

                //hide impact, severity and user defined tab
                ClearImpactsAndSeverities();

                //Show comments
                ClearComments();

                //request enquiry
                RefreshDetailPages();

                ctrl = FindChild(ADDRESS_CONTROL_MONIKER);

                if (ctrl != null)
                {
                    res = CallChildApplet(ctrl, "OnClickReturn");
                }

                // reset the responsibility on the Details tab
                SetControlValue(GetDecoratedName(CONTROL_EDITBOX_RESPONSIBILITY_IN_PROBLEM_DETAILS_PANEL), "");

                res = ClearAssetControlIfAdded();
                CheckResult(res);

                ToggleNonEditableControls();

                // Reads TakenBy from the request after Clear and SetDefaultValues, so the field
                // shows whatever employee the defaults assigned.
                SetControlValueContaining(CONTROL_EDITBOX_TAKEN_BY_FIRSTNAME, oSr.TakenBy.EmployeeID);

            }
            catch (WelririxException hex)
            {
                res = hex.Res;
            }
            catch (Exception ex)
            {
                res = new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }
        //end formulaMethods

        private Result ClearAssetControlIfAdded()
        {
            Result res = Result.Success;

            // When any control whose name contains "ACAssetParam_ddl" has a value, it is set to
            // the NULL asset applet moniker.
            if (GetControlValContaining("ACAssetParam_ddl") != null)
            {
                res = SetControlValueContaining("ACAssetParam_ddl", "Welririx.AssetManagement.AssetControl_NULLApplet");
            }

            // Matching keys are collected into a separate list first, so the values are written
            // only after enumeration of ControlValues has finished.
            System.Collections.ArrayList dictionaryKeys = new System.Collections.ArrayList();

            System.Collections.IDictionaryEnumerator dctEnumerator = this.VContext.ControlValues.GetEnumerator();
            while (dctEnumerator.MoveNext())
            {
                if (dctEnumerator.Key.ToString().IndexOf("SearchEdit_") != -1)
                {
                    dictionaryKeys.Add(dctEnumerator.Key.ToString());
                }

            }

            foreach (object o in dictionaryKeys)
            {
                if (o.ToString().IndexOf("SearchEdit_") != -1)
                {
                    // Every control whose key contains "SearchEdit_" is set to an empty string,
                    // and the results are combined into res.
                    res = res + SetControlValue(o.ToString(), "");
                }
            }
            return res;
        }
        public Result ReturnFromDataMiner(int addrKey)
        {
            Result res = Result.Success;

            // Only keys greater than 1 are acted on. Keys of 1, 0 or below return Success without
            // doing anything.
            if (addrKey > 1)
            {
                SetWaterSewerFlags(addrKey);
                // Unboxing requires the saved flag to be in session state, because a missing value
                // throws here and nothing in this method catches it.
                bool blnCurrentSRSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                if (blnCurrentSRSaved == true)
                {
                    Welririx.UI.Web.VisualDelegate ctrl = FindChild(ADDRESS_CONTROL_MONIKER);
                    if (ctrl != null)
                    {
                        // The child call's result is discarded, so this method always returns
                        // Success.
                        CallChildApplet(ctrl, "DisableAddressControls");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Clear the Comments Fields.
        /// </summary>
        private void ClearComments()
        {
            try
            {
                // Clears both comment pairs: customer comments and request comments, each on the
                // main view and on the details tab. Any exception is swallowed, so a missing
                // control does not stop the calling reset.
                SetControlValue(GetControlName(ctrlCustomerComments), "");
                SetControlValue(GetControlName(ctrlCustomerCommentsOnDetailsTab), "");
                SetControlValue(GetControlName(ctrlSRComments), "");
                SetControlValue(GetControlName(ctrlSRCommentsOnDetailsTab), "");
            }
            catch (Exception)
            {

            }
        }

        #endregion
        #region Private functions

        // returns true if the current script is an end node
        private bool IsRequestTypeSelected()
        {
            bool isReqtypeSelected = false;

            ScriptTreeContent scriptTreeContent = (ScriptTreeContent) this.GetStateValue (STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            ScriptTreeNode node = null;
            // In drop-down mode, the state's current node is the selection. In tree mode, the
            // tree's action node ID is looked up instead.
            if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.DropDownList)
            {
                node = scriptTreeContent.CurrentNode;

            }
            else
            {
                TreeSelectionState treeSelectionState = this.GetProblemTreeState();
                string actionNodeID = String.Empty;
                if (treeSelectionState != null)
                {
                    actionNodeID = treeSelectionState.ActionNodeId;
                }
                else
                {
                    // A missing tree selection state raises an exception. OnSave catches it and
                    // returns it as an error Result.
                    throw new ApplicationException("Could not get the action node because there is no tree selection state");
                }
                node = scriptTreeContent.GetNode(actionNodeID);

            }

            // A node that cannot be found counts as not selected. Otherwise the result is whether
            // the node is an end node.
            if (node != null)
            {
                isReqtypeSelected = node.IsEndNode;
            }

            return isReqtypeSelected;
        }

        // reset the tree flags
        public Result ClearProblemTreeOrDropDowns()
        {
            Result res = Result.Success;

            // The current node is moved back to the root in the shared session object before the
            // view is reset to match.
            ScriptTreeContent scriptTreeContent = (ScriptTreeContent)this.GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            string rootNodeId = scriptTreeContent.RootNode.NodeId;

            scriptTreeContent.SetCurrentNode(rootNodeId);

            // In tree mode, the root is collapsed unless it is marked as initially expanded.
            // Drop-down mode instead refills the drop-downs from the root.
            if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.TreeControl)
            {
                // collapse the initial root node
                if (scriptTreeContent.CurrentNode != null && !scriptTreeContent.CurrentNode.IsInitiallyExpanded)
                {
                    res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdTreeCollapseNode(GetDecoratedName(CONTROL_TREE_PROBLEM), rootNodeId));
                }
            }
            else
            {
                SetDropDownValues(scriptTreeContent, rootNodeId);
            }

            // use the hashtable to set each tree node to either collapsed or expanded
            if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.TreeControl)
            {
                // Each indexed node with a non-null entry gets an expand or collapse command
                // according to IsInitiallyExpanded, so the tree goes back to its initial shape.
                // The root is then selected.
                foreach (System.Collections.DictionaryEntry myItem in scriptTreeContent.IndexedNodeTable)
                {
                    if (myItem.Value != null)
                    {
                        string nodeId = Converter.CastToString(myItem.Key);
                        ScriptTreeContent currentScriptTreeContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
                        ScriptTreeNode treeNode = currentScriptTreeContent.GetNode(nodeId);
                        if (treeNode.IsInitiallyExpanded)
                        {
                            res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdTreeExpandNode(GetDecoratedName(CONTROL_TREE_PROBLEM), nodeId));
                        }
                        else
                        {
                            res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdTreeCollapseNode(GetDecoratedName(CONTROL_TREE_PROBLEM), nodeId));
                        }
                    }
                }
                // selct the root node - this will be the default
                res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdTreeSelectNode(GetDecoratedName(CONTROL_TREE_PROBLEM), rootNodeId));
            }

            return res;
        }
        #endregion

        #region Visual_Methods

        public Result OnSave()
        {
            Log("Start SAVE (OnSave)");
            Result res = Result.Success;

            // Without the "Call Centre" licence, only an error box is shown. If
            // ValidatePageControls fails, res stays Success and nothing is saved.
            if (CurrentUser.HasLicense("Call Centre"))
            {
                ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID("CustomerCall");
                Log("before ValidatePageControls()");

                if (this.ValidatePageControls())
                {
                    try
                    {
                        Log("After ValidatePageControls()");
                        IServiceRequest oSr = (IServiceRequest)CompList.GetByID("ServiceRequest");

                        // A request that is not at an end node still saves when a problem code is
                        // present and the request type key is above 1. An empty code, or a key of
                        // 1 or less, produces the localised warning Result instead. For example,
                        // key 1 with code "X" is rejected.
                        if (!IsRequestTypeSelected())
                        {
                            string controlTextBoxProblemCode = (string)this.GetControlValue(CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL);
                            if (string.IsNullOrEmpty(controlTextBoxProblemCode) || (oSr.RequestType.RequestTypeKey <= 1))
                            {
                                string confirmationMessage = "Select a request type before saving.";
                                confirmationMessage = this.LoadLocalString("RequestTypeNotSelected");
                                res = new Result("CallCentreApplet.OnSave", -1, ResultSeverity.Warning, confirmationMessage);
                            }
                        }

                        if (res.IsSuccess)
                        {
                            //get the source check handles direct saves as well as popup "Save" buttons AND handles new SR was saved and the save SR is clicked.
                            bool currentSRSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                            object eventReturnValue;
                            string message = null;

                            // A key of 0 skips the prompt event. Otherwise the configured event
                            // receives the request and address, and its return value is cast to a
                            // string message.
                            if (Config.OnSavePromptEventKey != 0)
                            {
                                Log("before OnSave Formula Check");
                                res = Welririx.Core.ServerApplication.InvokeSpecificEvent(Config.OnSavePromptEventKey, CurrentUser, out eventReturnValue, new object[] { oSr, GetAddress() });
                                CheckResult(res);
                                Log("After OnSave Formula Check");
                                message = (string)eventReturnValue;
                            }


                            // Caller comments are set before the prompt or save path runs.
                            SetCallerComments();

                            //new code to set notify flag
                            bool notifyCustomer = (bool)GetControlValue("cbNotifyCustomer");
                            // The notify checkbox can only turn EmailNotice on. An unchecked box
                            // never clears a notice that is already set.
                            if (oSr.EmailNotice == false)
                            {
                                if (notifyCustomer == true)
                                {
                                    oSr.EmailNotice = true;
                                }
                            }

                            //check for the return string and create popup if there is info in the message
                            if (message!=null && message!="")
                            {
                                // A non-empty message asks the user first. The save continues in
                                // ContinueSaveAfterFormulaPrompt when the box closes, so OnSave
                                // returns before the save happens.
                                OpenMessageBox(message, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.OkCancel, new EventDelegate(ContinueSaveAfterFormulaPrompt),
                                    new Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton[1] { CmdShowMessageBox.MessageBoxButton.Cancel });
                            }
                            else
                            {
                                // The literal "Yes" matches the first test in
                                // ContinueSaveAfterFormulaPrompt, so this path saves straight
                                // away.
                                res = ContinueSaveAfterFormulaPrompt("Yes");
                                CheckResult(res);
                            }
                        }
                    }
                    catch (WelririxException hex)
                    {
                        return hex.Res;
                    }
                    catch (Exception ex)
                    {
                        return new Result(0, ResultSeverity.Error, ex.Message, ex);
                    }
                }
            }
            else
            {
                res += OpenMessageBox(ServerApplication.Strings.LoadLocalString("NotLicensedForCallCenter", this), Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Error);
                Log("OnSave() stopped: User does not have Call Center License");
            }
            return res;
        }



        public Result ContinueSaveAfterFormulaPrompt(params object[] args)
        {
            Result res = Result.Success;

            try
            {
                // Saves only for the string "Yes" or the OK button. Cancel, or any other value,
                // returns Success without saving. An empty args array or a null first element
                // becomes an error Result.
                if (args[0].Equals("Yes") || args[0].Equals(CmdShowMessageBox.MessageBoxButton.OK))
                {
                    res = this.ValidateAndSave();
                }
            }
            catch (WelririxException hex)
            {
                return hex.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }

        private Result ValidateAndSave()
        {
            Result res = Result.Success;

            // The validate flag stays true while validation runs. It is reset to false only when
            // both checks pass with Success severity, so after a failure it remains true.
            SaveStateValue(STATE_VARIABLE_VALIDATE_SAVE, true);

            //VALIDATE CONTACT
            res = ValidateContact();

            // Both IsSuccess and an exact Success severity are required, so a warning from
            // ValidateContact also stops the save.
            if (res.IsSuccess && res.Severity == ResultSeverity.Success)
            {
                // Child applets with the contact control moniker are filtered out, because
                // ValidateContact has already checked the contact just above.
                var controlsToValidate = ChildDelegates.Where(del => del.Moniker != "Welririx.Resources.ContactControlApplet");
                res = ValidateChildApplets(controlsToValidate);
                if (res.IsSuccess && res.Severity == ResultSeverity.Success)
                {
                    SaveStateValue(STATE_VARIABLE_VALIDATE_SAVE, false);
                    res = ContinueSaveAfterValidation();
                }
            }

            return res;
        }


    }

    #endregion
}

#endregion
