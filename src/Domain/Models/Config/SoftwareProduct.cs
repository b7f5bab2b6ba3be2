namespace Prireto.Transitware.Domain.Config;

/// <summary>
/// A software product, known by its product number.
/// </summary>
public class SoftwareProduct
{
    public long Id { get; set; }
    public string ProductNo { get; set; }
}
