// Stand-in for the platform: the applet members the call centre console calls: the child applets embedded
// in its view (a user control container names their moniker), calls into them, control values by part of
// their name, the system search popup, the info viewer, page extensions, the user's access rights by path, the
// job list's search form, and the translator of the call centre's phrases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    public abstract partial class VisualApplet
    {
        private readonly Dictionary<string, VisualApplet> m_Children = new Dictionary<string, VisualApplet>();

        /// <summary>Whether the applet's view page is being built (not an action on a page already sent).</summary>
        public bool InViewPage { get { return AppletHost.IsBuildingView(this); } }

        /// <summary>The child applets embedded in the view.</summary>
        public IEnumerable<VisualDelegate> ChildDelegates
        {
            get
            {
                foreach (UserControlContainer container in AppletHost.AllControls(Page).OfType<UserControlContainer>().Where(c => !string.IsNullOrEmpty(c.AppletMoniker)).ToList())
                    FindChild(container.AppletMoniker);
                return m_Children.Values.Select(c => new VisualDelegate(c)).ToList();
            }
        }

        /// <summary>The child applet embedded in the view with that moniker: started the first time, when its container is on the view.</summary>
        protected VisualDelegate FindChild(string moniker)
        {
            VisualApplet child;
            if (!m_Children.TryGetValue(moniker, out child))
            {
                UserControlContainer container = AppletHost.AllControls(Page).OfType<UserControlContainer>().FirstOrDefault(c => c.AppletMoniker == moniker);
                Type type = container == null ? null : ServerApplication.FindType(moniker);
                if (type == null) return null;
                child = (VisualApplet)Activator.CreateInstance(type);
                child.Parent = this;
                child.Page = Page;
                child.RunSetDefaultValues();
                container.AppletId = child.VContext.InstanceId;
                m_Children[moniker] = child;
            }
            return new VisualDelegate(child);
        }

        /// <summary>Calls a public method of an embedded child applet.</summary>
        protected Result CallChildApplet(VisualDelegate child, string method, params object[] args)
        {
            object[] arguments = args ?? new object[0];
            MethodInfo found = child.Applet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == arguments.Length)
                ?? child.Applet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1 && args == null);
            if (found == null) return new Result(0, ResultSeverity.Error, child.Moniker + " has no method " + method + ".");
            if (found.GetParameters().Length == 1 && args == null) arguments = new object[] { null };
            try { return found.Invoke(child.Applet, arguments) as Result ?? Result.Success; }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        protected object GetDelegateProperty(VisualDelegate child, string property)
        {
            PropertyInfo info = child.Applet.GetType().GetProperty(property);
            return info == null ? null : info.GetValue(child.Applet, null);
        }

        protected Result ValidateChildApplets(IEnumerable<VisualDelegate> children)
        {
            Result res = Result.Success;
            foreach (VisualDelegate child in children)
                if (child.Applet.GetType().GetMethod("OnValidate", Type.EmptyTypes) != null) res += CallChildApplet(child, "OnValidate");
            return res;
        }

        protected object GetControlValueContaining(string part) { return GetControlValContaining(part); }

        protected Result SetControlValueContaining(string part, object value)
        {
            foreach (DictionaryEntry entry in VContext.ControlValues)
                if (entry.Key.ToString().Contains(part)) return SetControlValue(entry.Key.ToString(), value);
            return Result.Success;
        }

        protected Result SwapView(string containerId, string pageUrl, out CmdSwapView command)
        {
            command = new CmdSwapView(containerId, pageUrl);
            return SwapView(containerId, pageUrl);
        }

        protected void EnableControl(string id, bool enabled) { SetControlAttribute(GetDecoratedName(id), "Enabled", enabled); }

        /// <summary>Keeps the grids' states as the user left them (the host holds them in the controls already).</summary>
        protected void UpdateGridStates() { }

        protected void RemoveExtensionChild(AgencyPageExtension extension) { RemoveExtensionChild(extension, true); }
        protected void RemoveExtensionChild(AgencyPageExtension extension, bool removeComponent) { m_Children.Remove(extension.AppletMoniker ?? ""); }

        protected T NewComponent<T>() { return ServerApplication.NewComponent<T>(); }

        protected Result LoadLocalString(ref string text, string key) { text = LoadLocalString(key); return Result.Success; }

        protected Result OpenErrorBox(Result result) { return AppletHost.MessageBox(result.Description, CmdShowMessageBox.MessageBoxType.Error, null, null); }

        /// <summary>Opens the info viewer of a business object.</summary>
        protected Result OpenInfoViewer(Welririx.Core.Business.IComponent component, string view)
        {
            AppletHost.Write("Info viewer opened: " + (component == null ? "null" : component.GetType().Name + " " + component.PrimaryKey));
            return Result.Success;
        }

        /// <summary>Opens the platform's search of the business object bound to the control that raised the event.</summary>
        protected Result SystemPopupSearch(EventDelegate callback)
        {
            return CallChildApplet("Welririx.Search.SystemPopupSearchApplet", callback, new object[] { VContext.SourceID ?? "" });
        }

        public virtual Result HandleMapEvent(string mapId) { return Result.Success; }

        /// <summary>The search form's result columns (the job list's, as service request fields) and the criteria the user
        /// typed into it (the request type or number).</summary>
        protected Result GetDerivedSelectsAndWheres(ref DBOperativeCollection selects, ref DBOperativeCollection wheres, bool excludeFormCriteria)
        {
            if (selects == null) selects = new DBOperativeCollection();
            if (wheres == null) wheres = new DBOperativeCollection();
            if (selects.Count == 0)
                foreach (string field in new[] { "ServiceRequestNumber", "RequestType.RequestDescription", "RequestType.Category", "Priority.Code", "InitiatedDateTime", "Address.AddressKey", "Address.GPSXCoordinate", "Address.GPSYCoordinate" })
                    selects.Add(new IDOperativeByCommonID("CRM", "ServiceRequest." + field));
            if (excludeFormCriteria) return Result.Success;
            string[][] criteria = { new[] { "SearchEdit_ebRequestType", "RequestType.RequestType" }, new[] { "SearchEdit_ebServiceRequestNumber", "ServiceRequestNumber" } };
            foreach (string[] criterion in criteria)
            {
                string value = System.Convert.ToString(GetControlValue(GetDecoratedName(criterion[0])));
                if (!string.IsNullOrEmpty(value)) wheres.Add(new IDOperativeByCommonID("CRM", "ServiceRequest." + criterion[1], ComparisonOperator.Equal, value));
            }
            return Result.Success;
        }
    }
}

