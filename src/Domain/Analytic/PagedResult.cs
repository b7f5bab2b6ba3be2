namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// One page of proof-of-play rows with the totals over every matching row.
/// </summary>
public class PagedResult<T>
{
    public List<T> Data { get; set; } = new();
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public int TotalRecords { get; set; }
    public int TotalPages { get; set; }
    public double TotalHours { get; set; }
    public int TotalVehicles { get; set; }
    public int TotalPlayed { get; set; }
}
