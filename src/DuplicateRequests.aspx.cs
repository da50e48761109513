using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.CRM.CallCentre
{
  /// <summary>
  /// Summary description for DuplicateRequests.
  /// </summary>
  public class DuplicateRequests : Welririx.UI.Web.Controls.Page
  {	
    protected Welririx.UI.Web.Controls.Button btnDupReqPrev;
    protected Welririx.UI.Web.Controls.RadioButton rbCreateReq;
    protected System.Web.UI.WebControls.Label Label1;
    protected Welririx.UI.Web.Controls.RadioButton rbAddCall;
    protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
    protected Welririx.UI.Web.Controls.GridColumn gridColumn2;
    protected Welririx.UI.Web.Controls.GridColumn gridColumn3;
    protected Welririx.UI.Web.Controls.GridColumn gridColumn4;
    protected Welririx.UI.Web.Controls.GridColumn gridColumn5;
    protected Welririx.UI.Web.Controls.Button button1;
    protected Welririx.UI.Web.Controls.GridColumn DupReqAddr;
    protected Welririx.UI.Web.Controls.Grid gdDuplication;
    protected Welririx.UI.Web.Controls.NavigationBar nbDupReq;
    protected Welririx.UI.Web.Controls.MapDrawer idDupRequests;
    protected Welririx.UI.Web.Controls.Button button2;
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
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    
      this.HeaderTitle = "Duplicate Request";

      this.Load += new System.EventHandler(this.Page_Load);
    }
  }
}
