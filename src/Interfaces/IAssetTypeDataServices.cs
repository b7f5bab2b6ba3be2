/*
 * Reads, creates, updates and deletes asset types, mostly as sync and async pairs. Each result
 * comes in a Response.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IAssetTypeDataServices
{
    Response<IList<AssetTypeDto>> LoadAssetTypes();
    /// <summary>
    /// Has no sync form, unlike the other lookups.
    /// </summary>
    Task<Response<IList<AssetTypeDto>>> LoadAssetTypesByProductTypeAliasAsync(string productTypeAlias);
    Task<Response<IList<AssetTypeDto>>> LoadAssetTypesAsync();
    /// <summary>
    /// The criteria is a delegate, not an expression tree, so it can only be applied to rows
    /// already in memory.
    /// </summary>
    Response<IList<AssetTypeDto>> LoadAssetTypesByCriteria(Func<AssetTypeDto, bool> criteria);
    Task<Response<IList<AssetTypeDto>>> LoadAssetTypesByCriteriaAsync(Func<AssetTypeDto, bool> criteria);
    Response<AssetTypeDto> GetAssetTypeById(int id);
    Task<Response<AssetTypeDto>> GetAssetTypeByIdAsync(int id);
    Response<AssetTypeDto> CreateAssetType(AssetTypeDto assetType);
    Task<Response<AssetTypeDto>> CreateAssetTypeAsync(AssetTypeDto assetType);
    Response<AssetTypeDto> UpdateAssetType(AssetTypeDto assetType);
    Task<Response<AssetTypeDto>> UpdateAssetTypeAsync(AssetTypeDto assetType);
    /// <summary>
    /// Delete takes only the id and answers with a bool inside the Response.
    /// </summary>
    Response<bool> DeleteAssetType(int id);
    Task<Response<bool>> DeleteAssetTypeAsync(int id);
}
