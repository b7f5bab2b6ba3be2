using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// One SIM-card (UICC) value of a device in a vehicle (table uicc_property), keyed by vehicle,
/// device type and name. Its dates are "timestamp without time zone" columns holding UTC, as the
/// bulk upsert writes them.
/// </summary>
[EntityTypeConfiguration(typeof(UiccPropertyDtoColumns))]
public class UiccPropertyDto : BaseDto
{
    public int Id { get; set; }
    public string VehicleId { get; set; }
    public string DeviceType { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    public string Value { get; set; }
}

internal sealed class UiccPropertyDtoColumns : IEntityTypeConfiguration<UiccPropertyDto>
{
    public void Configure(EntityTypeBuilder<UiccPropertyDto> builder)
    {
        builder.Property(x => x.CreateDate).AsUtcWithoutTimeZone();
        builder.Property(x => x.LastUpdate).AsUtcWithoutTimeZone();
    }
}
