namespace Prireto.Transitware.DataAccess.Domain.Campaign;

/// <summary>
/// A campaign known by code and name (filled from a row by CampaignExtensions.UpdateFrom).
/// </summary>
public class Campaign
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? LastUpdate { get; set; }
}
