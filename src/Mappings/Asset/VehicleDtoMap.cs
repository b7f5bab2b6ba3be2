/*
 * Maps the vehicle DTO to the vehicle table and links each vehicle to its asset type.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class VehicleDtoMap : EntityTypeConfiguration<VehicleDto>
{
    #region Protected 

    protected override void BaseConfigure(EntityTypeBuilder<VehicleDto> builder)
    {
        builder.ToTable("vehicle");
        builder.HasKey(x => x.Id);
        // An asset type can have many vehicles, and AssetTypeId is the foreign key from vehicle to
        // asset type.
        builder.HasOne(x => x.AssetType).WithMany(x => x.Vehicles).HasForeignKey(x => x.AssetTypeId);
    }
    #endregion
}
