/*
 * Serves GTFS vehicle positions and static stop monitoring rows. Refreshing, clearing and
 * TTL-based eviction of cached data are separate calls.
 */
using Prireto.Integration.GTFS.DataAccess.Domain;
using Prireto.Integration.GTFS.Domain.API;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IGtfsDataProvider
{
    IList<VehiclePosition> VehiclePositions { get; }
    Task RefreshRealtimeDataAsync();
    Task<IReadOnlyList<StopMonitoringDto>> GetStaticStopMonitoringAsync(int limit);
    void ClearStaticCache();
    int EvictExpiredCache(TimeSpan stopMonitoringTtl, TimeSpan shapeJourneyStopTtl, TimeSpan newShapeTtl);
}
