using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers
{
    public class VehicleProvider : IVehicleProvider
    {
        private ITransitwareAssetDataContextFactory _dataContextFactory;

        // Semaphore used to ensure only one thread refreshes the cache at a time
        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);

        // How long before the cache is considered stale and needs a refresh
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromMinutes(10);

        // Cached snapshot of vehicles (read from DB)
        private volatile CacheState _cache;

        // Generic lock object used to protect cache writes (e.g., for SetVehicle, which can be called concurrently)
        // Vehicles gets added, updated or removed from the dictionary on socket messages
        private readonly object _cacheLock = new object();

        public VehicleProvider(ITransitwareAssetDataContextFactory dataContextFactory)
        {
            _dataContextFactory = dataContextFactory;

            // Start with an empty cache so the first request triggers a load from the database
            _cache = new CacheState(
                ImmutableDictionary<string, VehicleDto>.Empty,
                DateTimeOffset.MinValue);
        }

        public async Task<List<VehicleDto>> GetVehiclesAsync()
        {
            // Ensure the cache is still valid - refresh it if it has expired
            await EnsureCacheFreshAsync();

            return _cache.Vehicles.Values.ToList();
        }

        public async Task<Response<VehicleDto>> GetVehicleByIdAsync(string id)
        {
            // Ensure the cache is still valid - refresh it if it has expired
            await EnsureCacheFreshAsync();

            // TryGetValue avoids exceptions if the vehicle does not exist
            if (_cache.Vehicles.TryGetValue(id, out var vehicle))
                return Response<VehicleDto>.Success(vehicle);

            // A missing id returns a warning with an empty VehicleDto rather than null.
            return Response<VehicleDto>.Warning(
                new VehicleDto(),
                $"Vehicle with ID {id} not found.");
        }

        public async Task RefreshAsync()
        {
            // Create a new database context specifically for this refresh operation.
            // Each database operation should use its own context instance
            // (avoids concurrency issues because DbContext is not thread-safe)
            await using var repo = _dataContextFactory.Create("RefreshAsync");

            // Download all vehicles from the database.
            // AsNoTracking() improves performance for read-only queries because
            // EF Core will not attempt to track changes to these objects.
            var dbVehicles = await repo.Vehicles.AsNoTracking().Include(x => x.AssetType).OrderBy(x => x.Id).ToListAsync();

            // Convert the List<VehicleDto> into an immutable dictionary.
            // Immutable means the dictionary can never be modified after creation.
            // This is important because multiple threads may read from it simultaneously.
            var immutableDictionary = dbVehicles.ToImmutableDictionary(x => x.Id, x => x);

            // Lock while replacing the cache reference.
            // This ensures that concurrent writers (e.g., SetVehicle) do not
            // replace the cache at the same time.
            lock (_cacheLock)
            {
                // A full refresh replaces the dictionary, dropping any changes made through
                // SetVehicle since the last load.
                _cache = new CacheState(immutableDictionary, DateTimeOffset.UtcNow);
            }
        }

        public void SetVehicle(VehicleDto vehicle)
        {
            // Lock to prevent concurrent modifications to the cache (e.g., from multiple socket messages arriving at the same time)
            lock (_cacheLock)
            {
                // RefreshedAt is kept, so a vehicle update does not extend the cache lifetime.
                _cache = _cache with
                {
                    // Adds the vehicle if new, or replaces it if the ID already exists
                    Vehicles = _cache.Vehicles.SetItem(vehicle.Id, vehicle)
                };
            }
        }

        private async Task EnsureCacheFreshAsync()
        {
            if (!IsExpired())
                return;

            // Wait until no other thread is refreshing the cache
            await _refreshLock.WaitAsync();

            try
            {
                // Check again in case another thread refreshed the cache while we were waiting.
                // This prevents unnecessary refreshes and prevents race conditions.
                if (!IsExpired())
                    return;

                await RefreshAsync();
            }
            finally
            {
                // Release the lock so another thread can acquire it later
                _refreshLock.Release();
            }
        }

        private bool IsExpired()
        {
            return DateTimeOffset.UtcNow - _cache.RefreshedAt > _cacheLifetime;
        }

        private sealed record CacheState(
            ImmutableDictionary<string, VehicleDto> Vehicles,
            DateTimeOffset RefreshedAt);
    }
}
