namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ILexiconMapProvider
{
    /// <summary>
    /// The rules are a string-to-string map, reloaded by Refresh.
    /// </summary>
    IDictionary<string, string> Rules { get; }
    void Refresh();
    Task RefreshAsync();
}
