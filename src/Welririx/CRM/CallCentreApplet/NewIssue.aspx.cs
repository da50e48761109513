/*
 * Page class for the New Issue window opened by NewIssueApplet, declaring its form, navigation
 * bar, button and the three option labels.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.CRM.CallCentreApplet
{
	/// <summary>
	/// Summary description for NewIssue.
	/// </summary>
	public class NewIssue : Welririx.UI.Web.Controls.Page
	{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected Welririx.UI.Web.Controls.NavigationBar navBar;
    protected Welririx.UI.Web.Controls.Button Button1;
    /// <summary>
    /// Each TextTemplate bullet is declared just before the option label it goes with.
    /// </summary>
    protected TextTemplate bulletImage1;
    protected Welririx.UI.Web.Controls.Label blankServiceRequestLabel;
    protected TextTemplate bulletImage2;
    protected Welririx.UI.Web.Controls.Label blankServiceRequestPreviousCallerLabel;
    protected TextTemplate bulletImage3;
    protected Welririx.UI.Web.Controls.Label blankServiceRequestPreviousCallerAndLocationLabel;
    protected TextTemplate bulletImage4;
    protected Welririx.UI.Web.Controls.Label Label1;

    protected void Page_Load(object sender, System.EventArgs e)
    {
    }
	}
}
