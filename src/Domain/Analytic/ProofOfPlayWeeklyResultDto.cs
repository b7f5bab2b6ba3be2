using System.ComponentModel.DataAnnotations.Schema;

namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// On-route plays of a campaign in the current and the previous week (read by SqlQuery by column name).
/// </summary>
public class ProofOfPlayWeeklyResultDto
{
    [Column("campaign_id")]
    public string CampaignId { get; set; }

    [Column("current_week")]
    public long CurrentWeek { get; set; }

    [Column("last_week")]
    public long LastWeek { get; set; }
}
