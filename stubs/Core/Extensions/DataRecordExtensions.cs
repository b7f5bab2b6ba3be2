// Stand-in for the maker's core library: typed getters for IDataRecord columns, by name or ordinal.
using System.Data;
using System.Globalization;

namespace Prireto.Common.Core.Extensions;

public static class DataRecordExtensions
{
    public static string GetString(this IDataRecord record, string name) => record.GetNullableString(record.GetOrdinal(name));

    /// <summary>Database null gives 0.</summary>
    public static long GetLong(this IDataRecord record, string name)
    {
        var value = record.GetValue(record.GetOrdinal(name));
        return value is DBNull ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    /// <summary>Database null gives 0.</summary>
    public static int GetInteger(this IDataRecord record, string name) =>
        record.GetNullableInteger(record.GetOrdinal(name)) ?? 0;

    public static DateTime GetDateTime(this IDataRecord record, string name) => record.GetDateTime(record.GetOrdinal(name));

    public static DateTime? GetNullableDateTime(this IDataRecord record, string name)
    {
        var ordinal = record.GetOrdinal(name);
        return record.IsDBNull(ordinal) ? null : record.GetDateTime(ordinal);
    }

    public static string GetNullableString(this IDataRecord record, int ordinal) =>
        record.IsDBNull(ordinal) ? null : Convert.ToString(record.GetValue(ordinal), CultureInfo.InvariantCulture);

    public static int? GetNullableInteger(this IDataRecord record, int ordinal) =>
        record.IsDBNull(ordinal) ? null : Convert.ToInt32(record.GetValue(ordinal), CultureInfo.InvariantCulture);
}
