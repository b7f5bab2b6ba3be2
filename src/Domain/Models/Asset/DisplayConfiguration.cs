using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.Domain.Asset;

/// <summary>A display of a vehicle and how its online state is checked, as the API shows it.</summary>
public class DisplayConfiguration
{
    public int Id { get; set; }
    public string DisplayName { get; set; }
    public string VehicleId { get; set; }
    public string SourceVehicleId { get; set; }
    public OnlineCheckMechanism? OnlineCheckMechanisms { get; set; }
    public OnlineCheckMatch? OnlineCheckMatch { get; set; }
    public DateTime? LastOnline { get; set; }
}
