// Stand-in for the maker's core library: file name helpers.
namespace Prireto.Common.Core.Utils;

public static class FileHelper
{
    /// <summary>The file name without folder and extension ("/a/b/stop.csv" gives "stop").</summary>
    public static string GetShortFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
}
