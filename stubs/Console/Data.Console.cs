// Stand-in for the platform: the data layer's schemas, unions, data source and paged results. A query is
// evaluated against the in-memory store through the business objects: the first part of a common ID names
// the business object (in the schema's module), the rest is a path of its properties ("CustomerCall.Contact.City").
// Free-form SQL (IDOpFreeForm) is carried as written and not evaluated.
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
    public partial class CDBSchema
    {
        public List<string> CommonIDs { get; } = new List<string>();
    }

    public partial class SchemaLoader
    {
        public Result GenerateSchemaByCommonID(string schemaName, string commonId, out CDBSchema schema)
        {
            schema = new CDBSchema();
            schema.CommonIDs.Add(schemaName + "." + commonId);
            return Result.Success;
        }

        public Result AddToSchemaByCommonID(string schemaName, string commonId, ref CDBSchema schema)
        {
            if (schema == null) schema = new CDBSchema();
            schema.CommonIDs.Add(schemaName + "." + commonId);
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
            var table = new DataTablePager();
            foreach (DBUnion union in unions) table.Merge(Select(union.GetSelects(), union.GetWheres()), false, MissingSchemaAction.Add);
            result.Tables.Add(table);
            return Result.Success;
        }

        public Result Select_AsSingleTable(DBUnionCollection unions, ref DataSetPager result) { return Select_AsSingleTable(unions, null, out result); }

        /// <summary>The rows of the business object the first select names that meet the conditions, one column a select.</summary>
        private DataTablePager Select(DBOperativeCollection selects, DBOperativeCollection wheres)
        {
            var table = new DataTablePager();
            List<IDOperativeByCommonID> columns = (selects ?? new DBOperativeCollection()).OfType<IDOperativeByCommonID>().ToList();
            foreach (IDOperativeByCommonID column in columns)
            {
                string name = ColumnName(column);
                for (int i = 2; table.Columns.Contains(name); i++) name = ColumnName(column) + i;
                table.Columns.Add(name, typeof(object));
            }
            if (columns.Count == 0) return table;
            string root = columns[0].CommonID.Split('.')[0];
            Type type = ServerApplication.FindType("Welririx." + columns[0].Schema + "." + root);
            if (type == null || !typeof(StoreComponent).IsAssignableFrom(type)) return table;
            foreach (DataRow row in Store.Rows(root).ToList())
            {
                var component = (StoreComponent)Activator.CreateInstance(type);
                component.Fill(row);
                if (!Meets(component, root, wheres, Concatinator.AND)) continue;
                table.Rows.Add(columns.Select(c => Resolve(component, root, c.CommonID) ?? DBNull.Value).ToArray());
                if (MaxRecords > 0 && table.Rows.Count >= MaxRecords) break;
            }
            return table;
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
