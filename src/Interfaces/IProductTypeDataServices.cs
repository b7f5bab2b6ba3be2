using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IProductTypeDataServices
{
    /// <summary>
    /// These two give plain lists, not Response wrappers.
    /// </summary>
    IList<ProductTypeDto> LoadProductTypes();
    Task<IList<ProductTypeDto>> LoadProductTypesAsync();
    Response<ProductTypeDto> GetProductTypeById(int id);
    Task<Response<ProductTypeDto>> GetProductTypeByIdAsync(int id);
    Response<ProductTypeDto> CreateProductType(ProductTypeDto productType);
    Task<Response<ProductTypeDto>> CreateProductTypeAsync(ProductTypeDto productType);
    Response<ProductTypeDto> UpdateProductType(ProductTypeDto productType);
    Task<Response<ProductTypeDto>> UpdateProductTypeAsync(ProductTypeDto productType);
    /// <summary>
    /// Delete takes the whole DTO rather than an id, unlike asset types.
    /// </summary>
    Response<bool> DeleteProductType(ProductTypeDto productType);
    Task<Response<bool>> DeleteProductTypeAsync(ProductTypeDto productType);
}
