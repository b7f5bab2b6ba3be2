namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>An entry of the asset lookup table enum, grouped by category.</summary>
public class AssetEnumDto : BaseDto
{
    public int Id { get; set; }
    public string Category { get; set; }
}
