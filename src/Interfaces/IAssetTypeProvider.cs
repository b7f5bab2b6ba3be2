/*
 * Maps a vehicle id to its asset type, or to that type's id, name or config id. It offers a sync
 * and an async Refresh.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IAssetTypeProvider
{
    int GetAssetTypeId(string vehicleId);
    string GetAssetTypeName(string vehicleId);
    int GetAssetTypeConfigId(string vehicleId);
    AssetTypeDto GetAssetType(string vehicleId);
    void Refresh();
    Task RefreshAsync();
}
