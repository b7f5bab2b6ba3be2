using Prireto.Common.Core;
using Prireto.Integration.GTFS.DataAccess.Domain;
using Prireto.Integration.GTFS.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Prireto.Integration.GTFS.Domain.API;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers
{
    /// <summary>
    /// Holds the latest realtime vehicle snapshot and per-vehicle caches, and drops a vehicle's
    /// cached entries when it reports a different trip.
    /// </summary>
    public class GtfsDataProvider : IGtfsDataProvider
    {
        private IGtfsDataReadServices _gtfsDataReadServices;
        private ILexiconMapProvider _lexiconMapProvider;

        private IList<VehiclePosition> _vehiclePositions;
        private IReadOnlyList<StopMonitoringDto> _staticStopMonitoring;

        // vehicleLabel -> tripId index: lets RefreshRealtimeDataAsync detect that a vehicle has moved to a new trip
        private IReadOnlyDictionary<string, string> _vehicleTripIndex;

        // Shared per-trip static data, reused by all vehicles on that trip.
        // Keyed on the composite (tripId, stopSequence).
        // Each entry carries a LoadedAt timestamp so a background evictor can purge expired entries without blocking reads.
        private readonly ConcurrentDictionary<(string TripId, long StopSequence), TimedEntry<ShapeJourneyStop>> _shapeJourneyStops = new();
        private readonly ConcurrentDictionary<string, TimedEntry<IList<ShapePoint>>> _newShapes = new(StringComparer.OrdinalIgnoreCase);

        // Per-vehicle StopMonitoring cache
        private readonly ConcurrentDictionary<string, TimedEntry<IList<StopMonitoringDto>>> _stopMonitoring = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Wraps a lazily started load so that concurrent readers of one entry share a single task.
        /// LoadedAt stays at its default minimum value until the load succeeds, so the evictor
        /// treats entries that are still loading or have failed as expired.
        /// </summary>
        private sealed class TimedEntry<T>
        {
            public DateTimeOffset LoadedAt;

            public Lazy<Task<T>> Loader { get; }

            public TimedEntry(Func<Task<T>> factory, Action onFailure = null)
            {
                // ExecutionAndPublication runs the factory once; a faulted task stays cached in
                // the Lazy, so onFailure is the caller's hook to drop the entry and allow a retry.
                Loader = new Lazy<Task<T>>(async () =>
                {
                    try
                    {
                        var result = await factory();
                        // The time is stamped after the await, so the TTL counts from when the
                        // data arrived, not from when the load was requested.
                        LoadedAt = DateTimeOffset.UtcNow;
                        return result;
                    }
                    catch
                    {
                        onFailure?.Invoke();
                        throw;
                    }
                }, LazyThreadSafetyMode.ExecutionAndPublication);
            }
        }

        private readonly ILogger<GtfsDataProvider> _logger;

        public GtfsDataProvider(IGtfsDataReadServices gtfsDataReadServices, ILexiconMapProvider lexiconMapProvider, ILoggerFactory loggerFactory)
        {
            _gtfsDataReadServices = gtfsDataReadServices;
            _lexiconMapProvider = lexiconMapProvider;
            _vehiclePositions = new List<VehiclePosition>();
            _staticStopMonitoring = Array.Empty<StopMonitoringDto>();
            _vehicleTripIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _logger = loggerFactory.CreateLogger<GtfsDataProvider>();
        }

        public IList<VehiclePosition> VehiclePositions => _vehiclePositions;

        public async Task RefreshRealtimeDataAsync()
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

            var newPositions = await _gtfsDataReadServices.LoadVehiclePositionsAsync();

            // ToDictionary throws on a duplicate VehicleLabel, which aborts the whole refresh and
            // leaves the previous snapshot in place.
            var newTripIndex = newPositions.ToDictionary(
                v => v.VehicleLabel,
                v => v.TripId,
                StringComparer.OrdinalIgnoreCase);

            // Vehicles that are new or absent from the previous index evict nothing; only a
            // changed trip for a known label does.
            foreach (var (vehicleLabel, newTripId) in newTripIndex)
            {
                if (_vehicleTripIndex.TryGetValue(vehicleLabel, out var previousTripId) &&
                    !string.Equals(previousTripId, newTripId))
                {
                    EvictShapeJourneyStops(previousTripId);
                    _stopMonitoring.TryRemove(vehicleLabel, out _);
                }
            }

            // The index and positions are swapped only after eviction, so readers see either the
            // whole old snapshot or the whole new one.
            _vehicleTripIndex = newTripIndex;
            _vehiclePositions = newPositions;
            stopwatch.Stop();

            _logger.LogDebug("Finished refresh data in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
        }

        public async Task<IReadOnlyList<StopMonitoringDto>> GetStaticStopMonitoringAsync(int limit)
        {
            // Matching the count reuses the list as is. For example, with 50 cached rows, a limit
            // of 20 returns a new list of the first 20, while a limit of 80 reloads and replaces
            // the cache.
            if (_staticStopMonitoring.Count == limit)
                return _staticStopMonitoring;

            if (_staticStopMonitoring.Count > limit)
                return _staticStopMonitoring.Take(limit).ToList();

            // If the source returns fewer rows than the limit, the count stays below it and every
            // later call with that limit reloads.
            _staticStopMonitoring = await _gtfsDataReadServices.LoadStaticStopMonitoringAsync(_lexiconMapProvider.Rules, limit);
            return _staticStopMonitoring;
        }

        /// <summary>
        /// Drops all shared static data (per-trip shape/stop sequences and shapes).
        /// Call this after static GTFS data has been updated so the next realtime cycle loads fresh values.
        /// </summary>
        public void ClearStaticCache()
        {
            _shapeJourneyStops.Clear();
            _newShapes.Clear();
        }

        /// <summary>
        /// Removes expired entries from the caches (stop monitoring, shape journey stops, new shapes).
        /// Returns the number of evicted entries for diagnostics.
        /// </summary>
        public int EvictExpiredCache(TimeSpan stopMonitoringTtl, TimeSpan shapeJourneyStopTtl, TimeSpan newShapeTtl)
        {
            var now = DateTimeOffset.UtcNow;
            var evicted = 0;

            // Enumerating a ConcurrentDictionary while removing from it is allowed. Removing a key
            // that another thread already took fails TryRemove, so it is not counted.
            foreach (var kvp in _stopMonitoring)
            {
                if (now - kvp.Value.LoadedAt > stopMonitoringTtl &&
                    _stopMonitoring.TryRemove(kvp.Key, out _))
                {
                    evicted++;
                }
            }

            foreach (var kvp in _shapeJourneyStops)
            {
                if (now - kvp.Value.LoadedAt > shapeJourneyStopTtl &&
                    _shapeJourneyStops.TryRemove(kvp.Key, out _))
                {
                    evicted++;
                }
            }

            foreach (var kvp in _newShapes)
            {
                if (now - kvp.Value.LoadedAt > newShapeTtl &&
                    _newShapes.TryRemove(kvp.Key, out _))
                {
                    evicted++;
                }
            }

            return evicted;
        }

        /// <summary>
        /// Removes all shared-cache entries keyed to the specified trip.
        /// Called when a vehicle moves to a new trip mid-cycle.
        /// </summary>
        private void EvictShapeJourneyStops(string tripId)
        {
            // Keys is a snapshot copy, so removing entries inside the loop is allowed.
            foreach (var key in _shapeJourneyStops.Keys)
            {
                if (key.TripId.Equals(tripId, StringComparison.OrdinalIgnoreCase))
                    _shapeJourneyStops.TryRemove(key, out _);
            }
        }
    }
}
