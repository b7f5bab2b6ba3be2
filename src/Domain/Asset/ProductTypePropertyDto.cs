namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>A property that products of one product type carry (table product_type_property).</summary>
public class ProductTypePropertyDto : BaseDto
{
    public int Id { get; set; }
    public int ProductTypeId { get; set; }
    public ProductTypeDto ProductType { get; set; }
    public string GroupName { get; set; }
    public string Label { get; set; }
}
