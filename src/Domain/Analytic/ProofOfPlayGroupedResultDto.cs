namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// Plays grouped by campaign, vehicle, window and content source: first start and last stop (epoch
/// seconds), play count, summed seconds, and the distinct route lines and colors joined by ';'.
/// </summary>
public class ProofOfPlayGroupedResultDto
{
    public string CampaignId { get; set; }
    public string VehicleId { get; set; }
    public string WindowPlayed { get; set; }
    public string ContentSource { get; set; }
    public int MinStartDate { get; set; }
    public int MaxStopDate { get; set; }
    public int TotalPlayed { get; set; }
    public long TotalSeconds { get; set; }
    public string RouteLines { get; set; }
    public string RouteColors { get; set; }
}
