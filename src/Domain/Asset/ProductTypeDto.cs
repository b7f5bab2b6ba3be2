namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// A type of product fitted in vehicles (table product_type); Alias names its property table
/// (cam, cpu, dem, dpm, poe, sys, vcg).
/// </summary>
public class ProductTypeDto : BaseDto
{
    public int Id { get; set; }
    public string ProductNo { get; set; }
    public string Alias { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
    public int CategoryId { get; set; }
    public ProductCategoryDto Category { get; set; }
    public IList<ProductTypePropertyDto> Properties { get; set; } = [];
    public IList<SystemConfigurationDto> Configs { get; set; } = [];
    public IList<ProductDto> Products { get; set; } = [];
}
