/*
 * Maps CpuPropertyDto to cpu_property and attaches each row to one product.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class CpuPropertyDtoMap : EntityTypeConfiguration<CpuPropertyDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<CpuPropertyDto> builder)
    {
        builder.ToTable("cpu_property");
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
        // The composite key, not Id, identifies a row, so one product holds at most one row for
        // each ProductTypePropertyId; Id is still filled by the database on insert.
        builder.HasKey(x => new
        {
            x.VehicleId, x.ProductTypeId, x.Module, x.ProductTypePropertyId
        });

        // The three columns match ProductDto's key in the same order.
        builder.HasOne(x => x.Product).WithMany(x => x.CpuProperties).HasForeignKey(x => new
            {
                x.VehicleId, x.ProductTypeId, x.Module
            }
        );
    }
}
