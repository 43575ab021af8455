// Stand-in for the host's data layer (App.DB2) over a SQLite file: data objects map to the host's
// tables (created, or given their missing columns, on first use); the plug-in's SQL runs as written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using Mono.Data.Sqlite;
using MicroIO.Core.Types;

namespace MicroIO.Core.DataObjects
{
    public class DataBase
    {
        private readonly string connectionString;
        private readonly HashSet<Type> ensured = new HashSet<Type>();
        private readonly Dictionary<Transaction, SqliteConnection> shared = new Dictionary<Transaction, SqliteConnection>();

        static DataBase()
        {
            SqlServerFunctions.Register();
        }

        public DataBase(string file)
        {
            connectionString = "Data Source=" + file;
        }

        public DateTime Now => DateTime.Now;

        public TransactionScope GetTransationScope() => new TransactionScope();

        public BaseQuery<T> Query<T>()
        {
            Ensure(typeof(T));
            return new BaseQuery<T>(this, TableMap.Of(typeof(T)).Table);
        }

        public T FirstOrDefault<T>(string where, object parameters = null) => Query<T>().Where(where).Parameters(parameters).FirstOrDefault();

        public T FindByKey<T>(long key, bool withDeleted = false)
        {
            var map = TableMap.Of(typeof(T));
            return Query<T>().Where($"{map.Table}.{map.KeyColumn} = @key").Parameters(new { key }).FirstOrDefault();
        }

        public T FindByKey<T>(long? key) => key.HasValue ? FindByKey<T>(key.Value) : default(T);

        /// <summary>Inserts the entity when its key is 0, else updates it; the new key is written back.</summary>
        public Result<long> Save<T>(T entity)
        {
            return TableMap.Of(entity.GetType()).KeyOf(entity) == 0 ? Insert(entity) : Update(entity);
        }

        public Result<long> Insert<T>(T entity)
        {
            var type = entity.GetType();
            Ensure(type);
            var map = TableMap.Of(type);
            var key = map.KeyOf(entity);
            var columns = map.Written.Where(p => p != map.Key || key != 0).ToList();
            var values = columns.ToDictionary(p => "p_" + p.Name, p => p.GetValue(entity));
            var sql = $"INSERT INTO {map.Table} ({string.Join(", ", columns.Select(map.ColumnOf))}) VALUES ({string.Join(", ", values.Keys.Select(k => "@" + k))}); SELECT last_insert_rowid();";
            var id = Convert.ToInt64(Scalar(sql, values));
            map.Key.SetValue(entity, TableMap.ToType(id, map.Key.PropertyType));
            return Result<long>.NewOk(id, "");
        }

        public Result<long> Update<T>(T entity)
        {
            var type = entity.GetType();
            Ensure(type);
            var map = TableMap.Of(type);
            var values = map.Written.Where(p => p != map.Key).ToDictionary(map.ColumnOf, p => p.GetValue(entity));
            var key = map.KeyOf(entity);
            var count = UpdateColumns(map, values, key);
            return count > 0 ? Result<long>.NewOk(key, "") : Result<long>.Error("");
        }

        public Result UpdateProperties<T>(object values, long key)
        {
            Ensure(typeof(T));
            var count = UpdateColumns(TableMap.Of(typeof(T)), BaseQuery<T>.ToDictionary(values), key);
            return count > 0 ? Result.NewOk("") : Result.Error("");
        }

        public Result UpdateProperties<T>(object values, string where)
        {
            Ensure(typeof(T));
            var set = BaseQuery<T>.ToDictionary(values);
            Execute($"UPDATE {TableMap.Of(typeof(T)).Table} SET {string.Join(", ", set.Keys.Select(k => $"{k} = @p_{k}"))} WHERE {where}", set.ToDictionary(v => "p_" + v.Key, v => v.Value));
            return Result.NewOk("");
        }

        public Result Delete<T>(T entity)
        {
            var map = TableMap.Of(entity.GetType());
            Execute($"DELETE FROM {map.Table} WHERE {map.KeyColumn} = @key", new Dictionary<string, object> { ["key"] = map.KeyOf(entity) });
            return Result.NewOk("");
        }

        public Result Delete<T>(string where, object parameters = null)
        {
            Ensure(typeof(T));
            Execute($"DELETE FROM {TableMap.Of(typeof(T)).Table} WHERE {where}", BaseQuery<T>.ToDictionary(parameters));
            return Result.NewOk("");
        }

        /// <summary>Marks the rows as deleted (the host's `deleted` column) instead of removing them.</summary>
        public Result SoftDelete<T>(string where, object parameters = null)
        {
            Ensure(typeof(T));
            Execute($"UPDATE {TableMap.Of(typeof(T)).Table} SET deleted = 1 WHERE {where}", BaseQuery<T>.ToDictionary(parameters));
            return Result.NewOk("");
        }

        private int UpdateColumns(TableMap map, Dictionary<string, object> values, long key)
        {
            var set = string.Join(", ", values.Keys.Select(k => $"{k} = @p_{k}"));
            var parameters = values.ToDictionary(v => "p_" + v.Key, v => v.Value);
            parameters["key"] = key;
            return Execute($"UPDATE {map.Table} SET {set} WHERE {map.KeyColumn} = @key", parameters);
        }

