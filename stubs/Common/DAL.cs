// Stand-in for the ERP host: the data access layer, run over in-memory DataTables (one live table per table name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;

namespace Symfonia.Common.DAL
{
    /// <summary>The in-memory database: one live DataTable per table name, shared by all typed sets that name it.</summary>
    internal static class DALStore
    {
        private static readonly DataSet database = new DataSet("Database");
        private static int lastId;

        public static int NextId() => System.Threading.Interlocked.Increment(ref lastId);

        /// <summary>The live table named like the given (typed) table; missing columns are added.</summary>
        public static DataTable Table(DataTable template)
        {
            lock (database)
            {
                var live = database.Tables[template.TableName];
                if (live == null) database.Tables.Add(live = new DataTable(template.TableName));
                foreach (DataColumn c in template.Columns)
                    if (!live.Columns.Contains(c.ColumnName)) live.Columns.Add(c.ColumnName, c.DataType);
                return live;
            }
        }

        public static DataTable Table(string name, params KeyValuePair<string, Type>[] columns)
        {
            var t = new DataTable(name);
            foreach (var c in columns) t.Columns.Add(c.Key, c.Value);
            return Table(t);
        }

        /// <summary>Inserts or updates the row whose key column holds the key.</summary>
        public static DataRow Upsert(DataTable live, string keyColumn, object key, IDictionary<string, object> values)
        {
            lock (live)
            {
                var row = live.Rows.Cast<DataRow>().FirstOrDefault(r => Equals(r[keyColumn], key));
                if (row == null) { row = live.NewRow(); row[keyColumn] = key; live.Rows.Add(row); }
                foreach (var v in values)
                {
                    if (!live.Columns.Contains(v.Key)) live.Columns.Add(v.Key, v.Value?.GetType() ?? typeof(string));
                    row[v.Key] = v.Value ?? DBNull.Value;
                }
                return row;
            }
        }

        public static void Delete(DataTable live, Func<DataRow, bool> match)
        {
            lock (live) foreach (var r in live.Rows.Cast<DataRow>().Where(match).ToList()) live.Rows.Remove(r);
        }
    }

    public enum SSOperationType { Equal, NotEqual, Less, LessEqual, Greater, GreaterEqual, Like, IN, Is, IsNot, IS_NULL, MultiValue }
    public enum SSJoinType { Inner, Left }
    public enum SSLogic { AND, OR }
    [Flags] public enum ResultSetModifiers { None = 0, NoLock = 1 }

    public interface ICondition { }
    public interface IJoinCriteria { }
    public interface IUpdateItem { }
    public interface IResultColumn { }
    public interface IDALRequest { }

    /// <summary>A column compared with a value, or a group of conditions; Logic joins it to the condition before it.</summary>
    public partial class CCondition : ICondition
    {
        public CCondition(DataColumn column, object value) : this(column, SSOperationType.Equal, value) { }
        public CCondition(DataColumn column, SSOperationType operation, object value) : this(SSLogic.AND, column, operation, value) { }
        public CCondition(SSLogic logic, DataColumn column, SSOperationType operation, object value)
        {
            Logic = logic; Column = column; Operation = operation; Value = value;
        }
        public CCondition(params ICondition[] conditions) { Conditions = conditions; }

        public SSLogic Logic { get; }
        public DataColumn Column { get; }
        public SSOperationType Operation { get; }
        public object Value { get; }
        public ICondition[] Conditions { get; }

