using System;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.CRM;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Content.Editor;

namespace Welririx.CRM.CallCentre
{
    /// <summary>
    /// Summary description for CallCentreDetailPagePopup applet.
    /// </summary>
    [ClassVersion("8.4.0.1510")]
    public class CallCentreDetailPagePopupApplet : ChildVisualApplet
    {

        #region Constants

        private const string STATE_VARIABLE_DETAIL_PAGE_KEY       = "_DetailPageKey";
        private const string BOUND_VARIABLE_DETAIL_PAGE           = "CallCentreDetailPage";
        private const string DETAIL_PAGE_PATH                     = "CRM/CallCentre/DetailPages/";
        // Control name in the applet.
        private const string CONTROL_ACTION_TYPE = "rbaDetail";

        #endregion

        #region Protected Properties
        protected override string PageUrl
        {
            get 
            {
                //use PagePath instead of hardcode for easier start up.
                return PagePath + "/Admin/CallCentreDetailPagePopup.aspx";
            }
        }
        #endregion

        #region Applet Overrides methods

        // We need to use setDefault to Add the "DetailPage" component to this Applet, we need "bind" the components.
        // Which mean this applet has its own DetailPage object, so the popup applet after call Init view will know what kind of 
        // detai page he is looking for.
        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();
            CompList.Add("Welririx.CRM.DetailPage", BOUND_VARIABLE_DETAIL_PAGE);
            return res;
        }

