using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.Domain.Settings;

/// <summary>
/// Text form of a display's online check settings as stored: mechanisms as enum names joined by
/// ", " (e.g. "Mqtt, Ping"), the match as its enum name. Blank or unknown text parses to null.
/// </summary>
public static class OnlineCheck
{
    public static OnlineCheckMechanism? ParseMechanisms(string value) =>
        Parse<OnlineCheckMechanism>(value);

    public static OnlineCheckMatch? ParseMatch(string value) =>
        Parse<OnlineCheckMatch>(value);

    public static string Format(OnlineCheckMechanism mechanisms) => mechanisms.ToString();

    private static T? Parse<T>(string value) where T : struct, Enum =>
        !string.IsNullOrWhiteSpace(value)
        && value.Split(',').All(name => Enum.GetNames<T>().Contains(name.Trim(), StringComparer.OrdinalIgnoreCase))
        && Enum.TryParse<T>(value, true, out var result)
            ? result
            : null;
}
