/*
 * Maps product categories to product_category and gives each category many product types.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class ProductCategoryDtoMap : EntityTypeConfiguration<ProductCategoryDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<ProductCategoryDto> builder)
    {
        builder.ToTable("product_category");
        builder.HasKey(x => x.Id);
        // Each type's CategoryId points at a category Id; Types and Category are the two ends of
        // one relationship.
        builder.HasMany(x => x.Types)
            .WithOne(x => x.Category)
            .HasForeignKey(x => x.CategoryId);
    }
}
