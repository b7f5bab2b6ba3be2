/*
 * Holds a snapshot of all SystemConfiguration rows from the asset data context and answers
 * product-count queries against it. The constructor loads the snapshot. Refresh replaces the
 * snapshot and then clears the memoized totals, so later GetTotalProducts calls recompute them
 * from the new rows. Totals are memoized per (configId, productTypeId) pair.
 */
using System.Collections.Concurrent;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers
{
    public class SystemConfigurationProvider : ISystemConfigurationProvider
    {
        private readonly ITransitwareAssetDataContextFactory _dataContextFactory;
        /// <summary>
        /// Volatile reference that Refresh replaces whole; it starts as an empty list.
        /// </summary>
        private volatile IReadOnlyList<SystemConfigurationDto> _configurations = new List<SystemConfigurationDto>();
        private readonly ConcurrentDictionary<(int configId, int? productTypeId), int> _totalProductsCache = new();

        public SystemConfigurationProvider(ITransitwareAssetDataContextFactory dataContextFactory)
        {
            _dataContextFactory = dataContextFactory;
            Refresh();
        }

        public int GetTotalProducts(int configId, int? productTypeId)
        {
            if (_totalProductsCache.TryGetValue((configId, productTypeId), out var cached))
                return cached;

            // A null product type returns 0 without being stored, so such calls never add memo
            // entries.
            if (productTypeId == null) return 0;
            
            // Sums Quantity over matching rows; no match stores 0. For example, rows with
            // quantities 3 and 4 store 7.
            // The total is returned as computed: a Refresh on another thread may clear the memo
            // at any time.
            var total = _totalProductsCache[(configId, productTypeId)] = _configurations
                .Where(x => x.ConfigId == configId && x.ProductTypeId == productTypeId)
                .Select(x => x.Quantity)
                .Sum();
            
            return total;
        }

        public void Refresh()
        {
            using var context = _dataContextFactory.Create("Refresh");
            _configurations = context.SystemConfigurations.AsNoTracking().ToList();
            // Runs after the new list is assigned, which drops the totals summed from the previous
            // rows.
            _totalProductsCache.Clear();
        }
    }
}
