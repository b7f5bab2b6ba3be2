// Stand-in for the maker's shared data-access library: applies dynamic filters and sorts to a query.
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace Prireto.Common.DataAccess.Base;

/// <summary>
/// Turns <see cref="DynamicFilter"/>s and <see cref="DynamicSort"/>s into System.Linq.Dynamic.Core
/// expressions; filter values go in as parameters, converted to the property's type.
/// </summary>
public static class DynamicQueryableExtensions
{
    /// <summary>Every filter must hold (AND). An unknown field or operator throws ArgumentException.</summary>
    public static IQueryable<T> ApplyFilters<T>(this IQueryable<T> query, IEnumerable<DynamicFilter> filters)
    {
        foreach (var filter in filters ?? [])
        {
            var type = PropertyType(typeof(T), filter.Field);
            var value = ConvertValue(filter.Value, type);
            var field = filter.Field;
            var predicate = filter.Operator?.Trim().ToLowerInvariant() switch
            {
                "eq" or "=" or "==" => $"{field} == @0",
                "neq" or "!=" or "<>" => $"{field} != @0",
                "gt" or ">" => $"{field} > @0",
                "gte" or ">=" => $"{field} >= @0",
                "lt" or "<" => $"{field} < @0",
                "lte" or "<=" => $"{field} <= @0",
                "contains" => $"{field} != null && {field}.ToLower().Contains(@0)",
                "startswith" => $"{field} != null && {field}.ToLower().StartsWith(@0)",
                "endswith" => $"{field} != null && {field}.ToLower().EndsWith(@0)",
                _ => throw new ArgumentException($"Unknown filter operator '{filter.Operator}'."),
            };
            if (predicate.Contains(".ToLower()"))
            {
                if (type != typeof(string))
                {
                    throw new ArgumentException($"Operator '{filter.Operator}' needs a text field; '{field}' is not.");
                }

                value = ((string)value)?.ToLowerInvariant();
            }

            query = query.Where(predicate, value);
        }

        return query;
    }

    /// <summary>Sorts by the first sort, then by the next ones; no sorts leave the query as it is.</summary>
    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, IEnumerable<DynamicSort> sorts)
    {
        var ordering = (sorts ?? [])
            .Select(sort =>
            {
                PropertyType(typeof(T), sort.Field);
                return sort.Field + (sort.Descending ? " desc" : " asc");
            })
            .ToList();
        return ordering.Count == 0 ? query : query.OrderBy(string.Join(", ", ordering));
    }

    /// <summary>The type of a public property path, e.g. "AssetType.Class"; also checks the path.</summary>
    private static Type PropertyType(Type type, string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("A filter or sort needs a field.");
        }

        foreach (var name in path.Split('.'))
        {
            type = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.PropertyType
                   ?? throw new ArgumentException($"Unknown field '{path}'.");
        }

        return type;
    }

    private static object ConvertValue(object value, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null || target.IsInstanceOfType(value))
        {
            return value;
        }

        var text = value as string ?? (value is IConvertible ? null : value.ToString());
        if (text == null)
        {
            return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        return target switch
        {
            { IsEnum: true } => Enum.Parse(target, text, true),
            _ when target == typeof(string) => text,
            _ when target == typeof(Guid) => Guid.Parse(text),
            _ when target == typeof(DateTime) => DateTime.Parse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
            _ when target == typeof(DateTimeOffset) => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).ToUniversalTime(),
            _ => Convert.ChangeType(text, target, CultureInfo.InvariantCulture),
        };
    }
}
