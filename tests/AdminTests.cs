/*
 * Xunit tests that drive the call-centre admin applet and the detail-page applet through text
 * scripts run on a HostSession, then check the text each script prints and the files the session
 * writes. A script is a newline-separated list of commands (open, set, call, show, answer) passed
 * to Script, which returns the output. File reads a written file such as CallCentre.config or
 * Store.xml. A HostSession built from another is used as a restart over what the first one saved.
 * Several tests copy a generated key or node ID out of one script's output with a regex and put it
 * into the next script, so scripts within a test must run in order.
 */
using System.IO;
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// Open ends with a newline so further commands can follow it. OpenDetailPage ends with a
        /// space because each use appends the detail page key to open, such as 100, 1, 102 or 101.
        /// </summary>
        private const string Open = "open Welririx.CRM.CallCentre.CallCentreAdminApplet\n";
        private const string OpenDetailPage = "open Welririx.CRM.CallCentre.CallCentreCreateDetailPageApplet ";

        [Fact]
        public void OpenHoldsEveryTabSoWhatIsTypedOnTheFirstIsSavedAndComesBack()
        {
            // The first open must show the access warning, the zoom of 200, tree node N2 and no
            // "Supervisor escalation" node. Saving 350 ends in Success, and reopening in the same
            // session shows 350, with the trailing newline proving the value is exactly 350.
            var session = new HostSession();
            string output = session.Script(Open + "show");
            Assert.Contains("The current user does not have access to every node in the script tree.", output);
            Assert.Contains("ebMapDrawerDefaultZoom (EditBox) = 200", output);
            Assert.Contains("N2: Water", output);
            Assert.DoesNotContain("Supervisor escalation", output);
            Assert.EndsWith("Result: Success\n", session.Script("set ebMapDrawerDefaultZoom 350\ncall OnSave @btnSave"));
            Assert.Contains("ebMapDrawerDefaultZoom (EditBox) = 350\n", session.Script(Open + "show"));
        }

        [Fact]
        public void FormulaAndAccessIdMadeInTheAdminAreThereWhenTheAdminAndConsoleStartAgain()
        {
            // The formula's key is not known in advance, so it is read from the "Window closed:
            // <digits>" line printed when its Save closes the popup. The second script then picks
            // that key in CalcGrid, gives node N5 an access ID and saves.
            var session = new HostSession();
            string output = session.Script(Open + "call OnDefaultFormulaSelect\ncall OnNewCalculation\n" +
                "call Save \"Upper path\" \"((Welririx.CRM.IServiceRequest)args[0]).Comments = args[1].ToString().ToUpper(); return null;\"");
            string key = System.Text.RegularExpressions.Regex.Match(output, "Window closed: (\\d+)\n").Groups[1].Value;
            session.Script("call OnDefaultFormulaSelect\nset CalcGrid " + key + "\ncall OnNavSelect\n" +
                "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnCreateAccessID @btnCreateAccessID\nanswer Yes\ncall OnSave @btnSave");
            // A new session built from the first checks both what was saved and the access rules.
            // The admin shows the formula name, and neither the admin nor the console lists N5. In
            // the console, choosing SEWBLK under N3 gives comments in upper case, which is the
            // saved formula's ToUpper at work.
            output = new HostSession(session).Script(Open + "show");
            Assert.Contains("EBDefaultValueFormula (EditBox) = Upper path\n", output);
            // the operator has no access to the node's new access ID, so the node is kept out of the tree
            Assert.DoesNotContain("N5: Roads", output);
            output = new HostSession(session).Script("open Welririx.CRM.CallCentre.CallCentreApplet\nset theProblemTree N3\n" +
                "call ProblemNodeSelected @theProblemTree\nset SearchEdit_ebRequestType SEWBLK\ncall OnServiceRequestTypeChanged @SearchEdit_ebRequestType\nshow");
            Assert.Contains("SRComments (HTMLComments) = CALL CENTRE--WATER--WATER LEAK\n", output);
            Assert.DoesNotContain("N5: Roads", output);
        }

        [Fact]
        public void AnEmptiedNumberIsRefusedOnSave()
        {
            var session = new HostSession();
            // Setting the zoom to "" makes OnSave end in that error, and the config file still
            // holds the earlier 200, so nothing is written.
            string output = session.Script(Open + "set ebMapDrawerDefaultZoom \"\"\ncall OnSave @btnSave");
            Assert.EndsWith("Result: Error 0: Error obtaining the value of control ebMapDrawerDefaultZoom.\n", output);
            Assert.Contains("DefaultZoomLevel=\"200\"", session.File("CallCentre.config"));
        }

        [Fact]
        public void TabSettingsAreReadBackWhenTheTabIsLeftAndSaved()
        {
            var session = new HostSession();
            // One save must write the settings of every tab visited: the Admin tab zoom, the UI
            // tab fields and lists, and the Search tab radius and job age. ebCity is added to the
            // always-disabled grid and then removed again, so only ebAddress is saved.
            string output = session.Script(Open +
                "set ebMapDrawerDefaultZoom 350\ncall SelectUI @tbAdmin UI\n" +
                "set ddbScriptLookupMethod DropDownList\nset ebScriptWindowHeight 420\nset ebDropDownWidth 250\nset ebDropDownBlankSelection \"(none)\"\n" +
                "set ddHomePageUrlType File\nset cbDisableAfterSave true\n" +
                "set cbPromptIfSaved true\ncall OnPromptIfSavedChanged @cbPromptIfSaved\n" +
                "set ebPromptIfSavedMessage \"Saved already\"\ncall OnPromptIfSavedMessageChanged @ebPromptIfSavedMessage\n" +
                "set gdAlwaysEditableControls +ebCallerName\ncall OnAlwaysEditableControlAdd @gdAlwaysEditableControls\n" +
                "set gdAlwaysDisabledControls +ebAddress\ncall OnAlwaysDisabledControlAdd @gdAlwaysDisabledControls\n" +
                "set gdAlwaysDisabledControls +ebCity\ncall OnAlwaysDisabledControlAdd @gdAlwaysDisabledControls\n" +
                "set gdAlwaysDisabledControls -ebCity\ncall OnAlwaysDisabledControlDeleted @gdAlwaysDisabledControls\n" +
                "call SelectSearch @tbAdmin Search\nset ebRadius 750.5\nset ebJobAge 30\ncall OnSave @btnSave");
            // This text is what the stub's SetControlAttribute writes, so it shows that ticking
            // cbPromptIfSaved enabled the message box.
            Assert.Contains("Attribute ebPromptIfSavedMessage.Enabled = true", output);
            string config = session.File("CallCentre.config");
            Assert.Contains("DefaultZoomLevel=\"350\"", config);
            // 750.5 keeps its decimal, and ebJobAge is stored under the SRExpireDays attribute.
            Assert.Contains("<SEARCH RadiusFromAddress=\"750.5\" ", config);
            Assert.Contains("SRExpireDays=\"30\"", config);
            // The home page path follows the stub's PagePath, where namespace
            // Welririx.CRM.CallCentre gives "/CRM/CallCentreApplet", and then adds
            // Scripts/Home.htm.
            Assert.Contains("<HOMEPAGE Url=\"/CRM/CallCentreApplet/Scripts/Home.htm\" UrlType=\"File\" />", config);
            Assert.Contains("<UI ProblemLookupType=\"DropDownList\" ScriptFrameHeight=\"420\" DisableControlsAfterSave=\"true\" PromptIfAlreadySaved=\"true\" " +
                "PromptIfAlreadySavedMessage=\"Saved already\" AlwaysEditableControls=\"ebCallerName\" AlwaysDisabledControls=\"ebAddress\">", config);
            Assert.Contains("Width=\"250\" BlankSelectionText=\"(none)\"", config);
            // Reopening must read the saved prompt settings back into the checkbox and the message
            // box.
            output = session.Script(Open + "show");
            Assert.Contains("ebPromptIfSavedMessage (EditBox) = Saved already\n", output);
            Assert.Contains("cbPromptIfSaved (CheckBox) = True\n", output);
        }

        [Fact]
        public void HomePageIsBrowsedAsAUrl()
        {
            var session = new HostSession();
            // OnBrowseHomePageUrl shows a list of files. The regex takes the first path ending in
            // Home.htm that is followed by ": ", and selecting it in the tree fills ebHomePageUrl
            // with an http address.
            string output = session.Script(Open + "call OnBrowseHomePageUrl\nshow");
            string file = System.Text.RegularExpressions.Regex.Match(output, @"\s(\S+Home\.htm): ").Groups[1].Value;
            output = session.Script("set tree " + file + "\ncall OnSelect @tree\nshow");
            Assert.Contains("ebHomePageUrl (EditBox) = http://127.0.0.1/Welririx/CRM/CallCentreApplet/Scripts/Home.htm", output);
        }

        [Fact]
        public void ExcludedRequestTypesAreLookedUpCheckedAndRemoved()
        {
            var session = new HostSession();
            // Each OnExcludedRequestTypeAdd is answered with a Select. NOSUCH is refused as
            // unknown and the second WLEAK as a duplicate. "-4" in the grid marks a row for
            // OnExcludedRequestTypeDeleted, and the save keeps exactly the two entries 201 and 2.
            string output = session.Script(Open + "call OnExcludedRequestTypeAdd\ncall Select NOSUCH\n" +
                "call OnExcludedRequestTypeAdd\ncall Select GRAFF\n" +
                "call OnExcludedRequestTypeAdd\ncall Select WLEAK\n" +
                "call OnExcludedRequestTypeAdd\ncall Select POTHOLE\n" +
                "call OnExcludedRequestTypeAdd\ncall Select WLEAK\n" +
                "set gdExcludedRequestTypes -4\ncall OnExcludedRequestTypeDeleted @gdExcludedRequestTypes\ncall OnSave @btnSave");
            Assert.Contains("The request type NOSUCH does not exist.", output);
            Assert.Contains("The request type WLEAK is already in the list.", output);
            Assert.Contains("JobsListExcludedRequestTypes=\"201,2\"", session.File("CallCentre.config"));
        }

        [Fact]
        public void FormulaIsWrittenEditedPickedClearedAndDeleted()
        {
            var session = new HostSession();
            // Picking a formula for the add-call slot opens a popup titled "On Add Call Formula".
            // The new formula's key is read from the "Window closed" line, as in the formula test
            // above.
            string output = session.Script(Open + "call OnDefaultFormulaSelect\ncall OnNavSelect\n" +
                "call OnAddCallFormulaSelected\ncall OnNewCalculation\ncall Save \"Add call log\" \"return null;\"\n");
            Assert.DoesNotContain("Result: Error", output);
            Assert.Contains("Window opened: \"On Add Call Formula\"", output);
            string key = System.Text.RegularExpressions.Regex.Match(output, "Window closed: (\\d+)\n").Groups[1].Value;
            // Editing by key and saving under a new name must show the new name once the key is
            // picked in CalcGrid.
            output = session.Script("call OnEditCalculation " + key + "\ncall Save \"Add call log v2\" \"return 2;\"\n" +
                "set CalcGrid " + key + "\ncall OnNavSelect\nshow\n");
            Assert.Contains("EBAddCallFormula (EditBox) = Add call log v2\n", output);
            // a popup closed with no row selected does not take the formula picked before
            Assert.Contains("EBWaterOffFormula (EditBox) = \n", session.Script("call OnWaterOffFormulaSelect\ncall OnNavSelect\nshow"));
            Assert.Contains("EBAddCallFormula (EditBox) = \n", session.Script("call OnClearAddCallFormula\nshow"));
            // "-" before the key in CalcGrid selects that row for OnDeleteCalculation. After
            // RefreshGrid the name must be gone from this session's output and from a new
            // session's.
            output = session.Script("call OnAddCallFormulaSelected\nset CalcGrid -" + key + "\ncall OnDeleteCalculation\ncall RefreshGrid\nshow");
            Assert.DoesNotContain("Add call log v2", output);
            // the delete is kept when the admin starts again
            Assert.DoesNotContain("Add call log v2", new HostSession(session).Script(Open + "call OnAddCallFormulaSelected\nshow"));
        }

        [Fact]
        public void DefaultFormulasAreGenerated()
        {
            var session = new HostSession();
            // LoadDefaultFormulas must fill ebBeforeSaveFormula with the default name shown.
            string output = session.Script(Open + "call LoadDefaultFormulas\nshow");
            Assert.Contains("ebBeforeSaveFormula (EditBox) = BeforeSaveFormulaDefault", output);
        }

        [Fact]
        public void ScriptNodeIsAddedRenamedAndEdited()
        {
            var session = new HostSession();
            // The new node's ID is taken from the CmdAddTreeNode output under N5, where it is
            // followed by ":Blank".
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnAddScriptNode N5\n");
            string added = System.Text.RegularExpressions.Regex.Match(output, "CmdAddTreeNode\\(\"theProblemTree\", \"N5\", (N\\d+):Blank").Groups[1].Value;
            // The script renames the new node and sets its icon, URL type, expansion and problem
            // code. It then removes N5's request type, goes back to the new node and picks NOWATER
            // through the popup. Unlike the end-node test below, this save ends in Success with
            // N5's type removed, once N5 has a child.
            output = session.Script("set theProblemTree " + added + "\ncall OnNodeSelected @theProblemTree\n" +
                "set ebName \"Pothole depth\"\ncall OnNameChanged @ebName\n" +
                "set ebIcon road\ncall OnIconChanged @ebIcon\n" +
                "set ddUrlType File\ncall OnUrlTypeChanged @ddUrlType\n" +
                "set cbIsInitiallyExpanded true\ncall OnIsExpandedChanged @cbIsInitiallyExpanded\n" +
                "set ebProblemCode POTHOLE\ncall OnServiceRequestTypeChanged @ebProblemCode\n" +
                "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnRemoveRequestType\n" +
                "set theProblemTree " + added + "\ncall OnNodeSelected @theProblemTree\n" +
                "call OnServiceRequestTypePopup @ebProblemCode\ncall Select NOWATER\n" +
                "call OnSave @btnSave");
            Assert.Contains("CmdTreeSetNodeText(\"theProblemTree\", \"" + added + "\", \"Pothole depth\")", output);
            Assert.EndsWith("Result: Success\n", output);
            // Renaming writes a page named ScriptPage_<node ID>.htm under
            // CRM/CallCentreApplet/Scripts that holds the new name.
            Assert.Contains("Pothole depth", session.File("CRM", "CallCentreApplet", "Scripts", "ScriptPage_" + added + ".htm"));
            string config = session.File("CallCentre.config");
            Assert.Contains("Name=\"Pothole depth\" IsInitiallyExpanded=\"True\"", config);
            Assert.Contains("ProblemCode=\"NOWATER\"", config);
        }

        [Fact]
        public void ANodeAddedUnderAnotherLeavesTheSelectedNodesIcon()
        {
            var session = new HostSession();
            // N5 is selected, but the node is added under N1. Setting NOWATER on the new node must
            // leave N5's POTHOLE code and road icon unchanged in the config.
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnAddScriptNode N1\n");
            string added = System.Text.RegularExpressions.Regex.Match(output, "CmdAddTreeNode\\(\"theProblemTree\", \"N1\", (N\\d+):Blank").Groups[1].Value;
            session.Script("set theProblemTree " + added + "\ncall OnNodeSelected @theProblemTree\n" +
                "set ebProblemCode NOWATER\ncall OnServiceRequestTypeChanged @ebProblemCode\ncall OnSave @btnSave");
            Assert.Contains("ProblemCode=\"POTHOLE\" TreeIcon=\"road\"", session.File("CallCentre.config"));
        }

        [Fact]
        public void IconAndUrlAreBrowsedAndTheBasePathsSaved()
        {
            var session = new HostSession();
            // The regex takes the browsed icon path ending in water.gif. Selecting it sets the
            // node icon to CRM/CallCentre/water.gif, while ebIcon and the config's TreeIcon keep
            // only the name, water.
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnBrowseIcon\nshow");
            string icon = System.Text.RegularExpressions.Regex.Match(output, @"\s(\S+water\.gif): ").Groups[1].Value;
            // The browsed page URL is saved as MessageURL, and the changed URL base is saved in
            // the config as well.
            output = session.Script("set tree " + icon + "\ncall OnSelect @tree\ncall OnBrowseFileSystem\n" +
                "set tree http://127.0.0.1/Welririx/CRM/CallCentreApplet/Scripts/ScriptPage_Water.htm\ncall OnSelect @tree\n" +
                "set urlPath http://callcentre.example/Scripts\ncall OnUrlPathBaseChanged @urlPath\ncall OnSave @btnSave\nshow");
            Assert.Contains("CmdSetTreeNodeIcon(\"theProblemTree\", \"N5\", \"CRM/CallCentre/water.gif\")", output);
            Assert.Contains("ebIcon (EditBox) = water\n", output);
            string config = session.File("CallCentre.config");
            Assert.Contains("MessageURL=\"http://127.0.0.1/Welririx/CRM/CallCentreApplet/Scripts/ScriptPage_Water.htm\"", config);
            Assert.Contains("TreeIcon=\"water\"", config);
            Assert.Contains("http://callcentre.example/Scripts", config);
        }

        [Fact]
        public void SaveReportsAnEndNodeWithoutARequestType()
        {
            var session = new HostSession();
            // With its type removed, N5 is an end node without one, so the save gives a warning
            // with the node's path and the config keeps POTHOLE. Typing an unknown code afterwards
            // gives "No data found".
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnRemoveRequestType\ncall OnSave @btnSave");
            Assert.Contains("Result: Warning 0: The node \"Call Centre -> Roads\" does not have a Request Type.", output);
            Assert.Contains("ProblemCode=\"POTHOLE\"", session.File("CallCentre.config"));
            Assert.Contains("No data found", session.Script("set ebProblemCode NOSUCH\ncall OnServiceRequestTypeChanged @ebProblemCode"));
            // the access item of a removed node is kept while the save is refused
            output = session.Script("call OnCreateAccessID @btnCreateAccessID\nanswer Yes\nset theProblemTree N3\ncall OnNodeSelected @theProblemTree\n" +
                "call OnRemoveRequestType\ncall OnRemoveScriptNode N5\ncall OnSave @btnSave");
            Assert.Contains("Water leak\" does not have a Request Type", output);
            Assert.Contains("<AccessId>5003</AccessId>", session.File("Store.xml"));
        }

        [Fact]
        public void RemovedNodeLeavesTheTreeAndItsPageIsDeletedOnSave()
        {
            var session = new HostSession();
            // As in the node test above, the added node's ID is read from the CmdAddTreeNode
            // output.
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnAddScriptNode N5\n");
            string added = System.Text.RegularExpressions.Regex.Match(output, "CmdAddTreeNode\\(\"theProblemTree\", \"N5\", (N\\d+):").Groups[1].Value;
            string page = Path.Combine(session.WebRoot, "CRM", "CallCentreApplet", "Scripts", "ScriptPage_" + added + ".htm");
            // Renaming the new node writes its script page, checked next. Removing the node and
            // saving must delete the node from the tree, delete that file and drop the name from
            // the config.
            session.Script("set theProblemTree " + added + "\ncall OnNodeSelected @theProblemTree\nset ebName Depth\ncall OnNameChanged @ebName");
            Assert.True(System.IO.File.Exists(page));
            output = session.Script("call OnRemoveScriptNode " + added + "\ncall OnSave @btnSave");
            Assert.Contains("CmdTreeDeleteNode(\"theProblemTree\", \"" + added + "\")", output);
            Assert.False(System.IO.File.Exists(page));
            Assert.DoesNotContain("Depth", session.File("CallCentre.config"));
        }

        [Fact]
        public void RemovingTheRootDoesNothingAndTheTreeIsStillSaved()
        {
            var session = new HostSession();
            // N1 is the root. Removing it must give no delete command and no error, and the save
            // still writes the Roads item.
            string output = session.Script(Open + "call OnRemoveScriptNode N1\ncall OnSave @btnSave");
            Assert.DoesNotContain("CmdTreeDeleteNode", output);
            Assert.DoesNotContain("Result: Error", output);
            Assert.Contains("<ITEM Name=\"Roads\"", session.File("CallCentre.config"));
        }

        [Fact]
        public void TreeIsFilteredByRequestType()
        {
            var session = new HostSession();
            // N2's children are loaded before the filter is applied. Filtering by NOWATER removes
            // N5 from the displayed tree but leaves N8.
            string output = session.Script(Open + "set theProblemTree N2\ncall OnScriptTreeNeedsChildren @theProblemTree\n" +
                "set EBFilterProblemType NOWATER\ncall OnProblemCodeFilter @EBFilterProblemType");
            Assert.Contains("CmdTreeDeleteNode(\"theProblemTree\", \"N5\")", output);
            Assert.DoesNotContain("CmdTreeDeleteNode(\"theProblemTree\", \"N8\")", output);
        }

        [Fact]
        public void AccessIdIsCreatedForTheNodeOnceTheUserAgrees()
        {
            var session = new HostSession();
            // OnCreateAccessID only asks a YesNo question, so the config has no access ID until
            // "answer Yes" runs in the next script. Then ID 5003 is written right after the node's
            // road icon.
            string output = session.Script(Open + "set theProblemTree N5\ncall OnNodeSelected @theProblemTree\ncall OnCreateAccessID @btnCreateAccessID\n");
            Assert.Contains("MessageBox YesNo:", output);
            Assert.DoesNotContain("AccessID=\"5003\"", session.File("CallCentre.config"));
            session.Script("answer Yes");
            Assert.Contains("TreeIcon=\"road\" AccessID=\"5003\"", session.File("CallCentre.config"));
        }

        [Fact]
        public void DetailPageShowsItsFieldsAndSavesWhatIsTypedChosenAndPicked()
        {
            var session = new HostSession();
            // Opening detail page 100 shows its description and class name.
            string output = session.Script(OpenDetailPage + "100\nshow");
            Assert.Contains("ebDescription (EditBox) = Leak details\n", output);
            Assert.Contains("ClassName (EditBox) = Welririx.CRM.CallCentre.DetailPages.LeakDetails\n", output);
            // Page 1 gets a new description. Option 3 with record 101 from SystemSearchGrid closes
            // with RoadDamage and 3. Option 1 followed by Create names the class BurstMain.
            // GetEventHandler with CalcGrid 103 fills the formula name "Leaks only".
            output = session.Script("call SaveDetailPage\n" + OpenDetailPage + "1\nset ebDescription \"Burst main\"\n" +
                "call GetPage\nset rbaDetail 3\ncall OnNext\nset SystemSearchGrid 101\ncall SelectRecord\n" +
                "call GetPage\nset rbaDetail 1\ncall OnNext\ncall Create Welririx.CRM.CallCentre.DetailPages BurstMain\n" +
                "call GetEventHandler\nset CalcGrid 103\ncall OnNavSelect\nshow");
            Assert.Contains("Window closed: Welririx.CRM.CallCentre.DetailPages.RoadDamage, 3", output);
            Assert.Contains("eventNameEditBox (EditBox) = Leaks only\n", output);
            // The saved page is reopened as 102 and must show the description, class and formula
            // just entered.
            output = session.Script("call SaveDetailPage\n" + OpenDetailPage + "102\nshow");
            Assert.Contains("ebDescription (EditBox) = Burst main\n", output);
            Assert.Contains("ClassName (EditBox) = Welririx.CRM.CallCentre.DetailPages.BurstMain\n", output);
            Assert.Contains("eventNameEditBox (EditBox) = Leaks only\n", output);
            // a page no request type uses may be deleted
            Assert.Contains("Window closed: , 4, Welririx.CRM.CallCentre.DetailPages.RoadDamage", session.Script(OpenDetailPage + "101\ncall GetPage\nset rbaDetail 4\ncall OnNext"));
        }

        [Fact]
        public void DetailPageFormulaNameIsCheckedAndAnEmptiedNameDropsTheFormula()
        {
            var session = new HostSession();
            // Saving page 100 with an empty formula name reopens it with the name blank. Typing a
            // name that matches no formula then sets the InvalidFormula validation message on the
            // box.
            string output = session.Script(OpenDetailPage + "100\nset eventNameEditBox \"\"\ncall SaveDetailPage\n" + OpenDetailPage + "100\nshow\n" +
                "set eventNameEditBox \"No such formula\"\ncall OnFormulaChange @eventNameEditBox");
            Assert.Contains("eventNameEditBox (EditBox) = \n", output);
            Assert.Contains("CmdSetValidationMsg(\"eventNameEditBox\", \"InvalidFormula\")", output);
        }
    }
}
