/*
 * Drives the call-centre popup applets through HostSession's text commands and asserts on the text
 * each command returns. "open" loads an applet by type name with optional arguments, "set" gives a
 * control a value, "call" runs a handler, and "show" returns what is on screen. Each test builds
 * its own session, so no state carries from one test to the next.
 */
using System.IO;
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    public class PopupTests
    {
        [Theory]
        [InlineData("OnCancel", "Cancel")]
        [InlineData("OnBlankServiceRequestLabel", "Blank")]
        [InlineData("OnBlankServiceRequestPreviousCallerLabel", "Caller")]
        [InlineData("OnBlankServiceRequestPreviousCallerAndLocationLabel", "CallerAndLocation")]
        [InlineData("RestartProcessWithSameInformation", "SameInformation")]
        public void NewIssueChoiceClosesWithItsType(string handler, string blankIssueType)
        {
            var session = new HostSession();
            Assert.Contains("Window opened: \"New Issue\"", session.Run("open Welririx.CRM.CallCentre.NewIssueApplet"));
            // Carriage returns are removed so the trailing "\n" matches whatever line endings are
            // used, and that newline keeps "Caller" from also matching "CallerAndLocation".
            Assert.Contains("Window closed: " + blankIssueType + "\n", session.Run("call " + handler).Replace("\r", ""));
        }

        [Fact]
        public void AddressPopupListsRowsAndClosesWithThePickedKey()
        {
            var session = new HostSession();
            string table = Path.Combine(session.WebRoot, "addresses.csv");
            File.WriteAllText(table, "AddressKey,Address\n11,12 High Street\n12,14 High Street\n");
            session.Run("open Welririx.CRM.CallCentre.AddressPopupApplet " + table);
            Assert.Contains("12 | 14 High Street", session.Run("show"));
            // SelectRecord with no row chosen shows a message box and does not close the window.
            Assert.Contains("MessageBox OK: Select a row from the grid.", session.Run("call SelectRecord"));
            session.Run("set AddressList 12");
            // With AddressList set to 12, the window closes with the AddressKey of the second CSV
            // row.
            Assert.Contains("Window closed: 12", session.Run("call SelectRecord"));
        }

        [Fact]
        public void FileSystemBrowserListsScriptsAndClosesWithTheFile()
        {
            var session = new HostSession();
            session.Run("open Welririx.CRM.CallCentre.FileSystemBrowserApplet");
            string shown = session.Run("show");
            Assert.Contains("Home.htm", shown);
            // The folder path ends in a backslash and must appear exactly like that as the node id
            // passed to CmdAddTreeNode.
            string folder = Path.Combine(session.WebRoot, "CRM", "CallCentreApplet", "Scripts") + "\\";
            session.Run("set tree " + folder);
            string children = session.Run("call GetChildNodes");
            Assert.Contains("CmdAddTreeNode(\"tree\", \"" + folder + "\"", children);
            // a folder outside the one the browser opened on is not listed
            session.Run("set tree " + folder + "..\\..\\");
            Assert.DoesNotContain("CmdAddTreeNode", session.Run("call GetChildNodes"));
            // Choosing a folder outside the browsed one does not close the window.
            Assert.DoesNotContain("Window closed", session.Run("call OnSelect"));
            string file = Path.Combine(session.WebRoot, "CRM", "CallCentreApplet", "Scripts", "Home.htm");
            session.Run("set tree " + file);
            // Choosing a file closes the window with "True" and the full file path.
            Assert.Contains("Window closed: True, " + file, session.Run("call OnSelect"));
        }

        [Fact]
        public void FileSystemBrowserInBrowseModeGivesUrls()
        {
            var session = new HostSession();
            session.Run("open Welririx.CRM.CallCentre.FileSystemBrowserApplet \"Browse Script Page URL\" BrowseURL \"\" \"\"");
            // In BrowseURL mode the listing gives http URLs under the web root instead of file
            // names.
            Assert.Contains("http://127.0.0.1/Welririx/CRM/CallCentreApplet/Scripts/Home.htm", session.Run("show"));
        }
    }
}
