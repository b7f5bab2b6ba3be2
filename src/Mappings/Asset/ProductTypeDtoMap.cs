/*
 * Maps ProductTypeDto to product_type keyed by Id; its links to products, properties,
 * configurations and category are configured from the other maps.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class ProductTypeDtoMap : EntityTypeConfiguration<ProductTypeDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<ProductTypeDto> builder)
    {
        builder.ToTable("product_type");
        builder.HasKey(x => x.Id);
    }
}
