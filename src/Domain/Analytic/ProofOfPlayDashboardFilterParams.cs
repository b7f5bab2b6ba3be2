namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// Filters of the proof-of-play dashboard; a null or empty filter is not applied. VehicleId is the
/// vehicle part of vehicle_id. PageNumber starts at 1; a PageSize of 0 or less returns every row.
/// </summary>
public class ProofOfPlayDashboardFilterParams
{
    public string VehicleId { get; set; }
    public string Campaign { get; set; }
    public string CampaignType { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}
