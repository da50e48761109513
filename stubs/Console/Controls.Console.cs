// Stand-in for the platform: the search applet base that the call centre console derives from, the page extensions
// (detail pages) swapped into its view, and the controls and client commands of that view (map drawer, tabs, grids
// and their columns, labels, control values and attributes, focus, swapped content, the info viewer's read-only pages).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Search
{
    public abstract partial class SearchApplet : Welririx.UI.Web.VisualApplet
    {
        public virtual bool SearchPerformFromWindow { get; set; }
        public virtual bool SearchPerformToWindow { get; set; }

        /// <summary>Writes a debug entry to the log, under the applet's moniker.</summary>
        protected void Log(string message) { ServerApplication.LogEntry(GetType().FullName, ResultSeverity.Info, 0, message); }
    }
}

namespace Welririx.UI.Web.Controls
{
    public partial class CmdRenderScript : Command
    {
        public CmdRenderScript(string script) : base(script) { }
    }

    public partial class AgencyPageExtension
    {
        public string AppletMoniker { get; set; }
        public string ChildMoniker { get; set; }
        /// <summary>The page of the extension in the web root.</summary>
        internal string PageUrl { get; set; }
    }

    public partial class AgencyPageExtensionColl : IEnumerable<AgencyPageExtension>
    {
        public List<AgencyPageExtension> List { get; } = new List<AgencyPageExtension>();
        public void Add(AgencyPageExtension extension) { List.Add(extension); }
        public IEnumerator<AgencyPageExtension> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>The map control; its value is the map state the applet hands it.</summary>
    public partial class MapDrawer : System.Web.UI.WebControls.WebControl, IValueControl
    {
        public object Value { get; set; }
        public void SetUserInput(string input) { }
        public string Show() { return Value == null ? "" : Value.GetType().Name; }
    }
}

namespace Welririx.UI.Web.Controls
{
    public partial class Label { public string InfoViewer { get; set; } }

    public partial class TabPage
    {
        /// <summary>Loads a user control into the tab.</summary>
        public Result LoadContent(string url)
        {
            Control content = Page.LoadControl("~/" + url.TrimStart('~', '/'));
            content.ID = ID + "_content";
            Controls.Clear();
            Controls.Add(content);
            return Result.Success;
        }
    }

    public partial class TabPageCollection : IEnumerable<TabPage>
    {
        private readonly TabPane m_Pane;
        public TabPageCollection(TabPane pane) { m_Pane = pane; }
        public void Add(TabPage page) { m_Pane.Controls.Add(page); }
        public IEnumerator<TabPage> GetEnumerator() { return m_Pane.Controls.OfType<TabPage>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The columns of a grid (its column controls) or of a grid state (its data columns).</summary>
    public partial class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly Control m_Grid;
        private readonly System.Data.DataTable m_Table;
        public GridColumnCollection(Control grid) { m_Grid = grid; }
        public GridColumnCollection(System.Data.DataTable table) { m_Table = table; }

        public void Remove(GridColumn column)
        {
            if (m_Grid != null) m_Grid.Controls.Remove(column);
            else if (m_Table.Columns.Contains(column.Bind)) m_Table.Columns.Remove(column.Bind);
        }

        public IEnumerator<GridColumn> GetEnumerator()
        {
            IEnumerable<GridColumn> columns = m_Grid != null ? m_Grid.Controls.OfType<GridColumn>().ToList()
                : m_Table.Columns.Cast<System.Data.DataColumn>().Select(c => new GridColumn { ID = c.ColumnName, Bind = c.ColumnName }).ToList();
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class Grid
    {
        public Result AddData(object data) { return AddData(data as System.Data.DataTable ?? ToTable(data)); }

        /// <summary>A list of business objects as a table: one row an object, a column for each of its simple fields.</summary>
        private static DataTable ToTable(object list)
        {
            var table = new DataTable();
            foreach (object item in (list as System.Collections.IEnumerable) ?? new object[0])
            {
                var fields = item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(System.DateTime))).ToList();
                foreach (var field in fields.Where(f => !table.Columns.Contains(f.Name))) table.Columns.Add(field.Name, typeof(object));
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => fields.FirstOrDefault(f => f.Name == c.ColumnName)?.GetValue(item, null) ?? System.DBNull.Value).ToArray());
            }
            return table;
        }
    }

