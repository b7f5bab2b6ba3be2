// Stand-in for the maker's core library: Newtonsoft deserialization that never throws.
using System.Diagnostics;
using Newtonsoft.Json;

namespace Prireto.Common.Core.Utils;

public static class MTJsonConvert
{
    /// <summary>
    /// Deserializes <paramref name="json"/>; blank or unreadable JSON gives default(T), the failure
    /// being traced with <paramref name="caller"/>.
    /// </summary>
    public static T DeserializeObject<T>(string json, string caller = "")
    {
        if (string.IsNullOrWhiteSpace(json)) return default;
        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (JsonException ex)
        {
            Trace.TraceWarning("{0} - failed to deserialize {1}: {2}", caller, typeof(T).Name, ex.Message);
            return default;
        }
    }
}
