using System.Globalization;

namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// Writes "Key: Value" pairs joined by ", "; a comma inside a value is replaced by ";" so the text
/// splits back into the same pairs.
/// </summary>
internal static class KeyValueText
{
    public static string Join(params (string Key, object Value)[] pairs) =>
        string.Join(", ", pairs.Select(p =>
            $"{p.Key}: {Convert.ToString(p.Value, CultureInfo.InvariantCulture)?.Replace(',', ';')}"));
}
