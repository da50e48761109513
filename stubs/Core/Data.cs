// Stand-in for the platform: the data layer's query operatives, evaluated against the in-memory store.
// Free-form SQL (IDOpFreeForm) is carried with the query as written; only the structured parts are evaluated.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal, Equals = Equal, EqualsTo = Equal,
        NotEqual, GreaterThan, GreaterEqualThan, LessThan, LessEqualThan, Like, In, NotIn
    }

    public enum Concatinator { AND, OR }

    public enum PlatformVendor { SQLSERVER, ORACLE }

    public abstract partial class IDOperative
    {
        /// <summary>Whether the row meets this operative; selects and unknown tables always do.</summary>
        public abstract bool Matches(DataRow row);
    }

    /// <summary>A select of a field (schema, "Table.Field"), or with an operator and value a condition on it.</summary>
    public partial class IDOperativeByCommonID : IDOperative
    {
        public IDOperativeByCommonID(string schema, string commonId) { Schema = schema; CommonID = commonId; IsSelect = true; }

        public IDOperativeByCommonID(string schema, string commonId, ComparisonOperator op, object value)
        {
            Schema = schema; CommonID = commonId; Operator = op; Value = value;
        }

        public string Schema { get; }
        public string CommonID { get; }
        public ComparisonOperator Operator { get; }
        public object Value { get; }
        public bool IsSelect { get; }
        public string TableName { get { return CommonID.Contains(".") ? CommonID.Substring(0, CommonID.LastIndexOf('.')) : ""; } }
        public string FieldName { get { return CommonID.Substring(CommonID.LastIndexOf('.') + 1); } }
        public string QualifiedCommonID { get { return Schema + "." + CommonID; } }

        public override bool Matches(DataRow row)
        {
            if (IsSelect || (TableName != "" && TableName != row.Table.TableName)) return true;
            object stored = row.Table.Columns.Contains(FieldName) ? row[FieldName] : null;
            IEnumerable<object> values = Value is string || !(Value is System.Collections.IEnumerable)
                ? (Value is string && (Operator == ComparisonOperator.In || Operator == ComparisonOperator.NotIn) ? ((string)Value).Split(',').Select(v => (object)v.Trim()) : new[] { Value })
                : ((System.Collections.IEnumerable)Value).Cast<object>();
            switch (Operator)
            {
                case ComparisonOperator.Equal: return Store.Matches(stored, Value);
                case ComparisonOperator.NotEqual: return !Store.Matches(stored, Value);
                case ComparisonOperator.In: return values.Any(v => Store.Matches(stored, v));
                case ComparisonOperator.NotIn: return !values.Any(v => Store.Matches(stored, v));
                case ComparisonOperator.Like:
                    return Convert.ToString(stored).IndexOf(Convert.ToString(Value).Trim('%'), StringComparison.OrdinalIgnoreCase) >= 0;
                default:
                    int compared = Compare(stored, Value);
                    return Operator == ComparisonOperator.GreaterThan ? compared > 0 : Operator == ComparisonOperator.GreaterEqualThan ? compared >= 0
                        : Operator == ComparisonOperator.LessThan ? compared < 0 : compared <= 0;
            }
        }

        private static int Compare(object stored, object value)
        {
            if (stored == null || stored == DBNull.Value) return -1;
            string left = Convert.ToString(stored, CultureInfo.InvariantCulture), right = Convert.ToString(value, CultureInfo.InvariantCulture);
            double a, b;
            if (double.TryParse(left, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && double.TryParse(right, NumberStyles.Any, CultureInfo.InvariantCulture, out b)) return a.CompareTo(b);
            DateTime x, y;
            if (DateTime.TryParse(left, CultureInfo.InvariantCulture, DateTimeStyles.None, out x) && DateTime.TryParse(right, CultureInfo.InvariantCulture, DateTimeStyles.None, out y)) return x.CompareTo(y);
            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Given SQL: carried with the query, not evaluated (no database runs here).</summary>
    public partial class IDOpFreeForm : IDOperative
    {
        public IDOpFreeForm(string sql) { Sql = sql; }
        public string Sql { get; }
        public override bool Matches(DataRow row) { return true; }
    }

    /// <summary>A nested group of operatives, joined inside by one concatinator and to the outer query by another.</summary>
    public partial class IDOpNestCollection : IDOperative
    {
        public IDOpNestCollection(DBOperativeCollection collection, Concatinator inner, Concatinator outer)
        {
            Collection = collection; Inner = inner; Outer = outer;
        }

        public DBOperativeCollection Collection { get; }
        public Concatinator Inner { get; }
        public Concatinator Outer { get; }

        public override bool Matches(DataRow row)
        {
            var conditions = Collection.Conditions(row.Table.TableName).ToList();
            if (conditions.Count == 0) return true;
            return Inner == Concatinator.OR ? conditions.Any(c => c.Matches(row)) : conditions.All(c => c.Matches(row));
        }
    }

    public partial class DBOperativeCollection : List<IDOperative>
    {
        public bool IsDistinctSelection { get; set; }

        /// <summary>The conditions that bear on a table (selects, free-form SQL and other tables' conditions left out).</summary>
        internal IEnumerable<IDOperative> Conditions(string table)
        {
            return this.Where(o => o is IDOpNestCollection || (o is IDOperativeByCommonID && !((IDOperativeByCommonID)o).IsSelect
                && (((IDOperativeByCommonID)o).TableName == "" || ((IDOperativeByCommonID)o).TableName == table)));
        }

        /// <summary>Whether a row meets the conditions: joined by AND, a nest joins by its outer concatinator.</summary>
        public bool Matches(DataRow row)
        {
            bool result = true;
            foreach (IDOperative op in Conditions(row.Table.TableName))
            {
                bool matches = op.Matches(row);
                result = op is IDOpNestCollection && ((IDOpNestCollection)op).Outer == Concatinator.OR ? result || matches : result && matches;
            }
            return result;
        }

        /// <summary>The rows of a store table that meet the conditions.</summary>
        public IEnumerable<DataRow> Select(string table)
        {
            return Store.Rows(table).Where(Matches).ToList();
        }
    }
}
