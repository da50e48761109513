/*
 * Saves a call centre service request together with its customer call, keeps the caller and
 * request comments in step between two tabs, locks or unlocks controls once the request is saved,
 * and fills in contact, owner and asset details from a chosen address. ContinueSaveAfterValidation
 * resolves the address and contact keys, fills default responsibility and project, and validates
 * location and caller. It then either opens the parcel address window or hands the request to the
 * duplicate check. ContinueSaveAfterDuplicateRequests does the actual save, records the saved
 * state, locks controls and processes associated items. The methods share the "ServiceRequest" and
 * "CustomerCall" components from CompList and state values such as the saved flag,
 * "LastSelectedTab" and the call start time.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;

using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using static Welririx.UI.Web.Controls.CmdShowMessageBox;

using Welririx.CRM;
using Welririx.Billing;
using Welririx.Property;
using Welririx.Resources;
using Welririx.WorkManagement;
using Welririx.Search;
using Welririx.AssetManagement;

namespace Welririx.CRM.CallCentre
{
    //
    // Design notes
    //   - If you need to display the Contact popup window then used ContactPopupApplet
    //
    public partial class CallCentreApplet : SearchApplet
    {
        #region
        /// <summary>
        /// Resolves the address key, assigns it, then reads the contact key again, because
        /// assigning the address can change the contact. It returns early when the contact lookup
        /// fails, or when it yields a key of 1 or less while the call already holds a contact above
        /// 1. Exceptions are turned into a Result rather than thrown to the caller.
        /// </summary>
        public Result ContinueSaveAfterValidation()
        {
            Result res = Result.Success;
            IServiceRequest sr = (IServiceRequest)base.CompList.GetByID("ServiceRequest");
            ICustomerCall cc = (ICustomerCall)base.CompList.GetByID("CustomerCall");
            // Pushes the comment text from whichever tab was shown last onto the components, so
            // the checks and the save below see the current comments.
            SetCallerComments();

            try
            {
                bool bIsParcel = false;
                // Stays true until a validation check opens a message box. Once it is false, the
                // remaining checks and the save are skipped, so the user sees one message at a
                // time.
                bool bOkToSave = true;                //'buffers' the CanCreateSRWithoutAddress check so that it runs, wherein the user is warned, before the save.

                base.Log("before ValidateChildApplets()");

                    base.Log("afterValidateChildApplets()");

                    // Both components must be present in CompList; if either is missing, the else
                    // branch treats the situation as an expired session.
                    if (sr != null && cc != null)
                    {
                        base.Log("before Get Address key");
                        // A key of 1 or less is treated as no record throughout this method; for
                        // example, the caller check below tests cntKey == 1.
                        int addrKey = 1;

                        // AssignAddressKey runs only when GetAddressKey succeeded; otherwise its
                        // failure result carries through and the contact lookup is skipped.
                        res = GetAddressKey(out addrKey);
                        if (res.IsSuccess)
                        {
                            base.Log("before  AssignAddressKey");
                            res = AssignAddressKey(addrKey);
                        }

                        int cntKey = 1;
                        // get contactKey again since we may be changing it above
                        if (res.IsSuccess)
                            res = GetContactKey(out cntKey, true);
                        // Example: if GetContactKey succeeds with cntKey 1 while
                        // cc.Contact.ContactKey is 57, the method returns at this point without
                        // validating or saving.
                        if(!res.IsSuccess || (cntKey <= 1 && cc.Contact.ContactKey > 1))
                        {
                            return res;
                        }

                        //'assigns' the Responsibility and Project in the CustomerCall/ServiceRequest to the one retrieved from the ServiceRequestType. */

                        // If the service request type has a responsibility assigned, but there is no responsibility selected, then use the one assigned to the service request type
                        // put a check around this code so that it does not cause an error when no result
                        if (res.IsSuccess && !res.IsNoDataFound)
                        {
                            // Defaults are copied only into empty fields. For example, request
                            // type responsibility "R1" with an empty request responsibility gives
                            // "R1", but a request that already has "R2" keeps "R2".
                            if (sr.RequestType.Responsibility.Code.Trim() != "" && sr.Responsibility.Code.Trim() == "")
                            {
                                sr.Responsibility = sr.RequestType.Responsibility;
                            }

                            // If the service request type has a project assigned, but there is no project selected, then use the one assigned to the service request type
                            if (sr.RequestType.Project.Code.Trim() != "" && sr.Project.Code.Trim() == "")
                            {
                                sr.Project = sr.RequestType.Project;
                            }
                        }

                        if (res.IsSuccess)
                        {
                            // Location validation
                            if (!sr.LocationValidForRequestType())
                            {
                                // The location check runs first; when it fails, the caller check
                                // below is skipped because bOkToSave is already false.
                                res = OpenMessageBox("Request Location is required for the selected service request type.");
                                bOkToSave = false;
                            }

                            // Caller validation
                            if ((bOkToSave == true) && (sr.RequestType.IsCallerInfoRequired && cntKey == 1))
                            {
                                // A cntKey of exactly 1 means no contact was resolved, and the
                                // request type demands a caller.
                                res = OpenMessageBox("Customer contact is required for the selected service request type.");
                                bOkToSave = false;
                            }

                            if (bOkToSave == true)
                            {
                                // On the parcel path, the current display page is stored in state
                                // before the 800 by 636 modal window opens, so the applet knows
                                // which page it is showing.
                                if (bIsParcel)
                                {
                                    SaveStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE, PAGE_NAME_SELECTPARCELADDRESS);
                                    res = base.OpenModalWindow(base.PagePath + @"/SelectParcelAddress.aspx", 800, 636, "Select Parcel Address");
                                } // isParcel
                                else
                                {
                                    // The non-parcel path passes the request to the
                                    // duplicate-request check, whose result becomes this method's
                                    // result.
                                    res = ProcessCheckDuplicateRequestsAutoResolveSave(sr);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when either component could not be found in CompList.
                        res = HandleSessionExpiration();
                    }
            }
            catch (WelririxException e)
            {
                // A WelririxException already carries its own Result, which is returned as it is.
                return e.Res;
            }
            catch (Exception exception)
            {
                // Any other exception is wrapped as a severe UnexpectedError that keeps the
                // message and the original exception.
                return new Result(ResultType.UnexpectedError, ResultSeverity.Severe, exception.Message, exception);
            }

            return res;
        }

        /// <summary>
        /// Passes false, so after saving, the applet marks the request as saved and locks the
        /// controls instead of reloading the request for a new caller.
        /// </summary>
        public Result ContinueSaveAfterDuplicateRequests()
        {
            return ContinueSaveAfterDuplicateRequests(false);
        }

        
        /// <summary>
        /// Saves the request and the call, then either reloads the request (when a caller is being
        /// added) or marks it saved and locks the controls. Associated items are processed last.
        /// Nothing is saved when the script tree has no current node.
        /// </summary>
        public Result ContinueSaveAfterDuplicateRequests(bool bAddingNewCaller)
        {
            Result res = Result.Success;
            IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
            ICustomerCall cc = (ICustomerCall)CompList.GetByID("CustomerCall"); //'foreign' applet instance should return what we need
            SetCallerComments();
            // The state value must already hold a bool, because the unboxing cast fails on any
            // other value.
            bool SRIsSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);

            // If state says a request was saved but the component is not loaded, the save stops
            // with a localized message.
            if (SRIsSaved && sr.IsLoaded == false)
            {
                res = OpenMessageBox(ServerApplication.Strings.LoadLocalString("ServiceRequestNotSaved", this));
                return res;
            }

            // Clears any key and number left on an unloaded request before it is saved.
            if (sr.IsLoaded == false)
            {
                sr.PrimaryKey = 0;
                sr.ServiceRequestNumber = 0;
            }

            try
            {
                sr.ProcessCollectionsRecursively = true;
                // The incident time is overwritten with the server's current time on every save.
                sr.IncidentDateTime = DateTime.Now;

                // If the request has no taker, the current user's employee is used. Either way,
                // the customer call ends up with the same employee ID as the request.
                if ((sr.TakenBy.EmployeeID == null) || (sr.TakenBy.EmployeeID.Trim() == ""))
                {
                    sr.TakenBy = base.CurrentUser.Employee;
                    cc.TakenBy.EmployeeID = base.CurrentUser.Employee.EmployeeID;
                }
                else
                {
                    cc.TakenBy.EmployeeID = sr.TakenBy.EmployeeID;
                }
                ScriptTreeContent treeContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

                // The save block runs only when a script tree node is selected; with no current
                // node the method returns Success without saving anything.
                if (treeContent.CurrentNode != null)
                {
                    // Example: a node path of "Water--Leak" with impact "HIGH" and severity "S1"
                    // gives the problem code "Water--Leak--HIGH--S1".
                    string problemCode = ScriptTreeContent.GetFullNodePath(treeContent.CurrentNode, "--");

                    // Customer Impact
                    problemCode = problemCode + "--" + sr.Impact.Code + "--" + sr.Severity.Code;

                    // Get Contact critieria key
                    int cntKey = 1;
                    // Unlike ContinueSaveAfterValidation, this lookup passes false as the second
                    // argument; the key is copied onto the call only when the lookup succeeded.
                    if (res.IsSuccess)
                        res = GetContactKey(out cntKey, false);
                    if (res.IsSuccess)
                        cc.Contact.ContactKey = cntKey;

                    // Need to reload the contact because it may have been saved previously in the session.
                    // For CRM360 so that a Check In does not reload the contact since no look up applet is used to get value from DM_ContactLookup
                    if (res.IsSuccess && (Config.BeforeSaveEventKey != 0))
                        if (cc.Contact.ContactKey > 1)
                        {
                            // The contact is reloaded only when a before-save event is configured
                            // and a real contact key (above 1) is set. A missing record stops the
                            // save with an error message.
                            res = cc.Contact.LoadByKey();

                            CheckResult(res);
                            if (res.IsNoDataFound)
                            {
                                res = OpenMessageBox(LoadLocalString("ContactNotFound"), MessageBoxType.Error);
                                return res;
                            }
                        }

                    sr.CalculateDueDates(); // Must be before the codes below

                    // The phone numbers typed into the edit boxes overwrite the ones on the
                    // contact, including any values just reloaded above.
                    string phone = (string)GetControlValue(ebPhone);
                    string mobilePhone = (string)GetControlValue(ebMobile);
                    cc.Contact.DayPhone = phone;
                    cc.Contact.MobileNumber = mobilePhone;

                    // initial defaults
                    if (sr.InitiatedDateTime == DateTime.MinValue)
                        sr.InitiatedDateTime = ServerApplication.GetDateNow();
                    if (cc.CallDateTime == DateTime.MinValue)
                        cc.CallDateTime = ServerApplication.GetDateNow();

                    if (Config.BeforeSaveEventKey != 0)
                    {
                        base.Log("before invoke beforeSave formula");
                        object o;
                        // The before-save event receives the request, the call and the problem
                        // code. The contact is written back afterwards only when a real contact
                        // key (above 1) is set.
                        res = ServerApplication.InvokeSpecificEvent(Config.BeforeSaveEventKey, base.CurrentUser,
                            out o /* retval*/, sr /*args*/, cc /*args*/, problemCode /*args*/);
                        CheckResult(res);
                        base.Log("after invoke beforeSave formula");
                        if (cc.Contact.ContactKey > 1)
                        { // since we aren't posting or returning a parcel, only update contact if we found one
                            res = cc.Contact.Update();
                            CheckResult(res);
                        }
                    }

                    //calculate due dates based on request type information and date initiated
                    IServiceRequestType rt = GetRequestType(sr.RequestType.RequestTypeKey);
                    // We need to store the start, insp_start, and insp_comp, and due dates into local variables because we need to save off the service request
                    // before we update the custcall with the duration.  The only wrinkle is that we would need to requery the service request again
                    // which was creating issues.  By using local vars we don't have to go back and requery and update the start and end date dues again.
                    DateTime startDateDue = new DateTime(1, 1, 1);
                    DateTime inspStartDateDue = new DateTime(1, 1, 1);
                    DateTime inspCompDateDue = new DateTime(1, 1, 1);
                    DateTime resolveDateDue = new DateTime(1, 1, 1);
                    DateTime start = (DateTime)GetStateValue(m_CallStartTime);
                    // Whole seconds since the call started; integer division drops partial
                    // seconds. For example, a start of 10:00:00.0 and a current time of 10:03:30.7
                    // give 210.
                    long seconds = (DateTime.Now.Ticks - start.Ticks) / TimeSpan.TicksPerSecond;
                    cc.CallDuration = (int)seconds;
                    // The four due dates are computed from the call start time taken from state.
                    rt.CalculateScheduleDueDate(start, ref startDateDue);
                    rt.CalculateInspStartDueDate(start, ref inspStartDateDue);
                    rt.CalculateInspCompDueDate(start, ref inspCompDateDue);
                    rt.CalculateResolveDueDate(start, ref resolveDateDue);

                    base.Log("before save service request");

                    // The handler is created before the save; the save fills associatedItems
                    // through the ref parameter, and the list is then turned into the handler's
                    // matrix.
                    AssociatedItemsHandler itemsHandler = new AssociatedItemsHandler(base.VContext);
                    List<AssociatedItems> associatedItems = new List<AssociatedItems>();

                    res = sr.SaveSubmittedRequestAndCustCall(cc, ref associatedItems);

                    CheckResult(res);
                    // A warning-level result is passed on to the user through the web context
                    // instead of stopping the flow.
                    if (res.Severity == ResultSeverity.Warning)
                        ServerApplication.AddUserWarningToWebContext(res);

                    // When a caller is being added, the saved request is reloaded by its new
                    // number. Otherwise the saved flag and the number go into state, and the
                    // controls are locked.
                    if (bAddingNewCaller)
                    {
                        base.Log("before load saved service request");
                        res = LoadExistingRequestForAddingCallerFromDuplicateRequestCheck(sr.ServiceRequestNumber);
                        base.Log("after load saved service request");
                    }
                    else
                    {
                        SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
                        SaveStateValue("ServiceRequestNumber", sr.ServiceRequestNumber);

                        base.Log("before toggling controls");
                        this.ToggleNonEditableControls();
                        base.Log("after toggling controls");
                    }

                    // Associated items are processed only if the reload (or, on the other branch,
                    // the save result) succeeded.
                    if (res.IsSuccess)
                    {
                        // build associated items list so we can process it
                        res = itemsHandler.SetSRTxGenMatrix(associatedItems);
                        if (res.IsSuccess)
                        {
                            res = ProcessAssociatedItems(itemsHandler);
                        }
                    }

                    CheckResult(res);

                    // Brings the user back to the problem details tab once the save finishes.
                    base.Page.AddCommand(new CmdSetCurrentTab(CONTROL_TABPANE_CALLCENTRE, TAB_PAGE_ID_PROBLEMDETAILS));
                }
            }
            catch (WelririxException welririxEx)
            {
                // Errors are stored in res rather than returned at once, so both catch paths leave
                // through the single return below.
                res = welririxEx.Res;
            }
            catch (Exception serverEx)
            {
                res = new Result(ResultType.UnexpectedError, ResultSeverity.Severe, serverEx.Message, serverEx);
            }

            return res;
        }

        /// <summary>
        /// Does nothing when the hash is empty. GetItemsToDisplay returns how many items to display
        /// and fills ItemCount through ref. A count of 0 does nothing, 1 shows a single prompt, and
        /// more than 1 opens the to-do list child applet with the whole hash.
        /// </summary>
        private Result ProcessAssociatedItems(AssociatedItemsHandler itemsHandler)
        {
            Result res = Result.Success;

            if (itemsHandler.ItemsHash.Count > 0)
            {
                int ItemCount = 0;
                int Count = itemsHandler.GetItemsToDisplay(ref ItemCount);

                switch (Count)
                {
                    case 0:
                        break;
                    case 1:
                        res = itemsHandler.ShowSinglePrompt(Count, ItemCount, null);
                        break;
                    default:
                        res = base.CallChildApplet("Welririx.CRM.PostSRToDoListApplet", null, new object[] { itemsHandler.ItemsHash, false });
                        break;
                }
            }

            return res;
        }
        #endregion

        #region Page controls events handling
        /// <summary>
        /// Runs the "DefaultUpdateRule" on each child delegate in order and passes each result to
        /// CheckResult with the same message.
        /// </summary>
        private void UpdateDetailPageObjects()
        {
            Result res = Result.Success;
            foreach (VisualDelegate childApplet in (List<VisualDelegate>)ChildDelegates)
            {
                res = base.CallChildApplet(childApplet, "DefaultUpdateRule");
                CheckResult(res, "Error updating detail page objects");
            }
        }

        private void DisbleNonEditableControlsOnLoad()
        {
            // The config value is a comma-separated list; blank entries, such as those from "a,,b"
            // or a trailing comma, are skipped. Each name is decorated before it is disabled.
            string[] AlwaysDisabledControls = Config.AlwaysDisabledControls.Split(',');
            foreach (string disabledControl in AlwaysDisabledControls)
            {
                if (disabledControl.Trim() != "")
                {
                    string fullControlName = base.GetDecoratedName(disabledControl);
                    base.SetControlAttribute(fullControlName, "Enabled", "enabled", "false");
                }
            }
        }

        
        /// <summary>
        /// A null argument falls back to Config.UIProperties. The method acts only when
        /// DisableControlsAfterSave is set, enabling or disabling controls according to the saved
        /// flag held in state.
        /// </summary>
        private void ToggleNonEditableControls(UIConfigElement uip)
        {
            Result res = Result.Success;
            // Marks the applet clean because these attribute changes are display-only and are not
            // persisted.
            this.IsClean = true;  //ui changes aren't saved. no need to give persisitence exceptions

            if (uip == null)
                uip = Config.UIProperties;

            if (uip != null && uip.DisableControlsAfterSave)
            {
                bool SRIsSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                string strBtnFromAddress= (string)GetStateValue(CONTROL_BUTTON_FROM_ADDRESS);
                string strBtnFromContact = (string)GetStateValue(CONTROL_BUTTON_FROM_CONTACT);

                // The button IDs come from state. The enabled value is the lower-case text of the
                // inverse of the saved flag, so a saved request gives "false".
                base.SetControlAttribute(strBtnFromAddress, "Enabled", "enabled", (!SRIsSaved).ToString().ToLower());  
                base.SetControlAttribute(strBtnFromContact, "Enabled", "enabled", (!SRIsSaved).ToString().ToLower()); 

                // Each control with a value is either forced off (when it is in the
                // always-disabled set) or follows the saved flag. Controls whose ID contains the
                // other-calls grid ID are left untouched.
                IDictionaryEnumerator dictEnum = base.VContext.ControlValues.GetEnumerator();
                while (dictEnum.MoveNext())
                {
                    if (IsControlAlwaysDisabled((string)dictEnum.Key))
                    {
                        base.SetControlAttribute((string)dictEnum.Key, "Enabled", "enabled", "false");
                    }
                    else if (!dictEnum.Key.ToString().Contains(m_OtherCalls_Grid_ID))
                    {
                        base.SetControlAttribute((string)dictEnum.Key, "Enabled", "enabled", (!SRIsSaved).ToString().ToLower());
                    }
                }

                // Make some buttons editable, even when SR has been saved
                string[] AlwaysEditableControls = uip.AlwaysEditableControls.Split(',');

                // Runs after the loop above, so these entries are re-enabled even after being
                // disabled there. A failure is rethrown with a message that names the configured
                // control.
                foreach (string editableControl in AlwaysEditableControls)
                {
                    try
                    {
                        if (editableControl.Trim() != "")
                        {
                            base.SetControlAttribute(base.GetDecoratedName(editableControl), "Enabled", "enabled", "true");
                        }
                    }
                    catch (Exception Ex)
                    {
                        throw new WelririxException(new Result(
                            ResultType.UnexpectedError, ResultSeverity.Severe,
                            "The control " + editableControl + " does not exist. Remove it from the 'Always Editable' control list.", Ex));
                    }
                }

                // Set focus to the street number editbox
                string editBox1 = base.GetDecoratedName("StreetebStNum");
                // Focus moves to the street number box only while the request is unsaved.
                if ((editBox1 != null) && (editBox1.Trim() != "") && (!SRIsSaved))
                {
                    base.Page.AddCommand(new CmdSetFocus(editBox1));
                }
            } // end disable editable fields
        }

        /// <summary>
        /// A control counts as always disabled if it appears in the configured list. The taken-by,
        /// inspected-by and problem description boxes are always disabled, and the problem code box
        /// is disabled only for users without the edit-request-type access right. The configured
        /// list is split again on every call, which means once per control in the toggle loop.
        /// </summary>
        private bool IsControlAlwaysDisabled(string controlID)
        {
            bool isDisabled = false;
            string[] AlwaysDisabledControls = Config.AlwaysDisabledControls.Split(',');
            foreach (string disabledControl in AlwaysDisabledControls)
            {
                if (disabledControl.Trim() != "")
                {
                    string fullControlName = base.GetDecoratedName(disabledControl);
                    if (controlID == fullControlName)
                    {
                        isDisabled = true;
                        break;
                    }
                }
            }

            if (!isDisabled)
            {
                string ebEnteredBy = base.GetDecoratedName(CONTROL_EDITBOX_TAKEN_BY_LASTNAME);
                string ebInspectedBy = base.GetDecoratedName(CONTROL_EDITBOX_INSPECTED_BY_LASTNAME);
                string ebProblemCode = base.GetDecoratedName(CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL);
                string ebProblemDescription = base.GetDecoratedName(CONTROL_EDITBOX_PROBLEM_DESCRIPTION);

                if (controlID == ebEnteredBy || controlID == ebInspectedBy || controlID == ebProblemDescription)
                {
                    isDisabled = true;
                }
                else
                    if (controlID == ebProblemCode)
                    {
                        if (!base.CurrentUser.HaveAccRight(PATH_TO_EDIT_REQUEST_TYPE_ACCESS_ITEM))
                        {
                            isDisabled = true;
                        }
                    }
            }

            return isDisabled;
        }

        /// <summary>
        /// Uses the configured UI properties.
        /// </summary>
        private void ToggleNonEditableControls()
        {
            this.ToggleNonEditableControls(null);
        }

        public Result OnAccountNumberPopup()
        {
            Result res = Result.Success;
            // The account number currently in the edit box is passed to the popup, and
            // OnAccountNumberPopupClosed receives the selection.
            string accNumber = Converter.CastToString(GetControlValue(base.GetDecoratedName(CONTROL_EDITBOX_ACCOUNT_NUMBER)));
            res = base.CallChildApplet("Welririx.Billing.AccountNumberPopupApplet", OnAccountNumberPopupClosed, new object[] { accNumber });

            return res;
        }

        /// <summary>
        /// Expects a GridState as the first argument. Example: a SelectedKey of "1024" sets the
        /// account key to 1024. An empty argument list, a missing request or a null selection
        /// leaves the account unchanged.
        /// </summary>
        public Result OnAccountNumberPopupClosed(params object[] p_SelectedAccountInfo)
        {
            Result res = Result.Success;
            if (p_SelectedAccountInfo.Length > 0)
            {
                IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
                if (sr != null)
                {
                    GridState gd = (GridState)p_SelectedAccountInfo[0];

                    if (gd.SelectedKey != null)
                    {
                        string accKey = Converter.CastToString(gd.SelectedKey);
                        sr.Account.AccountKey = Converter.CastToInt(accKey);
                    }
                }
            }
            return res;
        }

        #endregion

        #region Duplicate requests functionality 

        public void OnSelectLocationCallerTab()
        {
            // We save the current tab name on the 'state variable ' so that I can find out from where the comments came from
            SaveStateValue("LastSelectedTab", TAB_PAGE_ID_LOCATIONCALLER);
            // Copies the detail-tab comment boxes onto the components; a null control value leaves
            // the matching component comment as it was.
            object commentsCaller = GetControlValue(ctrlCustomerCommentsOnDetailsTab);
            object commentsSR = GetControlValue(ctrlSRCommentsOnDetailsTab);
            if (commentsCaller != null)
            {
                ICustomerCall cc = (ICustomerCall)CompList.GetByID("CustomerCall");
                cc.Comments = commentsCaller.ToString();
            }
            if (commentsSR != null)
            {
                IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
                sr.Comments = commentsSR.ToString();
            }
        }

        /// <summary>
        /// Delegates to SetCallerComments.
        /// </summary>
        public void GetServiceRequestComments()
        {
            SetCallerComments();
        }

        /// <summary>
        /// Reads the comments from the tab named in "LastSelectedTab" and writes them onto the call
        /// and the request. From the location-caller tab, the text is also mirrored into the
        /// detail-tab boxes; for any other tab value, nothing changes. The state value must be
        /// non-null for ToString to succeed.
        /// </summary>
        public void SetCallerComments()
        {
            object commentsCaller=null;
            object commentsSR=null;
            

            if (GetStateValue("LastSelectedTab").ToString() == TAB_PAGE_ID_LOCATIONCALLER)
            {
                commentsCaller = GetControlValue(ctrlCustomerComments);
                commentsSR = GetControlValue(ctrlSRComments);
                base.SetControlValue(ctrlCustomerCommentsOnDetailsTab, commentsCaller);
                base.SetControlValue(ctrlSRCommentsOnDetailsTab, commentsSR);
            }

            else if (GetStateValue("LastSelectedTab").ToString() == TAB_PAGE_ID_PROBLEMDETAILS)
            {
                commentsCaller = GetControlValue(ctrlCustomerCommentsOnDetailsTab);
                commentsSR = GetControlValue(ctrlSRCommentsOnDetailsTab);
            }

            

          if (commentsCaller != null)
            {
                ICustomerCall cc = (ICustomerCall)CompList.GetByID("CustomerCall");
                cc.Comments = commentsCaller.ToString();
            }

            if (commentsSR != null)
            {
                IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
                sr.Comments = commentsSR.ToString();
            }
            
        }

        /// <summary>
        /// Works in the opposite direction to SetCallerComments, filling the detail-tab boxes from
        /// the components' current comments.
        /// </summary>
        public void OnSelectProblemTab()
        {
            MoveCustomerCommentsToProblemTabComments();
            MoveSRCommentsToProblemTabComments();
        }

        public void MoveCustomerCommentsToProblemTabComments()
        {
            ICustomerCall cc = (ICustomerCall)CompList.GetByID("CustomerCall");
            base.SetControlValue(ctrlCustomerCommentsOnDetailsTab, cc.Comments);
        }

        public void MoveSRCommentsToProblemTabComments()
        {
            IServiceRequest sr = (IServiceRequest)CompList.GetByID("ServiceRequest");
            base.SetControlValue(ctrlSRCommentsOnDetailsTab, sr.Comments);
        }
        
        private Result DuplicateRequestsInitialLoad()
        {
            Result res = Result.Success;
            // The duplicate-request table must already be stored in state; it is wrapped in a
            // pager and loaded into the duplicate requests grid.
            DataTablePager duplicateRequestData = new DataTablePager((DataTable)GetStateValue("DuplicateRequestDataTable"));
            res = LoadDataTableToGrid(duplicateRequestData, CONTROL_GRID_DUPLICATE_REQUESTS);
            return res;
        }
        #endregion

        /// <summary>
        /// Queues expand commands for every parent, then for the node itself, and finally focuses
        /// the node, so the tree opens down to it before it is selected.
        /// </summary>
        public void ExpandToNode(ScriptTreeNode oNode)
        {
            foreach (ScriptTreeNode tn in oNode.Parents)
                base.Page.AddCommand(new CmdTreeExpandNode(base.GetDecoratedName(CONTROL_TREE_PROBLEM), tn.NodeId));
            base.Page.AddCommand(new CmdTreeExpandNode(base.GetDecoratedName(CONTROL_TREE_PROBLEM), oNode.NodeId));
            base.Page.AddCommand(new CmdTreeSetFocusNode(base.GetDecoratedName(CONTROL_TREE_PROBLEM), oNode.NodeId));
        }

        #region Populate Contact / Address functionality

        /// <summary>
        /// Populates the contact only while the request is unsaved, and turns any exception into a
        /// Result.
        /// </summary>
        public Result PopulateContactFromAddressRule()
        {
            Result res = Result.Success;
            try
            {
                bool SRIsSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                if (!SRIsSaved)
                {
                    PopulateContactFromAddress();
                }
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception ex)
            {
                return new Result(ResultType.UnexpectedError, ResultSeverity.Severe, ex.Message, ex);
            }
            return res;
        }
        
        /// <summary>
        /// Loads the address-contact links that match both keys and takes the owner and occupant
        /// flags from the first one. When no link matches, both check boxes are set to false.
        /// </summary>
        public void GetOwnerStatus(int cntKey, int addrKey)
        {
            bool IsTenant = false, IsOwner = false;
            IAddressContactLinkCollection acCol = (IAddressContactLinkCollection)NewComponent("Welririx.Property.AddressContactLinkCollection", base.CurrentUser);
            
            DBOperativeCollection DBOpCol = new DBOperativeCollection();
            DBOpCol.Add(new IDOperativeByCommonID("Property", "AddressContactLink.Contact.ContactKey", ComparisonOperator.Equal, cntKey));
            DBOpCol.Add(new IDOperativeByCommonID("Property", "AddressContactLink.Address.AddressKey", ComparisonOperator.Equal, addrKey));
            acCol.Load(DBOpCol);
            
            IAddressContactLink acLink = (IAddressContactLink)NewComponent("Welririx.Property.AddressContactLink", base.CurrentUser);
            if (acCol.Count > 0)
            {
                acLink = acCol[0];
                IsTenant = acLink.IsOccupant;
                IsOwner = acLink.IsOwner;
            }
            base.SetControlValue(GetControlName(cbOwnerID), IsOwner);
            base.SetControlValue(GetControlName(cbTenantID), IsTenant);
        }

        /// <summary>
        /// Sets a flag whenever any asset at the address has the matching asset type code.
        /// Decorated control names are used when both resolve to non-empty values; otherwise the
        /// raw IDs are used. Errors while setting the boxes are ignored, and the method returns
        /// Result.Success.
        /// </summary>
        public Result GetAssetType(int addrKey)
        {
            bool IsWater = false, IsSewer = false;
            IAssetCollection assetCol = (IAssetCollection)(Welririx.Core.ServerApplication.NewComponent("Welririx.AssetManagement.AssetCollection", base.CurrentUser));
            DBOperativeCollection DBOpCol = new DBOperativeCollection();
            DBOpCol.Add(new IDOperativeByCommonID("AssetManagement", "Asset.Address.AddressKey", ComparisonOperator.Equal, addrKey));
            assetCol.Load(DBOpCol);
            foreach (AssetManagement.IAsset asset in assetCol)
            {
                if (asset.AssetType.AssetType == 45) //Water
                {
                    IsWater = true;
                }
                if (asset.AssetType.AssetType == 26)
                {
                    IsSewer = true;
                }
            }

            Result ret = Result.Success;
            string waterId = GetControlName(cbWaterID);
            string sewerId = GetControlName(cbSewerID);
            try
            {
                if (waterId != "" && sewerId != "")
                {
                    base.SetControlValue(waterId, IsWater);
                    base.SetControlValue(sewerId, IsSewer);
                }
                else
                {
                    base.SetControlValue(cbWaterID, IsWater);
                    base.SetControlValue(cbSewerID, IsSewer);
                }
            }
            catch (Exception) { }
            return ret;
        }

        /// <summary>
        /// Runs the populate formula only when both the address key and the formula key are above
        /// 1. The formula is expected to place a DataSet in args[0], and the row count of its first
        /// table decides the outcome: none shows a message, one loads that contact, and several
        /// open the contact popup.
        /// </summary>
        private void PopulateContactFromAddress()
        {
            Result res;

            Welririx.Property.IAddress address = GetAddress();

            // make sure the address and contact 
            // don't lose their comments
            SetCallerComments();

            // an address must have been set
            if (address.AddressKey > 1 && Config.PopulateFromAddressFormulaKey > 1)
            {
                // invoke formula

                ArrayList args = new ArrayList();
                object retVal;
                res = ServerApplication.InvokeSpecificEvent(Config.PopulateFromAddressFormulaKey, base.CurrentUser, out retVal, args, address);
                CheckResult(res);
                if (res.IsSuccess)
                {
                    // Handle result

                    DataSet resDs = null;
                    DataTable resDt = null;
                    int iCount = 0;

                    if (args != null && args.Count > 0)
                    {
                        // The cast requires the first returned argument to be a DataSet.
                        resDs = (DataSet)args[0];
                        if (resDs.Tables != null && resDs.Tables.Count > 0)
                        {
                            resDt = resDs.Tables[0];
                            if (resDt.Rows != null && resDt.Rows.Count > 0)
                            {
                                iCount = resDt.Rows.Count;
                            }
                        }
                    }

                    // no results
                    if (iCount == 0)
                    {
                        // The literal text is replaced by the localized string before it is shown.
                        string msg = "There are no contacts associated with this address.";

                        msg = base.LoadLocalString("NoAssociatedContactsForAddress");
                        base.OpenMessageBox(msg);
                    }
                    // 1 result
                    else if (iCount == 1)
                    {
                        DataRow dr = resDt.Rows[0];
                        // The ContactKey column must hold an int for this cast to succeed.
                        int cntKey = (int)dr["ContactKey"];
                        IContact cnt = (IContact)NewComponent("Welririx.Resources.Contact", base.CurrentUser);
                        cnt.ContactKey = cntKey;
                        cnt.LoadByKey();

                        res = LoadContact(cnt.ContactKey);
                        GetOwnerStatus(cnt.ContactKey, address.AddressKey);
                        ICustomerCall cc = (ICustomerCall)(CompList.GetByID("CustomerCall"));
                        cc.Contact = cnt;
                    }
                    // more than one result
                    else
                    {
                        // show results
                        try
                        {
                            // With several matches, the user picks one in the popup, and
                            // BackFromContactSelection receives the chosen contact key.
                            res = CallChildApplet("Welririx.CRM.CallCentre.ContactPopupApplet", new EventDelegate(BackFromContactSelection), resDt);
                            CheckResult(res);
                        }
                        catch (Exception e)
                        {
                            base.OpenMessageBox("Error: " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects the chosen contact key as an int in args[0], then loads the contact, sets the
        /// owner flags against the current address and attaches the contact to the call, as in the
        /// single-match case.
        /// </summary>
        public Result BackFromContactSelection(params object[] args)
        {
            Result res = Result.Success;
            if (args.Length > 0)
            {
                int cntKey = (int)args[0];

                Welririx.Property.IAddress address = GetAddress();
                IContact cnt = (IContact)NewComponent("Welririx.Resources.Contact", base.CurrentUser);
                cnt.ContactKey = cntKey;
                cnt.LoadByKey();

                LoadContact(cntKey);
                GetOwnerStatus(cntKey, address.AddressKey);
                ICustomerCall cc = (ICustomerCall)(CompList.GetByID("CustomerCall"));
                cc.Contact = cnt;
            }
            return res;
        }

        /// <summary>
        /// Populates the address only while the request is unsaved, and turns any exception into a
        /// Result.
        /// </summary>
        public Result PopulateAddressFromContactRule()
        {
            Result res = Result.Success;
            try
            {
                bool SRIsSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                if (!SRIsSaved)
                {
                    PopulateAddressFromContact();
                }
            }
            catch (WelririxException he)
            {
                return he.Res;
            }
            catch (Exception ex)
            {
                return new Result(ResultType.UnexpectedError, ResultSeverity.Severe, ex.Message, ex);
            }
            return res;
        }
        #endregion
    }
}
