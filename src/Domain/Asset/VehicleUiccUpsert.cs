namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>The UICC values reported by one device of a vehicle, to be upserted.</summary>
public class VehicleUiccUpsert
{
    public string VehicleId { get; set; }
    public string DeviceType { get; set; }
    public IList<VehicleUiccValue> Values { get; set; } = [];
}

public class VehicleUiccValue
{
    public string Name { get; set; }
    public string Label { get; set; }
    public string Value { get; set; }
}
