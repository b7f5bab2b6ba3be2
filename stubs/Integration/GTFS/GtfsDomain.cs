// Stand-in for the maker's GTFS integration: the data-access types the GTFS cache holds.
namespace Prireto.Integration.GTFS.DataAccess.Domain;

/// <summary>A vehicle's realtime position record.</summary>
public class VehiclePosition
{
    public string VehicleLabel { get; set; }

    public string TripId { get; set; }
}

/// <summary>One point of a trip's shape.</summary>
public class ShapePoint
{
}

/// <summary>One stop of a trip's shape journey.</summary>
public class ShapeJourneyStop
{
}
