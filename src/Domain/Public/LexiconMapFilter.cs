namespace Prireto.Transitware.DataAccess.Domain.Public;

/// <summary>
/// Filter and sort of the lexicon map list; unset members do not filter. Text filters match a
/// substring ignoring case; SearchTerm matches OldChars, NewChars or Type.
/// </summary>
public class LexiconMapFilter
{
    public long? Id { get; set; }
    public string OldChars { get; set; }
    public string NewChars { get; set; }
    public LexiconMapType? Type { get; set; }
    public bool? IsActive { get; set; }
    public string SearchTerm { get; set; }
    public LexiconMapSortBy? SortBy { get; set; }
    public bool SortDescending { get; set; }
}
