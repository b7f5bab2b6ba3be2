namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// One proof-of-play row of the dashboard list, with vehicle_id split into Operator, VehicleId and
/// Display; Device is the whole vehicle_id.
/// </summary>
public class ProofOfPlayDashboardData
{
    public string Id { get; set; }
    public string Device { get; set; }
    public string Operator { get; set; }
    public string VehicleId { get; set; }
    public string Display { get; set; }
    public string CampaignId { get; set; }
    public string CampaignName { get; set; }
    public string CampaignType { get; set; }
    public string WindowPlayed { get; set; }
    public string ContentSource { get; set; }
    public string RouteLine { get; set; }
    public string RouteColor { get; set; }
    public int? StartTime { get; set; }
    public string StartGps { get; set; }
    public string StopPointStart { get; set; }
    public int? StopTime { get; set; }
    public string StopGps { get; set; }
    public string StopPointStop { get; set; }
    public bool IsOnRoute { get; set; }
    public int? TotalSeconds { get; set; }
    public DateTime CreatedAt { get; set; }
}
