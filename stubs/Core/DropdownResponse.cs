// Stand-in for the maker's core library: one option of a dropdown list.
namespace Prireto.Common.Core;

public class DropdownResponse
{
    public string Label { get; set; }

    public object Value { get; set; }

    public string Category { get; set; }
}
