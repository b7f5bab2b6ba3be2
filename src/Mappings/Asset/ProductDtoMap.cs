/*
 * Maps products to the product table, identifying each row by vehicle, product type and module.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class ProductDtoMap : EntityTypeConfiguration<ProductDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<ProductDto> builder)
    {
        builder.ToTable("product");
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
        // The property maps use these three columns, in this order, as their foreign key to a
        // product, so changing this key breaks those mappings.
        builder.HasKey(x => new
        {
            x.VehicleId, x.ProductTypeId, x.Module
        });
        
        builder.HasOne(p => p.ProductType).WithMany(pt => pt.Products).HasForeignKey(p => p.ProductTypeId);
        builder.HasOne(p => p.Vehicle).WithMany(v => v.Products).HasForeignKey(p => p.VehicleId);
    }
}
