// Stand-in for the host's data layer: the mapping attributes of data objects and how a type maps
// to a SQLite table (table name, key column, mapped columns).
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace MicroIO.Core.DataObjects
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Marks the key property; the argument is its column name ("" = the property's name).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
        public KeyAttribute(string column) { Column = column; }
        public string Column { get; }
    }

    /// <summary>Maps the property to a column of another name.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A column that is read but never written.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute { }

}

namespace SIGE.Business.Data
{
    /// <summary>The host's own marker for a property that is no column (honoured like DataAnnotations' one).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotMappedAttribute : Attribute { }
}

namespace MicroIO.Core.DataObjects
{
    internal class TableMap
    {
        private static readonly Dictionary<Type, TableMap> Maps = new Dictionary<Type, TableMap>();

        public string Table;
        public PropertyInfo Key;
        public string KeyColumn;
        public List<PropertyInfo> Columns;

        public static TableMap Of(Type type)
        {
            lock (Maps)
            {
                if (Maps.TryGetValue(type, out var map))
                    return map;
                var table = type.GetCustomAttribute<TableAttribute>()?.Name ?? "tbl" + (type.Name.StartsWith("DO") ? type.Name.Substring(2) : type.Name);
                // Attributes are matched by class name, so a property marked with either
                // DataAnnotations' NotMappedAttribute or the host's one is left out. Only public,
                // read-write, unindexed properties of simple types become columns.
                var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType) && p.GetCustomAttributes().All(a => a.GetType().Name != nameof(NotMappedAttribute)))
                    .ToList();
                var key = props.FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null) ?? props.FirstOrDefault(p => p.Name == "ID");
                var keyColumn = key?.GetCustomAttribute<KeyAttribute>()?.Column;
                map = new TableMap { Table = table, Key = key, KeyColumn = string.IsNullOrEmpty(keyColumn) ? key?.Name : keyColumn, Columns = props };
                Maps[type] = map;
                return map;
            }
        }

        public string ColumnOf(PropertyInfo p) => p == Key ? KeyColumn : p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name;

        public long KeyOf(object entity) => Convert.ToInt64(Key.GetValue(entity) ?? 0L);

        public IEnumerable<PropertyInfo> Written => Columns.Where(p => p.GetCustomAttribute<ReadOnlyAttribute>() == null);

        public static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(byte[]);
        }

        public static string SqlType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(bool)) return "BIT";
            if (t == typeof(DateTime)) return "DATETIME";
            if (t == typeof(decimal)) return "NUMERIC";
            if (t == typeof(byte[])) return "BLOB";
            if (t == typeof(double) || t == typeof(float)) return "REAL";
            if (t.IsPrimitive || t.IsEnum) return "INTEGER";
            return "TEXT";
        }

        /// <summary>Converts a value read from SQLite to the property's type; NULL gives the type's default.</summary>
        public static object ToType(object value, Type t)
        {
            var target = Nullable.GetUnderlyingType(t) ?? t;
            if (value == null || value is DBNull)
                return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(DateTime))
                return value is string s ? DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
            if (target == typeof(bool) && value is string b)
                return b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (target == typeof(Guid))
                return Guid.Parse(value.ToString());
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