namespace Welririx.Search
{
    /// <summary>The platform's search popup: a grid of the employees (the console's searchable fields are employees); closes with the grid state.</summary>
    public partial class SystemPopupSearchApplet : Welririx.UI.Web.ChildVisualApplet
    {
        public const string SearchGridName = "gdSystemSearch";

        public Result InitView(string sourceId)
        {
            Page = new Welririx.UI.Web.Controls.Page();
            var grid = new Grid { ID = SearchGridName, KeyColumn = "EmployeeID" };
            Page.Controls.Add(grid);
            var data = new DataTable();
            foreach (string column in new[] { "EmployeeID", "FirstName", "LastName" }) data.Columns.Add(column);
            foreach (DataRow row in Store.Rows("Employee")) data.Rows.Add(row["EmployeeID"], row["FirstName"], row["LastName"]);
            grid.AddData(data);
            return OpenModalWindow(null, 600, 400, "Search");
        }

        public Result SelectRecord() { return CloseModalView(GetControlValue(SearchGridName)); }
        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.Core.Business
{
    /// <summary>The business object base: its child components by name.</summary>
    public abstract partial class Component
    {
        public ComponentChildren Children { get; } = new ComponentChildren();
    }

    public partial class ComponentChildren : Dictionary<string, object>
    {
        public new object this[string name] { get { object child; return TryGetValue(name, out child) ? child : null; } set { base[name] = value; } }
        public void RemoveByRef(object child) { foreach (string key in Keys.Where(k => base[k] == child).ToList()) Remove(key); }
    }

    public abstract partial class StoreComponent : Component { }
}

namespace Welririx.Core
{
    public static partial class ServerApplication
    {
        public static void AddUserWarningToWebContext(Result warning) { Welririx.UI.Web.AppletHost.Write("Warning: " + warning.Description); }

        /// <summary>The page extension of a detail page class: the class, with its page in the web root
        /// ("Welririx.CRM.CallCentre.DetailPages.LeakDetails" is ~/CRM/CallCentre/DetailPages/LeakDetails.ascx).</summary>
        public static Result GetPageExtension(string className, ref AgencyPageExtension extension)
        {
            string url = "~/" + (className.StartsWith("Welririx.") ? className.Substring("Welririx.".Length) : className).Replace('.', '/') + ".ascx";
            if (!System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(url)))
                return new Result(0, ResultSeverity.Error, "The detail page class " + className + " has no page " + url + ".");
            extension = new AgencyPageExtension { AppletMoniker = className, ChildMoniker = className, PageUrl = url };
            return Result.Success;
        }
    }
}

namespace Welririx.Core
{
    /// <summary>Puts a phrase in the user's language: the text of the local string the phrase names.</summary>
    public static partial class Translator
    {
        public static string Translate(string phrase) { return ServerApplication.Strings.LoadLocalString(phrase, null); }
    }
}

namespace Welririx.CRM.CallCentre
{
    /// <summary>The call centre's phrases, each the key of its local string.</summary>
    public static partial class CallCentrePhrases
    {
        public const string SelectExistingRequest = "SelectExistingRequest";
    }
}

namespace Welririx.Core.AccessControl
{
    public partial interface IAccessUser { bool HaveAccRight(string path); }

    public partial class AccessUser
    {
        /// <summary>Whether the user has the access item of that path (AccessItem.AccessName).</summary>
        public bool HaveAccRight(string path)
        {
            System.Data.DataRow item = Store.Find("AccessItem", "AccessName", path);
            return item != null && HasAccess(Store.ToInt(item["AccessId"]));
        }
    }
}
