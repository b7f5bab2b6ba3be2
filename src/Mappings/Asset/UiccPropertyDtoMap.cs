/*
 * Maps UiccPropertyDto to uicc_property; unlike the other property maps it configures no product
 * relationship.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class UiccPropertyDtoMap : EntityTypeConfiguration<UiccPropertyDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<UiccPropertyDto> builder)
    {
        builder.ToTable("uicc_property");
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
        // A row is identified by vehicle, device type and name, so each name appears once per
        // device type per vehicle.
        builder.HasKey(x => new
        {
            x.VehicleId, x.DeviceType, x.Name
        });
    }
}
