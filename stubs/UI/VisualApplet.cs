// Stand-in for the platform: the applet bases, their state, components, controls and views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
    public enum PageValidationMode { None, Client, ExplicitClient }

    public partial class MonikerInfo
    {
        public MonikerInfo(string name) { MonikerName = name; }
        public string MonikerName { get; }
        public override string ToString() { return MonikerName; }
    }

    /// <summary>What the platform knows of an applet's view: its instance, the control that raised the event, its values.</summary>
    public partial class VContext
    {
        private readonly VisualApplet m_Applet;

        internal VContext(VisualApplet applet, string instanceId)
        {
            m_Applet = applet;
            InstanceId = instanceId;
            Moniker = new MonikerInfo(applet.GetType().FullName);
        }

        public string InstanceId { get; }
        public string SourceID { get; set; }
        public MonikerInfo Moniker { get; }
        public Controls.Page Page { get { return m_Applet.Page; } }

        /// <summary>The value of every control of the view, keyed by decorated name.</summary>
        public IDictionary ControlValues
        {
            get
            {
                var values = new Hashtable();
                foreach (Control control in AppletHost.AllControls(m_Applet.Page))
                    if (control is IValueControl && !values.ContainsKey(control.ID)) values[control.ID] = ((IValueControl)control).Value;
                return values;
            }
        }
    }

    /// <summary>A handle on another applet, as FindChild and the platform hand it out.</summary>
    public partial class VisualDelegate
    {
        internal VisualDelegate(VisualApplet applet) { Applet = applet; }
        internal VisualApplet Applet { get; }
        public string Moniker { get { return Applet.GetType().FullName; } }
    }

    public partial class ComponentList
    {
        private readonly Dictionary<string, object> m_Components = new Dictionary<string, object>();
        private readonly VisualApplet m_Applet;

        internal ComponentList(VisualApplet applet) { m_Applet = applet; }

        public Result Add(string moniker, string id) { m_Components[id] = ServerApplication.NewComponent(moniker, m_Applet.CurrentUser); return Result.Success; }
        public Result Add(object component, string id) { m_Components[id] = component; return Result.Success; }
        public object GetByID(string id) { object c; return m_Components.TryGetValue(id, out c) ? c : null; }
        public Result Remove(object component, string id) { m_Components.Remove(id); return Result.Success; }
        public Result Clear() { m_Components.Clear(); return Result.Success; }
    }

    public abstract partial class VisualApplet
    {
        private readonly Dictionary<string, object> m_State = new Dictionary<string, object>();
        private ComponentList m_CompList;
        private VContext m_VContext;

        public VContext VContext { get { return m_VContext ?? (m_VContext = new VContext(this, AppletHost.NewInstanceId())); } }
        public IAccessUser CurrentUser { get { return AppletHost.CurrentUser; } }
        public ComponentList CompList { get { return m_CompList ?? (m_CompList = new ComponentList(this)); } }
        public Controls.Page Page { get; internal set; }
        public PageValidationMode PageValidationMode { get; set; }
        public bool IsClean { get; set; }
        public VisualDelegate ParentDelegate { get { return Parent == null ? null : new VisualDelegate(Parent); } }
        internal VisualApplet Parent { get; set; }
        internal EventDelegate Callback { get; set; }

        /// <summary>The folder of the module's views: "/CRM/CallCentreApplet" for Welririx.CRM.CallCentre.</summary>
        public string PagePath
        {
            get
            {
                string ns = GetType().Namespace ?? "";
                if (ns.StartsWith("Welririx.")) ns = ns.Substring("Welririx.".Length);
                return "/" + ns.Replace('.', '/') + "Applet";
            }
        }

        protected virtual string PageUrl { get { return null; } }

        #region Lifecycle the platform calls
        protected virtual Result SetDefaultValues() { return Result.Success; }
        public virtual Result InitView() { return SetViewPage(PageUrl); }
        public virtual Result InitView(object arg) { return InitView(); }
        public virtual Result InitViewDelegate(string appletid, string moniker, string method, params object[] args) { return Result.Success; }
        protected virtual Result InitialLoad() { return Result.Success; }
        protected virtual void CleanUpStateSettings() { }
        protected virtual Result RetrieveStateSettings() { return Result.Success; }
        protected virtual void SaveStateSettings(bool final) { }
        protected virtual void SaveStateSettings() { }
        protected virtual Result CheckContinue() { return Result.Success; }

        internal Result RunSetDefaultValues() { return SetDefaultValues(); }
        internal Result RunInitialLoad() { return InitialLoad(); }
        internal Result RunRetrieveStateSettings() { return RetrieveStateSettings(); }
        internal void RunSaveStateSettings() { SaveStateSettings(false); SaveStateSettings(); }
        internal void RunCleanUp() { CleanUpStateSettings(); }
        #endregion

        #region State
        public void SaveStateValue(string key, object value) { m_State[key] = value; }
        public object GetStateValue(string key) { object value; return m_State.TryGetValue(key, out value) ? value : null; }
        public T GetStateValue<T>(string key) { object value = GetStateValue(key); return value is T ? (T)value : default(T); }
        public void ClearStateValue(string key) { m_State.Remove(key); }
        #endregion

        #region Controls
        /// <summary>The decorated name of a control of the view, or null when the view has no such control.</summary>
        public string GetDecoratedName(string name)
        {
            Control control = AppletHost.FindById(Page, name);
            return control == null ? null : control.ID;
        }

        protected object FindControl(string decoratedName) { return AppletHost.FindById(Page, decoratedName); }
        protected T FindControl<T>(string decoratedName) where T : class { return AppletHost.FindById(Page, decoratedName) as T; }

        protected object GetControlValue(string decoratedName)
        {
            IValueControl control = AppletHost.FindById(Page, decoratedName) as IValueControl;
            return control == null ? null : control.Value;
        }

        protected Result SetControlValue(string decoratedName, object value)
        {
            IValueControl control = AppletHost.FindById(Page, decoratedName) as IValueControl;
            if (control == null) return new Result(0, ResultSeverity.Error, "The view has no control '" + decoratedName + "'.");
            control.Value = value;
            AppletHost.ValueSetByApplet(control);
            return Result.Success;
        }

        /// <summary>The value of the first control whose name contains the text.</summary>
        protected object GetControlValContaining(string part)
        {
            foreach (DictionaryEntry entry in VContext.ControlValues)
                if (entry.Key.ToString().Contains(part)) return entry.Value;
            return null;
        }

        protected Result SetControlAttribute(string decoratedName, string attribute, object value)
        {
            Control control = AppletHost.FindById(Page, decoratedName);
            if (control == null) return new Result(0, ResultSeverity.Error, "The view has no control '" + decoratedName + "'.");
            var property = control.GetType().GetProperty(attribute);
            if (property != null && property.CanWrite) property.SetValue(control, Store.ConvertTo(value, property.PropertyType), null);
            AppletHost.Write("Attribute " + decoratedName + "." + attribute + " = " + value);
            return Result.Success;
        }

        protected Result SetControlAttribute(string decoratedName, string serverProperty, string clientProperty, object value)
        {
            return SetControlAttribute(decoratedName, serverProperty, value);
        }

        protected bool ValidatePageControls()
        {
            return !AppletHost.AllControls(Page).OfType<EditBox>().Any(e => e.Required && e.Visible && e.Text == "");
        }
        #endregion

        #region Components and strings
        protected object NewComponent(string moniker) { return ServerApplication.NewComponent(moniker, CurrentUser); }
        protected object NewComponent(string moniker, IAccessUser user) { return ServerApplication.NewComponent(moniker, user); }
        protected string LoadLocalString(string key) { return ServerApplication.Strings.LoadLocalString(key, this); }
        protected string LoadLocalString(string key, string[] args) { return ServerApplication.Strings.LoadLocalString(key, this, args); }
        #endregion

        #region Views, windows and children
        protected Result SetViewPage(string url) { return AppletHost.ShowView(this, url, "View " + url); }

        protected Result OpenModalWindow(string url, int width, int height, string title)
        {
            string message = "Window opened: \"" + title + "\" " + width + "x" + height + " " + url;
            return Page != null && !string.IsNullOrEmpty(url) ? AppletHost.OpenWindow(this, url, message) : AppletHost.ShowView(this, url, message);
        }

        /// <summary>Loads a user control into a tab of a tab pane (or into any container with that ID).</summary>
        protected Result FillTab(string tabPaneId, string tabKey, string pageUrl) { return AppletHost.LoadInto(this, tabKey, pageUrl); }

        protected Result SwapView(string containerId, string pageUrl) { return AppletHost.LoadInto(this, containerId, pageUrl); }

        protected Result CloseView() { return AppletHost.Close(this, null, "View closed"); }

        protected Result CloseModalView(params object[] values) { return AppletHost.HasWindow(this) ? AppletHost.CloseWindow(this, values) : AppletHost.Close(this, values, "Window closed"); }

        protected Result CallChildApplet(string moniker, EventDelegate callback, object args) { return AppletHost.OpenChild(this, moniker, callback, args); }
        protected Result CallChildApplet(string moniker, EventDelegate callback, object[] args) { return AppletHost.OpenChild(this, moniker, callback, args); }

        protected Result OpenMessageBox(string message) { return AppletHost.MessageBox(message, CmdShowMessageBox.MessageBoxType.OK, null, null); }
        protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type) { return AppletHost.MessageBox(message, type, null, null); }
        protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons)
        {
            return AppletHost.MessageBox(message, type, callback, buttons);
        }

        protected Result OpenErrorBox(Exception e) { return AppletHost.MessageBox(e.Message, CmdShowMessageBox.MessageBoxType.Error, null, null); }
        #endregion
    }

    public abstract partial class ChildVisualApplet : VisualApplet
    {
    }
}