        /// <summary>
        /// Sets any query parameters that need to be passed from the
        /// saved state variables.
        /// </summary>
        protected override Result RetrieveStateSettings()
        {
            Result result = Result.Success;

            try
            {
                result = base.RetrieveStateSettings();
                WelririxErrorHandler.CheckResult(result);

                m_DetailPageKey = (int)GetStateValue( STATE_VARIABLE_DETAIL_PAGE_KEY );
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

        /// <summary>
        /// Saves any parameters that can be overridden by users to state variables.
        /// This is triggered when the Applet is about to be closed.  Any dependencies
        /// should be store in here if implemented.
        /// </summary>
        /// <param name="final">
        /// This will be passed as boolean true when this is the last time
        /// to save variables because the applet shell is about to close.
        /// </param>
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            this.SaveStateValue( STATE_VARIABLE_DETAIL_PAGE_KEY , m_DetailPageKey );
        }

        /// <summary>
        /// clear all applet-level state settings variable 
        /// </summary>
        protected override void CleanUpStateSettings() 
        {
            base.CleanUpStateSettings();
            this.ClearStateValue( STATE_VARIABLE_DETAIL_PAGE_KEY );
        }


        #endregion
         
        #region Applet Events

        public Result InitView(int detailKey)
        {
            Result res = Result.Success;

            try
            {
                //get the key value before clearing the state variables
                m_DetailPageKey = detailKey;

                IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
                if ( detailPage != null )
                {
                    if ( m_DetailPageKey > 1 )
                    {
                        detailPage.DetailPageKey = m_DetailPageKey;
                        // load the detail page first 
                        res = detailPage.Load();
                    }
                    else
                    {
                        res = detailPage.Clear();
                    }
                }

                res = OpenModalWindow(PageUrl, 320, 236, ServerApplication.Strings.LoadLocalString(
                    "PageTitle_CallCentreDetailPage", this));
                WelririxErrorHandler.CheckResult(res);
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (System.Exception ex)
            {
                return new Result(0, ResultSeverity.Error, ex.Message, ex);
            }

            return res;
        }


        /// <summary>
        /// Does the applet's page initial load.  Display error message
        /// if exception occurs.
        /// </summary>
        /// <returns> Result </returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            try
            {
                IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
                if ( detailPage != null )
                {
                    if ( m_DetailPageKey > 1 )
                    {
                        // "Edit an existing page" radio button.
                        SetControlValueEx( CONTROL_ACTION_TYPE, "2" );

                        // The following step is added to clear the bussiness class so no values other than the selected are loaded during Load()
                        result = detailPage.Clear();
                        WelririxErrorHandler.CheckResult(result);

                        detailPage.DetailPageKey = m_DetailPageKey;
                        result = detailPage.LoadByKey();
                        WelririxErrorHandler.CheckResult(result);
                     }
                    else
                    {
                        // check radio button
                        SetControlValueEx( CONTROL_ACTION_TYPE, "1" ); //"Create a new page" radio button.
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

        /// <summary>
        /// Removes the Page Extension from the Agency Section of security
        /// </summary>
        /// <param name="PageClass">String - the class to delete</param>
        private Result RemoveAgencyPageExtension(string PageClass)
        {
            Result res = Result.Success;

            string classDesc;
            string className = PageClass;
            classDesc = className.Substring( 0, className.LastIndexOf( "." ) );
            className = className.Substring( className.LastIndexOf( "." ) + 1 );

            // this will handle deleting and checking existance for us
            res = Welririx.UI.Web.AgencyCompLinkManager.DeleteAgencyClassAndFiles( classDesc, className );

            return res;
        }

        /// <summary>
        /// Checks if the Page is being used by the Service Request Type
        /// </summary>
        /// <param name="pageKey">the pageKey to check</param>
        /// <returns>true if used, false if not</returns>
        private bool IsPageInUse(int pageKey)
        {
            bool bUsed = false;
            Result res = Result.Success;

            IDetailPageCollection detailPageCollection =
                    (IDetailPageCollection)NewComponent(
                    "Welririx.CRM.DetailPageCollection",
                    CurrentUser);

            // the pages of the request type links to this page
            DBOperativeCollection oWheres = new DBOperativeCollection();
            oWheres.Add(new IDOperativeByCommonID("CRM", "RequestTypeDetailPage.DetailPageKey", ComparisonOperator.Equals, pageKey));
            res = detailPageCollection.Load(oWheres);
            // means one page uses the pageClass
            if (res.IsSuccess && !res.IsNoDataFound)
            {
                bUsed = true;
            }

            return bUsed;
        }
          
        public Result OnNext()
        {
            // Calls the creation wizard or the editor applets depending on the value from the Radio buttons
            Result result = Result.Success;
            try
            {
                int nSelect = int.Parse((string)GetControlValueEx(CONTROL_ACTION_TYPE));

                switch (nSelect) 
                {
                    // Create a new Detail Page.
                    case 1: 
                    result = CallChildApplet(
                        "Welririx.Core.AgencyUtils.CreateDetailPageWizard",
                        new EventDelegate(this.DetailCreatePageClosed),
                        new object[] {
                                              "Define a Detail Page", "Welririx.CRM.ServiceRequest", "Welririx.CRM.ServiceRequestTypeDetailPage", DETAIL_PAGE_PATH});

                        WelririxErrorHandler.CheckResult(result);
                        break;

                    // Edit the Detail Page.
                    case 2: 
                        IDetailPage detailPage = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
                        if (detailPage != null && detailPage.DetailPageKey > 1) 
                        {
                            result = CallChildApplet(
                                    "Welririx.Content.Editor.PageEditorApplet",
                                    new EventDelegate(this.DetailEditPageClosed),
                                    new object[] {
                                                    false,
                                                detailPage.ClassName, 
                                                "Edit a Detail Page",
                                                detailPage.ClassDescription});

                            WelririxErrorHandler.CheckResult(result);
                        }
                        else 
                        {
                            //If user haven't selected a page from the search applet and click on edit button.
                            throw new WelririxException(new Result(0, ResultSeverity.Error,
                                    ServerApplication.Strings.LoadLocalString("Exclamation_ErrorBoundDetailPage", this)));
                        }
                        break;

                            //Select an existing Detail Page. (called if choose existing)
                    case 3: 
                        result = CallChildApplet(
                                "Welririx.CRM.CallCentre.CallCentreDetailPageSearchApplet",
                                new EventDelegate(this.SelectDetailPageClosed),
                            null);
                        break;

                    // Delete the selected Detail Page.
                    case 4: 
                        IDetailPage pageToDelete = (IDetailPage)CompList.GetByID(BOUND_VARIABLE_DETAIL_PAGE);
                        if (pageToDelete != null && pageToDelete.DetailPageKey > 1 && pageToDelete.ClassName.Length > 0) 
                        {
                            object[] rets = { "", 1, "" };

                            if (!IsPageInUse(pageToDelete.DetailPageKey))
                            {
                                rets[1] = 4;
                                rets[2] = pageToDelete.ClassName;
                            }
                            else
                            {
                                rets[0] = pageToDelete.ClassName;
                            }

                            CloseModalView(rets);
                        }
                        break;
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

        // Called when the page editor is closed; nothing needs to be done here.
        public Result DetailEditPageClosed(params object[] val)
        {
            Result result = Result.Success;
            return result;
        }


        // When the Select Button is selectded in the Detail Page Applet, We chose an existing Page from the same applet.
        public Result SelectDetailPageClosed(params object[] obj)
        {
            Result result = Result.Success;
            try
            {
                object[] rets = { "", 3 };

                if (obj.Length > 0)
                {
                    GridState gState = (GridState)obj[0];
                    rets[0] = (string)gState.SelectedRows[0].Cells[1].Value;
                    CloseModalView(rets);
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

        public Result DetailCreatePageClosed(params object[] val)
        {
            Result result = Result.Success;
            try
            {
                object[] rets = { "", 1 };

                if (val.Length > 0 && val[0].ToString().Length > 0 && val[1].ToString().Length > 0)
                {
                    rets[0] = val[0].ToString() + "." + val[1].ToString();
                    CloseModalView(rets);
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

        #endregion

        #region Private methods and members

        private int m_DetailPageKey = 1;

        /// <summary>
        /// Gets data from the specified control with its value if it exists,
        /// otherwise throws WelririxException.
        /// </summary>
        private object GetControlValueEx(string ControlName)
        {

            string ControlDecoratedName = GetDecoratedName(ControlName);
            if (ControlDecoratedName == null)
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error,
                                ServerApplication.Strings.LoadLocalString(
                                    "Exclamation_GetControlErrorDecoratedName",
                                    this, new string [] {ControlName})));
            }

            object controlObj = GetControlValue(ControlDecoratedName);

            if (controlObj != null)
            {
                return controlObj;
            }
            else
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error,
                                ServerApplication.Strings.LoadLocalString(
                                    "Exclamation_GetControlValueError", this,
                                    new string[]{ControlName})));
            }
        }

        private void SetControlValueEx(string ControlName, object Value)
        {
            Result result;

            string ControlDecoratedName = GetDecoratedName(ControlName);
            if (ControlDecoratedName == null)
            {
                throw new WelririxException(new Result(0, ResultSeverity.Error,
                    ServerApplication.Strings.LoadLocalString(
                    "Exclamation_SetControlEX", this,
                    new string[] { ControlName })));
            }
            else
            {
                result = SetControlValue(ControlDecoratedName, Value);
                    
                if (! result.IsSuccess )
                {
                    throw new WelririxException(result);
                }
            }
        }
        #endregion

    }
}
