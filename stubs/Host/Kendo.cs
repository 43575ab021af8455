// Stand-in for Kendo.Mvc (Telerik's server wrappers): the grid's read request as Kendo's client posts
// it (page, pageSize, sort "field-dir~...", filter "field~op~value~and~..."), and ToDataSourceResult,
// which filters, sorts and pages a list and returns Data and Total.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace Kendo.Mvc.UI
{
    /// <summary>
    /// Unlike Kendo's DataSourceRequest, which holds Sorts as SortDescriptor objects, Filters as a
    /// list of filter descriptors, and also Groups and Aggregates, this stub keeps sorts as (field,
    /// descending) pairs and a single filter tree, and has no grouping or aggregates.
    /// </summary>
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        /// <summary>(field, descending) in order of precedence.</summary>
        public List<KeyValuePair<string, bool>> Sorts { get; } = new List<KeyValuePair<string, bool>>();
        /// <summary>The grid's filter, or null.</summary>
        public FilterDescriptor Filter { get; set; }
    }

    /// <summary>A condition (Member Operator Value) or a group: alternatives (or) of conditions that all hold (and).</summary>
    public class FilterDescriptor
    {
        public string Member, Operator, Value;
        public List<List<FilterDescriptor>> AnyOf;
    }

    /// <summary>
    /// Kendo's DataSourceResult also carries AggregateResults and Errors; this stub has only Data
    /// and Total, so neither aggregates nor model errors reach the client.
    /// </summary>
    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }

    public class DataSourceRequestAttribute : CustomModelBinderAttribute
    {
        public override IModelBinder GetBinder() => new DataSourceRequestModelBinder();
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        /// <summary>
        /// Kendo's binder also reads the request's group and aggregate parameters; this stub
        /// ignores them, so a grid that groups or aggregates gets its rows ungrouped and no
        /// aggregate values.
        /// </summary>
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var values = controllerContext.HttpContext.Request.Params;
            var request = new DataSourceRequest();
            int.TryParse(values["page"], out var page);
            int.TryParse(values["pageSize"], out var pageSize);
            request.Page = page;
            request.PageSize = pageSize;
            foreach (var sort in Split(values["sort"]))
            {
                var dash = sort.LastIndexOf('-');
                request.Sorts.Add(dash < 0
                    ? new KeyValuePair<string, bool>(sort, false)
                    : new KeyValuePair<string, bool>(sort.Substring(0, dash), sort.Substring(dash + 1) == "desc"));
            }
            var tokens = Split(values["filter"]).SelectMany(Parentheses).ToList();
            var i = 0;
            if (tokens.Count > 0)
                request.Filter = Group(tokens, ref i);
            return request;
        }

        private static FilterDescriptor Group(List<string> tokens, ref int i)
        {
            var group = new FilterDescriptor { AnyOf = new List<List<FilterDescriptor>> { new List<FilterDescriptor>() } };
            while (i < tokens.Count && tokens[i] != ")")
            {
                if (tokens[i] == "(")
                {
                    i++;
                    group.AnyOf.Last().Add(Group(tokens, ref i));
                    i++;
                }
                else if (tokens[i] == "or") { group.AnyOf.Add(new List<FilterDescriptor>()); i++; }
                else if (tokens[i] == "and") i++;
                else
                {
                    group.AnyOf.Last().Add(new FilterDescriptor { Member = tokens[i], Operator = i + 1 < tokens.Count ? tokens[i + 1] : null, Value = i + 2 < tokens.Count ? tokens[i + 2] : null });
                    i += 3;
                }
            }
            return group;
        }

        /// <summary>Parts a token's leading "(" and trailing ")" (outside its quoted text) into tokens of their own.</summary>
        private static IEnumerable<string> Parentheses(string token)
        {
            var start = 0;
            while (start < token.Length && token[start] == '(') { yield return "("; start++; }
            var end = token.Length;
            var lastQuote = token.LastIndexOf('\'');
            while (end > start && end - 1 > lastQuote && token[end - 1] == ')') end--;
            yield return token.Substring(start, end - start);
            for (var k = end; k < token.Length; k++) yield return ")";
        }

        /// <summary>Splits on "~" outside quoted strings.</summary>
        private static IEnumerable<string> Split(string text)
        {
            var part = new StringBuilder();
            var quoted = false;
            foreach (var c in text ?? "")
            {
                if (c == '\'') quoted = !quoted;
                if (c == '~' && !quoted) { yield return part.ToString(); part.Clear(); }
                else part.Append(c);
            }
            if (part.Length > 0)
                yield return part.ToString();
        }
    }
}

