// Stand-in for the maker's GTFS integration: the read service the library's caller hands in.
using Prireto.Integration.GTFS.DataAccess.Domain;
using Prireto.Integration.GTFS.Domain.API;

namespace Prireto.Integration.GTFS.DataAccess.Interfaces;

public interface IGtfsDataReadServices
{
    /// <summary>The latest realtime position of every vehicle.</summary>
    Task<IList<VehiclePosition>> LoadVehiclePositionsAsync();

    /// <summary>Up to <paramref name="limit"/> static stop-monitoring rows, with names rewritten by the lexicon rules.</summary>
    Task<IReadOnlyList<StopMonitoringDto>> LoadStaticStopMonitoringAsync(IDictionary<string, string> lexiconRules, int limit);
}
