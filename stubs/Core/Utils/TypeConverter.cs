// Stand-in for the maker's core library: text to enum conversion.
namespace Prireto.Common.Core.Utils;

public static class TypeConverter
{
    /// <summary>Parses an enum name (any case); null, unknown or undefined values give default(T).</summary>
    public static T StringToEnum<T>(string value) where T : struct, Enum => StringToEnum(value, default(T));

    /// <summary>Parses an enum name (any case); null, unknown or undefined values give <paramref name="defaultValue"/>.</summary>
    public static T StringToEnum<T>(string value, T defaultValue) where T : struct, Enum =>
        Enum.TryParse<T>(value?.Trim(), true, out var result) && Enum.IsDefined(result) ? result : defaultValue;
}