    public partial class CmdSetControlValue : Command
    {
        private readonly string m_Id, m_Value;
        public CmdSetControlValue(string id, string value) : base(id, value) { m_Id = id; m_Value = value; }
        internal override void Apply(System.Web.UI.Control view)
        {
            IValueControl control = AppletHost.FindById(view, m_Id) as IValueControl;
            if (control == null) return;
            control.SetUserInput(m_Value);
            AppletHost.ValueSetByApplet(control);
        }
    }
    public partial class CmdSetControlAttribute : Command
    {
        private readonly string m_Id, m_Attribute;
        private readonly object m_Value;
        public CmdSetControlAttribute(string id, string attribute, object value) : base(id, attribute, value) { m_Id = id; m_Attribute = attribute; m_Value = value; }
        internal override void Apply(System.Web.UI.Control view)
        {
            System.Web.UI.Control control = AppletHost.FindById(view, m_Id);
            var property = control == null ? null : control.GetType().GetProperty(m_Attribute);
            if (property != null && property.CanWrite) property.SetValue(control, Store.ConvertTo(m_Value, property.PropertyType), null);
        }
    }
    public partial class CmdSetFocus : Command { public CmdSetFocus(string id) : base(id) { } }
    public partial class CmdSetTabHotKeys : Command { public CmdSetTabHotKeys(string paneId) : base(paneId) { } }
    public partial class CmdSetCurrentTab : Command { public CmdSetCurrentTab(string paneId, string tabId) : base(paneId, tabId) { } }

    public partial class CmdRemoveTab : Command
    {
        private readonly string m_PaneId, m_TabId;
        public CmdRemoveTab(string paneId, string tabId) : base(paneId, tabId) { m_PaneId = paneId; m_TabId = tabId; }

        /// <summary>The browser takes the tab, with its content, off the pane.</summary>
        internal override void Apply(System.Web.UI.Control view)
        {
            TabPane pane = AppletHost.FindById(view, m_PaneId) as TabPane;
            TabPage tab = pane == null ? null : pane.Pages.FirstOrDefault(t => t.ID == m_TabId);
            if (tab != null) pane.Controls.Remove(tab);
        }
    }
    public partial class CmdCollapseGroupBox : Command { public CmdCollapseGroupBox(string clientId, bool collapse) : base(clientId, collapse) { } }

    public partial class CmdAddTab : Command
    {
        public CmdAddTab(string paneId, string title, string tabId, string icon, int position, string appletId, string moniker, string selectRule)
            : base(paneId, title, tabId, icon, position, appletId, moniker, selectRule) { SelectRule = selectRule; }
        public string SelectRule { get; set; }
    }

    public partial class CmdSetDropDownBoxSelections : Command
    {
        private readonly List<string> m_Selections = new List<string>();
        public CmdSetDropDownBoxSelections(string id) : base(id) { ControlId = id; }
        public string ControlId { get; }
        public void AddSelection(string text, string value) { m_Selections.Add(text + "=" + value); m_Items.Add(new DropDownItem(text, value, "")); }
        private readonly List<DropDownItem> m_Items = new List<DropDownItem>();
        internal override void Apply(System.Web.UI.Control view)
        {
            DropDownBox box = AppletHost.FindById(view, ControlId) as DropDownBox;
            if (box == null) return;
            box.Items.Clear();
            box.Items.AddRange(m_Items);
        }
        public override string ToString() { return base.ToString() + " [" + string.Join(", ", m_Selections) + "]"; }
    }

    /// <summary>A command that swaps content into a container: the content is built when the applet asks for its child controls.</summary>
    public abstract partial class CmdSwapContentBase : Command
    {
        protected CmdSwapContentBase(params object[] arguments) : base(arguments) { }
        public Control Content { get; protected set; }
        public virtual Result PreloadChildControls() { return Result.Success; }
    }

    public partial class CmdFillTab : CmdSwapContentBase
    {
        private readonly string m_Url;
        private readonly Welririx.UI.Web.Controls.Page m_Page;
        public CmdFillTab(string paneId, string tabId, string url, bool reload, string title) : base(paneId, tabId, url, reload, title)
        {
            m_Url = url;
            m_PaneId = paneId;
            m_TabId = tabId;
            m_Page = Welririx.UI.Web.AppletHost.Active == null ? null : Welririx.UI.Web.AppletHost.Active.Page;
        }

