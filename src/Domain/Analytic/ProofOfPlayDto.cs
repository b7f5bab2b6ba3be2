namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// Row of proof_of_play: one play of a campaign on a vehicle display. vehicle_id is
/// "operator-vehicle-display"; times are Unix epoch seconds. The table's generated
/// vehicle_id_parsed column is not carried here.
/// </summary>
public class ProofOfPlayDto
{
    public string Id { get; set; }
    public string VehicleId { get; set; }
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
    public int? TotalSeconds { get; set; }
    public bool IsOnRoute { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
