namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of software_product.
/// </summary>
public class SoftwareProductDto : BaseDto
{
    public long Id { get; set; }
    public string ProductNo { get; set; }
}
