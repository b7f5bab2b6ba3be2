// Stand-in for the maker's shared data access: attaches a media property to an entity (e.g. a stop).
namespace Prireto.Common.DataAccess.Domain;

public class MediaObjectMapping
{
    public int Id { get; set; }

    public string EntityType { get; set; }

    public string EntityId { get; set; }

    public long MediaPropertyId { get; set; }

    public MediaProperty MediaProperty { get; set; }

    public int Sequence { get; set; }

    public bool IsVisible { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;
}
