/*
 * Maps a stored product type to its domain form, renaming Alias to Module and Code to ModuleType.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.Domain.Asset;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class ProductTypeDtoExtensions
{
    #region Public 

    /// <summary>
    /// Alias becomes Module and Code becomes ModuleType. The other fields keep their names.
    /// </summary>
    public static ProductType ToProductType(this ProductTypeDto thisItem)
    {
        var productType = new ProductType
        {
            Id = thisItem.Id,
            ProductNo = thisItem.ProductNo,
            Module = thisItem.Alias,
            ModuleType = thisItem.Code,
            Description = thisItem.Description
        };
        return productType;
    }
    #endregion
}
