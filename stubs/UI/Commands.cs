// Stand-in for the platform: the client commands an applet sends to the browser. The host prints them.
using System;
using System.Collections;
using System.Linq;

namespace Welririx.UI.Web.Controls
{
    public abstract partial class Command
    {
        private readonly object[] m_Arguments;

        protected Command(params object[] arguments) { m_Arguments = arguments ?? new object[0]; }

        /// <summary>What the browser does with the command to the view's controls, so that the next action posts it back.</summary>
        internal virtual void Apply(System.Web.UI.Control view) { }

        /// <summary>The tree that a tree command names (its first argument) in the view.</summary>
        protected Tree TreeIn(System.Web.UI.Control view) { return Welririx.UI.Web.AppletHost.FindById(view, m_Arguments[0] as string) as Tree; }

        /// <summary>The node that a tree command names (its second argument).</summary>
        protected string NodeArgument { get { return m_Arguments[1] as string; } }

        public override string ToString()
        {
            return GetType().Name + "(" + string.Join(", ", m_Arguments.Select(Format)) + ")";
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is IEnumerable) return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Format)) + "]";
            return value.ToString();
        }
    }

    public partial class CmdAddTreeNode : Command
    {
        public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool expand) : base(treeId, parentNodeId, node, expand) { }
    }

    public partial class CmdNoMoreTreeNodes : Command
    {
        public CmdNoMoreTreeNodes(string treeId, string nodeId) : base(treeId, nodeId) { }
    }

    public partial class CmdTreeSetNodeText : Command
    {
        public CmdTreeSetNodeText(string treeId, string nodeId, string text) : base(treeId, nodeId, text) { }
    }

    public partial class CmdSetTreeNodeIcon : Command
    {
        public CmdSetTreeNodeIcon(string treeId, string nodeId, string iconUrl) : base(treeId, nodeId, iconUrl) { }
    }

    public partial class CmdTreeDeleteNode : Command
    {
        public CmdTreeDeleteNode(string treeId, string nodeId) : base(treeId, nodeId) { }
    }

    public partial class CmdTreeSetFocusNode : Command
    {
        public CmdTreeSetFocusNode(string treeId, string nodeId) : base(treeId, nodeId) { }
        internal override void Apply(System.Web.UI.Control view) { TreeIn(view)?.SetUserInput(NodeArgument); }
    }

    public partial class CmdTreeExpandNode : Command
    {
        public CmdTreeExpandNode(string treeId, string nodeId) : base(treeId, nodeId) { }
        internal override void Apply(System.Web.UI.Control view) { TreeIn(view)?.Expand(NodeArgument, true); }
    }

    public partial class CmdTreeCollapseNode : Command
    {
        public CmdTreeCollapseNode(string treeId, string nodeId) : base(treeId, nodeId) { }
        internal override void Apply(System.Web.UI.Control view) { TreeIn(view)?.Expand(NodeArgument, false); }
    }

    public partial class CmdTreeSelectNode : Command
    {
        public CmdTreeSelectNode(string treeId, string nodeId) : base(treeId, nodeId) { }
        internal override void Apply(System.Web.UI.Control view) { TreeIn(view)?.SetUserInput(NodeArgument); }
    }

    public partial class CmdResetNode : Command
    {
        public CmdResetNode(string treeId, string nodeId) : base(treeId, nodeId) { }
    }

    public partial class CmdSetValidationMsg : Command
    {
        public CmdSetValidationMsg(string controlId, string message) : base(controlId, message) { }
    }

    public partial class CmdShowMessageBox : Command
    {
        public enum MessageBoxType { OK, OkCancel, YesNo, Error, Warning }

        [Flags]
        public enum MessageBoxButton { OK = 1, Ok = OK, Cancel = 2, Yes = 16, No = 32 }

        public CmdShowMessageBox(string message, MessageBoxType type) : base(message, type) { }
    }
}
