// Stand-in for the maker's core library: string helpers (splitting, conversion, null handling).
using System.Globalization;

namespace Prireto.Common.Core.Extensions;

public static class StringExtensions
{
    /// <summary>Returns null when <paramref name="isNull"/> is true, else the value itself.</summary>
    public static string ValueOrNull(this string value, bool isNull) => isNull ? null : value;

    /// <summary>Returns "" for null.</summary>
    public static string OrEmpty(this string value) => value ?? string.Empty;

    /// <summary>Splits at every delimiter, trims each part and drops empty parts; null gives an empty list.</summary>
    public static List<string> SplitAndTrimByDelimiter(this string value, string delimiter) =>
        string.IsNullOrEmpty(value)
            ? new List<string>()
            : value.Split(delimiter, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

    /// <summary>
    /// Splits at the first delimiter only into a trimmed key and value ("a:b:c" gives a / b:c); with no
    /// delimiter the whole text is the key and the value is "".
    /// </summary>
    public static KeyValuePair<string, string> ToKeyValuePairFromSplit(this string value, string delimiter)
    {
        value ??= string.Empty;
        var index = value.IndexOf(delimiter, StringComparison.Ordinal);
        return index < 0
            ? new KeyValuePair<string, string>(value.Trim(), string.Empty)
            : new KeyValuePair<string, string>(value[..index].Trim(), value[(index + delimiter.Length)..].Trim());
    }

    /// <summary>Parses an integer; null, empty or unparsable text gives <paramref name="defaultValue"/>.</summary>
    public static int ToInteger(this string value, int defaultValue = 0) =>
        int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)
            ? result
            : defaultValue;

    /// <summary>Parses a decimal (invariant culture); null or blank gives 0, other unparsable text throws FormatException.</summary>
    public static decimal ToDecimal(this string value) =>
        string.IsNullOrWhiteSpace(value)
            ? 0m
            : decimal.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads "true"/"false" in any case or a number (non-zero is true); null or blank gives false,
    /// other text throws FormatException.
    /// </summary>
    public static bool ToBoolean(this string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return false;
        var text = value.Trim();
        if (bool.TryParse(text, out var result)) return result;
        if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return number != 0;
        throw new FormatException($"'{value}' is not a boolean value.");
    }
}
