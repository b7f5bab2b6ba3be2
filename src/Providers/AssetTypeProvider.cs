/*
 * Resolves a vehicle id to an asset type using asset types loaded from the database. Refresh or
 * RefreshAsync loads the rows, and Update parses each type's comma-separated fleet ids and swaps
 * in the new list and by-id map. Each public getter goes through DoGetAssetType, which scans the
 * list in order and remembers the matched id per vehicle. The constructor loads the data
 * synchronously, so lookups have data from the start.
 */
using JetBrains.Annotations;
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Services.API.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers;

[UsedImplicitly]
public class AssetTypeProvider : IAssetTypeProvider
{
    private readonly ITransitwareAssetDataContextFactory _dataContextFactory;
    /// <summary>
    /// Fallback id used when no asset type matches a vehicle. It is read once from operator
    /// settings and is 1 when that setting is null.
    /// </summary>
    private readonly int _defaultAssetTypeId;

    private volatile IList<AssetTypeDto> _assetTypes = [];
    private Dictionary<int, AssetTypeDto> _assetTypeById = [];
    /// <summary>
    /// Maps a vehicle id to the id of its matched asset type, including fallback results, so a
    /// repeated lookup skips the scan.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _cache = [];
    // Held while the lists are swapped and while a lookup reads them and fills the cache, so a
    // lookup never mixes the old and the new asset types.
    private readonly object _lock = new();

    public AssetTypeProvider(
        ITransitwareAssetDataContextFactory dataContextFactory,
        IOperatorInfoSettingsProvider operatorInfoSettingsProvider)
    {
        _dataContextFactory = dataContextFactory;
        _defaultAssetTypeId = operatorInfoSettingsProvider.Get().DefaultAssetTypeId ?? 1;
        Refresh();
    }

    public int GetAssetTypeId(string vehicleId) => DoGetAssetType(vehicleId).Id;

    public string GetAssetTypeName(string vehicleId) => DoGetAssetType(vehicleId).Type;

    public int GetAssetTypeConfigId(string vehicleId) => DoGetAssetType(vehicleId).ConfigId;

    public AssetTypeDto GetAssetType(string vehicleId) => DoGetAssetType(vehicleId);

    public void Refresh()
    {
        // AsNoTracking loads detached rows, which can then outlive the context disposed at the end
        // of this method.
        using var context = _dataContextFactory.Create(nameof(Refresh));
        var assetTypes = context.AssetTypes.AsNoTracking().ToList();
        Update(assetTypes);
    }

    public async Task RefreshAsync()
    {
        await using var repo = _dataContextFactory.Create(nameof(RefreshAsync));
        var assetTypes = await repo.AssetTypes.AsNoTracking().ToListAsync();
        Update(assetTypes);
    }

    private void Update(IList<AssetTypeDto> assetTypes)
    {
        // The fleet ids are parsed before the lock is taken, so lookups are not blocked during
        // parsing. For example, "12, 14" becomes the set {"12", "14"}.
        foreach (var assetType in assetTypes)
        {
            if (!string.IsNullOrEmpty(assetType.FleetIds))
            {
                assetType.FleetIdSet = assetType.FleetIds.SplitAndTrimByDelimiter(",").ToHashSet();
            }
        }
        lock (_lock)
        {
            _assetTypes = assetTypes;
            _assetTypeById = assetTypes.ToDictionary(at => at.Id);
            // Cached ids point into the old by-id map, so the cache is cleared with the swap.
            _cache.Clear();
        }
    }

    private AssetTypeDto DoGetAssetType(string vehicleId)
    {
        lock (_lock)
        {
            if (_cache.TryGetValue(vehicleId, out var id))
            {
                // A cached id is resolved through the current by-id map, which Update replaces
                // together with the list.
                return _assetTypeById[id];
            }
            foreach (var assetType in _assetTypes)
            {
                // Types are checked in list order, and the first match wins. A type with both
                // bounds set is matched only by the numeric vehicle range, and its fleet ids are
                // not consulted when the vehicle falls outside that range.
                if (assetType is
                    {
                        MinVehicleNo: not null, MaxVehicleNo: not null
                    } type)
                {
                    if (!vehicleId.ToInteger(0).IsBetween(type.MinVehicleNo.Value, type.MaxVehicleNo.Value))
                    {
                        continue;
                    }
                    _cache[vehicleId] = type.Id;
                    return type;
                }
                // This check applies only to types that lack one of the two bounds. It needs an
                // exact string match against the trimmed fleet ids.
                if (assetType.FleetIdSet.Contains(vehicleId))
                {
                    _cache[vehicleId] = assetType.Id;
                    return assetType;
                }
            }
            // When no type matches, the fallback id is cached, so the vehicle keeps resolving to
            // the fallback until the next refresh clears the cache.
            _cache[vehicleId] = _defaultAssetTypeId;
            return _assetTypeById[_defaultAssetTypeId];
        }
    }
}
