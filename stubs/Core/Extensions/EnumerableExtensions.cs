// Stand-in for the maker's core library: collection helpers.
using System.Globalization;

namespace Prireto.Common.Core.Extensions;

public static class EnumerableExtensions
{
    /// <summary>Joins the items with "," (invariant culture); null gives "".</summary>
    public static string ToCsvString<T>(this IEnumerable<T> items) =>
        items == null ? string.Empty : string.Join(",", items.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)));
}