        /// <summary>Compares a stored value with a condition value the way the database would.</summary>
        public static bool Compare(object stored, SSOperationType operation, object value)
        {
            bool isNull = stored == null || stored is DBNull;
            switch (operation)
            {
                case SSOperationType.Is:
                case SSOperationType.IS_NULL:
                    return (value == null || value is DBNull) ? isNull : ValuesEqual(stored, value);
                case SSOperationType.IsNot:
                    return (value == null || value is DBNull) ? !isNull : !ValuesEqual(stored, value);
                case SSOperationType.IN:
                case SSOperationType.MultiValue:
                    return value is IEnumerable e && !(value is string) && e.Cast<object>().Any(v => ValuesEqual(stored, v));
                case SSOperationType.Like:
                    if (isNull || value == null) return false;
                    // The repository's Like finds the value anywhere in the stored text (callers pass account numbers without the PL prefix).
                    var pattern = "^.*" + Regex.Escape(value.ToString()).Replace("%", ".*").Replace("_", ".") + ".*$";
                    return Regex.IsMatch(stored.ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // A null stored value gives true here against any non-null value, so NULL NotEqual
                // 5 keeps the row. In SQL, NULL <> 5 is unknown, and the row is left out.
                case SSOperationType.NotEqual:
                    return !ValuesEqual(stored, value);
                // Two nulls count as equal here, so Equal with a null value keeps rows whose
                // column is null. In SQL, NULL = NULL is unknown and keeps no row, and only IS
                // NULL finds them.
                case SSOperationType.Equal:
                    return ValuesEqual(stored, value);
            }
            if (isNull || value == null || value is DBNull) return false;
            int c = CompareValues(stored, value);
            switch (operation)
            {
                case SSOperationType.Less: return c < 0;
                case SSOperationType.LessEqual: return c <= 0;
                case SSOperationType.Greater: return c > 0;
                default: return c >= 0;
            }
        }

        private static bool IsNumber(object o) => o is int || o is long || o is short || o is decimal || o is double || o is float || o is byte;

        public static bool ValuesEqual(object a, object b)
        {
            bool an = a == null || a is DBNull, bn = b == null || b is DBNull;
            if (an || bn) return an && bn;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a) == Convert.ToDecimal(b);
            if (a is Guid || b is Guid) return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            if (a is string || b is string) return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            return a.Equals(b);
        }

        private static int CompareValues(object a, object b)
        {
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            if (a is DateTime da && b is DateTime db) return da.CompareTo(db);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the row set (template table -> live row) meets the condition.</summary>
        internal static bool Evaluate(IEnumerable<ICondition> conditions, Func<DataColumn, object> valueOf)
        {
            bool? acc = null;
            foreach (var cond in conditions ?? new ICondition[0])
            {
                var c = cond as CCondition;
                if (c == null) continue;
                bool v = c.Conditions != null ? Evaluate(c.Conditions, valueOf) : Compare(valueOf(c.Column), c.Operation, c.Value);
                acc = acc == null ? v : (c.Logic == SSLogic.OR ? acc.Value || v : acc.Value && v);
            }
            return acc ?? true;
        }
    }

    public partial class CJoinCriteria : IJoinCriteria
    {
        public CJoinCriteria(DataColumn left, DataColumn right, SSJoinType joinType = SSJoinType.Inner) { Left = left; Right = right; JoinType = joinType; }
        public DataColumn Left { get; }
        public DataColumn Right { get; }
        public SSJoinType JoinType { get; }
    }

    public partial class CUpdateColumn : IUpdateItem
    {
        public CUpdateColumn(DataColumn column, object value) { Column = column; Value = value; }
        public DataColumn Column { get; }
        public object Value { get; }
    }

    public partial class CResultColumn : IResultColumn
    {
        public CResultColumn(DataColumn column) { Column = column; }
        public DataColumn Column { get; }
    }

    /// <summary>A select over the main table, joined to other tables, returning the named columns.</summary>
    public partial class CDALRequest : IDALRequest
    {
        public CDALRequest(DataTable mainTable, DataSet dataSet, List<IResultColumn> resultColumns, IJoinCriteria[] joins = null, ICondition[] conditions = null,
            object groupBy = null, object having = null, object orderBy = null, ResultSetModifiers modifiers = ResultSetModifiers.None)
        {
            MainTable = mainTable; DataSet = dataSet; ResultColumns = resultColumns ?? new List<IResultColumn>();
            Joins = joins ?? new IJoinCriteria[0]; Conditions = conditions ?? new ICondition[0]; Modifiers = modifiers;
        }

