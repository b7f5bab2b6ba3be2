namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// One property value of a product, keyed by vehicle, product type, module and property; each
/// product type alias has its own table (cam_property, cpu_property...).
/// </summary>
public abstract class ProductPropertyBaseDto : BaseDto
{
    public int Id { get; set; }
    public string VehicleId { get; set; }
    public int ProductTypeId { get; set; }
    public string Module { get; set; }
    public int ProductTypePropertyId { get; set; }
    public ProductTypePropertyDto ProductTypeProperty { get; set; }
    public string Value { get; set; }
    public ProductDto Product { get; set; }
}

public class CamPropertyDto : ProductPropertyBaseDto;

public class CpuPropertyDto : ProductPropertyBaseDto;

public class DemPropertyDto : ProductPropertyBaseDto;

public class DpmPropertyDto : ProductPropertyBaseDto;

public class PoePropertyDto : ProductPropertyBaseDto;

public class SysPropertyDto : ProductPropertyBaseDto;

public class VcgPropertyDto : ProductPropertyBaseDto;
