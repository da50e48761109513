// Stand-in for the platform: the store behind the business objects, kept in memory and in one file in the
// web root between runs, and seeded from the data files in stubs/Data (embedded in this assembly) when there is none.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Welririx.Core
{
    public static partial class Store
    {
        private static DataSet m_Data;
        private static bool m_RowsRemoved;

        /// <summary>The file in the web root that keeps the store between runs.</summary>
        private static string FileName { get { return ServerApplication.Path + "Store.xml"; } }

        public static DataSet Data
        {
            get
            {
                if (m_Data == null)
                {
                    DataSet data = new DataSet("Store");
                    Assembly assembly = typeof(Store).Assembly;
                    if (File.Exists(FileName)) data.ReadXml(FileName, XmlReadMode.ReadSchema);
                    else foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xml")).OrderBy(n => n))
                    {
                        DataSet part = new DataSet();
                        using (var stream = assembly.GetManifestResourceStream(name))
                            part.ReadXml(stream, XmlReadMode.InferSchema);
                        foreach (DataTable table in part.Tables)
                        {
                            if (data.Tables.Contains(table.TableName)) data.Tables[table.TableName].Merge(table, false, MissingSchemaAction.Add);
                            else data.Tables.Add(table.Copy());
                        }
                    }
                    data.AcceptChanges();
                    m_Data = data;
                }
                return m_Data;
            }
        }

        /// <summary>Writes the store to its file when it has changed since it was read or last written.</summary>
        public static void Save()
        {
            if (m_Data == null || !(m_Data.HasChanges() || m_RowsRemoved)) return;
            m_Data.WriteXml(FileName, XmlWriteMode.WriteSchema);
            m_Data.AcceptChanges();
            m_RowsRemoved = false;
        }

        /// <summary>Takes a row out of the store; the store is written at the next save as after any other change.</summary>
        public static void Remove(DataRow row)
        {
            row.Table.Rows.Remove(row);
            m_RowsRemoved = true;
        }

        public static DataTable Table(string name)
        {
            if (!Data.Tables.Contains(name)) Data.Tables.Add(name);
            return Data.Tables[name];
        }

        public static IEnumerable<DataRow> Rows(string table)
        {
            return Table(table).Rows.Cast<DataRow>();
        }

        public static bool Matches(object stored, object value)
        {
            if (stored == null || stored == DBNull.Value) return value == null || (value as string) == "";
            if (value == null) return false;
            if (stored is bool) return (bool)stored == new[] { "y", "1", "true" }.Contains(Convert.ToString(value, CultureInfo.InvariantCulture).ToLowerInvariant());
            return string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        public static DataRow Find(string table, string field, object value)
        {
            DataTable t = Table(table);
            if (!t.Columns.Contains(field)) return null;
            return t.Rows.Cast<DataRow>().FirstOrDefault(r => Matches(r[field], value));
        }

        public static int NextKey(string table, string field)
        {
            DataTable t = Table(table);
            if (!t.Columns.Contains(field)) t.Columns.Add(field);
            return t.Rows.Cast<DataRow>().Select(r => ToInt(r[field])).DefaultIfEmpty(0).Max() + 1;
        }

        public static int ToInt(object value)
        {
            if (value == null || value == DBNull.Value || value.ToString() == "") return 0;
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static object ConvertTo(object value, Type type)
        {
            if (value == null || value == DBNull.Value) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.Parse(type, value.ToString(), true);
            if (type == typeof(bool)) return value.ToString() == "1" || string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            if (value.ToString() == "" && type.IsValueType) return Activator.CreateInstance(type);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace Welririx.Core.Business
{
    using Welririx.Core.AccessControl;

    public partial interface IComponent
    {
        object PrimaryKey { get; set; }
        bool IsLoaded { get; }
        bool AutoLoad { get; set; }
    }

    /// <summary>
    /// A business object kept in a table of the store: its simple public properties
    /// are the table's columns of the same name.
    /// </summary>
    public abstract partial class StoreComponent : IComponent
    {
        protected abstract string TableName { get; }
        protected abstract string KeyField { get; }

        public IAccessUser CurrentUser { get; set; }
        public bool IsLoaded { get; protected set; }
        public bool AutoLoad { get; set; }

        public virtual object PrimaryKey
        {
            get { return GetType().GetProperty(KeyField).GetValue(this, null); }
            set { PropertyInfo p = GetType().GetProperty(KeyField); p.SetValue(this, Store.ConvertTo(value, p.PropertyType), null); }
        }

        private IEnumerable<PropertyInfo> Fields()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != "PrimaryKey" && p.Name != "AutoLoad" &&
                    (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(decimal)));
        }

        /// <summary>Fills the object from a store row; related objects are filled by the derived class.</summary>
        protected virtual void FromRow(DataRow row)
        {
            foreach (PropertyInfo p in Fields())
                if (row.Table.Columns.Contains(p.Name))
                    p.SetValue(this, Store.ConvertTo(row[p.Name], p.PropertyType), null);
            IsLoaded = true;
        }

        protected virtual void ToRow(DataRow row)
        {
            foreach (PropertyInfo p in Fields())
            {
                if (!row.Table.Columns.Contains(p.Name)) row.Table.Columns.Add(p.Name);
                object value = p.GetValue(this, null);
                row[p.Name] = value == null ? (object)DBNull.Value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        protected Result LoadWhere(string field, object value)
        {
            DataRow row = Store.Find(TableName, field, value);
            if (row == null) { IsLoaded = false; return Result.NoDataFound; }
            FromRow(row);
            return Result.Success;
        }

        public virtual Result LoadByKey() { return LoadWhere(KeyField, PrimaryKey); }
        public virtual Result Load() { return LoadByKey(); }

        public virtual Result Add()
        {
            DataTable table = Store.Table(TableName);
            if (Store.ToInt(PrimaryKey) <= 0) PrimaryKey = Store.NextKey(TableName, KeyField);
            DataRow row = table.NewRow();
            ToRow(row);
            table.Rows.Add(row);
            IsLoaded = true;
            return Result.Success;
        }

        public virtual Result Update()
        {
            DataRow row = Store.Find(TableName, KeyField, PrimaryKey);
            if (row == null) return Result.NoDataFound;
            ToRow(row);
            return Result.Success;
        }

        public virtual Result Delete()
        {
            DataRow row = Store.Find(TableName, KeyField, PrimaryKey);
            if (row == null) return Result.NoDataFound;
            Store.Remove(row);
            return Result.Success;
        }

        public virtual Result Clear()
        {
            foreach (PropertyInfo p in Fields())
                p.SetValue(this, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : (p.PropertyType == typeof(string) ? "" : null), null);
            IsLoaded = false;
            return Result.Success;
        }

        public virtual Result BeginTransaction() { return Result.Success; }
        public virtual Result BeginTransaction(string name) { return Result.Success; }
        public virtual Result CommitTransaction() { return Result.Success; }
        public virtual Result CommitTransaction(string name) { return Result.Success; }
        public virtual Result RollBackTransaction() { return Result.Success; }
        public virtual Result RollBackTransaction(string name) { return Result.Success; }
    }
}
