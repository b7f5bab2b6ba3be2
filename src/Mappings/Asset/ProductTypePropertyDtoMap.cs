/*
 * Maps ProductTypePropertyDto to product_type_property, keyed by Id, each row belonging to one
 * product type.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class ProductTypePropertyDtoMap : EntityTypeConfiguration<ProductTypePropertyDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<ProductTypePropertyDto> builder)
    {
        builder.ToTable("product_type_property");
        builder.HasKey(x => x.Id);
        // ProductTypeId is the foreign key to product_type; the type's Properties collection is
        // the inverse side.
        builder.HasOne(x =>x.ProductType).WithMany(x => x.Properties).HasForeignKey(x => x.ProductTypeId);
    }
}
