// Stand-in for the maker's shared data-access library: filter, sort and page parameters of a list query.
namespace Prireto.Common.DataAccess.Base;

public class DynamicFilterParams
{
    public IList<DynamicFilter> Filters { get; set; } = new List<DynamicFilter>();

    public IList<DynamicSort> Sorts { get; set; } = new List<DynamicSort>();

    public DynamicPagination Pagination { get; set; } = new();
}

/// <summary>
/// One condition on a property path (e.g. "Name" or "AssetType.Class"). Operators: eq, neq, gt,
/// gte, lt, lte, contains, startswith, endswith (the last three ignore case).
/// </summary>
public class DynamicFilter
{
    public string Field { get; set; }

    public string Operator { get; set; }

    public object Value { get; set; }
}

public class DynamicSort
{
    public string Field { get; set; }

    public bool Descending { get; set; }
}

public class DynamicPagination
{
    /// <summary>1-based.</summary>
    public int PageNumber { get; set; } = 1;

    public int PageSize { get; set; } = 10;

    public int Skip => Math.Max(0, (PageNumber - 1) * PageSize);
}