        public DataTable MainTable { get; }
        public DataSet DataSet { get; }
        public List<IResultColumn> ResultColumns { get; }
        public IJoinCriteria[] Joins { get; }
        public ICondition[] Conditions { get; }
        public ResultSetModifiers Modifiers { get; }

        public static List<IResultColumn> GetResCols(params object[] columns)
            => columns.Select(c => c as IResultColumn ?? new CResultColumn((DataColumn)c)).ToList();
    }

    /// <summary>Fills the given table with the live rows that meet the conditions.</summary>
    public partial class CDALReadRequest : IDALRequest
    {
        public CDALReadRequest(DataTable table, ICondition[] conditions) { Table = table; Conditions = conditions ?? new ICondition[0]; }
        public DataTable Table { get; }
        public ICondition[] Conditions { get; }
    }

    public partial class CDALUpdateRequest : IDALRequest
    {
        public CDALUpdateRequest(DataTable table, IUpdateItem[] updateItems, ICondition[] conditions = null)
        {
            Table = table; UpdateItems = updateItems ?? new IUpdateItem[0]; Conditions = conditions ?? new ICondition[0];
        }
        public DataTable Table { get; }
        public IUpdateItem[] UpdateItems { get; }
        public ICondition[] Conditions { get; }
    }

    public static partial class DALMaker
    {
        public static CDALReadRequest MakeReadRequest(DataTable table, params ICondition[] conditions) => new CDALReadRequest(table, conditions);
    }

    public partial class DALDataReader : IDisposable
    {
        private readonly List<object[]> rows;
        private int index = -1;
        public DALDataReader(List<object[]> rows) { this.rows = rows ?? new List<object[]>(); }
        public bool Read() => ++index < rows.Count;
        public object GetValue(int i) => rows[index][i];
        public bool IsDBNull(int i) => GetValue(i) == null || GetValue(i) is DBNull;
        public int GetInt32(int i) => Convert.ToInt32(GetValue(i));
        public Guid GetGuid(int i) => GetValue(i) is Guid g ? g : new Guid(GetValue(i).ToString());
        public string GetString(int i) => IsDBNull(i) ? null : Convert.ToString(GetValue(i));
        public void Dispose() { }
    }

    public interface IDALResult : IResult
    {
        DALDataReader DataReader { get; }
        int RowsAffected { get; }
    }

    public partial class CDALResult : CResult, IDALResult
    {
        public CDALResult(string description) : base(description) { }
        public List<object[]> Rows { get; } = new List<object[]>();
        public DALDataReader DataReader => new DALDataReader(Rows);
        public int RowsAffected { get; set; }
    }

