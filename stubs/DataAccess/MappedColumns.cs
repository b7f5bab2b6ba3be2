// Stand-in for the maker's shared data-access library: the mapped scalar properties of a type and their columns.
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Reflection;
using EFCore.NamingConventions.Internal;

namespace Prireto.Common.DataAccess.Extensions;

/// <summary>
/// The public read/write scalar properties of a type (navigations, collections and [NotMapped]
/// ones left out), each with its column name as the snake_case naming convention gives it.
/// </summary>
internal static class MappedColumns
{
    private static readonly SnakeCaseNameRewriter SnakeCase = new(CultureInfo.InvariantCulture);
    private static readonly ConcurrentDictionary<Type, IReadOnlyList<(PropertyInfo Property, string Column)>> Cache = new();

    public static IReadOnlyList<(PropertyInfo Property, string Column)> Of(Type type)
    {
        return Cache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                        && IsScalar(p.PropertyType) && p.GetCustomAttribute<NotMappedAttribute>() == null)
            .Select(p => (p, p.GetCustomAttribute<ColumnAttribute>()?.Name ?? SnakeCase.RewriteName(p.Name)))
            .ToList());
    }

    private static bool IsScalar(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(DateOnly)
               || type == typeof(TimeOnly) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
    }
}