namespace Kendo.Mvc.Extensions
{
    using Kendo.Mvc.UI;

    public static class QueryableExtensions
    {
        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            var items = enumerable.Cast<object>().ToList();
            if (request.Filter != null)
                items = items.Where(item => Matches(item, request.Filter)).ToList();
            if (request.Sorts.Count > 0)
            {
                IOrderedEnumerable<object> sorted = null;
                foreach (var sort in request.Sorts)
                {
                    Func<object, object> key = item => Value(item, sort.Key);
                    sorted = sorted == null
                        ? (sort.Value ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                        : (sort.Value ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default));
                }
                items = sorted.ToList();
            }
            var total = items.Count;
            if (request.PageSize > 0)
                items = items.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize).ToList();
            return new DataSourceResult { Data = items, Total = total };
        }

        private static object Value(object item, string field) => item.GetType().GetProperty(field)?.GetValue(item);

        private static bool Matches(object item, FilterDescriptor filter) =>
            filter.AnyOf != null
                ? filter.AnyOf.Any(all => all.All(f => Matches(item, f)))
                : Matches(item, filter.Member, filter.Operator, filter.Value);

        private static bool Matches(object item, string field, string op, string text)
        {
            var property = item.GetType().GetProperty(field);
            if (property == null)
                return false;
            var value = property.GetValue(item);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var literal = Literal(text, type);
            if (type == typeof(string) || op.Contains("with") || op.Contains("contain"))
            {
                var s = Convert.ToString(value) ?? "";
                var t = Convert.ToString(literal) ?? "";
                switch (op)
                {
                    case "contains": return s.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0;
                    case "doesnotcontain": return s.IndexOf(t, StringComparison.OrdinalIgnoreCase) < 0;
                    case "startswith": return s.StartsWith(t, StringComparison.OrdinalIgnoreCase);
                    case "endswith": return s.EndsWith(t, StringComparison.OrdinalIgnoreCase);
                    case "isempty": return s.Length == 0;
                    case "isnotempty": return s.Length > 0;
                }
                if (value != null && literal != null)
                {
                    value = s.ToLowerInvariant();
                    literal = t.ToLowerInvariant();
                }
            }
            var c = value == null ? (literal == null ? 0 : -1) : literal == null ? 1 : Comparer<object>.Default.Compare(value, literal);
            switch (op)
            {
                case "eq": return c == 0;
                case "neq": return c != 0;
                case "lt": return c < 0;
                case "lte": return c <= 0;
                case "gt": return c > 0;
                case "gte": return c >= 0;
                case "isnull": return value == null;
                case "isnotnull": return value != null;
                default: return false;
            }
        }

        /// <summary>A filter value as Kendo writes it: 'text', datetime'2024-01-31T00-00-00', numbers, true/false, null.</summary>
        private static object Literal(string text, Type type)
        {
            if (text == null || text == "null")
                return null;
            if (text.StartsWith("datetime'"))
            {
                var s = text.Substring(9).TrimEnd('\'');
                return DateTime.ParseExact(s, new[] { "yyyy-MM-ddTHH-mm-ss", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            if (text.StartsWith("'"))
                text = text.Substring(1, text.Length - 2).Replace("''", "'");
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
