// Stand-in for the platform: the data layer's schemas, unions, data source and paged results. A query is
// evaluated against the store through the business objects: the first part of a common ID names
// the business object (in the schema's module), the rest is a path of its properties ("CustomerCall.Contact.City"),
// and a column takes the database's name where the module reads it by that name (SERVNO, HISTKEY, GPSX…).
// Given SQL (IDOpFreeForm) is read against the record's physical columns; a union lines its parts up by position.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data.Paging
{
    /// <summary>A page of a result: a table.</summary>
    public partial class DataTablePager : DataTable
    {
        public DataTablePager() { }
        public DataTablePager(DataTable table) : base(table == null ? "" : table.TableName) { if (table != null) Merge(table); }
        public new DataTablePager Copy() { return new DataTablePager(this); }
    }

    public partial class DataSetPager
    {
        public List<DataTablePager> Tables { get; } = new List<DataTablePager>();
    }
}

namespace Welririx.Core.Data
{
    public partial class CDBSchema { }

    public partial class SchemaLoader
    {
        public Result GenerateSchemaByCommonID(string schemaName, string commonId, out CDBSchema schema)
        {
            schema = new CDBSchema();
            return Result.Success;
        }

        public Result AddToSchemaByCommonID(string schemaName, string commonId, ref CDBSchema schema)
        {
            if (schema == null) schema = new CDBSchema();
            return Result.Success;
        }
    }

    public partial class DataProvider
    {
        public PlatformVendor PlatformVendor { get { return PlatformVendor.SQLSERVER; } }
    }

    /// <summary>One part of a union: its selects and its conditions.</summary>
    public partial class DBUnion
    {
        private readonly DBOperativeCollection m_Selects = new DBOperativeCollection();
        private readonly DBOperativeCollection m_Wheres = new DBOperativeCollection();
        public DBUnion() { }
        public DBUnion(DBOperativeCollection selects, DBOperativeCollection wheres) { m_Selects.AddRange(selects ?? new DBOperativeCollection()); m_Wheres.AddRange(wheres ?? new DBOperativeCollection()); }
        public void Add(IDOperative select, IDOperative where) { if (select != null) m_Selects.Add(select); if (where != null) m_Wheres.Add(where); }
        public DBOperativeCollection GetSelects() { return m_Selects; }
        public DBOperativeCollection GetWheres() { return m_Wheres; }
    }

    public partial class DBUnionCollection : List<DBUnion>
    {
        public void AddUnion(DBOperativeCollection selects, DBOperativeCollection wheres, CDBSchema schema) { Add(new DBUnion(selects, wheres)); }
        public void AddUnion(DBUnion union) { Add(union); }
    }

    public partial class DataSource
    {
        private static readonly Dictionary<string, string> s_Columns = new Dictionary<string, string>
        {
            { "ServiceRequestNumber", "SERVNO" }, { "WorkOrderNumber", "HISTKEY" }, { "Address.GPSXCoordinate", "GPSX" }, { "Address.GPSYCoordinate", "GPSY" }, { "Priority.Code", "Priority" }
        };

        /// <summary>The database column a select gives: the table's column name where the code reads it by that name, else the field's name.</summary>
        internal static string ColumnName(IDOperativeByCommonID column)
        {
            string path = column.CommonID.Substring(column.CommonID.IndexOf('.') + 1);
            string name;
            return s_Columns.TryGetValue(path, out name) ? name : column.FieldName;
        }

        public int MaxRecords { get; set; }

        public Result Init(CDBSchema schema, DataProvider provider) { return Result.Success; }

        public Result Select_AsSingleTable(DBOperativeCollection selects, DBOperativeCollection wheres, DBOperativeCollection orderBy, out DataSetPager result)
        {
            result = new DataSetPager();
            result.Tables.Add(Select(selects, wheres));
            return Result.Success;
        }

        public Result Select_AsSingleTable(DBOperativeCollection selects, DBOperativeCollection wheres, ref DataSetPager result)
        {
            return Select_AsSingleTable(selects, wheres, null, out result);
        }

        public Result Select_AsSingleTable(DBUnionCollection unions, DBOperativeCollection orderBy, out DataSetPager result)
        {
            result = new DataSetPager();
            DataTablePager table = null;
            foreach (DBUnion union in unions)
            {
                DataTablePager part = Select(union.GetSelects(), union.GetWheres());
                if (table != null && part.Columns.Count != table.Columns.Count)
                    throw new FormatException("All queries combined using a UNION must have an equal number of expressions in their target lists.");
                if (table == null) table = part;
                else foreach (DataRow row in part.Rows) table.Rows.Add(row.ItemArray);
            }
            result.Tables.Add(table ?? new DataTablePager());
            return Result.Success;
        }

        public Result Select_AsSingleTable(DBUnionCollection unions, ref DataSetPager result) { return Select_AsSingleTable(unions, null, out result); }

        /// <summary>The physical columns given SQL names, as paths of the record's properties: the request's (CUSTPROB),
        /// the work order's (HISTORY), or those of the address of either (ADDRESS).</summary>
        private static readonly Dictionary<string, string> s_PhysicalColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ADDRESS.GPSX", "*.Address.GPSXCoordinate" }, { "ADDRESS.GPSY", "*.Address.GPSYCoordinate" },
            { "CUSTPROB.SERVNO", "ServiceRequest.ServiceRequestNumber" }, { "CUSTPROB.RESFLAG", "ServiceRequest.IsResolved" },
            { "HISTORY.HISTKEY", "WorkOrder.WorkOrderNumber" }, { "HISTORY.COMPFLAG", "WorkOrder.IsCompleted" }
        };

