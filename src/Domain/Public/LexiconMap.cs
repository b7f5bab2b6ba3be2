namespace Prireto.Transitware.DataAccess.Domain.Public;

/// <summary>
/// Row of lexicon_map: a text-replacement rule (OldChars becomes NewChars), unique by OldChars.
/// Type holds a <see cref="LexiconMapType"/> name.
/// </summary>
public class LexiconMap : BaseDto
{
    public long Id { get; set; }
    public string OldChars { get; set; }
    public string NewChars { get; set; }
    public string Type { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }

    /// <summary>UTC time of the last change.</summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
