// Stand-in for the maker's Transitware Hub integration: a fleet vehicle, keyed by its number.
namespace Prireto.Integration.TransitwareHub.DataAccess.Domain.Fleets;

public class Vehicle
{
    public int NoVehicle { get; set; }
}
