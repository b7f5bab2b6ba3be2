/*
 * Holds a map from "vehicle-module" keys to DEM IP addresses, read from DEM product properties in
 * the database and reloaded once it is an hour old. The constructor starts an initial load without
 * waiting for it. GetIpAddressesAsync serves the cached map while it is fresh. Otherwise it
 * reloads under a semaphore, so concurrent callers trigger one query. The cache and its fetch time
 * are shared between the initial load and on-demand refreshes.
 */
using JetBrains.Annotations;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers;

[UsedImplicitly]
public class CachedDemIpAddressProvider : IDemIpAddressProvider
{
    private readonly ITransitwareAssetDataContextFactory _dataContextFactory;
    private readonly TimeSpan _cacheLifetime;
    private readonly ILogger<CachedDemIpAddressProvider> _logger;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    private IDictionary<string, string> _cache;
    /// <summary>
    /// Set only after a successful load. A failed refresh leaves the cache expired, so the next
    /// call tries the database again.
    /// </summary>
    private DateTimeOffset _lastFetch;

    public CachedDemIpAddressProvider(
        ITransitwareAssetDataContextFactory dataContextFactory,
        ILoggerFactory loggerFactory)
    {
        _dataContextFactory = dataContextFactory;
        _logger = loggerFactory.CreateLogger<CachedDemIpAddressProvider>();

        _cacheLifetime = TimeSpan.FromHours(1d);

        // Fire-and-forget init: don't `await` in ctor
        _ = InitializeAsync();
    }

    public async Task<IDictionary<string, string>> GetIpAddressesAsync(CancellationToken cancellationToken = default)
    {
        var cache = _cache;
        // This fast path takes no lock. It reads the map reference once so that the checked value
        // is the one returned.
        if (cache is not null && DateTimeOffset.UtcNow - _lastFetch < _cacheLifetime)
        {
            return cache;
        }

        // Only one caller at a time may refresh. Cancelling while waiting throws before the try
        // block, so Release is not reached without a matching wait.
        await _refreshLock.WaitAsync(cancellationToken);

        try
        {
            // Double-check after acquiring the lock
            var current = _cache;
            // A caller that was queued behind another refresh sees fresh data here and returns it
            // without querying again.
            if (current is not null && DateTimeOffset.UtcNow - _lastFetch < _cacheLifetime)
            {
                return current;
            }

            _logger.LogDebug("Refreshing DEM IP Address cache...");

            try
            {
                _cache = await GetDataFromDb();
                _lastFetch = DateTimeOffset.UtcNow;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to refresh DEM IP cache");

                // Return stale data instead of bubbling exception
                if (_cache is not null)
                {
                    return _cache;
                }

                // Without any earlier data there is nothing to fall back on, so the database error
                // reaches the caller.
                throw;
            }

            return _cache;
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private async Task InitializeAsync()
    {
        try
        {
            _cache = await GetDataFromDb();
            _lastFetch = DateTimeOffset.UtcNow;
            _logger.LogInformation("DEM IP cache initialized with {count} entries", _cache.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize DEM IP cache, will retry on demand");
        }
    }

    private async Task<IDictionary<string, string>> GetDataFromDb()
    {
        await using var repo = _dataContextFactory.Create(nameof(GetDataFromDb));

        // Only properties whose product type alias is "DEM" and whose property has label "IP" in
        // group "MCU" are fetched. Just the vehicle, module and value columns are projected.
        var fetched = await repo.DemProperties
            .AsNoTracking()
            .Where(dp =>
                dp.ProductTypeProperty != null &&
                dp.ProductTypeProperty.ProductType.Alias == "DEM" &&
                dp.ProductTypeProperty.Label == "IP" &&
                dp.ProductTypeProperty.GroupName == "MCU")
            .Select(dp => new { dp.VehicleId, dp.Module, dp.Value })
            .ToListAsync();

        var results = new Dictionary<string, string>();
        foreach (var prop in fetched)
        {
            // Replace removes every "mon-" in the module name. For example, vehicle "1203" with
            // module "mon-2" gives the key "1203-2".
            var moduleNoPrefix = prop.Module.Replace("mon-", "");
            var key = $"{prop.VehicleId}-{moduleNoPrefix}";
            // A later row with the same key overwrites an earlier one, and a null value is stored
            // as an empty string.
            results[key] = prop.Value ?? string.Empty;
        }

        return results;
    }
}
