// Stand-in for the maker's core library: range check.
namespace Prireto.Common.Core.Extensions;

public static class ComparableExtensions
{
    /// <summary>True when min &lt;= value &lt;= max (both ends included).</summary>
    public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable<T> =>
        value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
}
