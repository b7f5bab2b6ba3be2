namespace Prireto.Transitware.DataAccess.Domain.Campaign;

/// <summary>
/// Row of nc_campaigns. The date and time are kept as the raw column text; the start/end values and
/// flags have no columns and are filled in code.
/// </summary>
public class CampaignDto : BaseDto
{
    public long Id { get; set; }
    public string CampaignId { get; set; }
    public string CampaignName { get; set; }
    public string CampaignCategory { get; set; }
    public string DateRaw { get; set; }
    public string TimeRaw { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }
    public bool IsActiveCampaign { get; set; }
    public bool IsAdvertisement { get; set; }
    public bool IsInternal { get; set; }
}