        /// <summary>The rows of the business object the first field select names that meet the conditions: a column for a
        /// field select, and the columns of given SQL worked out from the record.</summary>
        private DataTablePager Select(DBOperativeCollection selects, DBOperativeCollection wheres)
        {
            var table = new DataTablePager();
            var values = new List<Func<object, object>>();
            selects = selects ?? new DBOperativeCollection();
            IDOperativeByCommonID first = selects.OfType<IDOperativeByCommonID>().FirstOrDefault();
            string root = first == null ? "" : first.CommonID.Split('.')[0];
            foreach (IDOperative select in selects)
            {
                var field = select as IDOperativeByCommonID;
                var given = select as IDOpFreeForm;
                if (field != null)
                {
                    AddColumn(table, ColumnName(field));
                    values.Add(component => Resolve(component, root, field.CommonID));
                }
                else if (given != null)
                    foreach (KeyValuePair<string, Func<DataRow, object>> column in given.Columns())
                    {
                        AddColumn(table, column.Key);
                        values.Add(component => column.Value(PhysicalRow(component, root, given)));
                    }
            }
            if (first == null) return table;
            Type type = ServerApplication.FindType("Welririx." + first.Schema + "." + root);
            if (type == null || !typeof(StoreComponent).IsAssignableFrom(type)) return table;
            foreach (DataRow row in Store.Rows(root).ToList())
            {
                var component = (StoreComponent)Activator.CreateInstance(type);
                component.Fill(row);
                if (!Meets(component, root, wheres, Concatinator.AND)) continue;
                table.Rows.Add(values.Select(value => value(component) ?? DBNull.Value).ToArray());
                if (MaxRecords > 0 && table.Rows.Count >= MaxRecords) break;
            }
            return table;
        }

        private static void AddColumn(DataTable table, string name)
        {
            string unique = name;
            for (int i = 2; table.Columns.Contains(unique); i++) unique = name + i;
            table.Columns.Add(unique, typeof(object));
        }

        /// <summary>A row of the record's physical columns that given SQL names (flags as Y/N); a column that is not the
        /// record's is an error.</summary>
        private static DataRow PhysicalRow(object component, string root, IDOpFreeForm given)
        {
            var table = new DataTable(root);
            var values = new List<object>();
            foreach (string name in given.PhysicalColumns)
            {
                string path;
                if (!s_PhysicalColumns.TryGetValue(name, out path) || !(path.StartsWith("*.") || path.StartsWith(root + ".")))
                    throw new FormatException("Invalid column name '" + name + "' in \"" + given.Sql.Trim() + "\".");
                object value = Resolve(component, root, root + path.Substring(path.IndexOf('.')));
                table.Columns.Add(name, typeof(object));
                values.Add(value is bool ? ((bool)value ? "Y" : "N") : value ?? DBNull.Value);
            }
            return table.Rows.Add(values.ToArray());
        }

        internal static bool Meets(object component, string root, DBOperativeCollection wheres, Concatinator join)
        {
            if (wheres == null) return true;
            bool? result = null;
            foreach (IDOperative op in wheres)
            {
                bool matches;
                if (op is IDOpNestCollection)
                    matches = Meets(component, root, ((IDOpNestCollection)op).Collection, ((IDOpNestCollection)op).Inner);
                else if (op is IDOpFreeForm)
                    matches = op.Matches(PhysicalRow(component, root, (IDOpFreeForm)op));
                else if (op is IDOperativeByCommonID && !((IDOperativeByCommonID)op).IsSelect && ((IDOperativeByCommonID)op).CommonID.Split('.')[0] == root)
                {
                    var condition = (IDOperativeByCommonID)op;
                    var single = new DataTable(condition.TableName);
                    single.Columns.Add(condition.FieldName, typeof(object));
                    matches = condition.Matches(single.Rows.Add(Resolve(component, root, condition.CommonID) ?? DBNull.Value));
                }
                else continue;
                Concatinator how = op is IDOpNestCollection ? ((IDOpNestCollection)op).Outer : join;
                result = result == null ? matches : (how == Concatinator.OR ? result.Value || matches : result.Value && matches);
            }
            return result ?? true;
        }

        /// <summary>The value at the path of properties after the business object's name.</summary>
        private static object Resolve(object component, string root, string commonId)
        {
            object value = component;
            foreach (string part in commonId.Split('.').Skip(1))
            {
                if (value == null) return null;
                var property = value.GetType().GetProperty(part) ?? value.GetType().GetInterfaces().Select(i => i.GetProperty(part)).FirstOrDefault(p => p != null);
                if (property == null) return null;
                value = property.GetValue(value, null);
            }
            return value is StoreComponent ? ((StoreComponent)value).PrimaryKey : value;
        }
    }
}

namespace Welririx.Core
{
    public static partial class ServerApplication
    {
        public static Welririx.Core.Data.SchemaLoader GetSchemaLoader(Welririx.Core.Data.DataProvider provider) { return new Welririx.Core.Data.SchemaLoader(); }

        public static partial class SysConfig
        {
            public static int MaximumLookups { get { return 500; } }
            public static int MaximumUnPagedLookups { get { return 1000; } }
        }
    }
}
