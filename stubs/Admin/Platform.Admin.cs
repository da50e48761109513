// Stand-in for the platform: the class version attribute, null defaults, the data provider's transactions
// (snapshots of the store) and the agency's page extension files, as the admin's code calls them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Welririx.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class ClassVersionAttribute : Attribute
    {
        public ClassVersionAttribute(string version) { }
    }

    public static partial class NullDefault
    {
        public const string StringDefault = "";
        public const bool BoolDefault = false;
    }

    public static partial class Store
    {
        private static readonly Dictionary<string, DataSet> s_Snapshots = new Dictionary<string, DataSet>();

        /// <summary>Keeps a copy of the store under the transaction's name.</summary>
        public static void BeginTransaction(string name) { s_Snapshots[name] = Data.Copy(); }

        public static void Commit(string name) { s_Snapshots.Remove(name); }

        /// <summary>Puts the store back as it was when the transaction began.</summary>
        public static void Rollback(string name)
        {
            DataSet snapshot;
            if (!s_Snapshots.TryGetValue(name, out snapshot)) return;
            m_Data = snapshot;
            s_Snapshots.Remove(name);
        }
    }
}

namespace Welririx.Core.Data
{
    /// <summary>The user's data provider: named transactions over the store.</summary>
    public partial class DataProvider
    {
        public Result BeginTransaction(string name) { Store.BeginTransaction(name); return Result.Success; }
        public Result Commit(string name) { Store.Commit(name); return Result.Success; }
        public Result Rollback(string name) { Store.Rollback(name); return Result.Success; }
    }
}

namespace Welririx.Core.AccessControl
{
    using Welririx.Core.Business;
    using Welririx.Core.Data;

    public partial interface IAccessUser
    {
        string ProviderName { get; }
        DataProvider GetProvider();
    }

    public partial class AccessUser
    {
        private static readonly DataProvider s_Provider = new DataProvider();
        public string ProviderName { get { return "Store"; } }
        public DataProvider GetProvider() { return s_Provider; }
    }

    public partial interface IAccessItem
    {
        string AccessName { get; set; }
        IAccessGroup AccessGroup { get; set; }
        Result Add();
        Result Delete();
    }

    public partial class AccessItem
    {
        public int AccessGroupKey { get; set; }

        public IAccessGroup AccessGroup
        {
            get { var group = new AccessGroup(); group.AccessGroupKey = AccessGroupKey; if (AccessGroupKey > 0) group.LoadByKey(); return group; }
            set { AccessGroupKey = value == null ? 0 : value.AccessGroupKey; }
        }
    }

    public partial interface IAccessGroup
    {
        int AccessGroupKey { get; set; }
        Result Load(DBOperativeCollection wheres);
    }

    /// <summary>A group of access items; groups nest through AccessGroupParent.</summary>
    public partial class AccessGroup : StoreComponent, IAccessGroup
    {
        protected override string TableName { get { return "AccessGroup"; } }
        protected override string KeyField { get { return "AccessGroupKey"; } }
        public int AccessGroupKey { get; set; }
        public string AccessGroupName { get; set; }
        public int AccessGroupParent { get; set; }

        public Result Load(DBOperativeCollection wheres)
        {
            foreach (DataRow row in wheres.Select(TableName)) { FromRow(row); return Result.Success; }
            IsLoaded = false;
            return Result.NoDataFound;
        }
    }
}

namespace Welririx.UI.Web
{
    using Welririx.Core;

    public static partial class AgencyCompLinkManager
    {
        /// <summary>Deletes the agency's page class files (ClassName.*) from the folder of its description.</summary>
        public static Result DeleteAgencyClassAndFiles(string classDescription, string className)
        {
            string folder = Path.Combine(ServerApplication.Path, classDescription.Replace('.', '/'));
            if (!Directory.Exists(folder)) return Result.NoDataFound;
            foreach (string file in Directory.GetFiles(folder, className + ".*")) File.Delete(file);
            return Result.Success;
        }
    }
}

namespace Welririx.Core
{
    public partial class Result
    {
        public Result(long code, ResultSeverity severity, string description) : this(null, (int)code, severity, description, null) { }
    }
}
