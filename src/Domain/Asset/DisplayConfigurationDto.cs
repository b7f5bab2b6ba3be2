using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// A display of a vehicle (table display) and how its online state is checked. LastOnline and
/// LastUpdate are "timestamp without time zone" columns holding UTC (raw SQL writes them with
/// now() AT TIME ZONE 'UTC').
/// </summary>
[EntityTypeConfiguration(typeof(DisplayConfigurationDtoColumns))]
public class DisplayConfigurationDto : BaseDto
{
    public int Id { get; set; }
    public string DisplayName { get; set; }
    public string VehicleId { get; set; }
    public VehicleDto Vehicle { get; set; }
    /// <summary>The vehicle whose online state this display takes; empty when none.</summary>
    public string SourceVehicleId { get; set; }
    /// <summary>Formatted by <c>OnlineCheck.Format</c>.</summary>
    public string OnlineCheckMechanisms { get; set; }
    /// <summary>The name of an <c>OnlineCheckMatch</c> value.</summary>
    public string OnlineCheckMatch { get; set; }
    public DateTime? LastOnline { get; set; }
}

internal sealed class DisplayConfigurationDtoColumns : IEntityTypeConfiguration<DisplayConfigurationDto>
{
    public void Configure(EntityTypeBuilder<DisplayConfigurationDto> builder)
    {
        builder.Property(x => x.LastUpdate).AsUtcWithoutTimeZone();
        builder.Property(x => x.LastOnline).AsUtcWithoutTimeZone();
    }
}
