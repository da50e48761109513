/*
 * Runs the console's save from just after its licence check and checks what each branch prints.
 * The branches are the new request in history, the To do message, locked controls, the Duplicate
 * Requests window, automatic and confirmed resolution, and the formula steps. Each script is built
 * by Call, which loads an address by street number, may name a caller and sets the request type,
 * and then the save constant follows. Most tests use a fresh session on the shipped configuration;
 * some change settings through WithConfig.
 */
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    /// <summary>
    /// The console's save. OnSave stops at its licence check, so each test starts behind it, at the handler the check
    /// guards: ContinueSaveAfterFormulaPrompt with "Yes".
    /// </summary>
    public class ConsoleSaveTests
    {
        /// <summary>
        /// Answering Yes stands for agreeing to the save formula's prompt; the last test shows that
        /// No stops the save.
        /// </summary>
        private const string SaveBehindTheCheck = "call ContinueSaveAfterFormulaPrompt Yes\n";

        /// <summary>The console with an address found by its street number, a caller and a request type.</summary>
        private static string Call(string streetNumber, string contactLastName, string requestType)
        {
            // A null last name leaves the contact field untouched, so the save sees no caller. The
            // closing OnServiceRequestTypeChanged fills the type's settings, such as the resolve
            // days behind the due date.
            return "open Welririx.CRM.CallCentre.CallCentreApplet\nset StreetebStNum " + streetNumber + "\ncall OnAddressPopupClosed\n" +
                (contactLastName == null ? "" : "set ebContactLastName " + contactLastName + "\n") +
                "set SearchEdit_ebRequestType " + requestType + "\ncall OnServiceRequestTypeChanged @SearchEdit_ebRequestType\n";
        }

        [Fact]
        public void NewRequestIsSavedListedLockedAndTakesAnotherCaller()
        {
            // DisableControlsAfterSave locks the form once saved, and AlwaysEditableControls names
            // the one control that stays editable.
            HostSession session = HostSession.WithConfig("DisableControlsAfterSave", "true", "AlwaysEditableControls", "ebAccountNumber");
            // After the save, ReloadHistory lists the new request 304 as not resolved.
            string output = session.Script(Call("7", "Owner", "SEWBLK") + SaveBehindTheCheck + "call ReloadHistory\nshow");
            Assert.Contains("MessageBox OK: To do: Send a crew to clear the sewer", output);
            Assert.Contains("304 | Sewer blockage | False", output);
            // The street number shows the disabled mark, while the account number line ends right
            // after its empty value, with no mark, because it is listed as always editable.
            Assert.Contains("StreetebStNum (EditBox) = 7 (disabled)\n", output);
            Assert.Contains("ebAccountNumber (EditBox) = \n", output);
            // The saved request takes another caller: call 306 appears with Tom Tenant.
            output = session.Script("call AddCustomerCall\nset ebContactLastName Tenant\ncall SaveCustomerCall\nshow");
            Assert.Matches(@"306 \| 1 \| [^|]+ \| Tom \| Tenant", output);
            // Loading address 301 lists the new request in its job list.
            output = session.Script("set AddrGrid 301\ncall DoubleClickOnAddress @AddrGrid\nshow");
            Assert.Contains("304 | Sewer blockage |", output);
            // due three days (the type's ResolveDays) after the call
            output = session.Script("call LoadRequestFromJobList 304\nshow");
            // The due date minus the call date must be three days: 3 × 86400 = 259200 seconds,
            // with one second allowed either way.
            double seconds = (Shown(output, "ebDueDateTime") - Shown(output, "ebCallDate")).TotalSeconds;
            Assert.InRange(seconds, 3 * 86400 - 1, 3 * 86400 + 1);
        }

        private static System.DateTime Shown(string output, string controlId)
        {
            // Captures the date and time printed after the control's EditBox label. If the control
            // is not in the output, the group is empty and Parse throws, failing the test.
            // Invariant culture reads the date as month/day/year.
            string value = System.Text.RegularExpressions.Regex.Match(output, controlId + " \\(EditBox\\) = ([0-9/]+ [0-9:]+)").Groups[1].Value;
            return System.DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void DuplicateRequestTakesTheCallOnceChosenOrTheSaveGoesOn()
        {
            // Street 5 already has SEWBLK request 300, so saving the same type there opens the
            // duplicates window.
            var session = new HostSession();
            string output = session.Script(Call("5", "Owner", "SEWBLK") + SaveBehindTheCheck + "show");
            Assert.Contains("Window opened: \"Duplicate Requests\" 800x636", output);
            Assert.Contains("300 | SEWBLK - Sewer blockage |", output);
            // Run returns only this command's output: adding the call with no request picked is
            // refused.
            Assert.Contains("MessageBox OK: Select an existing request to add this call to.", session.Run("call OnAddANewCall"));
            // Picking 300 closes the window with that key and adds the call as 305 under Paula
            // Owner.
            output = session.Script("set gdDuplication 300\ncall OnAddANewCall\nshow");
            Assert.Contains("Window closed: OnDupicateRequestsClosed, 300", output);
            Assert.Matches(@"305 \| 1 \| [^|]+ \| Paula \| Owner", output);
            session = new HostSession();
            // A fresh session with user 2 as taker; cancelling the duplicates window lets the save
            // go on and create 304.
            output = session.Script(Call("5", "Owner", "SEWBLK") + "set SearchEdit_ebTakenByFirstName 2\ncall OnTakenByChanged\n" + SaveBehindTheCheck +
                "call CancelDuplicateRequests\ncall ReloadHistory\nshow");
            Assert.Contains("MessageBox OK: To do: Send a crew to clear the sewer", output);
            Assert.Contains("304 | Sewer blockage | False", output);
            // a call added to that request leaves it taken by whoever took it
            output = session.Script(Call("5", "Tenant", "SEWBLK") + SaveBehindTheCheck + "set gdDuplication 304\ncall OnAddANewCall\nshow");
            Assert.Contains("ebTakenByLastName (EditBox) = Inspector\n", output);
        }

        [Fact]
        public void SelfResolvingRequestIsResolvedOnSave()
        {
            // INFO resolves itself: no window opens, no caller is named, and history shows the
            // request resolved.
            string output = new HostSession().Script(Call("9", null, "INFO") + SaveBehindTheCheck + "call ReloadHistory\nshow");
            Assert.DoesNotContain("Window opened", output);
            Assert.Contains("304 | Information given | True", output);
        }

        [Fact]
        public void RequestResolvedAfterConfirmationAsksThenTakesItsResolutionCode()
        {
            var session = new HostSession();
            // GRAFF asks for confirmation, and Yes opens the resolution code window. The first OK,
            // with EditBox1 still empty, leaves the window open.
            string output = session.Script(Call("9", "Lodger", "GRAFF") + SaveBehindTheCheck + "call OnConfirmYes\ncall OnResolutionPopupOk\nshow");
            Assert.Contains("Window opened: \"Auto Resolution Confirmation\"", output);
            Assert.Contains("Window opened: \"Resolution Code\"", output);
            Assert.Contains("EditBox1 (EditBox) = \n", output);
            // Once a code is entered, OK goes through: the duplicates continuation closes, and the
            // To do window lists steps 201 and 202. After Close, history shows the request
            // resolved.
            output = session.Script("set EditBox1 PAINTED\ncall OnResolutionPopupOk\ncall Close\ncall ReloadHistory\nshow");
            Assert.Contains("Window closed: ContinueSaveAfterDuplicateRequests", output);
            Assert.Contains("  201: Photograph the wall\n  202: Book the paint crew\nWindow opened: \"To Do\"", output);
            Assert.Contains("304 | Graffiti removal | True", output);
            // Answering No saves the same request unresolved.
            output = new HostSession().Script(Call("9", "Lodger", "GRAFF") + SaveBehindTheCheck + "call OnConfirmNo\ncall Close\ncall ReloadHistory\nshow");
            Assert.Contains("304 | Graffiti removal | False", output);
        }

        [Fact]
        public void FormulaStepsRunWhenTheirKeysAreSet()
        {
            // Setting the three event keys turns their formula steps on, but OnSave still stops at
            // the licence check.
            HostSession session = HostSession.WithConfig("OnSavePromptEventKey", "102", "BeforeSaveEventKey", "200", "AddCallEventKey", "201");
            // Saving on street 5 opens the duplicates window, and adding the call to 300 saves
            // again. That second save must not report the request as already saved, and the
            // add-call step appends its note to the request's comments.
            string output = session.Script(Call("5", "Owner", "SEWBLK") + "call OnSave\n" + SaveBehindTheCheck +
                "set gdDuplication 300\ncall OnAddANewCall\n" + SaveBehindTheCheck + "show");
            Assert.Contains("MessageBox Error: You are not licensed for the Call Centre.", output);
            Assert.DoesNotContain("already been saved", output);
            Assert.Contains("SRComments (HTMLComments) = Sewage in the garden Call 305 added. Problem: Call Centre--HOUSE--OVERFLOW\n", output);
        }

        [Fact]
        public void SaveGoesOnOnlyOnYesAndWhenTheCallerIsValid()
        {
            var session = new HostSession();
            // No stops the save. Yes without a caller returns the contact warning and no To do,
            // and the same session saves once a caller is set.
            string output = session.Script(Call("7", null, "SEWBLK") + "call ContinueSaveAfterFormulaPrompt No\n" + SaveBehindTheCheck);
            Assert.Contains("Result: Warning 0: Customer contact is required.", output);
            Assert.DoesNotContain("To do:", output);
            Assert.Contains("To do:", session.Script("set ebContactLastName Owner\n" + SaveBehindTheCheck));
            // the answer to the save formula's OK/Cancel box
            session = new HostSession();
            // answer replies to the prompt with the named button: Cancel leaves the request
            // unsaved, and OK in the same session saves it.
            Assert.DoesNotContain("To do:", session.Script(Call("7", "Owner", "SEWBLK") + "answer Cancel ContinueSaveAfterFormulaPrompt"));
            Assert.Contains("To do:", session.Script("answer OK ContinueSaveAfterFormulaPrompt"));
        }
    }
}
