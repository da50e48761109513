// Stand-in for the platform: its web runtime. It creates applets from their monikers, builds their
// views with ASP.NET, dispatches user actions to them and collects what would go to the browser.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    public static partial class AppletHost
    {
        private static readonly List<VisualApplet> s_Applets = new List<VisualApplet>();
        private static StringBuilder s_Output = new StringBuilder();
        private static VisualApplet s_Loading;
        private static VisualApplet s_Starting;
        private static string[] s_PendingView;
        private static Result s_LoadResult;
        private static EventDelegate s_MessageBoxCallback;
        private static readonly List<KeyValuePair<VisualApplet, Controls.Page>> s_ViewsUnderWindows = new List<KeyValuePair<VisualApplet, Controls.Page>>();
        private static int s_NextInstance;
        private static IAccessUser s_User;

        /// <summary>The signed-in user: the first user of the store's User table.</summary>
        public static IAccessUser CurrentUser
        {
            get { return s_User ?? (s_User = new AccessUser(Store.Rows("User").Select(r => r["UserName"].ToString()).FirstOrDefault() ?? "")); }
        }

        public static VisualApplet Active { get { return s_Applets.LastOrDefault(); } }

        public static void Write(string line) { s_Output.AppendLine(line); }

        internal static string NewInstanceId() { return "A" + (++s_NextInstance); }

        #region Controls of a view
        public static IEnumerable<Control> AllControls(Control root)
        {
            if (root == null) yield break;
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }

        public static Control FindById(Control root, string id)
        {
            if (id == null) return null;
            return AllControls(root).FirstOrDefault(c => c.ID == id);
        }
        #endregion

        #region Views
        /// <summary>Builds the view from its page; the page hands itself to the applet and runs InitialLoad.</summary>
        internal static Result ShowView(VisualApplet applet, string url, string message)
        {
            if (s_Starting == applet) { s_PendingView = new[] { url, message }; return Result.Success; }
            Write(message);
            if (string.IsNullOrEmpty(url)) return applet.RunInitialLoad();
            var output = new StringWriter();
            VisualApplet previous = s_Loading;
            s_Loading = applet;
            s_LoadResult = null;
            string path = url.TrimStart('~', '/');
            HttpContext saved = HttpContext.Current;
            HttpRuntime.ProcessRequest(new PlatformRequest(path, output));
            HttpContext.Current = saved;
            s_Loading = previous;
            if (s_LoadResult == null)
                return new Result(0, ResultSeverity.Error, "The view " + url + " could not be built: " + ErrorText(output.ToString()));
            return s_LoadResult;
        }

        private static string ErrorText(string html)
        {
            string text = System.Text.RegularExpressions.Regex.Replace(html, "(?s)<style.*?</style>|<!--.*?-->", " ");
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", " ");
            text = System.Text.RegularExpressions.Regex.Replace(HttpUtility.HtmlDecode(text), @"\s+", " ").Trim();
            return text.Length > 1500 ? text.Substring(0, 1500) : text;
        }

        internal static bool IsBuildingView(VisualApplet applet) { return s_Loading == applet; }

        internal static void PageLoaded(Controls.Page page)
        {
            if (s_Loading == null || s_Loading.Page != null) return;
            s_Loading.Page = page;
            try
            {
                s_LoadResult = s_Loading.RunInitialLoad() ?? Result.Success;
                if (s_LoadResult.IsSuccess) s_LoadResult += FillTabPanes(s_Loading);
            }
            catch (Exception e) { s_LoadResult = new Result(0, ResultSeverity.Error, e.ToString(), e); }
        }

        /// <summary>A modal page opened by an applet that has its view: a window of that applet over its view. The page is built
        /// as a view is (InitialLoad runs), and the applet's controls are the window's until it closes.</summary>
        internal static Result OpenWindow(VisualApplet applet, string url, string message)
        {
            Controls.Page view = applet.Page;
            applet.Page = null;
            Result result = ShowView(applet, url, message);
            if (applet.Page == null) applet.Page = view;
            else s_ViewsUnderWindows.Add(new KeyValuePair<VisualApplet, Controls.Page>(applet, view));
            return result;
        }

        internal static bool HasWindow(VisualApplet applet) { return s_ViewsUnderWindows.Any(v => v.Key == applet); }

        /// <summary>Closes the applet's last window; a method named first is then called with the other values.</summary>
        internal static Result CloseWindow(VisualApplet applet, object[] values)
        {
            if (values.Length == 1 && values[0] is object[]) values = (object[])values[0];
            Write("Window closed" + (values.Length == 0 ? "" : ": " + string.Join(", ", values.Select(Format))));
            KeyValuePair<VisualApplet, Controls.Page> under = s_ViewsUnderWindows.Last(v => v.Key == applet);
            s_ViewsUnderWindows.Remove(under);
            applet.Page = under.Value;
            if (values.Length > 0 && values[0] is string)
                return (Result)InvokeByArguments(applet, (string)values[0], values.Skip(1).ToArray()) ?? Result.Success;
            return Result.Success;
        }

        /// <summary>Loads a user control into the container with that ID, in place of what it held.</summary>
        internal static Result LoadInto(VisualApplet applet, string containerId, string url)
        {
            Control container = FindById(applet.Page, containerId);
            if (container == null) return new Result(0, ResultSeverity.Error, "The view has no container '" + containerId + "'.");
            Control content = applet.Page.LoadControl("~/" + url.TrimStart('~', '/'));
            content.ID = containerId + "_content";
            container.Controls.Clear();
            container.Controls.Add(content);
            Write("Swapped " + url + " into " + containerId);
            return Result.Success;
        }

        /// <summary>
        /// A tab pane holds every tab's content from the start: each tab's swap rule fills it, then the
        /// select rule of the pane's selected tab makes that tab the current one.
        /// </summary>
        private static Result FillTabPanes(VisualApplet applet)
        {
            Result result = Result.Success;
            foreach (TabPane pane in AllControls(applet.Page).OfType<TabPane>().ToList())
            {
                applet.VContext.SourceID = pane.ID;
                foreach (TabPage tab in pane.Pages.Where(t => !string.IsNullOrEmpty(t.SwapRule)).ToList())
                    result += (Result)InvokeByArguments(applet, tab.SwapRule, new object[] { tab.ID });
                TabPage selected = pane.Pages.FirstOrDefault(t => t.ID == pane.SelectedTab && !string.IsNullOrEmpty(t.OnSelectRule));
                if (selected != null) result += (Result)InvokeByArguments(applet, selected.OnSelectRule, new object[] { selected.ID });
            }
            return result;
        }
        #endregion

        #region Applets
        private static VisualApplet Create(string moniker)
        {
            Type type = ServerApplication.FindType(moniker);
            if (type == null || !typeof(VisualApplet).IsAssignableFrom(type))
                throw new ResultException(new Result(0, ResultSeverity.Error, "No applet '" + moniker + "'."));
            return (VisualApplet)Activator.CreateInstance(type);
        }

        /// <summary>Starts an applet as the platform does: SetDefaultValues, InitView(args), its view, InitialLoad.</summary>
        private static Result Start(VisualApplet applet, object[] args)
        {
            s_Applets.Add(applet);
            Result result = applet.RunSetDefaultValues();
            if (!result.IsSuccess) return result;
            // As on the platform, the view is built (and InitialLoad runs) once InitView has returned.
            VisualApplet starting = s_Starting;
            s_Starting = applet;
            s_PendingView = null;
            try { result = (Result)InvokeByArguments(applet, "InitView", args); }
            finally { s_Starting = starting; }
            string[] pending = s_PendingView;
            s_PendingView = null;
            if (pending != null && result != null && result.IsSuccess && s_Applets.Contains(applet)) result += ShowView(applet, pending[0], pending[1]);
            if (s_Applets.Contains(applet)) applet.RunSaveStateSettings();
            return result;
        }

        public static Result Open(string moniker, object[] args)
        {
            return Start(Create(moniker), args);
        }

        internal static Result OpenChild(VisualApplet parent, string moniker, EventDelegate callback, object args)
        {
            VisualApplet child = Create(moniker);
            child.Parent = parent;
            child.Callback = callback;
            object[] arguments = args == null ? new object[0] : (args is object[] ? (object[])args : new[] { args });
            return Start(child, arguments);
        }

        internal static Result Close(VisualApplet applet, object[] values, string message)
        {
            if (values != null && values.Length == 1 && values[0] is object[]) values = (object[])values[0];
            Write(message + (values == null ? "" : ": " + string.Join(", ", values.Select(Format))));
            applet.RunCleanUp();
            s_Applets.Remove(applet);
            if (applet.Callback != null)
                return applet.Callback(values ?? new object[0]);
            return Result.Success;
        }

        internal static Result MessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, CmdShowMessageBox.MessageBoxButton[] buttons)
        {
            Write("MessageBox " + type + ": " + message);
            s_MessageBoxCallback = callback;
            return Result.Success;
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            if (value is GridState) return "GridState(selected " + ((GridState)value).SelectedKey + ")";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Calls the public method of that name whose parameters take the arguments (strings are converted).</summary>
        private static object InvokeByArguments(object target, string name, object[] args)
        {
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length == args.Length ? 0 : 1))
            {
                object[] converted;
                if (TryConvert(method.GetParameters(), args, out converted))
                    return method.Invoke(target, converted);
            }
            throw new ResultException(new Result(0, ResultSeverity.Error, target.GetType().Name + " has no method " + name + " that takes " + args.Length + " argument(s)."));
        }

        private static bool TryConvert(ParameterInfo[] parameters, object[] args, out object[] converted)
        {
            converted = null;
            bool isParams = parameters.Length > 0 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            if (isParams && parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]))
            {
                int number;
                converted = new object[] { args.Select(a => a is string && int.TryParse((string)a, out number) ? number : a).ToArray() };
                return true;
            }
            if (parameters.Length != args.Length) return false;
            converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                object arg = args[i];
                int number;
                if (type == typeof(object) && arg is string && int.TryParse((string)arg, out number)) { converted[i] = number; continue; }
                if (arg == null || type.IsInstanceOfType(arg)) { converted[i] = arg; continue; }
                if (!(arg is string)) return false;
                try { converted[i] = type == typeof(DataTable) ? ReadTable((string)arg) : Store.ConvertTo(arg, type); }
                catch (Exception) { return false; }
            }
            return true;
        }

        /// <summary>A table handed in by the host: a CSV file whose first line names the columns.</summary>
        private static DataTable ReadTable(string file)
        {
            var table = new DataTable();
            string[] lines = File.ReadAllLines(file).Where(l => l.Trim() != "").ToArray();
            foreach (string column in lines[0].Split(',')) table.Columns.Add(column.Trim());
            foreach (string line in lines.Skip(1)) table.Rows.Add(line.Split(',').Select(v => (object)v.Trim()).ToArray());
            return table;
        }
        #endregion

        #region Commands
        /// <summary>Runs one host command and returns what the platform would send to the browser.</summary>
        public static string Execute(string line)
        {
            s_Output = new StringBuilder();
            HttpContext.Current = new HttpContext(new PlatformRequest("", TextWriter.Null));
            string[] words = Split(line);
            Result result;
            try
            {
                result = Run(words, line);
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                result = e is ResultException ? ((ResultException)e).Result : new Result(0, ResultSeverity.Error, e.GetType().Name + ": " + e.Message, e);
            }
            if (words.Length > 0 && words[0] != "set" && words[0] != "show") FillBoundControls();
            Store.Save();
            HttpContext.Current = null;
            return "Result: " + (result == null ? "null" : result.ToString()) + Environment.NewLine + s_Output;
        }

        private static Result Run(string[] words, string line)
        {
            if (words.Length == 0) return Result.Success;
            VisualApplet active = Active;
            switch (words[0])
            {
                case "open":
                    return Open(words[1], words.Skip(2).Cast<object>().ToArray());
                case "set":
                {
                    Control control = FindById(RequireActive().Page, words[1]);
                    if (!(control is IValueControl)) return new Result(0, ResultSeverity.Error, "The view has no control '" + words[1] + "' that takes a value.");
                    string value = line.Trim().Substring(3).Trim().Substring(words[1].Length).Trim();
                    if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"")) value = value.Substring(1, value.Length - 2);
                    ((IValueControl)control).SetUserInput(value);
                    active.VContext.SourceID = control.ID;
                    return Result.Success;
                }
                case "call":
                {
                    RequireActive();
                    List<object> args = words.Skip(2).Cast<object>().ToList();
                    if (args.Count > 0 && ((string)args[0]).StartsWith("@"))
                    {
                        active.VContext.SourceID = ((string)args[0]).Substring(1);
                        args.RemoveAt(0);
                    }
                    PostBoundValues(active);
                    Result retrieved = active.RunRetrieveStateSettings();
                    if (retrieved != null && !retrieved.IsSuccess) return retrieved;
                    Result result = (Result)InvokeByArguments(active, words[1], args.ToArray()) ?? Result.Success;
                    if (s_Applets.Contains(active)) active.RunSaveStateSettings();
                    return result;
                }
                case "answer":
                {
                    // With a method: the answer to a confirm box the page itself shows, which goes to that handler.
                    EventDelegate callback = words.Length > 2 ? (args => (Result)InvokeByArguments(RequireActive(), words[2], args)) : s_MessageBoxCallback;
                    if (words.Length <= 2) s_MessageBoxCallback = null;
                    if (callback == null) return new Result(0, ResultSeverity.Error, "No message box is waiting for an answer.");
                    var button = (CmdShowMessageBox.MessageBoxButton)Enum.Parse(typeof(CmdShowMessageBox.MessageBoxButton), words[1], true);
                    return callback(button);
                }
                case "show":
                    Show(RequireActive());
                    return Result.Success;
                default:
                    return new Result(0, ResultSeverity.Error, "Unknown command '" + words[0] + "' (open, set, call, answer, show).");
            }
        }

        private static VisualApplet RequireActive()
        {
            if (Active == null) throw new ResultException(new Result(0, ResultSeverity.Error, "No applet is open."));
            return Active;
        }

        private static void Show(VisualApplet applet)
        {
            Write("Applet " + applet.GetType().FullName + (applet.Page == null ? " (no view)" : " view " + applet.Page.AppRelativeVirtualPath));
            foreach (Control control in AllControls(applet.Page).Where(c => c.ID != null && c is IValueControl))
                Write("  " + control.ID + " (" + control.GetType().Name + (control.Visible ? "" : ", hidden") + ") = " + ((IValueControl)control).Show());
        }

        private static string[] Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(current.ToString()); current.Clear(); any = false; }
                else { current.Append(c); any = true; }
            }
            if (any) words.Add(current.ToString());
            return words.ToArray();
        }
        #endregion

        private class PlatformRequest : SimpleWorkerRequest
        {
            private readonly string m_Path;

            public PlatformRequest(string page, TextWriter output) : base(page, "", output) { m_Path = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/" + page; }

            public override string GetUriPath() { return m_Path; }
            public override string GetFilePath() { return m_Path; }
            public override string GetPathInfo() { return ""; }
            public override string GetFilePathTranslated() { return System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, m_Path.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length + 1)); }
        }
    }
}
