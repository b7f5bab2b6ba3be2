/*
 * Caches the product type list from the data service for an hour, with a synchronous and an
 * asynchronous accessor sharing the same cache and fetch time. Nothing is loaded at construction,
 * so the first call queries the service. The asynchronous path refreshes under a semaphore with a
 * second check, while the synchronous path reloads directly.
 */
using JetBrains.Annotations;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers;

[UsedImplicitly]
public class CachedProductTypeProvider : IProductTypeProvider
{
    private readonly TimeSpan _cacheLifetime;
    private readonly ILogger<CachedProductTypeProvider> _logger;
    private readonly SemaphoreSlim _refreshLock;
    private IProductTypeDataServices _productTypeDataServices;
    private IReadOnlyList<ProductTypeDto> _cache;
    private DateTimeOffset _lastFetch;

    public CachedProductTypeProvider(
        IProductTypeDataServices productTypeDataServices,
        ILoggerFactory loggerFactory)
    {
        _productTypeDataServices = productTypeDataServices;
        _refreshLock = new SemaphoreSlim(1, 1);
        _cacheLifetime = TimeSpan.FromHours(1d);
        _logger = loggerFactory.CreateLogger<CachedProductTypeProvider>();
    }

    public IReadOnlyList<ProductTypeDto> GetProductTypes()
    {
        var cache = _cache;
        // Both accessors reuse the list while it is non-null and less than an hour old.
        if (cache is not null && DateTimeOffset.UtcNow - _lastFetch < _cacheLifetime)
        {
            return cache;
        }

        _logger.LogDebug("Refreshing product types cache...");

        // This reload takes no semaphore. If the load throws, the exception reaches the caller,
        // and the old cache and fetch time stay as they were.
        IList<ProductTypeDto> productTypes = _productTypeDataServices.LoadProductTypes();

        // The result is copied into a new list, so the cache does not hold the list instance
        // returned by the service.
        _cache = productTypes.ToList();
        _lastFetch = DateTimeOffset.UtcNow;

        return _cache;
    }

    public async Task<IReadOnlyList<ProductTypeDto>> GetProductTypesAsync(CancellationToken cancellationToken = default)
    {
        var cache = _cache;
        if (cache is not null && DateTimeOffset.UtcNow - _lastFetch < _cacheLifetime)
        {
            return cache;
        }

        await _refreshLock.WaitAsync(cancellationToken);

        try
        {
            // Double-check after acquiring the lock
            var current = _cache;
            // A caller that waited on the semaphore while another caller refreshed returns that
            // result instead of loading again.
            if (current is not null && DateTimeOffset.UtcNow - _lastFetch < _cacheLifetime)
            {
                return current;
            }

            _logger.LogDebug("Refreshing product types cache...");

            IList<ProductTypeDto> productTypes = await _productTypeDataServices.LoadProductTypesAsync();

            _cache = productTypes.ToList();
            // The fetch time is updated only after a successful load, so a failure leaves the
            // cache expired and the next call retries.
            _lastFetch = DateTimeOffset.UtcNow;

            return _cache;
        }
        finally
        {
            _refreshLock.Release();
        }
    }
}
