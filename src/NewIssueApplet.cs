/*
 * Shows a small New Issue modal window and reports the user's choice back to the parent. Each
 * public handler passes its own BlankIssueType value to BlankIssueSelected, which closes the modal
 * view with that value as the result.
 */
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.CRM;
using Welririx.CRM.CallCentre;

namespace Welririx.CRM.CallCentre
{
  public class NewIssueApplet : Welririx.UI.Web.ChildVisualApplet
  {
    /// <summary>
    /// The choice returned to the parent when the modal view closes; Cancel is returned the same
    /// way as the other four choices.
    /// </summary>
    public enum BlankIssueType
    {
      Cancel,
      Blank,
      Caller,
      CallerAndLocation,
      SameInformation
    }

    public override Result InitView()
    {
      Result result = Result.Success;

      // Opens NewIssue.aspx at 426 by 236 pixels; the handlers below run from that page.
      result = this.OpenModalWindow(this.PagePath + "/NewIssue.aspx", 426, 236, "New Issue");
      return result;
    }

    protected override Result InitialLoad()
    {
      Result result = Result.Success;
      result = base.InitialLoad();
      return result;
    }

    /// <summary>
    /// Welririx.CRM.CallCentre.NewIssueApplet.OnCancel
    /// </summary>
    /// <returns></returns>
    public Result OnCancel()
    {
      return BlankIssueSelected(BlankIssueType.Cancel);
    }

    /// <summary>
    /// Welririx.CRM.CallCentre.NewIssueApplet.OnBlankServiceRequestLabel
    /// </summary>
    /// <returns></returns>
    public Result OnBlankServiceRequestLabel()
    {
      return BlankIssueSelected(BlankIssueType.Blank);
    }

    /// <summary>
    /// Welririx.CRM.CallCentre.NewIssueApplet.OnBlankServiceRequestPreviousCallerLabel
    /// </summary>
    /// <returns></returns>
    public Result OnBlankServiceRequestPreviousCallerLabel()
    {
       return BlankIssueSelected(BlankIssueType.Caller);
    }

    /// <summary>
    /// Welririx.CRM.CallCentre.NewIssueApplet.OnBlankServiceRequestPreviousCallerAndLocationLabel
    /// </summary>
    /// <returns></returns>
    public Result OnBlankServiceRequestPreviousCallerAndLocationLabel()
    {
      return BlankIssueSelected(BlankIssueType.CallerAndLocation);
    }

    /// <summary>
    /// Welririx.CRM.CallCentre.NewIssueApplet.RestartProcessWithSameInformation
    /// </summary>
    /// <returns></returns>
    public Result RestartProcessWithSameInformation()
    {
      return BlankIssueSelected(BlankIssueType.SameInformation);
    }


    private Result BlankIssueSelected(BlankIssueType blankIssueType)
    {
      Result result = Result.Success;
      // The enum value itself is the modal result that the parent receives.
      result = this.CloseModalView(blankIssueType);
      return result;
    }

  
  }
}
