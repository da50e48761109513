// Stand-in for the platform: business object events, their formulas (event handlers) and the formula
// builder. A handler's SourceCode is C#: the body of "public static object <MethodName>(object[] args)";
// lines that start with ' are comments, as in the platform's formula templates. CodeDom compiles it.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core
{
    public partial interface IWelririxEvent
    {
        string ProductFamilyName { get; set; }
        string BusinessObjectName { get; set; }
        string Name { get; set; }
        string DefaultComment { get; set; }
        string DefaultMethodPrefix { get; set; }
        IEventHandlerCollection AssociatedEvents { get; }
        Result Load();
    }

    /// <summary>An event of a business object (family, object, name) that formulas can handle.</summary>
    public partial class WelririxEvent : StoreComponent, IWelririxEvent
    {
        private EventHandlerCollection m_AssociatedEvents;
        protected override string TableName { get { return "WelririxEvent"; } }
        protected override string KeyField { get { return "EventKey"; } }
        public int EventKey { get; set; }
        public string ProductFamilyName { get; set; }
        public string BusinessObjectName { get; set; }
        public string Name { get; set; }
        public string DefaultComment { get; set; }
        public string DefaultMethodPrefix { get; set; }

        public IEventHandlerCollection AssociatedEvents
        {
            get { return m_AssociatedEvents ?? (m_AssociatedEvents = new EventHandlerCollection(this)); }
        }

        /// <summary>"Welririx.CRM" and "CRM" name the same family.</summary>
        internal static string Family(string name) { return (name ?? "").StartsWith("Welririx.") ? name.Substring("Welririx.".Length) : (name ?? ""); }

        internal bool Matches(DataRow row)
        {
            return Store.Matches(Family(row["ProductFamilyName"].ToString()), Family(ProductFamilyName))
                && Store.Matches(row["BusinessObjectName"], BusinessObjectName) && Store.Matches(row[row.Table.Columns.Contains("EventName") ? "EventName" : "Name"], Name);
        }

        public override Result Load()
        {
            DataRow row = Store.Rows(TableName).FirstOrDefault(Matches);
            if (row == null) { IsLoaded = false; return Result.NoDataFound; }
            FromRow(row);
            m_AssociatedEvents = null;
            return Result.Success;
        }
    }

    public partial interface IEventHandler
    {
        object PrimaryKey { get; set; }
        int HandlerKey { get; set; }
        string HandlerDisplayName { get; set; }
        string Comments { get; set; }
        IWelririxEvent Event { get; set; }
        string MethodName { get; set; }
        string DllName { get; set; }
        string DllVersion { get; set; }
        string SourceCode { get; set; }
        string ExtraDLLsToInclude { get; set; }
        bool Active { get; set; }
        Result Load();
        Result LoadByKey();
        Result LoadByDisplayName(string moniker, string eventName);
        Result Add();
        Result Update();
        Result Delete();
        Result Clear();
        Result BeginTransaction();
        Result BeginTransaction(string name);
        Result CommitTransaction();
        Result CommitTransaction(string name);
        Result RollBackTransaction();
        Result RollBackTransaction(string name);
    }

    /// <summary>A formula: C# source handling one event, built into the agency's formula DLL.</summary>
    public partial class EventHandler : StoreComponent, IEventHandler
    {
        protected override string TableName { get { return "EventHandler"; } }
        protected override string KeyField { get { return "HandlerKey"; } }
        public int HandlerKey { get; set; }
        public string HandlerDisplayName { get; set; }
        public string Comments { get; set; }
        public string ProductFamilyName { get; set; }
        public string BusinessObjectName { get; set; }
        public string EventName { get; set; }
        public string MethodName { get; set; }
        public string DllName { get; set; }
        public string DllVersion { get; set; }
        public string SourceCode { get; set; }
        public string ExtraDLLsToInclude { get; set; }
        public bool Active { get; set; }

        public IWelririxEvent Event
        {
            get
            {
                var e = new WelririxEvent { ProductFamilyName = ProductFamilyName, BusinessObjectName = BusinessObjectName, Name = EventName };
                e.Load();
                return e;
            }
            set { ProductFamilyName = value.ProductFamilyName; BusinessObjectName = value.BusinessObjectName; EventName = value.Name; }
        }

        /// <summary>Loads the handler of that display name for the event of a business object (moniker).</summary>
        public Result LoadByDisplayName(string moniker, string eventName)
        {
            var e = new WelririxEvent { ProductFamilyName = Moniker.GetFamilyName(moniker), BusinessObjectName = Moniker.GetCompName(moniker), Name = eventName };
            DataRow row = Store.Rows(TableName).FirstOrDefault(r => e.Matches(r) && Store.Matches(r["HandlerDisplayName"], HandlerDisplayName));
            if (row == null) { HandlerKey = 0; IsLoaded = false; return Result.NoDataFound; }
            FromRow(row);
            return Result.Success;
        }

        public override Result BeginTransaction(string name) { Store.BeginTransaction(name); return Result.Success; }
        public override Result CommitTransaction(string name) { Store.Commit(name); return Result.Success; }
        public override Result RollBackTransaction(string name) { Store.Rollback(name); return Result.Success; }
    }

    public partial interface IEventHandlerCollection
    {
        int Count { get; }
        IEventHandler this[int index] { get; }
        Result Load();
        Result LoadSameDllHandlers(string dllName);
        Result Update();
    }

    public partial class EventHandlerCollection : IEventHandlerCollection
    {
        private readonly List<IEventHandler> m_Handlers = new List<IEventHandler>();
        private readonly WelririxEvent m_Event;

        public EventHandlerCollection() { }
        internal EventHandlerCollection(WelririxEvent owner) { m_Event = owner; }

        public int Count { get { return m_Handlers.Count; } }
        public IEventHandler this[int index] { get { return m_Handlers[index]; } }

        private Result LoadWhere(Func<DataRow, bool> condition)
        {
            m_Handlers.Clear();
            foreach (DataRow row in Store.Rows("EventHandler").Where(condition).ToList())
            {
                var handler = new EventHandler();
                handler.HandlerKey = Store.ToInt(row["HandlerKey"]);
                handler.LoadByKey();
                m_Handlers.Add(handler);
            }
            return m_Handlers.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        /// <summary>The handlers of the owning event, or every handler.</summary>
        public Result Load() { return LoadWhere(r => m_Event == null || m_Event.Matches(r)); }

        /// <summary>The handlers built into the same formula DLL (its name, whatever its version suffix).</summary>
        public Result LoadSameDllHandlers(string dllName)
        {
            return LoadWhere(r => Store.Matches(FormulaBuilder.BaseDllName(r["DllName"].ToString()), dllName));
        }

        public Result Update()
        {
            Result result = Result.Success;
            foreach (IEventHandler handler in m_Handlers) result += handler.Update();
            return result;
        }
    }

    public static partial class ServerApplication
    {
        public static string AgencyName { get { return "Agency"; } }

        /// <summary>The folder, under the web root, of the agency's enhancements (formula DLLs in its bin).</summary>
        public static string GetEnhancementDirectory() { return "Enhancements"; }

        /// <summary>Forgets the compiled formulas, so the next call builds them again.</summary>
        public static Result ClearAgencyRuleHandlerCache() { FormulaBuilder.Cache.Clear(); return Result.Success; }

        /// <summary>Runs the formula with that key: its method gets the arguments and its return value comes back.</summary>
        public static Result InvokeSpecificEvent(int handlerKey, IAccessUser user, out object returnValue, params object[] args)
        {
            returnValue = null;
            var handler = new EventHandler { HandlerKey = handlerKey };
            Result result = handler.LoadByKey();
            if (!result.IsSuccess || result.IsNoDataFound)
                return new Result(0, ResultSeverity.Error, "The formula with the key " + handlerKey + " does not exist.");
            try
            {
                Assembly assembly;
                if (!FormulaBuilder.Cache.TryGetValue(handlerKey + ":" + handler.SourceCode, out assembly))
                {
                    result = FormulaBuilder.Compile(new[] { handler }, null, out assembly);
                    if (!result.IsSuccess) return result;
                    FormulaBuilder.Cache[handlerKey + ":" + handler.SourceCode] = assembly;
                }
                returnValue = assembly.GetType(FormulaBuilder.ClassName).GetMethod(handler.MethodName).Invoke(null, new object[] { args });
                return Result.Success;
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                return new Result(0, ResultSeverity.Error, "The formula " + handler.HandlerDisplayName + " failed: " + e.Message, e);
            }
        }
    }

    /// <summary>Turns handlers into C# and compiles them with CodeDom.</summary>
    public static partial class FormulaBuilder
    {
        public const string ClassName = "Welririx.Formulas.Formula";
        internal static readonly Dictionary<string, Assembly> Cache = new Dictionary<string, Assembly>();

        public static string BaseDllName(string dllName) { return Regex.Replace(dllName ?? "", @"\d{3}\.dll$", ".dll"); }

        /// <summary>Compiles the handlers into one class, in memory or into the file given.</summary>
        public static Result Compile(IEnumerable<IEventHandler> handlers, string outputPath, out Assembly assembly)
        {
            assembly = null;
            var code = new StringBuilder("using System; using System.Collections; using System.Data; using Welririx.Core; using Welririx.CRM;\n"
                + "namespace Welririx.Formulas { public static class Formula {\n");
            var parameters = new CompilerParameters { GenerateInMemory = outputPath == null, OutputAssembly = outputPath };
            parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Data.dll", "System.Xml.dll", typeof(FormulaBuilder).Assembly.Location });
            foreach (IEventHandler handler in handlers)
            {
                code.Append("public static object " + handler.MethodName + "(object[] args) {\n");
                foreach (string line in (handler.SourceCode ?? "").Split('\n'))
                    code.Append(line.TrimStart().StartsWith("'") ? "//" + line.TrimEnd('\r') : line.TrimEnd('\r')).Append('\n');
                code.Append("return null; }\n");
                foreach (string dll in (handler.ExtraDLLsToInclude ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    if (!parameters.ReferencedAssemblies.Contains(dll.Trim())) parameters.ReferencedAssemblies.Add(dll.Trim());
            }
            code.Append("} }\n");
            if (outputPath != null) Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults compiled = provider.CompileAssemblyFromSource(parameters, code.ToString());
                var errors = compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => "line " + e.Line + ": " + e.ErrorText).ToList();
                if (errors.Count > 0)
                    return new Result(0, ResultSeverity.Error, "The formula does not compile: " + string.Join("; ", errors));
                if (outputPath == null) assembly = compiled.CompiledAssembly;
            }
            return Result.Success;
        }
    }
}

namespace Welririx.Core.Administration
{
    using Welririx.Core;

    public partial interface IRebuildFormulas
    {
        Result BuildEntireDll(string baseDllName, string dllNameWithSuffix, string productFamily);
        Result RebuildAllFormulas(ref string message);
    }

    /// <summary>Builds the agency's formula DLLs under the enhancement directory's bin folder.</summary>
    public partial class RebuildFormulas : IRebuildFormulas
    {
        private readonly string m_Path;

        public RebuildFormulas(string path, string providerName, string userName) { m_Path = path; }

        private string BinPath(string dllName) { return Path.Combine(m_Path, ServerApplication.GetEnhancementDirectory(), "bin", dllName); }

        /// <summary>Compiles the active handlers of one formula DLL into its new (suffixed) file.</summary>
        public Result BuildEntireDll(string baseDllName, string dllNameWithSuffix, string productFamily)
        {
            var handlers = new EventHandlerCollection();
            handlers.LoadSameDllHandlers(baseDllName);
            Assembly assembly;
            return FormulaBuilder.Compile(Enumerable.Range(0, handlers.Count).Select(i => handlers[i]).Where(h => h.Active), BinPath(dllNameWithSuffix), out assembly);
        }

        /// <summary>Compiles every formula DLL again; the errors go into the message.</summary>
        public Result RebuildAllFormulas(ref string message)
        {
            var all = new EventHandlerCollection();
            all.Load();
            foreach (var dll in Enumerable.Range(0, all.Count).Select(i => all[i]).Where(h => h.Active).GroupBy(h => h.DllName))
            {
                Assembly assembly;
                Result result = FormulaBuilder.Compile(dll, BinPath(dll.Key), out assembly);
                if (!result.IsSuccess) message += result.Description + "\r\n";
            }
            return Result.Success;
        }
    }
}
