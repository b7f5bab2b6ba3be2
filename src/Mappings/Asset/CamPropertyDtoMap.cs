/*
 * Maps CamPropertyDto to cam_property, with one row per property of one product.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class CamPropertyDtoMap : EntityTypeConfiguration<CamPropertyDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<CamPropertyDto> builder)
    {
        builder.ToTable("cam_property");
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
        // Rows are identified by this composite key, not by the database-generated Id; e.g.
        // vehicle 7, type 2, module 1, property 5 may appear only once.
        builder.HasKey(x => new
        {
            x.VehicleId, x.ProductTypeId, x.Module, x.ProductTypePropertyId
        });

        // These columns must follow ProductDto's key order.
        builder.HasOne(x => x.Product).WithMany(x => x.CamProperties).HasForeignKey(x => new
            {
                x.VehicleId, x.ProductTypeId, x.Module
            }
        );
    }
}