        /// <summary>Creates the type's table, or adds the mapped columns it lacks. The first use also
        /// does so for every host data object, so rows can be written before the plug-in reads them.</summary>
        internal void Ensure(Type type)
        {
            lock (ensured)
            {
                if (ensured.Count == 0)
                {
                    ensured.Add(typeof(DataBase));
                    foreach (var t in typeof(DataBase).Assembly.GetTypes().Where(t => t.Namespace == "SIGE.Business.Data" && t.Name.StartsWith("DO") && t.IsClass && !t.IsAbstract))
                        Ensure(t);
                }
                if (!ensured.Add(type))
                    return;
                var map = TableMap.Of(type);
                using (Open(out var connection))
                {
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var command = new SqliteCommand($"PRAGMA table_info({map.Table})", connection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            existing.Add(reader.GetString(1));
                    var columns = map.Columns.Where(p => p != map.Key).Select(p => $"{map.ColumnOf(p)} {TableMap.SqlType(p.PropertyType)}");
                    var sql = existing.Count == 0
                        ? $"CREATE TABLE {map.Table} ({map.KeyColumn} INTEGER PRIMARY KEY AUTOINCREMENT{string.Concat(columns.Select(c => ", " + c))})"
                        : string.Concat(map.Columns.Where(p => !existing.Contains(map.ColumnOf(p))).Select(p => $"ALTER TABLE {map.Table} ADD COLUMN {map.ColumnOf(p)} {TableMap.SqlType(p.PropertyType)};"));
                    if (sql.Length > 0)
                        using (var command = new SqliteCommand(sql, connection))
                            command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Opens a connection, to be disposed through the returned object. Inside a
        /// TransactionScope every command runs on one connection of that transaction, which commits
        /// when the scope completes and rolls back otherwise (nothing to dispose then).</summary>
        internal IDisposable Open(out SqliteConnection connection)
        {
            var transaction = Transaction.Current;
            if (transaction == null)
            {
                connection = new SqliteConnection(connectionString);
                connection.Open();
                return connection;
            }
            lock (shared)
            {
                if (!shared.TryGetValue(transaction, out connection))
                {
                    var opened = connection = new SqliteConnection(connectionString + ";Enlist=N");
                    opened.Open();
                    var begun = opened.BeginTransaction();
                    shared[transaction] = opened;
                    transaction.TransactionCompleted += (sender, e) =>
                    {
                        lock (shared)
                            shared.Remove(transaction);
                        if (e.Transaction.TransactionInformation.Status == TransactionStatus.Committed)
                            begun.Commit();
                        else
                            begun.Rollback();
                        opened.Dispose();
                    };
                }
                return null;
            }
        }

        internal List<TOut> Read<TOut>(string sql, Dictionary<string, object> parameters)
        {
            var result = new List<TOut>();
            var simple = TableMap.IsSimple(typeof(TOut));
            var map = simple ? null : TableMap.Of(typeof(TOut));
            using (Open(out var connection))
            using (var command = Command(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (simple)
                    {
                        result.Add((TOut)TableMap.ToType(reader.GetValue(0), typeof(TOut)));
                        continue;
                    }
                    var item = Activator.CreateInstance<TOut>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var name = reader.GetName(i);
                        var prop = map.Columns.FirstOrDefault(p => map.ColumnOf(p).Equals(name, StringComparison.OrdinalIgnoreCase));
                        if (prop != null)
                            prop.SetValue(item, TableMap.ToType(reader.IsDBNull(i) ? null : reader.GetValue(i), prop.PropertyType));
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        internal object Scalar(string sql, Dictionary<string, object> parameters)
        {
            using (Open(out var connection))
            using (var command = Command(connection, sql, parameters))
                return command.ExecuteScalar();
        }

        internal int Execute(string sql, Dictionary<string, object> parameters)
        {
            using (Open(out var connection))
            using (var command = Command(connection, sql, parameters))
                return command.ExecuteNonQuery();
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, Dictionary<string, object> parameters)
        {
            // SQLite parses ISNULL as its postfix operator, so SQL Server's ISNULL(a, b) is called
            // by SQLite's own name for it. SQL Server reads an unseparated date literal ('20230101')
            // as a date; dates are stored here as ISO text, so the literal is written that way.
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"'((?:19|20)\d\d)(0[1-9]|1[0-2])(0[1-9]|[12]\d|3[01])'", "'$1-$2-$3'");
            var command = new SqliteCommand(sql, connection);
            foreach (var p in parameters ?? new Dictionary<string, object>())
            {
                var value = p.Value;
                if (value != null && value.GetType().IsEnum)
                    value = Convert.ToInt64(value);
                command.Parameters.AddWithValue("@" + p.Key, value ?? DBNull.Value);
            }
            return command;
        }
    }

    /// <summary>SQL Server functions that the plug-in's SQL uses, registered as SQLite functions.</summary>
    internal static class SqlServerFunctions
    {
        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(Len));
        }

        /// <summary>LEN: length without trailing spaces, as SQL Server counts it.</summary>
        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Len : SqliteFunction
        {
            public override object Invoke(object[] args) => args[0] == null || args[0] is DBNull ? (object)DBNull.Value : Convert.ToString(args[0]).TrimEnd(' ').Length;
        }
    }
}