    public static partial class DALFExec
    {
        public static IDALResult ExecuteCmd(IDALRequest request)
        {
            var result = new CDALResult("DALFExec.ExecuteCmd");
            try
            {
                if (request is CDALRequest select) Select(select, result);
                else if (request is CDALReadRequest read) Read(read, result);
                else if (request is CDALUpdateRequest update) Update(update, result);
                else result.Add(new SCTException("Nieobsługiwane żądanie DAL"));
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>The host's side: adds the rows of a (typed) table to the live table of its name (e.g. data in an older layout).</summary>
        public static IDALResult Insert(DataTable rows)
        {
            var result = new CDALResult("DALFExec.Insert");
            var live = DALStore.Table(rows);
            lock (live)
                foreach (DataRow r in rows.Rows)
                {
                    var row = live.NewRow();
                    foreach (DataColumn c in rows.Columns) row[c.ColumnName] = r[c];
                    live.Rows.Add(row);
                    result.RowsAffected++;
                }
            return result;
        }

        private static void Select(CDALRequest request, CDALResult result)
        {
            var sets = new List<Dictionary<DataTable, DataRow>>();
            foreach (DataRow r in DALStore.Table(request.MainTable).Rows.Cast<DataRow>().ToList())
                sets.Add(new Dictionary<DataTable, DataRow> { { request.MainTable, r } });
            foreach (CJoinCriteria j in request.Joins.OfType<CJoinCriteria>())
            {
                var known = j.Left.Table; var other = j.Right.Table; var knownCol = j.Left; var otherCol = j.Right;
                if (!sets.Any() || !sets[0].ContainsKey(known)) { known = j.Right.Table; other = j.Left.Table; knownCol = j.Right; otherCol = j.Left; }
                var live = DALStore.Table(other).Rows.Cast<DataRow>().ToList();
                var joined = new List<Dictionary<DataTable, DataRow>>();
                foreach (var set in sets)
                {
                    var key = set.TryGetValue(known, out var kr) && kr != null ? kr[knownCol.ColumnName] : null;
                    // ValuesEqual treats two nulls as equal, so a row with a null key joins every
                    // row of the other table whose column is null. In SQL, a NULL join key never
                    // matches, so an inner join drops such rows, and a left join pairs them with
                    // nulls.
                    var matches = live.Where(r => CCondition.ValuesEqual(r[otherCol.ColumnName], key)).ToList();
                    if (matches.Count == 0 && j.JoinType == SSJoinType.Left) matches.Add(null);
                    foreach (var m in matches) joined.Add(new Dictionary<DataTable, DataRow>(set) { [other] = m });
                }
                sets = joined;
            }
            foreach (var set in sets)
            {
                Func<DataColumn, object> valueOf = c => set.TryGetValue(c.Table, out var row) && row != null && row.Table.Columns.Contains(c.ColumnName) ? row[c.ColumnName] : null;
                if (!CCondition.Evaluate(request.Conditions, valueOf)) continue;
                result.Rows.Add(request.ResultColumns.OfType<CResultColumn>().Select(c => valueOf(c.Column)).ToArray());
            }
        }

        private static void Read(CDALReadRequest request, CDALResult result)
        {
            var live = DALStore.Table(request.Table);
            request.Table.Clear();
            foreach (DataRow r in live.Rows.Cast<DataRow>().ToList())
            {
                if (!CCondition.Evaluate(request.Conditions, c => live.Columns.Contains(c.ColumnName) ? r[c.ColumnName] : null)) continue;
                var copy = request.Table.NewRow();
                foreach (DataColumn c in request.Table.Columns)
                    if (live.Columns.Contains(c.ColumnName) && !(r[c.ColumnName] is DBNull)) copy[c] = r[c.ColumnName];
                request.Table.Rows.Add(copy);
                result.RowsAffected++;
            }
        }

        private static void Update(CDALUpdateRequest request, CDALResult result)
        {
            var live = DALStore.Table(request.Table);
            lock (live)
            {
                foreach (DataRow r in live.Rows)
                {
                    if (!CCondition.Evaluate(request.Conditions, c => live.Columns.Contains(c.ColumnName) ? r[c.ColumnName] : null)) continue;
                    foreach (CUpdateColumn u in request.UpdateItems.OfType<CUpdateColumn>())
                    {
                        if (!live.Columns.Contains(u.Column.ColumnName)) live.Columns.Add(u.Column.ColumnName, u.Column.DataType);
                        r[u.Column.ColumnName] = u.Value ?? DBNull.Value;
                    }
                    result.RowsAffected++;
                }
            }
        }
    }

    /// <summary>Rows read from the database; disposing ends the read.</summary>
    public interface IDREnumerable<T> : IEnumerable<T>, IDisposable { }

    public partial class DREnumerable<T> : IDREnumerable<T>
    {
        private readonly IEnumerable<T> items;
        public DREnumerable(IEnumerable<T> items) { this.items = items?.ToList() ?? new List<T>(); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public static partial class DALFInitialization
    {
        public static IResult LoadDatabaseConfig() => new CResult("DALFInitialization.LoadDatabaseConfig");
        public static IResult SaveDatabaseConfig() => new CResult("DALFInitialization.SaveDatabaseConfig");
    }

    public static partial class DALFRegistration
    {
        public partial class RegisterEntitiesEventArgs : EventArgs { }
        public delegate IResult RegisterEntitiesEventHandler(RegisterEntitiesEventArgs e);
        public static event RegisterEntitiesEventHandler RegisterEntitiesEvent;
    }

    public enum DALFLockTypeEnum { Read, Write }
    public enum DALFLockOwnerEnum { Session, Transaction }

    /// <summary>Named resource locks of the one process.</summary>
    public static partial class FDALResourceLocks
    {
        private static readonly Dictionary<string, int> locks = new Dictionary<string, int>();

        public static IResult LockResource(string name, DALFLockTypeEnum type, DALFLockOwnerEnum owner)
        {
            var result = new CResult("FDALResourceLocks.LockResource");
            lock (locks)
            {
                if (locks.ContainsKey(name)) result.Add(new SCTException(SCTUtility.FormatString("Zasób '{0}' jest zablokowany", name)));
                else locks[name] = 1;
            }
            return result;
        }

        public static IResult UnLockResource(string name, DALFLockTypeEnum type, DALFLockOwnerEnum owner)
        {
            lock (locks) locks.Remove(name);
            return new CResult("FDALResourceLocks.UnLockResource");
        }

        /// <summary>Takes one of at most limit locks; the count left is negative when the limit is passed (nothing taken then).</summary>
        public static IResult LockResourceWithLimit(string name, int limit, out int futureTotalLockCount)
        {
            lock (locks)
            {
                locks.TryGetValue(name, out var count);
                futureTotalLockCount = limit - (count + 1);
                if (futureTotalLockCount >= 0) locks[name] = count + 1;
            }
            return new CResult("FDALResourceLocks.LockResourceWithLimit");
        }

        public static IResult UnLockResourceWithLimit(string name)
        {
            lock (locks)
                if (locks.TryGetValue(name, out var count)) { if (count <= 1) locks.Remove(name); else locks[name] = count - 1; }
            return new CResult("FDALResourceLocks.UnLockResourceWithLimit");
        }
    }

    /// <summary>Set while the host upgrades the database.</summary>
    public partial class DatabaseUpgradingScope : IDisposable
    {
        [ThreadStatic] private static int depth;
        public DatabaseUpgradingScope() { depth++; }
        public static bool Upgrading => depth > 0;
        public void Dispose() { depth--; }
    }

    /// <summary>Set while the host creates the database.</summary>
    public partial class DatabaseCreatingScope : IDisposable
    {
        [ThreadStatic] private static int depth;
        public DatabaseCreatingScope() { depth++; }
        public static bool Creating => depth > 0;
        public void Dispose() { depth--; }
    }

    public static partial class FDatabase
    {
        /// <summary>True while the host itself processes the database (install, upgrade).</summary>
        public static bool Processing => DatabaseUpgradingScope.Upgrading || DatabaseCreatingScope.Creating;
    }

    [Serializable]
    public partial class DALSaveFKConstraintException : SCTException
    {
        public DALSaveFKConstraintException(string fkConstraintName, string message) : base(message) { FKConstraintName = fkConstraintName; }
        public string FKConstraintName { get; }
    }

    public partial class DALExceptionUserInfo
    {
        public DALExceptionUserInfo(string constraintName, string userInfo) { ConstraintName = constraintName; UserInfo = userInfo; }
        public string ConstraintName { get; }
        public string UserInfo { get; }
    }

    public static partial class UserInfosUtility
    {
        private static readonly Dictionary<string, DALExceptionUserInfo> DALExceptionUserInfos = new Dictionary<string, DALExceptionUserInfo>();
        public static void AddDALExceptionUserInfo(DALExceptionUserInfo info) { lock (DALExceptionUserInfos) DALExceptionUserInfos[info.ConstraintName] = info; }
    }
}
