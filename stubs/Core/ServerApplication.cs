// Stand-in for the platform: the server application (web root, components by moniker, log, strings).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core
{
    public static partial class ServerApplication
    {
        /// <summary>The physical web root, ending with a separator.</summary>
        public static string Path
        {
            get
            {
                string path = System.Web.HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
                return path.EndsWith("/") || path.EndsWith("\\") ? path : path + "/";
            }
        }

        public static DateTime GetDateNow() { return DateTime.Now; }

        /// <summary>Finds the class a moniker names: the type of that full name, or for an interface the class that implements it.</summary>
        public static Type FindType(string moniker)
        {
            if (System.Web.HttpRuntime.AppDomainAppId != null)
            {
                Type found = System.Web.Compilation.BuildManager.GetType(moniker, false);
                if (found != null) return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type type = assembly.GetType(moniker, false);
                if (type != null) return type;
            }
            return null;
        }

        public static object NewComponent(string moniker, IAccessUser user)
        {
            Type type = FindType(moniker);
            if (type == null) throw new ResultException(new Result(0, ResultSeverity.Error, "Component '" + moniker + "' could not be created."));
            object component = Activator.CreateInstance(type);
            if (component is StoreComponent) ((StoreComponent)component).CurrentUser = user;
            return component;
        }

        public static object NewComponent(string moniker, object context, IAccessUser user) { return NewComponent(moniker, user); }

        public static T NewComponent<T>()
        {
            Type type = typeof(T);
            if (type.IsInterface)
                type = FindType(type.Namespace + "." + type.Name.Substring(1)) ?? type;
            return (T)Activator.CreateInstance(type);
        }

        public static void LogEntry(string source, ResultSeverity severity, int code, string message)
        {
            Welririx.UI.Web.AppletHost.Write("Log " + severity + " (" + source + "): " + message);
        }

        public static partial class Strings
        {
            public static string LoadLocalString(string key, object owner) { return LoadLocalString(key, owner, null); }

            /// <summary>The text of a local string from the store's Strings table; {0}… are filled from args.</summary>
            public static string LoadLocalString(string key, object owner, string[] args)
            {
                DataRow row = Store.Find("LocalString", "Key", key);
                string text = row == null ? key : row["Text"].ToString();
                return args == null || args.Length == 0 ? text : string.Format(text, args);
            }
        }
    }

    public static partial class Moniker
    {
        public static string GetFamilyName(string moniker) { int i = moniker.LastIndexOf('.'); return i < 0 ? "" : moniker.Substring(0, i); }
        public static string GetCompName(string moniker) { return moniker.Substring(moniker.LastIndexOf('.') + 1); }
    }

    public static partial class Converter
    {
        public static int CastToInt(object value) { return Store.ToInt(value); }
        public static string CastToString(object value) { return value == null || value == DBNull.Value ? "" : value.ToString(); }
    }
}

namespace Welririx.Core.Setup
{
    public static partial class XmlUtils
    {
        public static string XmlEscapeString(string value) { return System.Security.SecurityElement.Escape(value ?? ""); }
    }
}
