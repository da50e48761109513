namespace Welririx.CRM.CallCentre
{
    using System;
    using Welririx.UI.Web.Controls;
    using hc = Welririx.CRM.CallCentre;
    using Welririx.Core;

    public class MapPage2 : System.Web.UI.UserControl
    {
        protected EditBox ebName;
        protected EditBox ebIcon;
        protected EditBox ebUrl;
        protected EditBox ebProblemCode;
        protected CheckBox cbIsInitiallyExpanded;
        protected DropDownItem dropDownItem1;
        protected DropDownBox ddUrlType;
        protected DropDownItem dropDownItem2;
        protected Label lblUrlType;
        protected Button btnCreateAccessID;
        protected EditBox ebAccessControlID;
        protected EditBox EBFilterProblemType;
        protected EditBox EBFilterProblemTypePriority;
        protected EditBox EBFilterProblemTypeCategory;
        protected Label Label1;
        protected EditBox ebRequestTypeDescription;
        protected Tree theProblemTree;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
