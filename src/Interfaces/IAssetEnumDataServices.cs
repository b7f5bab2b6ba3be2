/*
 * Loads asset enum rows, either all of them or those of one category. Each load comes as a sync
 * and async pair returning a Response with a list.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IAssetEnumDataServices
{
    Response<IList<AssetEnumDto>> LoadAssetEnums();
    Task<Response<IList<AssetEnumDto>>> LoadAssetEnumsAsync();
    Response<IList<AssetEnumDto>> LoadAssetEnumsByCategory(string category);
    Task<Response<IList<AssetEnumDto>>> LoadAssetEnumsByCategoryAsync(string category);
}
