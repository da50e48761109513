using System;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CRM.CallCentre
{
    /// <summary>
    /// CallCentreFormulaPopupApplet shows the formulas associated with an
    /// event in a popup grid and lets them be added, edited or deleted.
    /// </summary>
    public class CallCentreFormulaPopupApplet : ChildVisualApplet
    {
		public const string STATE_VARIABLE_SELECTED_FORMULA_KEY_STATE_ID = "SelectedFormulaKeyStateID";
		public const string STATE_VARIABLE_SELECTED_FORMULA_NAME_STATE_ID = "SelectedFormulaNameStateID";
        
        
        /// <summary>
        /// Creates a new instance of the CallCentreFormulaPopupApplet class.
        /// </summary>
        public CallCentreFormulaPopupApplet()
            : base()
        {
        }

        /// <summary>
        /// This is typically the page that is loaded within the module inside
        /// the container's module list.
        /// 
        ///  Overrides the Applet.PageUrl property.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/Admin/CallCentreFormulaPopup.aspx";
            }
        }

        /// <summary>
        /// This is where previous state settings are retrieved
        /// as set in the SaveStateSettings(bool) method.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        protected override Result RetrieveStateSettings()
        {
            // The StateManager object is already filled. 
            // Use the GetStateValue and ClearStateValue(s) methods.

            Result res = base.RetrieveStateSettings();

            return res;
        }

        /// <summary>
        /// This is called before leaving the current page to save state.
        /// You must override this function.
        /// If base class function is not called before retuning, the state is
        /// not actually set until the last value is saved.
        /// </summary>
        /// <param name="final">If true, then there are no more calls and state
        /// should be set.</param>
        protected override void SaveStateSettings(bool final)
        {
            // Use the SaveStateValue(state, value) method. 
            // state object must be serializable
            // Don't forget to call this at the end to actually set the state
            base.SaveStateSettings(final);
        }

        /// <summary>
        /// This is called to clean up the state settings in your
        /// applet. You want to clean up any variables, child applets, and
        /// state variables that were created that you no longer need.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Make sure you call the base's ClearStateValue (which will let
            //  you clear out named values as opposed to numbered fields
            // *** DO NOT CALL ClearStateValue() and CleanUpStateSettings(),
            // it will remove all control values
            base.CleanUpStateSettings();

            // use the ClearStateValue(state) method, state must match what 
            // you saved in Save
            ClearStateValue("owner");
            ClearStateValue("event");
            ClearStateValue("selIdent");
            ClearStateValue("AddAccess");
            ClearStateValue("UpdAccess");
            ClearStateValue("DelAccess");
			ClearStateValue(STATE_VARIABLE_SELECTED_FORMULA_KEY_STATE_ID);
			ClearStateValue(STATE_VARIABLE_SELECTED_FORMULA_NAME_STATE_ID);
        }

        /// <summary>
        /// This is where controls should be initialized with default values.
        /// </summary>
        /// <returns>Result of operation.</returns>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;

            res = base.SetDefaultValues();
            return res;
        }



        /// <summary>
        /// Optional method to initialize view, or can be base on Moniker 
        /// invokation.
        /// </summary>
        /// <param name="bUseTitle">Whether to use a title in the popup 
        /// window.</param>
        public Result InitView(bool bUseTitle, string owner, string evtName, int selectedIdent, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess, string SelectedEventKeyStateID, string SelectedEventNameStateID)
        {
            Result res = Result.Success;

            try
            {
                // Create a modal window that contains our
                // applet.
                if (bUseTitle)
                {
                    res = OpenModalWindow(PageUrl, 600, 286, sPopupTitle);
                }
                else
                {
                    res = OpenModalWindow(PageUrl, 600, 286, "");
                }
                SaveStateValue("owner", owner);
                SaveStateValue("event", evtName);
                SaveStateValue("selIdent", selectedIdent);
                SaveStateValue("AddAccess", nAddAccess);
                SaveStateValue("UpdAccess", nUpdAccess);
                SaveStateValue("DelAccess", nDelAccess);
				SaveStateValue(STATE_VARIABLE_SELECTED_FORMULA_KEY_STATE_ID, SelectedEventKeyStateID);
				SaveStateValue(STATE_VARIABLE_SELECTED_FORMULA_NAME_STATE_ID, SelectedEventNameStateID);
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

        protected override Result InitialLoad()
        {
            Result result;
            // first time loading, get the IDENT that we are interested in
            result = Result.Success;


            string strOwner;
            string strEventName;
            int nID;

            int nAddAccess;
            int nUpdAccess;
            int nDelAccess;

            strOwner = (string)GetStateValue("owner");
            strEventName = (string)GetStateValue("event");
            nID = (int)GetStateValue("selIdent");

            nAddAccess = (int)GetStateValue("AddAccess");
            nUpdAccess = (int)GetStateValue("UpdAccess");
            nDelAccess = (int)GetStateValue("DelAccess");
            // get a handle on our container
            DefaultValueFormulaPopup vw = Page as DefaultValueFormulaPopup;
            Welririx.Core.IWelririxEvent comp;

            // create our data to fill the grid with - we need a listname
            // and intval
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("dispName");
            dataSource.Columns.Add("intName");


            // load the appropriate component (WelririxEvent)

            comp = (Welririx.Core.IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
            comp.ProductFamilyName = Moniker.GetFamilyName(strOwner);
            comp.BusinessObjectName = Moniker.GetCompName(strOwner);
            comp.Name = strEventName;
            result = comp.Load();

            // loop through the list to get the table names and intvals


            int i;

            // if it failed, then let the user view the empty list
            if (result.IsSuccess)
            {
                result = comp.AssociatedEvents.Load();
                for (i = 0; i < comp.AssociatedEvents.Count; i++)
                {

                    Welririx.Core.IEventHandler e;

                    e = (IEventHandler)comp.AssociatedEvents[i];
                    DataRow row = dataSource.NewRow();

                    row["intName"] = e.HandlerKey;
                    row["dispName"] = e.HandlerDisplayName;

                    dataSource.Rows.Add(row);


                }
                // set all the grid attributes as necessary
                vw.SelectionGrid.AddData(dataSource);
                vw.SelectionGrid.KeyColumn = "intName";
                vw.SelectionGrid.AddAccessID = nAddAccess;
                vw.SelectionGrid.EditAccessID = nUpdAccess;
                vw.SelectionGrid.DeleteAccessID = nDelAccess;
            }

            return result;
        }

        public Result OnEditCalculation(string methodName) // returns Result object for ascx event
        {
            string strOwner;
            string strEventName;

            strOwner = (string)GetStateValue("owner");
            strEventName = (string)GetStateValue("event");

            GridState gs = (GridState)GetControlValue("CalcGrid");

            // redirect to codeevent applet with no moniker and no key
            // refresh grid on close

            CallChildApplet("Welririx.EventMaintenance.CodeEventApplet", new EventDelegate(RefreshGrid), new object[] { strOwner, strEventName, "component", "", methodName });
            return Result.Success;

        }

        public Result OnNewCalculation() // returns Result object for ascx event
        {
            string strOwner;
            string strEventName;

            strOwner = (string)GetStateValue("owner");
            strEventName = (string)GetStateValue("event");

            // redirect to codeevent applet with no moniker and no key
            // refresh grid on close

            CallChildApplet("Welririx.EventMaintenance.CodeEventApplet", new EventDelegate(RefreshGrid), new object[] { strOwner, strEventName, "component" });
            return Result.Success;

        }

        public Result OnNavSelect()
        {
            GridState gs = (GridState)GetControlValue("CalcGrid");
			string selectedFormulaKeyStateID = (string)GetStateValue(STATE_VARIABLE_SELECTED_FORMULA_KEY_STATE_ID) ;
			string selectedFormulaNameStateID = (string)GetStateValue(STATE_VARIABLE_SELECTED_FORMULA_NAME_STATE_ID) ;

			return CloseModalView(new object[] { gs, selectedFormulaKeyStateID, selectedFormulaNameStateID });
        }

        public Result OnDeleteCalculation() // returns Result object for ascx event
        {
            string strOwner;
            string strEventName;

            strOwner = (string)GetStateValue("owner");
            strEventName = (string)GetStateValue("event");

            // which event was selected?
            GridState gs = (GridState)GetControlValue("CalcGrid");

            int selectedKey = int.Parse(gs.DeletedKeys[0].ToString());

            // load the event
            // delete it
            Welririx.Core.IEventHandler calc = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", null, CurrentUser);
            calc.HandlerKey = selectedKey;

            Result res = calc.Load();
            if (res.IsSuccess)
            {
                res += calc.BeginTransaction();
                
                res += calc.Delete();
                if (res.IsSuccess)
                {
                    res += calc.CommitTransaction();
                }
                else
                {
                    calc.RollBackTransaction();
                }
            }

            return res;

        }

        // code to update the grid ...
        public Result RefreshGrid(params object[] parms)
        {
            Result result = Result.Success;

            string strOwner;
            string strEventName;
            int nID;

            strOwner = (string)GetStateValue("owner");
            strEventName = (string)GetStateValue("event");
            nID = (int)GetStateValue("selIdent");

            // get a handle on our grid
            GridState gs = (GridState)GetControlValue("CalcGrid");

            // create our data to fill the grid with - we need a listname
            // and intval
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("dispName");
            dataSource.Columns.Add("intName");

            // load the appropriate component (WelririxEvent)
            Welririx.Core.IWelririxEvent comp ;
            comp = (Welririx.Core.IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
            comp.ProductFamilyName = Moniker.GetFamilyName(strOwner);
            comp.BusinessObjectName = Moniker.GetCompName(strOwner);
            comp.Name = strEventName;
            result = comp.Load();

            // loop through the list to get the table names and intvals
            int i;

            // if it failed, then let the user view the empty list
            if (result.IsSuccess)
            {
                comp.AssociatedEvents.Load();
                for (i = 0; i < comp.AssociatedEvents.Count; i++)
                {

                    Welririx.Core.IEventHandler e;

                    e = (IEventHandler)comp.AssociatedEvents[i];
                    DataRow row = dataSource.NewRow();

                    row["intName"] = e.HandlerKey;
                    row["dispName"] = e.HandlerDisplayName;

                    dataSource.Rows.Add(row);
                }
            }

            // set all the grid attributes as necessary
            gs.AddData(dataSource, false);

            return result;

        }
    }
}
