using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

// Extra using
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.CRM;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CRM.CallCentre
{
  /// <summary>
  ///		Summary description for ProblemDetailsPage.
  /// </summary>
  public class ProblemDetailsPage : System.Web.UI.UserControl
  {
    protected Welririx.UI.Web.Controls.Tree theProblemTree;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem1;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem2;
    protected Welririx.UI.Web.Controls.GroupArea gaProblemCode;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem3;
    protected Welririx.UI.Web.Controls.EditBox EditBox2;
    protected Welririx.UI.Web.Controls.EditBox EditBox4;
    protected Welririx.UI.Web.Controls.Button testbutton;
    protected Welririx.UI.Web.Controls.TabPane tpComments; 
    protected Welririx.UI.Web.Controls.TabPage tabCustomerComments;
    protected Welririx.UI.Web.Controls.TabPage tabServiceRequestComments;
    protected Welririx.UI.Web.Controls.TabPane tpProblemDetailsPanel;
    protected Welririx.UI.Web.Controls.TabPage tabProblemDetailsPanel;
    protected Welririx.UI.Web.Controls.NavigationBar navBar;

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
