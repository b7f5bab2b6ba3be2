/*
 * Merges a batch of product DTOs into an existing list. It matches products on vehicle, product
 * type and module, adds the ones not found and merges the seven property lists of the ones found
 * using a matching rule at property level.
 */
using Prireto.Common.DataAccess.Extensions;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class ProductDtoExtensions
{
    #region Public 

    /// <summary>
    /// A source with no match is added as the same object, with SetKindUtc(false). A matched
    /// destination gets SetKindUtc(true) and property merges. Added items join target during the
    /// loop, so a later source with the same key merges into the earlier one.
    /// </summary>
    public static void AddOrUpdate(this IList<ProductDto> target, IList<ProductDto> sources)
    {
        foreach (var source in sources)
        {
            var destination = target.FirstOrDefault(x => IsProductExist(x, source));
            if (destination == null)
            {
                source.SetKindUtc(false);
                target.Add(source);
            }
            else
            {
                destination.SetKindUtc(true);
                // Each property list is merged with the same key rule, so a property is updated in
                // place only when all four keys match.
                destination.CamProperties.AddOrUpdate(source.CamProperties, IsProductPropertyExist);
                destination.CpuProperties.AddOrUpdate(source.CpuProperties, IsProductPropertyExist);
                destination.DemProperties.AddOrUpdate(source.DemProperties, IsProductPropertyExist);
                destination.DpmProperties.AddOrUpdate(source.DpmProperties, IsProductPropertyExist);
                destination.PoeProperties.AddOrUpdate(source.PoeProperties, IsProductPropertyExist);
                destination.SysProperties.AddOrUpdate(source.SysProperties, IsProductPropertyExist);
                destination.VcgProperties.AddOrUpdate(source.VcgProperties, IsProductPropertyExist);
            }
        }
    }

    /// <summary>
    /// Module is compared case-insensitively with the invariant culture, so "CAM" and "cam" count
    /// as the same product.
    /// </summary>
    private static bool IsProductExist(ProductDto target, ProductDto source)
    {
        return target.VehicleId == source.VehicleId &&
                target.ProductTypeId == source.ProductTypeId &&
                target.Module.Equals(source.Module, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Same key as a product, plus ProductTypePropertyId.
    /// </summary>
    private static bool IsProductPropertyExist(ProductPropertyBaseDto target, ProductPropertyBaseDto source)
    {
        return target.VehicleId == source.VehicleId &&
                target.ProductTypeId == source.ProductTypeId &&
                target.ProductTypePropertyId == source.ProductTypePropertyId &&
                target.Module.Equals(source.Module, StringComparison.InvariantCultureIgnoreCase);
    }
    #endregion
}
