// Stand-in for the platform: the data layer's query operatives, evaluated against the store.
// Given SQL (IDOpFreeForm) is carried with the query as written and read by a small evaluator of the forms the module writes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal, Equals = Equal, EqualsTo = Equal,
        GreaterThan, GreaterEqualThan, LessEqualThan, NotIn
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
        public string QualifiedCommonID { get { return CommonID; } }

        public override bool Matches(DataRow row)
        {
            if (IsSelect || (TableName != "" && TableName != row.Table.TableName)) return true;
            object stored = row.Table.Columns.Contains(FieldName) ? row[FieldName] : null;
            IEnumerable<object> values = Value is string || !(Value is System.Collections.IEnumerable)
                ? (Value is string && Operator == ComparisonOperator.NotIn ? ((string)Value).Split(',').Select(v => (object)v.Trim()) : new[] { Value })
                : ((System.Collections.IEnumerable)Value).Cast<object>();
            switch (Operator)
            {
                case ComparisonOperator.Equal: return Store.Matches(stored, Value);
                case ComparisonOperator.NotIn: return !values.Any(v => Store.Matches(stored, v));
                default:
                    int compared = Compare(stored, Value);
                    return Operator == ComparisonOperator.GreaterThan ? compared > 0 : Operator == ComparisonOperator.GreaterEqualThan ? compared >= 0 : compared <= 0;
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

    /// <summary>
    /// Given SQL, kept as the module writes it and read as SQL Server would, for just the forms the module writes: as a
    /// select, columns "expression AS name" apart by commas (a leading comma too); as a condition, comparisons joined by
    /// AND. Expressions: numbers, 'strings', null, physical columns (ADDRESS.GPSX: the columns of the row it is read
    /// against), + and -, ROUND, SQRT, POWER, CAST(... AS varchar), CASE WHEN ... THEN ... ELSE ... END. What it cannot
    /// read is an error, never a match.
    /// </summary>
    public partial class IDOpFreeForm : IDOperative
    {
        private static readonly Regex s_Token = new Regex(@"'(?:[^']|'')*'|\d+(?:\.\d+)?(?:E[-+]?\d+)?|[A-Za-z_][\w.]*|[<>!]=|<>|\S", RegexOptions.IgnoreCase);

        public IDOpFreeForm(string sql) { Sql = sql; }
        public string Sql { get; }

        /// <summary>The physical columns (TABLE.COLUMN) the fragment names.</summary>
        public IEnumerable<string> PhysicalColumns { get { return new Reader(Sql).Tokens.Where(Reader.IsColumn).Distinct(StringComparer.OrdinalIgnoreCase).ToList(); } }

        /// <summary>Whether the row of physical columns meets the fragment as a condition.</summary>
        public override bool Matches(DataRow row)
        {
            var reader = new Reader(Sql);
            Func<DataRow, bool> condition = reader.Condition();
            reader.Expect(null);
            return condition(row);
        }

        /// <summary>The columns the fragment selects, by name, each worked out from a row of physical columns.</summary>
        public List<KeyValuePair<string, Func<DataRow, object>>> Columns() { return new Reader(Sql).Columns(); }

        /// <summary>Reads the fragment's tokens into functions of a row; values are null, double or string.</summary>
        private sealed class Reader
        {
            private static readonly string[] s_Comparisons = { "=", "<>", "!=", "<", "<=", ">", ">=" };
            private readonly string m_Sql;
            private int m_At;

            public Reader(string sql) { m_Sql = sql; Tokens = s_Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList(); }

            public List<string> Tokens { get; }
            private string Next { get { return m_At < Tokens.Count ? Tokens[m_At] : null; } }

            public static bool IsColumn(string token) { return char.IsLetter(token[0]) && token.Contains("."); }

            public void Expect(string token) { if (token == null ? Next != null : !Accept(token)) throw Unreadable(); }

            public List<KeyValuePair<string, Func<DataRow, object>>> Columns()
            {
                var columns = new List<KeyValuePair<string, Func<DataRow, object>>>();
                Accept(",");
                do
                {
                    Func<DataRow, object> value = Expression();
                    Expect("AS");
                    if (Next == null || !Regex.IsMatch(Next, @"^[A-Za-z_]\w*$")) throw Unreadable();
                    columns.Add(new KeyValuePair<string, Func<DataRow, object>>(Tokens[m_At++], value));
                } while (Accept(","));
                Expect(null);
                return columns;
            }

            public Func<DataRow, bool> Condition()
            {
                Func<DataRow, bool> condition = Comparison();
                while (Accept("AND"))
                {
                    Func<DataRow, bool> first = condition, second = Comparison();
                    condition = r => first(r) && second(r);
                }
                return condition;
            }

            private bool Accept(string token)
            {
                if (!string.Equals(Next, token, StringComparison.OrdinalIgnoreCase)) return false;
                m_At++;
                return true;
            }

            private Exception Unreadable() { return new FormatException("Cannot read the SQL \"" + m_Sql.Trim() + "\" at " + (Next ?? "its end") + "."); }

            private Func<DataRow, bool> Comparison()
            {
                Func<DataRow, object> left = Expression();
                string op = Next;
                if (!s_Comparisons.Contains(op)) throw Unreadable();
                m_At++;
                Func<DataRow, object> right = Expression();
                return r =>
                {
                    int? c = Compare(left(r), right(r));
                    return c != null && (op == "=" ? c == 0 : op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : op == ">=" ? c >= 0 : c != 0);
                };
            }

            private Func<DataRow, object> Expression()
            {
                Func<DataRow, object> expression = Term();
                while (Next == "+" || Next == "-")
                {
                    bool add = Tokens[m_At++] == "+";
                    Func<DataRow, object> first = expression, second = Term();
                    expression = r => Add(first(r), second(r), add);
                }
                return expression;
            }

            private Func<DataRow, object> Term()
            {
                if (Next == null) throw Unreadable();
                string token = Tokens[m_At++];
                double number;
                if (token == "-") { Func<DataRow, object> negated = Term(); return r => Add(0d, negated(r), false); }
                if (token == "(") { Func<DataRow, object> inner = Expression(); Expect(")"); return inner; }
                if (token.Length > 1 && token[0] == '\'') { string text = token.Substring(1, token.Length - 2).Replace("''", "'"); return r => text; }
                if (char.IsDigit(token[0]) && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return r => number;
                switch (token.ToUpperInvariant())
                {
                    case "NULL": return r => null;
                    // Math.Round accepts only 0 to 15 digits, so ROUND(x, -1) throws here, whereas
                    // SQL Server accepts a negative length and rounds to tens, as in ROUND(748.58,
                    // -1) giving 750.
                    case "ROUND": return Call(2, a => Math.Round(a[0], (int)a[1], MidpointRounding.AwayFromZero));
                    // The square root of a negative number gives NaN here, whereas SQL Server
                    // raises an invalid floating point operation error for SQRT(-1).
                    case "SQRT": return Call(1, a => Math.Sqrt(a[0]));
                    // Every number is a double here, so POWER(2, -1) gives 0.5, whereas SQL Server
                    // returns the type of the first argument and gives 0 for the integer 2.
                    case "POWER": return Call(2, a => Math.Pow(a[0], a[1]));
                    case "CAST":
                        Expect("(");
                        Func<DataRow, object> value = Expression();
                        Expect("AS"); Expect("varchar"); Expect(")");
                        return r => value(r) == null ? null : Convert.ToString(value(r), CultureInfo.InvariantCulture);
                    case "CASE":
                        Expect("WHEN"); Func<DataRow, bool> when = Condition();
                        Expect("THEN"); Func<DataRow, object> then = Expression();
                        Expect("ELSE"); Func<DataRow, object> otherwise = Expression();
                        Expect("END");
                        return r => when(r) ? then(r) : otherwise(r);
                }
                if (IsColumn(token)) return r => Column(r, token);
                m_At--;
                throw Unreadable();
            }

            private Func<DataRow, object> Call(int count, Func<double[], double> function)
            {
                Expect("(");
                var arguments = new List<Func<DataRow, object>> { Expression() };
                while (arguments.Count < count) { Expect(","); arguments.Add(Expression()); }
                Expect(")");
                return r =>
                {
                    object[] values = arguments.Select(a => a(r)).ToArray();
                    if (values.Any(v => v != null && !(v is double))) throw new FormatException("Not a number in \"" + m_Sql.Trim() + "\".");
                    return values.Contains(null) ? null : (object)function(values.Cast<double>().ToArray());
                };
            }

            private object Add(object a, object b, bool add)
            {
                if (a == null || b == null) return null;
                if (a is double && b is double) return add ? (double)a + (double)b : (double)a - (double)b;
                if (add && a is string && b is string) return (string)a + (string)b;
                // Adding a number to a string throws here, whereas SQL Server converts the string
                // to a number by data type precedence, so 1 + '2' gives 3 there.
                throw new FormatException("Cannot " + (add ? "add " : "subtract ") + b + (add ? " to " : " from ") + a + " in \"" + m_Sql.Trim() + "\".");
            }

            private int? Compare(object a, object b)
            {
                if (a == null || b == null) return null;
                if (a is double && b is double) return ((double)a).CompareTo((double)b);
                if (a is string && b is string) return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
                // Comparing a number with a string throws here, whereas SQL Server converts the
                // string to the number's type and fails only when the string is not numeric, so 3
                // = '3' is true there.
                throw new FormatException("Cannot compare " + a + " with " + b + " in \"" + m_Sql.Trim() + "\".");
            }

            private static object Column(DataRow row, string name)
            {
                if (!row.Table.Columns.Contains(name)) throw new FormatException("Invalid column name '" + name + "'.");
                object value = row[name];
                return value == null || value == DBNull.Value ? null : value is string ? value : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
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
