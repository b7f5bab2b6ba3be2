namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>A group of product types (table product_category).</summary>
public class ProductCategoryDto : BaseDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public IList<ProductTypeDto> Types { get; set; } = [];
}
