using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	///		Summary description for LocationCallerPage.
	/// </summary>
	public class LocationCallerPage : System.Web.UI.UserControl
	{
    protected Welririx.UI.Web.Controls.GroupBox gbCustomerComments;
    protected Welririx.UI.Web.Controls.GroupBox gbCustomer;
    protected Welririx.UI.Web.Controls.CheckBox cbPopulateFromAddress;
    protected Welririx.UI.Web.Controls.CheckBox cbContactRequested;
    protected Welririx.UI.Web.Controls.TabPane tpContacts; 
    protected Welririx.UI.Web.Controls.TabPage tpPrimaryCaller;
    protected Welririx.UI.Web.Controls.TabPage tpOtherCallers;
    protected Welririx.UI.Web.Controls.Button Button1;
    protected Welririx.UI.Web.Controls.Button Button2;
    protected Welririx.UI.Web.Controls.Button btnFromAddress;
    protected Welririx.UI.Web.Controls.Button btnFromContact;
    protected Welririx.UI.Web.Controls.Grid gdHistory;
    protected Welririx.UI.Web.Controls.UserControlContainer uccLocation;

    private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