        private readonly string m_PaneId, m_TabId;

        /// <summary>Builds the content and puts it in the tab of that ID in the pane (the tab is added if the pane has none).</summary>
        public override Result PreloadChildControls()
        {
            if (Content == null && m_Page != null) Content = m_Page.LoadControl("~/" + m_Url.TrimStart('~', '/'));
            TabPane pane = Welririx.UI.Web.AppletHost.FindById(m_Page, m_PaneId) as TabPane;
            if (Content == null || pane == null || Content.Parent != null) return Result.Success;
            TabPage tab = pane.Pages.FirstOrDefault(t => t.ID == m_TabId);
            if (tab == null) pane.Pages.Add(tab = new TabPage(m_TabId));
            tab.Controls.Clear();
            tab.Controls.Add(Content);
            return Result.Success;
        }
    }

    public partial class CmdSwapView : CmdSwapContentBase { public CmdSwapView(string id, string url) : base(id, url) { } }

    public partial class CmdSwapAgencyView : CmdSwapContentBase
    {
        public CmdSwapAgencyView(string id) : base(id) { }
        public CmdSwapAgencyView(string id, Control content) : base(id) { Content = content; }
    }

    /// <summary>The container of a page extension (a detail page) inside a page.</summary>
    public partial class AgencyExtensionContainer : UserControlContainer
    {
        public AgencyExtensionContainer(string parentClientId, AgencyPageExtension extension) { AppletMoniker = extension.AppletMoniker; Extension = extension; }
        public bool FollowsBottomEdge { get; set; }
        public bool FollowsRightEdge { get; set; }
        internal AgencyPageExtension Extension { get; }
    }

    public static partial class ServerControlUtils
    {
        /// <summary>Puts the extension containers, each with its page, in place of what the container of that client ID held.</summary>
        public static Result SwapPageExtensionColl(List<AgencyPageExtension> extensions, VContext context, string clientId, ArrayList children, out CmdSwapAgencyView command)
        {
            Control container = AppletHost.AllControls(context.Page).FirstOrDefault(c => c.ClientID == clientId);
            command = new CmdSwapAgencyView(clientId, container);
            if (container == null) return new Result(0, ResultSeverity.Error, "The view has no container '" + clientId + "'.");
            container.Controls.Clear();
            return AddExtensions(children.Cast<AgencyExtensionContainer>(), container);
        }

        /// <summary>Adds a container with its page to the container for each extension.</summary>
        public static Result AddPageExtensionCollection(AgencyPageExtensionColl extensions, string clientId, UserControlContainer container)
        {
            return AddExtensions(extensions.Select(e => new AgencyExtensionContainer(clientId, e) { ID = "SwappedContent_" + e.AppletMoniker.Replace(".", "_") }), container);
        }

        private static Result AddExtensions(IEnumerable<AgencyExtensionContainer> extensions, Control container)
        {
            foreach (AgencyExtensionContainer extension in extensions)
            {
                extension.Controls.Add(container.Page.LoadControl(extension.Extension.PageUrl));
                container.Controls.Add(extension);
                AppletHost.Write("Swapped " + extension.Extension.PageUrl + " into " + container.ID);
            }
            return Result.Success;
        }
    }

    public static partial class InfoViewerPage
    {
        /// <summary>The info viewer shows a saved record's extension pages: their controls are read-only.</summary>
        public static Result InitControlForInfoViewer(CmdSwapAgencyView command)
        {
            foreach (System.Web.UI.WebControls.WebControl control in AppletHost.AllControls(command == null ? null : command.Content).OfType<System.Web.UI.WebControls.WebControl>())
                control.Enabled = false;
            return Result.Success;
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>The labels of a text template: its label controls.</summary>
    public partial class LabelCollection : IEnumerable<Label>
    {
        private readonly Control m_Owner;
        public LabelCollection(Control owner) { m_Owner = owner; }
        public void Add(Label label) { m_Owner.Controls.Add(label); }
        public int Count { get { return m_Owner.Controls.OfType<Label>().Count(); } }
        public IEnumerator<Label> GetEnumerator() { return m_Owner.Controls.OfType<Label>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
