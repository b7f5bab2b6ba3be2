namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// A product fitted in a vehicle (table product), keyed by vehicle, product type and module, with
/// its property values in the table of its product type.
/// </summary>
public class ProductDto : BaseDto
{
    public int Id { get; set; }
    public string VehicleId { get; set; }
    public VehicleDto Vehicle { get; set; }
    public int ProductTypeId { get; set; }
    public ProductTypeDto ProductType { get; set; }
    public string Module { get; set; }
    public IList<CamPropertyDto> CamProperties { get; set; } = [];
    public IList<CpuPropertyDto> CpuProperties { get; set; } = [];
    public IList<DemPropertyDto> DemProperties { get; set; } = [];
    public IList<DpmPropertyDto> DpmProperties { get; set; } = [];
    public IList<PoePropertyDto> PoeProperties { get; set; } = [];
    public IList<SysPropertyDto> SysProperties { get; set; } = [];
    public IList<VcgPropertyDto> VcgProperties { get; set; } = [];
}
