namespace Prireto.Transitware.DataAccess.Domain.Public;

/// <summary>
/// The new values of a lexicon map rule.
/// </summary>
public class LexiconMapUpdate
{
    public string OldChars { get; set; }
    public string NewChars { get; set; }
    public LexiconMapType Type { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}
