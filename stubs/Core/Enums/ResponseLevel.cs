// Stand-in for the maker's core library: the level of a Response<T>.
namespace Prireto.Common.Core.Enums;

public enum ResponseLevel
{
    Success,
    Info,
    Warning,
    Error
}
