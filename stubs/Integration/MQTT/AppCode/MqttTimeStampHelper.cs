// Stand-in for the maker's MQTT integration: reads the time stamp of a device's JSON report.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prireto.Integration.MQTT.DataAccess.AppCode;

public static class MqttTimeStampHelper
{
    /// <summary>
    /// Returns the top-level "timestamp" field (any case) of a JSON report as a UTC time: ISO 8601 text
    /// (without an offset it is taken as UTC) or Unix epoch seconds/milliseconds. Null when the
    /// content is not a JSON object or has no readable time stamp.
    /// </summary>
    public static DateTime? Parse(string content)
    {
        if (string.IsNullOrWhiteSpace(content)) return null;

        JObject json;
        try
        {
            using var reader = new JsonTextReader(new StringReader(content)) { DateParseHandling = DateParseHandling.None };
            json = JToken.ReadFrom(reader) as JObject;
        }
        catch (JsonException)
        {
            return null;
        }

        var token = json?.GetValue("timestamp", StringComparison.OrdinalIgnoreCase);
        if (token == null) return null;

        switch (token.Type)
        {
            case JTokenType.Integer:
            case JTokenType.Float:
                return FromEpoch(token.Value<double>());
            case JTokenType.String:
                var text = token.Value<string>().Trim();
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var epoch))
                    return FromEpoch(epoch);
                return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out var parsed)
                    ? parsed.UtcDateTime
                    : null;
            default:
                return null;
        }
    }

    // Values beyond year 5138 in seconds are read as milliseconds.
    private static DateTime? FromEpoch(double value)
    {
        if (value < 0) return null;
        var milliseconds = value >= 100_000_000_000d ? value : value * 1000d;
        return milliseconds > 253_402_300_799_999d
            ? null
            : DateTime.SpecifyKind(DateTime.UnixEpoch.AddMilliseconds(milliseconds), DateTimeKind.Utc);
    }
}
