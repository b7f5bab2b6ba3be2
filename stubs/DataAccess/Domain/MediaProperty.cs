// Stand-in for the maker's shared data access: a named, located property with an icon and an image media.
namespace Prireto.Common.DataAccess.Domain;

public class MediaProperty
{
    public long Id { get; set; }

    public string Category { get; set; }

    public string Name { get; set; }

    public long? IconMediaId { get; set; }

    public Media IconMedia { get; set; }

    public long? ImageMediaId { get; set; }

    public Media ImageMedia { get; set; }

    public double? Latitude { get; set; }

    public double? Longitude { get; set; }

    public string Description { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.Now;

    public DateTime LastUpdate { get; set; } = DateTime.Now;
}
