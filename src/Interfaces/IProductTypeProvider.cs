using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IProductTypeProvider
{
    /// <summary>
    /// Gives a read-only list of product types.
    /// </summary>
    IReadOnlyList<ProductTypeDto> GetProductTypes();
    Task<IReadOnlyList<ProductTypeDto>> GetProductTypesAsync(CancellationToken cancellationToken = default);
}
