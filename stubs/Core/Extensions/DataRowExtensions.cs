// Stand-in for the maker's core library: typed getters for DataRow columns read by name.
using System.Data;
using System.Globalization;

namespace Prireto.Common.Core.Extensions;

public static class DataRowExtensions
{
    /// <summary>The column's value as text; a null cell gives "".</summary>
    public static string GetString(this DataRow row, string columnName)
    {
        var value = row[columnName];
        return value is DBNull or null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The column's value as a date (text is parsed in the invariant culture); a null or blank cell gives DateTime.MinValue.</summary>
    public static DateTime GetDateTime(this DataRow row, string columnName) =>
        row[columnName] switch
        {
            DBNull or null => DateTime.MinValue,
            DateTime date => date,
            string text when string.IsNullOrWhiteSpace(text) => DateTime.MinValue,
            string text => DateTime.Parse(text, CultureInfo.InvariantCulture),
            var other => Convert.ToDateTime(other, CultureInfo.InvariantCulture)
        };
}
