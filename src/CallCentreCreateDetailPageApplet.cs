using System;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.CRM;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using System.Web.UI.HtmlControls;
using Welririx.Content.Editor;
namespace Welririx.CRM.CallCentre
{
	/// <summary>
	///		 User can define different kind of pages for different service request types and fire the formula associated
	///		  with the service request to provide different kind of information.
	///	</summary>
	[ClassVersion("8.4.0.1510")]
	public class CallCentreCreateDetailPageApplet : ChildVisualApplet
	{ 
		#region Protected Properties
		protected override string PageUrl
		{
			get 
			{
				//use PagePath instead of hardcode for easier start up.
				return PagePath + "/Admin/CallCentreCreateDetailPage.aspx";
			}
		}
		#endregion
		#region Applet Methods
  
		#region Applet Overrides methods

		// We need to use setDefault to Add the "DetailPage" component to this Applet, we need "bind" the components.
		// Which mean that any specific applet has its own DetailPage object, so the popup applet after call Init view will know what kind of 
		// detai page he is looking for.
		protected override Result SetDefaultValues()
		{
            Result res = base.SetDefaultValues();
            CompList.Add("Welririx.CRM.DetailPage", BOUND_VARIABLE_DETAIL_PAGE);
			return res;
		}
 
		/// <summary>
		/// clear all applet-level state settings variable 
		/// </summary>
		protected override void CleanUpStateSettings() 
		{
			base.CleanUpStateSettings();
            this.ClearStateValue(BOUND_VARIABLE_DETAIL_PAGE_KEY);
            this.ClearStateValue(STATE_VARIABLE_SESSION_POPUP);
            this.ClearStateValue(STATE_VARIABLE_FORMULA_KEY);
            this.ClearStateValue(STATE_VARIABLE_FORMULA_NAME);
            this.ClearStateValue(CONTROL_GRID_PROBLEM_TYPES_VISIBLE);
            this.ClearStateValue(CONTROL_CHECKBOX_DISPLAY_ONLOAD_VISIBLE);
		}
  
		#endregion

		#region Applet Events
        public Result InitView(int detailKey)
        {
            Result res = Result.Success;

            res += InitView( detailKey, true );

            return res;
        }

        public Result InitView(int detailKey, bool problemTypesGridVisible)
        {
            Result res = InitView( detailKey, problemTypesGridVisible, false );
            return res;
        }

        public Result InitView( int detailKey, bool problemTypesGridVisible, bool displayOnLoadCheckBoxVisible )
        {
            Result result = Result.Success;
            try
            {
                IDetailPage detailPage = (IDetailPage)CompList.GetByID( BOUND_VARIABLE_DETAIL_PAGE );

                if ( detailPage != null )
                {
                    if ( detailKey > 1 )
                    {
                        detailPage.DetailPageKey = detailKey;
                        result = detailPage.Load();
                        WelririxErrorHandler.CheckResult( result );
                    }
                    else
                    {
                        result = detailPage.Clear();
                        WelririxErrorHandler.CheckResult( result );
                    }
                }

                // The following block is used to save the Detail State Values
                SaveStateValue( BOUND_VARIABLE_DETAIL_PAGE_KEY , detailKey );
                SaveStateValue( CONTROL_GRID_PROBLEM_TYPES_VISIBLE , problemTypesGridVisible );
                SaveStateValue( CONTROL_CHECKBOX_DISPLAY_ONLOAD_VISIBLE , displayOnLoadCheckBoxVisible );

                // These lines are used to open the Detail Page Applet.
                result = OpenModalWindow( PageUrl , 800 , ( problemTypesGridVisible ? 600 : 480 ) , ServerApplication.Strings.LoadLocalString( "PageTitle_DefineDetailPage" , this ) );
                WelririxErrorHandler.CheckResult( result );
            }
            catch ( WelririxException ex )
            {
                return ex.Res;
            }
            catch ( System.Exception ex )
            {
                return new Result( 0 , ResultSeverity.Error , ex.Message , ex );
            }

            return result;
        }

