/*
 * Shows a modal address picker. InitView stores the caller's DataTable in applet state and opens
 * the popup page. InitialLoad on that page fills the AddressList grid from the stored table.
 * SelectRecord closes the popup and returns the chosen row's key as an integer. InitView must run
 * first, because InitialLoad reads the table only from state.
 */
namespace Welririx.CRM.CallCentre
{
    using System;
    using System.Data;
    using Welririx;
    using Welririx.UI.Web;
    using Welririx.Core;
    using Welririx.CRM;
    using Welririx.UI.Web.Controls;

    public class AddressPopupApplet : ChildVisualApplet
    {
        private const string STATE_VARIABLE_GRID_DATA = "GRID_DATA";
        private const string CONTROL_ADDRESS_GRID = "AddressList";

        protected override string PageUrl
        {
            get { return base.PagePath + @"/AddressPopup.aspx"; }
        }

        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;

            res = base.SetDefaultValues();

            return res;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Drops the stored table so that a later popup does not show stale rows.
            ClearStateValue(STATE_VARIABLE_GRID_DATA);
        }

        public Result InitView(DataTable data)
        {
            Result res = Result.Success;
            SaveStateValue(STATE_VARIABLE_GRID_DATA, data);
            // Opens the same page that PageUrl returns, at 600 by 336.
            res = OpenModalWindow(base.PagePath + @"/AddressPopup.aspx", 600, 336, "Select Address");
            return res;
        }


        protected override Result InitialLoad()
        {
            Result res = Result.Success;
            res = base.InitialLoad();

            DataTable dtScriptResult = (DataTable)GetStateValue(STATE_VARIABLE_GRID_DATA);

            Grid gridAddressList = (Grid)FindControl(CONTROL_ADDRESS_GRID);

            gridAddressList.State.AddData(dtScriptResult);
            res = gridAddressList.State.Refresh(true);

            return res;
        }

        public Result SelectRecord()
        {
            Result res = Result.Success;

            GridState gridState = (GridState)GetControlValue(CONTROL_ADDRESS_GRID);

            if (gridState != null)
            {
                // With no row selected the user is prompted, res stays Success and the popup
                // remains open.
                if ((object) gridState.SelectedKey != null && gridState.SelectedKey != null)
                {
                    string key = (string) gridState.SelectedKey;
                    // The key arrives as a string, and Convert.ToInt32 throws FormatException
                    // unless it is numeric text.
                    res = CloseModalView(Convert.ToInt32(key));
                }
                else
                {
                    OpenMessageBox("Select a row from the grid.");
                }
            }
            
            return res;
            
        }
    }
}
