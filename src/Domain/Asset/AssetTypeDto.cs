using System.ComponentModel.DataAnnotations.Schema;

namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// A kind of vehicle (table asset_type); its vehicles are given as a number range or as a list of
/// fleet ids, and it points at a system configuration through ConfigId.
/// </summary>
public class AssetTypeDto : BaseDto
{
    public int Id { get; set; }
    public string Class { get; set; }
    public string Type { get; set; }
    public int ConfigId { get; set; }
    public SystemConfigurationDto Config { get; set; }
    public string ServiceType1 { get; set; }
    public string ServiceType2 { get; set; }
    public int BuiltYear { get; set; }
    public string Concession { get; set; }
    public string Brand { get; set; }
    public string BrandType { get; set; }
    public string FleetIds { get; set; }
    public int OverallQuantity { get; set; }
    public int? MinVehicleNo { get; set; }
    public int? MaxVehicleNo { get; set; }
    public IList<VehicleDto> Vehicles { get; set; } = [];

    /// <summary>The fleet ids split from <see cref="FleetIds"/>; not stored.</summary>
    [NotMapped]
    public HashSet<string> FleetIdSet { get; set; } = [];

    /// <summary>Copies every stored field but the key and the dates.</summary>
    public void UpdateFromSource(AssetTypeDto source)
    {
        Class = source.Class;
        Type = source.Type;
        ConfigId = source.ConfigId;
        ServiceType1 = source.ServiceType1;
        ServiceType2 = source.ServiceType2;
        BuiltYear = source.BuiltYear;
        Concession = source.Concession;
        Brand = source.Brand;
        BrandType = source.BrandType;
        FleetIds = source.FleetIds;
        OverallQuantity = source.OverallQuantity;
        MinVehicleNo = source.MinVehicleNo;
        MaxVehicleNo = source.MaxVehicleNo;
    }

    /// <summary>
    /// "Key: Value" pairs joined by ", " for the keyword filter; commas inside values become ";".
    /// </summary>
    public override string ToString() => KeyValueText.Join(
        (nameof(Id), Id),
        (nameof(Class), Class),
        (nameof(Type), Type),
        (nameof(ConfigId), ConfigId),
        (nameof(ServiceType1), ServiceType1),
        (nameof(ServiceType2), ServiceType2),
        (nameof(BuiltYear), BuiltYear),
        (nameof(Concession), Concession),
        (nameof(Brand), Brand),
        (nameof(BrandType), BrandType),
        (nameof(FleetIds), FleetIds),
        (nameof(OverallQuantity), OverallQuantity),
        (nameof(MinVehicleNo), MinVehicleNo),
        (nameof(MaxVehicleNo), MaxVehicleNo));
}
