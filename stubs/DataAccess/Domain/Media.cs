// Stand-in for the maker's shared data access: a stored media item (file, image or link).
namespace Prireto.Common.DataAccess.Domain;

public class Media
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string Value { get; set; }

    public long FileSize { get; set; }

    public string FileType { get; set; }

    public string Description { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.Now;

    public DateTime LastUpdate { get; set; } = DateTime.Now;
}
