// Stand-in for the maker's core library: one page of a filtered query.
namespace Prireto.Common.Core.Model.Pagination;

public class PagedResult<T>
{
    public IList<T> Items { get; set; } = new List<T>();

    /// <summary>Number of matching rows before paging.</summary>
    public int TotalCount { get; set; }

    public int PageNumber { get; set; }

    public int PageSize { get; set; }
}
