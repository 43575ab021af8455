// Stand-in for the host's query builder: each call changes the query in place and returns it; the
// SQL fragments are the plug-in's own and run as written on SQLite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MicroIO.Core.DataObjects
{
    public class BaseQuery<T> : IEnumerable<T>
    {
        private readonly DataBase db;
        private readonly string from;
        private readonly List<string> joins = new List<string>();
        private readonly List<string> wheres = new List<string>();
        private readonly List<string> columns = new List<string>();
        private readonly List<string> orders = new List<string>();
        private readonly List<string> groups = new List<string>();
        private readonly Dictionary<string, object> parameters;
        private bool distinct;

        internal BaseQuery(DataBase db, string from, Dictionary<string, object> parameters = null)
        {
            this.db = db;
            this.from = from;
            this.parameters = parameters ?? new Dictionary<string, object>();
        }

        public BaseQuery<T> Where(string sql)
        {
            if (!string.IsNullOrWhiteSpace(sql))
                wheres.Add(sql);
            return this;
        }

        public BaseQuery<T> Parameters(object values)
        {
            foreach (var p in ToDictionary(values))
                parameters[p.Key] = p.Value;
            return this;
        }

        public BaseQuery<T> In<TValue>(string column, IEnumerable<TValue> values)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                var name = "in_" + parameters.Count;
                parameters[name] = value;
                names.Add("@" + name);
            }
            return Where(names.Count == 0 ? "1 = 0" : $"{column} IN ({string.Join(", ", names)})");
        }

        public BaseQuery<T> Columns(params string[] names)
        {
            columns.AddRange(names);
            return this;
        }

        public BaseQuery<T> LeftJoin<TJoin>(string on) => Join<TJoin>("LEFT JOIN", on);

        public BaseQuery<T> InnerJoin<TJoin>(string on) => Join<TJoin>("INNER JOIN", on);

        /// <summary>Left-joins a sub-query under the alias; its parameters join this query's.</summary>
        public BaseQuery<T> LeftJoin<TJoin>(BaseQuery<TJoin> subQuery, string alias, string on)
        {
            Parameters(subQuery.parameters);
            joins.Add($"LEFT JOIN ({subQuery.ToSql()}) {alias} ON {on}");
            return this;
        }

        public BaseQuery<T> Distinct()
        {
            distinct = true;
            return this;
        }

        private BaseQuery<T> Join<TJoin>(string kind, string on)
        {
            db.Ensure(typeof(TJoin));
            joins.Add($"{kind} {TableMap.Of(typeof(TJoin)).Table} ON {on}");
            return this;
        }

        public BaseQuery<T> OrderBy(string sql)
        {
            orders.Add(sql);
            return this;
        }

        public BaseQuery<T> OrderByDescending(string sql) => OrderBy(sql + " DESC");

        public BaseQuery<T> GroupBy(string sql)
        {
            groups.Add(sql);
            return this;
        }

        /// <summary>This query as a sub-query named <paramref name="alias"/>, read as TOut rows.</summary>
        public BaseQuery<TOut> Convert<TOut>(string alias = "_Converted") => new BaseQuery<TOut>(db, $"({ToSql()}) {alias}", parameters);

        public string ToSql()
        {
            var sql = $"SELECT {(distinct ? "DISTINCT " : "")}{(columns.Count > 0 ? string.Join(", ", columns) : from.StartsWith("(") ? "*" : from + ".*")} FROM {from}";
            if (joins.Count > 0) sql += " " + string.Join(" ", joins);
            if (wheres.Count > 0) sql += " WHERE " + string.Join(" AND ", wheres.Select(w => "(" + w + ")"));
            if (groups.Count > 0) sql += " GROUP BY " + string.Join(", ", groups);
            if (orders.Count > 0) sql += " ORDER BY " + string.Join(", ", orders);
            return sql;
        }

        public List<T> ToList() => db.Read<T>(ToSql(), parameters);

        public List<TOut> ToList<TOut>() => db.Read<TOut>(ToSql(), parameters);

        public T FirstOrDefault() => db.Read<T>(ToSql() + " LIMIT 1", parameters).FirstOrDefault();

        public TOut FirstOrDefault<TOut>() => db.Read<TOut>(ToSql() + " LIMIT 1", parameters).FirstOrDefault();

        public int Count() => System.Convert.ToInt32(db.Scalar($"SELECT COUNT(*) FROM ({ToSql()})", parameters));

        public bool Any() => Count() > 0;

        public IEnumerator<T> GetEnumerator() => ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static Dictionary<string, object> ToDictionary(object values)
        {
            if (values == null)
                return new Dictionary<string, object>();
            if (values is IDictionary<string, object> dictionary)
                return new Dictionary<string, object>(dictionary);
            return values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
        }
    }
}
