/*
 * Code-behind for the call centre page. It only declares the server controls (navigation bar, edit
 * boxes, tab pages and buttons) and wires an empty Page_Load handler, so it adds no logic of its
 * own.
 */
namespace Welririx.CRM.CallCentre
{
    using Welririx.UI.Web.Controls;

    public class CallCentre : Page
    {
        /// <summary>
        /// These protected fields have no initializer. ASP.NET fills each one from the markup
        /// control with the same ID, and any field without a match stays null.
        /// </summary>
        protected NavigationBar navBar;
        protected EditBox ebServiceRequestNumber;
        protected EditBox ebPriority;
        protected EditBox ebRequestType;
        protected EditBox ebTakenBy;
        protected EditBox ebIncidentDateTime;
        protected EditBox ebDueDateTime;
        protected HTMLComments Comments;
        protected GroupBox GroupBox2;
        protected GroupBox GroupBox3;


        protected Button Button1;
        protected Button button2;
        protected TabPage tpHome;
        protected TabPage tpMap;
        protected TabPage tpKB;
        protected TabPage tpWaterOff;
        protected TabPage tpScript;
        protected TabPage tpCaseManagement;
        protected TabPage tpInstallInfo;
        protected GroupArea GroupArea1;
        protected UserControlContainer uccRightPanel;
        protected Button button4;
        protected TabPane TabPane2;
        protected TabPage tpJobsList;
        protected TabPage tpAddrSearchResults;
        protected TabPane tbCallCentre;
        protected Button Button3;
        protected Button Button11;
        protected Button Button13;
        protected Button Button14;
        protected Button Button12;
        protected Button Button10;
        protected Button Button9;
        protected TabPage WorkOrders;
        

        /// <summary>
        /// Does nothing on any request; it exists only as the Load target registered in
        /// InitializeComponent.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit, so the Load handler is attached during
            // initialisation, ahead of the Load event.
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
