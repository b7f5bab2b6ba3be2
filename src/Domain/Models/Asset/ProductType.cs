namespace Prireto.Transitware.Domain.Asset;

/// <summary>A product type as the API shows it: Module is the type's alias, ModuleType its code.</summary>
public class ProductType
{
    public int Id { get; set; }
    public string ProductNo { get; set; }
    public string Module { get; set; }
    public string ModuleType { get; set; }
    public string Description { get; set; }
}
