/*
 * Checks the console's state on opening and its handlers for the problem tree, request type,
 * takers, new issues, clearing, comments and right-panel pages. Each test runs HostSession scripts
 * on the shipped configuration or on a copy with one attribute changed. A test opens the applet,
 * drives it with set, call and answer commands, and asserts on exact substrings of the printed
 * control values, windows and host commands. Sessions hold their state across Script calls, so
 * later steps build on earlier ones.
 */
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Prefix for the first script of each session; later scripts reuse the open console.
        /// </summary>
        private const string Open = "open Welririx.CRM.CallCentre.CallCentreApplet\n";

        [Fact]
        public void OpenTakesANewRequestForTheUserWithTheHomePageAndTheScriptTree()
        {
            // On open, a new request is taken by user key 1, shown as Operator.
            var session = new HostSession();
            string output = session.Script(Open + "show");
            Assert.Contains("Swapped /CRM/CallCentreApplet/HomePage.ascx into uccRightPanel", output);
            Assert.Contains("Swapped /CRM/CallCentreApplet/LocationCallerPage_Address.ascx into uccLocation", output);
            Assert.Contains("SearchEdit_ebTakenByFirstName (EditBox) = 1\n", output);
            Assert.Contains("ebTakenByLastName (EditBox) = Operator\n", output);
            // The tree starts with root N1 as the action node, expanded to show its children, and
            // the supervisor escalation node is not listed.
            Assert.Contains("theProblemTree (Tree) = action node N1\n      N1: Call Centre (expanded)\n        N2: Water\n", output);
            Assert.DoesNotContain("Supervisor escalation", output);
            // The search grid name must be printed exactly once, so the regex counts matches
            // instead of using Contains.
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(output, "searchEditBoxGridName \\(EditBox\\) = tpJobsList_content_gdSRSearch\n").Count);
        }

        [Fact]
        public void ProblemNodeShowsItsPageAndLinksAndSetsItsRequestType()
        {
            var session = new HostSession();
            // Selecting N2 shows its script links and a Back label. Clicking link 20 moves to N3,
            // shows its page and sets the request type and description.
            string output = session.Script(Open + "set theProblemTree N2\ncall ProblemNodeSelected @theProblemTree\nshow");
            Assert.Contains("ScriptLink20 (Label) = Water is leaking", output);
            Assert.Contains("(Label) = Back", output);
            output = session.Script("call ProblemScriptClicked @ScriptLink20\nshow");
            Assert.Contains("<h3>Water leak</h3>", output);
            Assert.Contains("theProblemTree (Tree) = action node N3\n", output);
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = WLEAK\n", output);
            Assert.Contains("ebRequestTypeDescription (EditBox) = Water leak\n", output);
            // Selecting N5 swaps the script page into the right panel and sets POTHOLE.
            output = session.Script("set theProblemTree N5\ncall ProblemNodeSelected @theProblemTree\nshow");
            Assert.Contains("Swapped /CRM/CallCentreApplet/ScriptPage.ascx into uccRightPanel", output);
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = POTHOLE\n", output);
        }

        [Fact]
        public void ProblemIsPickedFromTheDropDownsWhenTheConfigSaysSo()
        {
            // ProblemLookupType set to DropDownList puts chained drop-downs in place of the tree.
            // Choosing N2 in the first lists the root's options and fills the second with N2's
            // children, left at BLANK.
            HostSession session = HostSession.WithConfig("ProblemLookupType", "DropDownList");
            string output = session.Script(Open + "set ddbProblem0 N2\ncall ProblemDDSelected @ddbProblem0\nshow");
            Assert.Contains("CmdSetDropDownBoxSelections(\"ddbProblem0\") [Water problems=N2, Pothole in the road=N5", output);
            Assert.Contains("ddbProblem1 (DropDownBox) = BLANK [N3=Water is leaking, N4=No water supply", output);
        }

        [Fact]
        public void RequestTypeWithADetailPageShowsItOnTheDetailTabReadOnlyOnceSaved()
        {
            var session = new HostSession();
            // N3's request type has a detail page, swapped into the detail tab with its field
            // empty. N5's type has none, so the tab is removed.
            string output = session.Script(Open + "set theProblemTree N3\ncall ProblemNodeSelected @theProblemTree\nshow");
            Assert.Contains("Swapped ~/CRM/CallCentre/DetailPages/LeakDetails.ascx into UCCDetailPage", output);
            Assert.Contains("ebLeakSource (EditBox) = \n", output);
            output = session.Script("set theProblemTree N5\ncall ProblemNodeSelected @theProblemTree\nshow");
            Assert.Contains("CmdRemoveTab(\"tbCallCentre\", \"tpDetail\")", output);
            Assert.DoesNotContain("ebLeakSource", output);
            // Once a request is loaded, choosing WLEAK shows the detail field disabled, with an
            // empty value before the mark.
            output = session.Script("call LoadRequestFromJobList 300\nset SearchEdit_ebRequestType WLEAK\ncall OnServiceRequestTypeChanged\nshow");
            Assert.Contains("ebLeakSource (EditBox) =  (disabled)\n", output);
        }

        [Fact]
        public void TypedRequestTypeFillsItsSettingsAndRunsTheDefaultValueFormula()
        {
            // DefaultValueFormulaKey 100 makes the type change run that formula, which writes the
            // problem path into the comments; the other fields come from SEWBLK's settings.
            HostSession session = HostSession.WithConfig("DefaultValueFormulaKey", "100");
            string output = session.Script(Open + "set theProblemTree N3\ncall ProblemNodeSelected @theProblemTree\n" +
                "set SearchEdit_ebRequestType SEWBLK\ncall OnServiceRequestTypeChanged @SearchEdit_ebRequestType\nshow");
            Assert.Contains("ebRequestTypeDescription (EditBox) = Sewer blockage\n", output);
            Assert.Contains("SearchEdit_ebPriority (EditBox) = 2\n", output);
            Assert.Contains("ebResponsibility (EditBox) = WASTE\n", output);
            Assert.Contains("cbNotifyCustomer (CheckBox) = True\n", output);
            Assert.Contains("DDImpact (DropDownBox) =  [1=, 203=HOUSE]", output);
            // The due date varies with the clock, so only a non-blank value is required.
            Assert.Matches("ebDueDateTime \\(EditBox\\) = \\S+", output);
            Assert.Contains("SRComments (HTMLComments) = Defaults for Call Centre--Water--Water leak\n", output);
        }

        [Fact]
        public void RequestTypeIsLookedUpAndAnUnknownOneIsRefused()
        {
            var session = new HostSession();
            // The lookup window selects GRAFF and fills its responsibility; selecting NOSUCH
            // returns an error result naming the key.
            string output = session.Script(Open + "call OnServiceRequestTypePopup\ncall Select GRAFF\nshow");
            Assert.Contains("Window opened: \"Request Type Lookup\"", output);
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = GRAFF\n", output);
            Assert.Contains("ebResponsibility (EditBox) = PARKS\n", output);
            output = session.Script("call OnServiceRequestTypePopup\ncall Select NOSUCH");
            Assert.Contains("Result: Error 0: The service request type with a key of NOSUCH does not exist in the system", output);
        }

        [Fact]
        public void TakenByAndInspectorAreTypedOrPicked()
        {
            var session = new HostSession();
            // Typing user 2 fills the taker's name, and the inspector popup's pick 200 fills the
            // inspector's.
            string output = session.Script(Open + "set SearchEdit_ebTakenByFirstName 2\ncall OnTakenByChanged\n" +
                "call OnInspectorPopup\nset gdSystemSearch 200\ncall SelectRecord\nshow");
            Assert.Contains("ebTakenByLastName (EditBox) = Inspector\n", output);
            Assert.Contains("ebInspectedByLastName (EditBox) = Supervisor\n", output);
        }

        [Theory]
        [InlineData("OnCancel", "WLEAK", "Leak is worse")]
        [InlineData("OnBlankServiceRequestLabel", "", "")]
        [InlineData("OnBlankServiceRequestPreviousCallerLabel", "", "")]
        [InlineData("RestartProcessWithSameInformation", "WLEAK", "Leak is worse")]
        public void NewIssueStartsOverAsChosen(string choice, string requestType, string comments)
        {
            // Each case opens New Issue from the location tab with a type and comments set, then
            // makes one choice; every choice except OnCancel moves to the location tab. OnCancel
            // and RestartProcessWithSameInformation keep WLEAK and the comments in both boxes,
            // while the two blank labels clear them.
            var session = new HostSession();
            Assert.Contains("Window opened: \"New Issue\"", session.Script(Open + "set theProblemTree N3\ncall ProblemNodeSelected @theProblemTree\n" +
                "call OnSelectLocationCallerTab\nset CustomerComments \"Leak is worse\"\ncall OnNewIssue"));
            string output = session.Script("call " + choice + "\nshow");
            Assert.Equal(choice != "OnCancel", output.Contains("CmdSetCurrentTab(\"tbCallCentre\", \"LocationCaller\")"));
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = " + requestType + "\n", output);
            Assert.Contains("CustomerComments (HTMLComments) = " + comments + "\n", output);
            Assert.Contains("CustomerCommentsOnDetailsTab (HTMLComments) = " + comments + "\n", output);
        }

        [Fact]
        public void LoadedRequestShowsItsOwnNumberPriorityResponsibilityAndCallDate()
        {
            // Request 301's own priority, responsibility and call date are shown in place of any
            // defaults.
            string output = new HostSession().Script(Open + "call LoadRequestFromJobList 301\nshow");
            Assert.Contains("SearchEdit_ebServiceRequestNumber (EditBox) = 301\n", output);
            Assert.Contains("SearchEdit_ebPriority (EditBox) = 2\n", output);
            Assert.Contains("ebResponsibility (EditBox) = WASTE\n", output);
            Assert.Contains("ebCallDate (EditBox) = 11/02/2026 09:30:00\n", output);
        }

        [Fact]
        public void UnknownCallerIsSavedAsTheAnonymousContact()
        {
            // Nobody matches no contact, so the saved call 305 has empty first and last names.
            string output = new HostSession().Script(Open + "call LoadRequestFromJobList 301\ncall AddCustomerCall\n" +
                "set ebContactLastName Nobody\ncall SaveCustomerCall\nshow");
            Assert.Contains("Window closed: Welririx.CRM.CustomerCall", output);
            Assert.Matches("\n      305 \\| 1 \\| [^|]+ \\|  \\|  \\|", output);
        }

        [Fact]
        public void AssetInspectionGridStaysBehindItsLicenceAndItsInspectionOpensInTheAssetModule()
        {
            var session = new HostSession();
            // The asset inspection grid is there but hidden and empty. Opening inspection 300
            // shows its window, which Close shuts.
            Assert.Contains("gdAssetInsp (Grid, hidden) = []", session.Script(Open + "call LoadRequestFromJobList 300\nshow"));
            string output = session.Script("call OpenAssetInspInfoViewer 300\ncall Close");
            Assert.Contains("Window opened: \"Asset Inspection INSP-300\"", output);
            Assert.Contains("Window closed", output);
        }

        [Fact]
        public void AddingTheCallToAnExistingRequestAsksWhichRequest()
        {
            // With nothing loaded, adding the call to an existing request is refused.
            Assert.Contains("MessageBox OK: Select an existing request to add this call to.", new HostSession().Script(Open + "call OnAddANewCall"));
        }

        [Fact]
        public void ClearEmptiesTheRequestOnceConfirmed()
        {
            var session = new HostSession();
            session.Script(Open + "set SearchEdit_ebRequestType SEWBLK\ncall OnServiceRequestTypeChanged");
            // Cancel on the clear prompt keeps SEWBLK, while OK empties the type and its
            // description.
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = SEWBLK\n", session.Script("answer Cancel ClearButtonSelected\nshow"));
            string output = session.Script("answer OK ClearButtonSelected\nshow");
            Assert.Contains("SearchEdit_ebRequestType (EditBox) = \n", output);
            Assert.Contains("ebRequestTypeDescription (EditBox) = \n", output);
        }

        [Fact]
        public void CommentsFollowTheCallerFromTabToTab()
        {
            var session = new HostSession();
            // Switching to problem details copies both comment boxes across, and switching back
            // copies the customer comments the other way.
            string output = session.Script(Open + "call OnSelectLocationCallerTab\nset CustomerComments \"Leak is getting worse\"\nset SRComments \"Main valve\"\n" +
                "call OnProblemDetailsSelected\nshow");
            Assert.Contains("CustomerCommentsOnDetailsTab (HTMLComments) = Leak is getting worse\n", output);
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Main valve\n", output);
            output = session.Script("set CustomerCommentsOnDetailsTab \"Now flooding\"\ncall OnSelectLocationCallerTab\nshow");
            Assert.Contains("CustomerComments (HTMLComments) = Now flooding\n", output);
        }

        [Fact]
        public void RightPanelSwitchesAndTheMapStopsAtItsLicence()
        {
            var session = new HostSession();
            // The case management, water off and home pages swap in without error, but the map
            // page is refused for lack of a GIS licence and never swapped in.
            string output = session.Script(Open + "call Rule_swapPages CaseManagementPage.ascx\ncall Rule_swapPages WaterOffPage.ascx\n" +
                "call Rule_swapPages HomePage.ascx\ncall Rule_swapPages MapPage.ascx");
            Assert.Contains("Swapped /CRM/CallCentreApplet/CaseManagementPage.ascx into uccRightPanel", output);
            Assert.Contains("Swapped /CRM/CallCentreApplet/WaterOffPage.ascx into uccRightPanel", output);
            Assert.DoesNotContain("Result: Error", output);
            Assert.Contains("GIS Map Drawer is not licensed for operator", output);
            Assert.DoesNotContain("MapPage.ascx into", output);
        }
    }
}
