using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

// extra using
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.CRM;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	///		Summary description for JobListPage.
	/// </summary>
	public class JobListPage : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.Grid gdSRSearch;
		protected Welririx.UI.Web.Controls.GridColumn gcRequestTypeDesc;
		protected Welririx.UI.Web.Controls.GridColumn gcPropertyAddress;
		protected Welririx.UI.Web.Controls.GridColumn gcInitialDate;
		protected Welririx.UI.Web.Controls.GridColumn gcPriority;
		protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
		protected Welririx.UI.Web.Controls.GridColumn gcAddressGPSX;
		protected Welririx.UI.Web.Controls.GridColumn gcAddressGPSY;
		protected Welririx.UI.Web.Controls.GridColumn addrkey;
		protected Welririx.UI.Web.Controls.GridColumn gcRequestTypeCategory;
		protected Welririx.UI.Web.Controls.GridColumn gcJobNumber;
    protected Welririx.UI.Web.Controls.GridColumn gcResolution;
		protected Welririx.UI.Web.Controls.Label Label1;

		private void Page_Load(object sender, System.EventArgs e)
		{
      StoreGridInfo(this.gdSRSearch);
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
    
    /// <summary>
    /// Adds a control that stores the name/Id of the grid in which the username row will be selected.  
    /// This control can have any id as it is hidden by its style, so that it is still rendered for the client script.
    /// </summary>
    private void StoreGridInfo(Grid grid)
    {
      // Need to specify that Grid should get the ClientID when sending the selected row.
      grid.SendSelectedRow = true;
      grid.UseBindForId = true;

      // Create text box control to store grid client id value.
      EditBox gridName = new EditBox();
      gridName.Style.Add("display", "none");
      gridName.ID = "searchEditBoxGridName";
      gridName.Text = grid.ClientID;

      Controls.Add(gridName);
    }
	}
}
