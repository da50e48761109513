// Stand-in for the platform: the members of the search applet base that the admin's detail page search
// calls. Its view is a user control (.ascx) shown in the search window; the search grid names the
// business object it searches (SearchMoniker) and shows the columns its GridColumns bind.
using System.Data;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
    public partial class Grid
    {
        /// <summary>The moniker of the business object a search grid lists.</summary>
        public string SearchMoniker { get; set; }
    }
}

namespace Welririx.Core.Business
{
    public abstract partial class StoreComponent
    {
        internal string StoreTable { get { return TableName; } }
        internal string StoreKey { get { return KeyField; } }
    }
}

namespace Welririx.Search
{
    public abstract partial class SearchApplet : Welririx.UI.Web.VisualApplet
    {
        public const string SystemSearchGridName = "SystemSearchGrid";
        public const string EditBoxGridName = "searchEditBoxGridName";

        /// <summary>Opens the search window with the search user control in it, then searches with no condition.</summary>
        public Result InitView(bool useTitle, bool modal, string url)
        {
            SaveStateValue("SearchUrl", url);
            return OpenModalWindow(null, 600, 400, useTitle ? "Search" : "");
        }

        protected override Result InitialLoad()
        {
            string url = (string)GetStateValue("SearchUrl");
            if (Page == null && url != null)
            {
                Page = new Welririx.UI.Web.Controls.Page();
                Control content = Page.LoadControl("~/" + url.TrimStart('~', '/'));
                content.ID = "SearchContent";
                Page.Controls.Add(content);
                AppletHost.Write("Swapped " + url + " into the search window");
            }
            return PerformSearch(new DBOperativeCollection(), true);
        }

        /// <summary>The name of the search grid of the view: the system grid or else the first grid.</summary>
        protected string GetGridName()
        {
            Grid grid = AppletHost.AllControls(Page).OfType<Grid>().FirstOrDefault();
            return grid == null ? null : grid.ID;
        }

        /// <summary>Fills the search grid with the records of its business object that meet the conditions.</summary>
        protected virtual Result PerformSearch(DBOperativeCollection wheres, bool substitute)
        {
            Grid grid = FindControl<Grid>(SystemSearchGridName) ?? FindControl<Grid>(GetGridName());
            if (grid == null || string.IsNullOrEmpty(grid.SearchMoniker)) return Result.NoDataFound;
            var component = (StoreComponent)NewComponent(grid.SearchMoniker);
            var columns = grid.Columns.Select(c => c.Bind ?? c.ID).Where(c => c != null).ToList();
            var data = new DataTable();
            foreach (string column in columns.Count > 0 ? columns : Store.Table(component.StoreTable).Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList())
                data.Columns.Add(column);
            foreach (DataRow row in wheres.Select(component.StoreTable))
                data.Rows.Add(data.Columns.Cast<DataColumn>().Select(c => row.Table.Columns.Contains(c.ColumnName) ? row[c.ColumnName] : null).ToArray());
            if (grid.KeyColumn == null) grid.KeyColumn = component.StoreKey;
            grid.AddData(data);
            return data.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        /// <summary>Closes the search with the grid state of the selected record.</summary>
        public virtual Result SelectRecord()
        {
            GridState state = GetControlValue(SystemSearchGridName) as GridState ?? GetControlValue(GetGridName()) as GridState;
            if (state == null || state.SelectedKey == null) return new Result(0, ResultSeverity.Error, "No record is selected.");
            return CloseModalView(state);
        }
    }
}
