namespace Prireto.Transitware.DataAccess.Domain.Public;

/// <summary>What a lexicon map rule replaces: single characters or whole words.</summary>
public enum LexiconMapType
{
    Character,
    Word
}

/// <summary>The column a lexicon map list is sorted by.</summary>
public enum LexiconMapSortBy
{
    Id,
    OldChars,
    NewChars,
    Type,
    IsActive
}
