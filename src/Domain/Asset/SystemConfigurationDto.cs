namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// How many products of one product type a configuration (ConfigId) holds (table
/// system_configuration); asset types refer to it through ConfigId.
/// </summary>
public class SystemConfigurationDto : BaseDto
{
    public int Id { get; set; }
    public int ConfigId { get; set; }
    public int ProductTypeId { get; set; }
    public ProductTypeDto ProductType { get; set; }
    public int Quantity { get; set; }
    public IList<AssetTypeDto> AssetTypes { get; set; } = [];
}
