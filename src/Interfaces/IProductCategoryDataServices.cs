using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IProductCategoryDataServices
{
    /// <summary>
    /// Gives all product categories.
    /// </summary>
    Response<IList<ProductCategoryDto>> LoadProductCategories();
    Task<Response<IList<ProductCategoryDto>>> LoadProductCategoriesAsync();
}
