// Stand-in for the platform: the server controls the views and applets use. Each keeps the value
// that the platform hands to the applet (GetControlValue) and takes what a user types (host "set").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>A control whose value the platform reads, writes and shows.</summary>
    public partial interface IValueControl
    {
        object Value { get; set; }
        /// <summary>Takes what a user types or picks.</summary>
        void SetUserInput(string input);
        /// <summary>The value as the host shows it.</summary>
        string Show();
    }

    /// <summary>The base of every page code-behind: hands itself to the applet that opened it.</summary>
    public partial class Page : System.Web.UI.Page
    {
        public string HeaderTitle { get; set; }
        public string ImagePath { get { return "/Client/images/"; } }

        public Result AddCommand(Command command)
        {
            AppletHost.Write("Command " + command);
            command.Apply(this);
            return Result.Success;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AppletHost.PageLoaded(this);
        }
    }

    public partial class EditBox : TextBox, IValueControl
    {
        /// <summary>String, Integer or Double: the type of the value the applet reads.</summary>
        public string DataType { get; set; }
        public bool Required { get; set; }

        public object Value
        {
            get
            {
                if (DataType == "Integer") return Text == "" ? null : (object)int.Parse(Text, CultureInfo.InvariantCulture);
                if (DataType == "Double") return Text == "" ? 0.0 : double.Parse(Text, CultureInfo.InvariantCulture);
                return Text;
            }
            set { Text = Convert.ToString(value, CultureInfo.InvariantCulture); }
        }
        public void SetUserInput(string input) { Text = input; }
        public string Show() { return Text + (Enabled ? "" : " (disabled)"); }
    }

    public partial class Label : System.Web.UI.WebControls.Label, IValueControl
    {
        public object Value { get { return Text; } set { Text = Convert.ToString(value); } }
        public void SetUserInput(string input) { Text = input; }
        public string Show() { return Text; }
    }

    public partial class Button : System.Web.UI.WebControls.Button { }

    public partial class CheckBox : System.Web.UI.WebControls.CheckBox, IValueControl
    {
        public object Value { get { return Checked; } set { Checked = Convert.ToBoolean(value); } }
        public void SetUserInput(string input) { Checked = input == "1" || string.Equals(input, "true", StringComparison.OrdinalIgnoreCase); }
        public string Show() { return Checked.ToString(); }
    }

    public partial class RadioButton : System.Web.UI.WebControls.RadioButton, IValueControl
    {
        public object Value { get { return Checked; } set { Checked = Convert.ToBoolean(value); } }
        public void SetUserInput(string input) { Checked = input == "1" || string.Equals(input, "true", StringComparison.OrdinalIgnoreCase); }
        public string Show() { return Checked.ToString(); }
    }

    public partial class DropDownItem : Control
    {
        public DropDownItem() { }
        public DropDownItem(string text, string value, string extendedValue) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A drop-down; its items come from the markup (DropDownItem children) or from Items.Add.</summary>
    [ParseChildren(false)]
    public partial class DropDownBox : WebControl, IValueControl
    {
        private readonly List<DropDownItem> m_Items = new List<DropDownItem>();

        public List<DropDownItem> Items { get { return m_Items; } }
        public string SelectedValue { get; set; }
        public DropDownItem NoneValue { get; set; }
        public string OnSelectRule { get; set; }
        public bool UseExtendedValues { get; set; }
        public bool IsVisible { get { return Visible; } set { Visible = value; } }

        /// <summary>
        /// Unlike Control.AddParsedSubObject in System.Web, which adds each parsed control to
        /// Controls, this stub keeps only DropDownItem children, in Items, and drops any other
        /// parsed object, such as literal text between the items, so none of them joins Controls.
        /// </summary>
        protected override void AddParsedSubObject(object obj)
        {
            if (obj is DropDownItem) m_Items.Add((DropDownItem)obj);
        }

        public object Value { get { return SelectedValue; } set { SelectedValue = Convert.ToString(value); } }
        public void SetUserInput(string input) { SelectedValue = input; }
        public string Show()
        {
            return SelectedValue + " [" + string.Join(", ", m_Items.Select(i => i.Value + "=" + i.Text)) + "]";
        }
    }

    public partial class HTMLComments : WebControl, IValueControl
    {
        public string Text { get; set; }
        public object Value { get { return Text; } set { Text = Convert.ToString(value); } }
        public void SetUserInput(string input) { Text = input; }
        public string Show() { return Text; }
    }

    public partial class NavigationBar : Panel { }
    public partial class GroupBox : Panel { }
    public partial class GroupArea : Panel { }

    public partial class TextTemplate : Panel
    {
        public string Template { get; set; }
        public LabelCollection Labels { get { return new LabelCollection(this); } }
    }

    /// <summary>Holds a user control that the platform swaps in.</summary>
    public partial class UserControlContainer : Panel
    {
        public string AppletId { get; set; }
        public string AppletMoniker { get; set; }
    }

    public partial class TabPage : Panel
    {
        public TabPage() { }
        public TabPage(string id) { ID = id; }
        public string Title { get; set; }
        public string TabId { get { return ID; } set { ID = value; } }
        public string Moniker { get; set; }
        public string AppletId { get; set; }
        public string OnSelectRule { get; set; }
        /// <summary>The rule that fills the tab with its content.</summary>
        public string SwapRule { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>A tab pane; its value is the ID of the tab that is picked.</summary>
    public partial class TabPane : Panel, IValueControl
    {
        public string SelectedTab { get; set; }
        public TabPageCollection Pages { get { return new TabPageCollection(this); } }
        public object Value { get { return SelectedTab; } set { SelectedTab = Convert.ToString(value); } }
        public void SetUserInput(string input) { SelectedTab = input; }
        public string Show() { return SelectedTab; }
    }

    public partial class GridColumn : Control
    {
        public string Bind { get; set; }
        public string Title { get; set; }
    }

    /// <summary>A grid; the platform hands the applet its GridState.</summary>
    [ParseChildren(false)]
    public partial class Grid : WebControl, IValueControl
    {
        private readonly GridState m_State = new GridState();

        public GridState State { get { return m_State; } }
        public string KeyColumn { get { return m_State.KeyColumn; } set { m_State.KeyColumn = value; } }
        public int AddAccessID { get; set; }
        public int EditAccessID { get; set; }
        public int DeleteAccessID { get; set; }
        public bool SendSelectedRow { get; set; }
        public bool UseBindForId { get; set; }
        public GridColumnCollection Columns { get { return new GridColumnCollection(this); } }

        public Result AddData(DataTable data) { return m_State.AddData(data); }

        public object Value { get { return m_State; } set { } }
        public void SetUserInput(string input) { m_State.SetUserInput(input); }
        public string Show() { return m_State.Show(); }
    }

    public partial class GridCell
    {
        public GridCell(object value) { Value = value; }
        public object Value { get; set; }
    }

    public partial class GridRow
    {
        private readonly List<string> m_Names;
        private readonly List<GridCell> m_Cells;

        public GridRow(IEnumerable<string> names, IEnumerable<object> values)
        {
            m_Names = names.ToList();
            m_Cells = values.Select(v => new GridCell(v)).ToList();
        }

        public GridRow Cells { get { return this; } }
        public GridCell this[int index] { get { return m_Cells[index]; } }
        public GridCell this[string name] { get { return m_Cells[m_Names.IndexOf(name)]; } }
        public int Count { get { return m_Cells.Count; } }
    }

    /// <summary>
    /// A grid's data and what the user did to it: the selected row (its key), rows added and keys deleted.
    /// Host input: "key" selects, "+a,b,…" adds a row with those cells, "-key" deletes.
    /// </summary>
    public partial class GridState
    {
        private DataView m_Data = new DataView(new DataTable());
        private readonly List<GridRow> m_AddedRows = new List<GridRow>();
        private readonly ArrayList m_DeletedKeys = new ArrayList();

        public string KeyColumn { get; set; }
        public object SelectedKey { get; set; }
        public DataView Data { get { return m_Data; } }
        public GridColumnCollection Columns { get { return new GridColumnCollection(m_Data.Table); } }
        public List<GridRow> AddedRows { get { return m_AddedRows; } }
        public ArrayList DeletedKeys { get { return m_DeletedKeys; } }

        public List<GridRow> SelectedRows
        {
            get
            {
                var rows = new List<GridRow>();
                DataRow row = FindRow(SelectedKey);
                if (row != null) rows.Add(ToGridRow(row));
                return rows;
            }
        }

        private string Key() { return KeyColumn ?? (m_Data.Table.Columns.Count > 0 ? m_Data.Table.Columns[0].ColumnName : null); }

        private DataRow FindRow(object key)
        {
            string column = Key();
            if (key == null || column == null || !m_Data.Table.Columns.Contains(column)) return null;
            return m_Data.Table.Rows.Cast<DataRow>().FirstOrDefault(r => Store.Matches(r[column], key));
        }

        private GridRow ToGridRow(DataRow row)
        {
            return new GridRow(row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName), row.ItemArray);
        }

        public Result AddData(DataTable data) { return AddData(data, true); }

        public Result AddData(DataTable data, bool clearSelection)
        {
            m_Data = new DataView(data ?? new DataTable());
            m_AddedRows.Clear();
            m_DeletedKeys.Clear();
            if (clearSelection) SelectedKey = null;
            return Result.Success;
        }

        public Result Refresh(bool clear) { return Result.Success; }

        public Result ClearData() { return AddData(new DataTable()); }

        public void SetUserInput(string input)
        {
            if (input.StartsWith("+"))
            {
                string[] cells = input.Substring(1).Split(',');
                m_AddedRows.Add(new GridRow(m_Data.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Concat(Enumerable.Range(0, cells.Length).Select(i => "Column" + i)), cells));
            }
            else if (input.StartsWith("-"))
                m_DeletedKeys.Add(input.Substring(1));
            else
                SelectedKey = input == "" ? null : input;
        }

        public string Show()
        {
            var lines = new List<string>();
            lines.Add("[" + string.Join(" | ", m_Data.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) + "]" + (SelectedKey != null ? " selected " + SelectedKey : ""));
            foreach (DataRow row in m_Data.Table.Rows)
                lines.Add("      " + string.Join(" | ", row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            return string.Join(Environment.NewLine, lines);
        }
    }

    public partial class TreeSelectionState
    {
        public string ActionNodeId { get; set; }
    }

    /// <summary>A tree; its value is the selection state with the node the user acted on.</summary>
    public partial class Tree : WebControl, IValueControl
    {
        private readonly TreeNodeWeb m_RootNode = new TreeNodeWeb { IsTreeRoot = true };
        private readonly TreeSelectionState m_State = new TreeSelectionState();
        private readonly HashSet<string> m_Expanded = new HashSet<string>();

        public TreeNodeWeb RootNode { get { return m_RootNode; } }
        public object Value { get { return m_State; } set { } }
        public void SetUserInput(string input) { m_State.ActionNodeId = input; }

        /// <summary>Expands or collapses a node, as the browser does.</summary>
        internal void Expand(string nodeId, bool expand) { if (expand) m_Expanded.Add(nodeId); else m_Expanded.Remove(nodeId); }

        public string Show()
        {
            var lines = new List<string>();
            foreach (TreeNodeWeb node in m_RootNode.Children) ShowNode(node, 1, lines);
            return "action node " + m_State.ActionNodeId + Environment.NewLine + string.Join(Environment.NewLine, lines);
        }

        private void ShowNode(TreeNodeWeb node, int depth, List<string> lines)
        {
            lines.Add(new string(' ', 4 + depth * 2) + node.NodeId + ": " + node.DisplayText + (m_Expanded.Contains(node.NodeId) ? " (expanded)" : ""));
            foreach (TreeNodeWeb child in node.Children) ShowNode(child, depth + 1, lines);
        }
    }

    public partial class TreeNodeWeb
    {
        private static int s_NextNodeId;
        private readonly TreeNodeWebCollection m_Children;
        private readonly MenuCommandCollection m_ContextMenu = new MenuCommandCollection();

        public TreeNodeWeb()
        {
            m_Children = new TreeNodeWebCollection(this);
            NodeId = "N" + System.Threading.Interlocked.Increment(ref s_NextNodeId);
            MightHaveChildren = true;
        }

        public TreeNodeWeb(string id, string text) : this()
        {
            NodeId = id;
            ID = id;
            DisplayText = text;
        }

        public string ID { get; set; }
        public string NodeId { get; set; }
        public string DisplayText { get; set; }
        public string IconUrl { get; set; }
        public bool MightHaveChildren { get; set; }
        public bool IsInitiallyExpanded { get; set; }
        public TreeNodeWebCollection Children { get { return m_Children; } }
        public TreeNodeWeb ParentNode { get; internal set; }
        public TreeNodeWeb Parent { get { return ParentNode; } }
        /// <summary>The tree control's hidden root: the nodes added to it are top nodes, with no parent.</summary>
        internal bool IsTreeRoot { get; set; }
        public MenuCommandCollection ContextMenu { get { return m_ContextMenu; } }

        public override string ToString() { return NodeId + ":" + DisplayText; }
    }

    public partial class TreeNodeWebCollection : Collection<TreeNodeWeb>
    {
        private readonly TreeNodeWeb m_Owner;

        public TreeNodeWebCollection(TreeNodeWeb owner) { m_Owner = owner; }

        protected override void InsertItem(int index, TreeNodeWeb item)
        {
            item.ParentNode = m_Owner.IsTreeRoot ? null : m_Owner;
            base.InsertItem(index, item);
        }
    }

    public partial class MenuCommand
    {
        public MenuCommand(string displayText, string serverRule) { DisplayText = displayText; ServerRule = serverRule; }
        public string DisplayText { get; set; }
        public string ServerRule { get; set; }
        public string ServerRuleParameter { get; set; }
    }

    public partial class MenuCommandCollection : List<MenuCommand> { }
}
