/*
 * Drives the call centre console through HostSession scripts and checks the printed output. It
 * covers the address and contact searches, the job list around an address, loading existing
 * requests, adding and changing other callers, the history tab and the save's licence stop. Each
 * test opens the applet, sets controls and calls handlers by name, then asserts on substrings of
 * what "show" and the handlers printed. A session keeps its state between Script calls, so later
 * scripts in a test act on what earlier ones loaded, while each new session starts from a fresh
 * copy of the web root. Expected texts are matched exactly, spacing and punctuation included.
 */
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    /// <summary>The console's address, contact, job list, existing requests, other callers, history and save.</summary>
    public class ConsoleAddressAndJobTests
    {
        /// <summary>
        /// The first script of every session starts with this line; follow-up scripts in the same
        /// session leave it out and act on the console already open.
        /// </summary>
        private const string Open = "open Welririx.CRM.CallCentre.CallCentreApplet\n";

        /// <summary>A session on the shipped configuration (its formulas: 300 contacts of an address, 301 addresses
        /// of a contact, 302 case management, 303 water off, 304 history), with the job list's settings given.</summary>
        private static HostSession Session(string excludedTypes = "", string radius = "500", string jobAgeDays = "90")
        {
            // Each name/value pair replaces that attribute in this session's own
            // CallCentre.config, so the defaults are written even when unchanged: no excluded
            // types, a radius of 500 and a job age of 90 days. A name missing from the file
            // matches nothing and leaves the shipped value in place.
            return HostSession.WithConfig("JobsListExcludedRequestTypes", excludedTypes, "RadiusFromAddress", radius, "SRExpireDays", jobAgeDays);
        }

        [Fact]
        public void AccountLookupGivesTheRequestThePickedAccount()
        {
            var session = Session();
            // Typing ACC and picking account 301 from the lookup gives ACC-301; the second script
            // reopens the lookup and cancels it, and the field must still hold the earlier pick.
            Assert.Contains("ebAccountNumber (EditBox) = ACC-301\n", session.Script(Open + "set ebAccountNumber ACC\ncall OnAccountNumberPopup\ncall Select 301\nshow"));
            Assert.Contains("ebAccountNumber (EditBox) = ACC-301\n", session.Script("call OnAccountNumberPopup\ncall Cancel\nshow"));
        }

        [Fact]
        public void AddressFoundInTheAddressChildIsLocatedWithItsAssetsNearbyWorkAndJobs()
        {
            // Street name Mill matches more than one address, so the results tab is brought
            // forward; the double-click on row 300 then loads that address, which brings the
            // proximity warning, the service checkboxes and the job list.
            string output = Session().Script(Open + "set StreetebStName Mill\ncall OnAddressPopupClosed\nshow\n" +
                "set AddrGrid 300\ncall DoubleClickOnAddress @AddrGrid\nshow");
            Assert.Contains("Command CmdSetCurrentTab(\"TabPane2\", \"Address Search Results\")", output);
            Assert.Contains("302 | 9 Mill Road, Riverton", output);
            // The doubled space before "in proximity" is part of the expected message, since
            // Contains compares character for character.
            Assert.Contains("MessageBox Warning: Warning: [1] case managed requests and [2] water off jobs  in proximity of this address.", output);
            Assert.Contains("CB_Water (CheckBox) = True", output);
            Assert.Contains("CB_Sewer (CheckBox) = True", output);
            // jobs within the radius of 5 Mill Lane, with their number, status and distance from it; none at 9 Mill Road
            Assert.Contains("| 300 | 1100 | 2050 |  | SR300 | 0 | Opened", output);
            // 22.36 agrees with the straight-line distance from 1100,2050 to 1120,2060: offsets of
            // 20 and 10 give the square root of 500. Both jobs lie well inside the default radius
            // of 500.
            Assert.Contains("| 301 | 1120 | 2060 |  | SR301 | 22.36 | Opened", output);
            Assert.DoesNotContain("SR302", output);
            Assert.DoesNotContain("WO302", output);
            // work orders without a request are listed with their own priority and date; old resolved requests are past the job age
            Assert.Contains("|  |  | 2 | 11/01/2026 08:00:00 | 301 | 1120 | 2060 | 301 | WO301 | 22.36 | Opened", output);
            Assert.DoesNotContain("SR303", output);
        }

        [Fact]
        public void JobListWithNoAgeLimitShowsClosedJobs()
        {
            // With a job age of 0, the closed SR303 and its work order WO303 are listed, although
            // the default age of 90 days leaves SR303 out in the test above.
            string output = Session(jobAgeDays: "0").Script(Open + "set StreetebStName High\ncall OnAddressPopupClosed\nshow");
            Assert.Contains("| 300 | 1100 | 2050 |  | SR303 | 111.8 | Closed", output);
            Assert.Contains("| 300 | 1100 | 2050 | 303 | WO303 | 111.8 | Closed", output);
            Assert.DoesNotContain("SR302", output);
        }

        [Fact]
        public void SingleAddressFoundIsLoadedAtOnce()
        {
            // Street number 9 alone matches a single address, so it loads without a results grid.
            // Its warning counts only water off jobs, and the water checkbox stays clear, unlike
            // the Mill Road search.
            string output = Session().Script(Open + "set StreetebStNum 9\ncall OnAddressPopupClosed\nshow");
            Assert.Contains("MessageBox Warning: Warning: [1] water off jobs  in proximity of this address.", output);
            Assert.Contains("CB_Water (CheckBox) = False", output);
        }

        [Fact]
        public void ProblemDetailsSearchWithOneHitLoadsThatRequest()
        {
            // A problem details search on type GRAFF finds one request, which is loaded with its
            // comments, its caller's checkboxes and its address's services.
            string output = Session().Script(Open + "set SearchEdit_ebRequestType GRAFF\ncall SearchUsingProblemDetails\nshow");
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Paint on the wall", output);
            Assert.Contains("CB_Tenant (CheckBox) = True", output);
            Assert.Contains("CB_Water (CheckBox) = True", output);
            // then the job list around the request's address (7 Mill Lane)
            Assert.Contains("| 300 | 1100 | 2050 |  | SR300 | 22.36 | Opened", output);
            Assert.DoesNotContain("SR302", output);
        }

        [Fact]
        public void ExcludedRequestTypesAreLeftOutOfTheJobList()
        {
            // The only change from the shipped settings is the excluded types value 201. With it,
            // the Graffiti removal row must drop out while the Sewer blockage row stays.
            string output = Session("201").Script(Open + "set AddrGrid 301\ncall DoubleClickOnAddress @AddrGrid\nshow");
            Assert.Contains("300 | Sewer blockage", output);
            Assert.DoesNotContain("Graffiti removal", output);
        }

        [Fact]
        public void NoRadiusMeansNoJobSearch()
        {
            // A radius of 0 means no search is run, so the grid is printed with no rows at all.
            string output = Session("", "0").Script(Open + "set AddrGrid 301\ncall DoubleClickOnAddress @AddrGrid\nshow");
            Assert.Contains("gdSRSearch (Grid) = []", output);
        }

        [Fact]
        public void ContactFromAddressLoadsTheOneOrThePickOfSeveral()
        {
            var session = Session();
            // Address 301 has one linked contact, so the from-address rule loads it directly,
            // without a picker, ticking tenant and not owner.
            string output = session.Script(Open + "set AddrGrid 301\ncall DoubleClickOnAddress @AddrGrid\ncall PopulateContactFromAddressRule @btnFromAddress\nshow");
            Assert.Contains("CB_Tenant (CheckBox) = True", output);
            Assert.Contains("CB_Owner (CheckBox) = False", output);
            // Address 300 has several contacts, so the rule opens the Select Contact window, and
            // picking row 300 closes it with that key and loads the owner. This script runs on the
            // session left by the first.
            output = session.Script("set AddrGrid 300\ncall DoubleClickOnAddress @AddrGrid\ncall PopulateContactFromAddressRule @btnFromAddress\nshow\n" +
                "set ContactList 300\ncall SelectRecord\nshow");
            Assert.Contains("Window opened: \"Select Contact\"", output);
            Assert.Contains("Window closed: 300", output);
            Assert.Contains("CB_Owner (CheckBox) = True", output);
        }

        [Fact]
        public void AddressFromContactLoadsThePickOfSeveral()
        {
            // Contact Lodger has several addresses, so a picker opens; the pick loads that address
            // with its warning and the contact's owner flag.
            string output = Session().Script(Open + "set ebContactLastName Lodger\ncall PopulateAddressFromContactRule @btnFromContact\nshow\n" +
                "set AddressList 302\ncall SelectRecord\nshow");
            Assert.Contains("Window opened: \"Select Address\"", output);
            Assert.Contains("301 | 7 Mill Lane", output);
            Assert.Contains("MessageBox Warning: Warning: [1] water off jobs  in proximity of this address.", output);
            Assert.Contains("CB_Owner (CheckBox) = True", output);
        }

        [Fact]
        public void NoLinkedContactsOrAddressesGiveTheirMessages()
        {
            // There is no show command here: the output is just the two message boxes printed when
            // address 303 has no contacts and Nolink has no addresses.
            string output = Session().Script(Open + "set AddrGrid 303\ncall DoubleClickOnAddress @AddrGrid\ncall PopulateContactFromAddressRule @btnFromAddress\n" +
                "set ebContactLastName Nolink\ncall PopulateAddressFromContactRule @btnFromContact");
            Assert.Contains("MessageBox OK: There are no contacts associated with this address.", output);
            Assert.Contains("MessageBox OK: There are no addresses associated with this contact.", output);
        }

        [Fact]
        public void ExistingRequestOpensWithItsCallersCommentsImpactsAndAssociations()
        {
            // Loading request 300 from the job list adds an Associations tab and sets the impact
            // selections, the taker and call duration. It also fills the other callers grid, both
            // comment boxes and the associations grid, while the work orders grid stays hidden.
            string output = Session().Script(Open + "call LoadRequestFromJobList 300\nshow");
            Assert.Contains("CmdAddTab(\"tbCallCentre\", \"Associations\", \"AssociationsTab\"", output);
            Assert.Contains("CmdSetDropDownBoxSelections(\"DDImpact\") [=1, HOUSE=203]", output);
            Assert.Contains("ebCallTakenByName (EditBox) = Sam Supervisor", output);
            Assert.Contains("ebCallDuration (EditBox) = 00:02:05", output);
            Assert.Contains("301 | 2 | 11/02/2026 09:30:00 | Tom | Tenant", output);
            Assert.Contains("CustomerCommentsOnDetailsTab (HTMLComments) = Caller saw sewage", output);
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Sewage in the garden", output);
            Assert.Contains("302 | 302 | 1 |", output);
            Assert.Contains("gdWorkOrders1 (Grid, hidden)", output);
        }

        [Fact]
        public void RequestsOpenFromTheWaterOffListWithTheirAddressThenFromTheCaseManagedListAndHistory()
        {
            var session = Session();
            // No address is loaded yet: the request's address comes with its warnings.
            string output = session.Script(Open + "call LoadRequestFromWaterOffList 301\nshow");
            Assert.Contains("MessageBox Warning: Warning: [1] case managed requests and [2] water off jobs  in proximity of this address.", output);
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Paint on the wall", output);
            // An address is loaded: the request opens as from the job list, without the address's warnings.
            output = session.Script("call LoadRequestFromCaseManagedList 300\nshow");
            Assert.DoesNotContain("MessageBox", output);
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Sewage in the garden", output);
            // History loads the old request 303 into the same console.
            output = session.Script("call LoadRequestFromHistory 303\nshow");
            Assert.Contains("SRCommentsOnDetailsTab (HTMLComments) = Old blockage", output);
        }

        [Fact]
        public void OtherCallersAreAddedEditedAndDeleted()
        {
            var session = Session();
            // Another caller can be added once a request is loaded. The new call is number 305,
            // and the leading newline and indent pin it to the start of its grid row, with Lee
            // Lodger as contact.
            string output = session.Script(Open + "call LoadRequestFromJobList 300\ncall AddCustomerCall\n" +
                "set ebContactLastName Lodger\ncall SaveCustomerCall\nshow");
            Assert.Contains("Window opened: \"Assign New Customer Call\"", output);
            // [^|]+ stands for the call time, which depends on when the test runs.
            Assert.Matches("\n      305 \\| 1 \\| [^|]+ \\| Lee \\| Lodger \\|", output);
            // Editing call 301 opens the edit window, and saving replaces its contact with Nora
            // Nolink.
            output = session.Script("call EditCustomerCall 301\nset ebContactLastName Nolink\ncall SaveCustomerCall\nshow");
            Assert.Contains("Window opened: \"Edit Customer Call\"", output);
            Assert.Contains("| Nora | Nolink |", output);
            // The grid value is set to -301 as written; after the delete, Nolink's row is gone
            // while Lodger's added call remains.
            output = session.Script("set gdOtherCalls -301\ncall DeleteCustomerCall @gdOtherCalls\nshow");
            Assert.DoesNotContain("Nolink", output);
            Assert.Contains("| Lee | Lodger |", output);
        }

        [Fact]
        public void AnotherCallerNeedsASavedRequest()
        {
            // No request is loaded, so adding a caller is refused; the expected text uses a
            // typographic apostrophe, which must match exactly.
            string output = Session().Script(Open + "call AddCustomerCall");
            Assert.Contains("MessageBox OK: Save the primary caller’s information before you add another caller.", output);
        }

        [Fact]
        public void HistoryTabAndInfoViewerShowTheRequest()
        {
            // Swapping the history page into its tab fills gdHistory with columns SERVNO,
            // RequestDescription and IsResolved, listing old request 303 as resolved; the info
            // viewer opens on the loaded request 300.
            string output = Session().Script(Open + "call LoadRequestFromJobList 300\ncall Rule_swpHistorySearchResults @TabPane2 tpHistorySearch\ncall OpenSRInfoViewer\nshow");
            Assert.Contains("Swapped /CRM/CallCentreApplet/HistorySearchPage.ascx into tpHistorySearch", output);
            Assert.Contains("gdHistory (Grid) = [SERVNO | RequestDescription | IsResolved]", output);
            Assert.Contains("303 | Sewer blockage | True", output);
            Assert.Contains("Info viewer opened: ServiceRequest 300", output);
        }

        [Fact]
        public void SaveStopsAtTheCallCentreLicence()
        {
            // With an address loaded, OnSave prints the licence error and stops, so the duplicate
            // check later in the save is never reached.
            string output = Session().Script(Open + "set AddrGrid 300\ncall DoubleClickOnAddress @AddrGrid\ncall OnSave");
            Assert.Contains("MessageBox Error: You are not licensed for the Call Centre.", output);
            Assert.DoesNotContain("Duplicate Requests", output);
        }
    }
}