        /// <summary>
        /// Does the applet's page initial load.  Display error message
        /// if exception occurs.
        /// </summary>
		protected override Result InitialLoad() 
		{
            Result result = Result.Success;

            // The following block is used to Show or hide the problem type Grid and the show On Load check Box
            bool problemTypesGridVisible = (bool)GetStateValue( CONTROL_GRID_PROBLEM_TYPES_VISIBLE );
            Grid gridProblemTypes = (Grid)FindControl( GetDecoratedName( CONTROL_GRID_PROBLEM_TYPES ) );

            gridProblemTypes.Visible = problemTypesGridVisible;
            if ( !problemTypesGridVisible )
            {
                gridProblemTypes.Height = Unit.Pixel( 10 ); //otherwise VerticalSplitter complains
            }

            bool displayOnLoadCheckBoxVisible = (bool)GetStateValue( CONTROL_CHECKBOX_DISPLAY_ONLOAD_VISIBLE );
            Welririx.UI.Web.Controls.CheckBox checkBoxDisplayOnLoad = (Welririx.UI.Web.Controls.CheckBox)FindControl( GetDecoratedName( CONTROL_CHECKBOX_DISPLAY_ONLOAD ) );

            checkBoxDisplayOnLoad.Visible = displayOnLoadCheckBoxVisible;

			return result;
		}
         public Result GetPage()
        {
            Result result = Result.Success;

            try
            {
                object detailPageKey = GetStateValue(BOUND_VARIABLE_DETAIL_PAGE_KEY);

                if (detailPageKey != null)
                {
                    // opens the popup applet
                    result = CallChildApplet(
                        "Welririx.CRM.CallCentre.CallCentreDetailPagePopupApplet",
                        new EventDelegate(BackFromDetailPop),
                        new object[] { detailPageKey });
                    WelririxErrorHandler.CheckResult(result);
                }
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (System.Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return result;

        }
        public Result BackFromDetailPop(params object[] obj)
        {
            Result result = Result.Success;
            try
            {
                if (obj.Length > 1)
                {
                    IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
                    if (detailPage != null)
                    {
                        // checks if the detail page
                        // was deleted
                        if ((int)obj[1] == 4)
                        {
                            detailPage.ClassName = "";
                        }
                        else
                        {
                            detailPage.ClassName = (string)obj[0];
                        }
                    }
                }
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (System.Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return result;
        }
        // Get the Welririx CRM ticket Guard Formula Including name and the moniker
        public Result GetEventHandler()
        {
            Result result = Result.Success;

            try
            {
                SelectEventKey("Welririx.CRM.ServiceRequest", "CallCentreShowDetailPage", "Detail Page Formula", new EventDelegate(this.AddEventHandler));
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (System.Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return result;
        }
         // This is used to save the Guard Formula into this applet file format.
        public Result AddEventHandler(params object[] val)
        {
            Result result = Result.Success;
            try
            {
                IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);

                if (val.Length > 0)
                {
                    SavePopupSelectionToState((GridState)val[0]);

                    // from state, retrieve selected state stored by SavePopupSelectionToState()
                    int key = (int)GetStateValue(STATE_VARIABLE_FORMULA_KEY);
                    if (key != 0)
                        detailPage.EventHandler.HandlerKey = key;

                    string name = (string)GetStateValue(STATE_VARIABLE_FORMULA_NAME);

                    SetControlValue(CONTROL_EDITBOX_FORMULA_NAME, name);
                }
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (System.Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return result;
 
        }
        // Get the Problem Type Event Name - COMPDetail page
        private string GetEventName()
        {
            return "COMPDetailPage";
        }

        /// <summary>
        /// When the Ok button is clicked on the Create Detail Page Applet, this function will be called to to save the page in the database.
        /// </summary>
        /// <returns>Success Indicator</returns>
		public Result SaveDetailPage() 
		{
            Result result = Result.Success;

			try 
			{
				IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
				
				if (detailPage != null) 
				{
                    if (detailPage.DetailPageKey <= 1)
                    {
                        IDetailPageCollection detailPageCollection = 
					        (IDetailPageCollection)NewComponent(
					        "Welririx.CRM.DetailPageCollection",
					        CurrentUser);
				
                        // Get next display order of the detail page record we are adding.
                        result = detailPageCollection.Load();
                        WelririxErrorHandler.CheckResult(result);
                        
                        detailPage.DisplayOrder = detailPageCollection.Count + 1;

                        result = detailPage.Add();
                        WelririxErrorHandler.CheckResult(result);
                    }
                    else
                    {
                        // If the user wipes out the name in the UI, we need to remove the guard formula from the table
                        string s = Converter.CastToString(GetControlValContaining(CONTROL_EDITBOX_FORMULA_NAME));
                        if (string.IsNullOrEmpty(s) && detailPage.EventHandler != null)
                        {
                            // setting the handler to blank
                            result += detailPage.EventHandler.Clear();
                        }
                        result += detailPage.Update();
                        WelririxErrorHandler.CheckResult(result);
                    }
				}
			
				CloseModalView(1);
			}
			catch (WelririxException ex) 
			{
				return ex.Res;
			}
			catch (System.Exception ex)
			{
				return new Result(0, ResultSeverity.Error, ex.Message, ex); 
			}
			return result;
		}


        public Result OnFormulaChange()
        {
            Result res = Result.Success;

            IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
            if (detailPage != null)
            {
                res += ValidateFormula(detailPage.EventHandler, "Welririx.CRM.ServiceRequest", "CallCentreShowDetailPage");
            }
            return res;

        }
        public Result ValidateFormula(IEventHandler eventHandler, string moniker, string name)
        {
            Result res = Result.Success;

            if (eventHandler != null && !string.IsNullOrEmpty(eventHandler.HandlerDisplayName))
            {
                res += eventHandler.LoadByDisplayName(moniker, name);

                if (res.IsSuccess && eventHandler.HandlerKey <= 1)
                {
                        res += this.Page.AddCommand(
                             new CmdSetValidationMsg(GetDecoratedName(CONTROL_EDITBOX_FORMULA_NAME), "InvalidFormula"));
                }
            }

            return res;
        }
 
        public void SelectEventKey(
				string BusinessObjectMoniker, string MethodSignature, string ScreenTitle,
				EventDelegate oDelegate) 
		{
			Result result = Result.Success;
			SaveStateValue(STATE_VARIABLE_SESSION_POPUP,VContext.SourceID);

            CallChildApplet(
                "Welririx.CRM.CallCentre.CallCentreFormulaPopupApplet",
                oDelegate,
				new object[] {
									true,
									BusinessObjectMoniker,
									MethodSignature,
									-1,
									ScreenTitle,
									0,
									0,
                                    0,
                                    STATE_VARIABLE_FORMULA_KEY,
                                    STATE_VARIABLE_FORMULA_NAME});
		}

        public void SavePopupSelectionToState(GridState oGridState)
        {
            string strTemp="";
            if (oGridState != null && oGridState.SelectedKey!=null)
            {
                if (strTemp!=null)
                {
                    // in this example the key is an Int32 value so we cast it first
                    int intKey = int.Parse(oGridState.SelectedKey.ToString());

                    // store value to state variable for retrieval later
                    // you can obtain the value from the selected rows collection
                    // but avoid storing sensitive data in a state variable
                    // as the data can be easily accessible by anyone
                    string strName = oGridState.SelectedRows[0].Cells["dispName"].Value.ToString();

                    SaveStateValue(STATE_VARIABLE_FORMULA_KEY, intKey);
                    SaveStateValue(STATE_VARIABLE_FORMULA_NAME, strName);
                }
                else
                {
                    SaveStateValue(STATE_VARIABLE_FORMULA_KEY, 0);
                    SaveStateValue(STATE_VARIABLE_FORMULA_NAME, "");
                }
            }
        }

		#endregion


		#endregion
        #region Private methods and members
        private const string STATE_VARIABLE_SESSION_POPUP   = "PopupSession";
        private const string STATE_VARIABLE_FORMULA_KEY     = "SelectedFormulaKeyStateID";
        private const string STATE_VARIABLE_FORMULA_NAME    = "SelectedFormulaNameStateID";

        private const string CONTROL_EDITBOX_FORMULA_NAME = "eventNameEditBox"; // the text box holding the display name of the formula

        private const string CONTROL_GRID_PROBLEM_TYPES_VISIBLE = "gdProblemTypesVisible";
        private const string CONTROL_GRID_PROBLEM_TYPES = "gdProblemTypes";
        private const string CONTROL_CHECKBOX_DISPLAY_ONLOAD_VISIBLE = "cbDisplayOnLoadVisible";
        private const string CONTROL_CHECKBOX_DISPLAY_ONLOAD = "cbDisplayOnLoad";
        private const string BOUND_VARIABLE_DETAIL_PAGE = "DetailPage";
        private const string BOUND_VARIABLE_DETAIL_PAGE_KEY = "_" + BOUND_VARIABLE_DETAIL_PAGE + "Key";
        #endregion
    }
}
