// Stand-in for the maker's core library: DateTime helpers.
namespace Prireto.Common.Core.Extensions;

public static class DateTimeExtensions
{
    /// <summary>Returns the same clock value labelled as UTC (no conversion).</summary>
    public static DateTime SetKindUtc(this DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc);
}
