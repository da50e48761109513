using System;

using Welririx.Core;
using Welririx.Search;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.CRM.CallCentre
{
    /// <summary>
    /// Summary description for CallCentreDetailPageSearchApplet.
    /// </summary>
    public class CallCentreDetailPageSearchApplet : SearchApplet
    {
        #region Public Class Methods
        /// <summary>
        /// Overrides the PageUrl property.
        /// </summary>
        protected override string PageUrl
        {
            get { return PagePath + "/Admin/CallCentreDetailPageSearch.ascx"; }
        }
        
        /// <summary>
        /// This is where previous state settings are retrieved
        /// as set in the SaveStateSettings(bool) method.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();
			
			return res;
        }

        /// <summary>
        /// This is called before leaving the current page to save state.
        /// You must override this function.
        /// If base class function is not called before returning, the state is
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
            // you clear out named values as opposed to numbered fields
            base.CleanUpStateSettings();

            // use the ClearStateValue(state) method, state must match what 
            // you saved in Save

        }
        #endregion

        #region Override ancestors
        /// <summary>
        /// This opens a modal window containing the applet, 
        /// this method is required by the UIFramework.Applet base
        /// class.
        /// </summary>
        /// <returns>Result of modal window.</returns>
        public override Result InitView()
        {
            return InitView(true, true, PageUrl);
        }

        /// <summary>
        /// Search is invoked with % or empty string, the where clause is empty.
        /// </summary>
        /// <param name="wheres">Parameter(s) for search query</param>
        /// <param name="substitute">Whether to use %if Empty or not</param>
        /// <returns>Result of query</returns>
        protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
        {
            return base.PerformSearch(wheres, substitute);
        }

        /// <summary>
        /// Inserts into state the selected identity value.
        /// </summary>
        /// <returns>Result of Load.</returns>
        public override Result SelectRecord()
        {
            Result res = Welririx.Core.Result.Success;

            if(this.ParentDelegate != null && this.ParentDelegate.Moniker.Contains("CreateDetailPageWizard"))
            {
                GridState gstate = GetControlValue(SearchApplet.SystemSearchGridName) as GridState;
                string gridName;

                // Since when the systemsearch{} object is executed in the page it is in
                //  the non-default style, the grid control name is in the old style
                if(gstate == null)
                {
                    gridName = this.GetGridName();
                    if(gridName == null)
                    {
                        System.Collections.IDictionaryEnumerator idEnum = this.VContext.ControlValues.GetEnumerator();
                        while(idEnum.MoveNext())
                        {
                            if(idEnum.Key.ToString().IndexOf(SearchApplet.EditBoxGridName) != -1)
                            {
                                gridName = idEnum.Value.ToString();
                                break;
                            }
                        }
                    }

                    if(gridName != null)
                    {
                        gstate = GetControlValue(gridName) as GridState;
                    }
                }

                object[] data = { "", "", 1 };

                if( gstate != null && gstate.SelectedRows.Count > 0)
                {
                    string display = gstate.SelectedRows[0].Cells[1].Value.ToString();

                    if(display.Length > 0)
                    {
                        data[0] = display.Substring(0, display.LastIndexOf("."));
                        data[1] = display.Substring(display.LastIndexOf(".") + 1);
                    }
                    data[2] = gstate.SelectedKey;

                    res += CloseModalView(data);
                }                
            }
            else
            {
                res = base.SelectRecord();
            }

            return res;
        }
        #endregion
    }
}
