namespace Prireto.Transitware.Domain.Asset;

/// <summary>
/// Configurations as a table: one column per product category (its product types as sub-columns),
/// one row per configuration id.
/// </summary>
public class SystemConfigurationTable
{
    public IList<SystemConfigurationColumn> Columns { get; set; } = [];
    public IList<SystemConfigurationData> Data { get; set; } = [];
}

public class SystemConfigurationColumn
{
    public string Name { get; set; }
    public IList<ProductType> SubColumns { get; set; } = [];
}

/// <summary>One configuration: total assets and the product quantity per product type id.</summary>
public class SystemConfigurationData
{
    public int Id { get; set; }
    public int TotalAsset { get; set; }
    public Dictionary<int, int> Products { get; set; } = [];
}
