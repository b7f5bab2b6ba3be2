namespace Prireto.Transitware.Domain.Campaign;

/// <summary>
/// The latest campaign deployed to a device of a vehicle (a row of portal.campaign_by_device_latest,
/// read by DeviceCampaignInfoExtensions.UpdateFrom).
/// </summary>
public class DeviceCampaignInfo
{
    public long VehicleId { get; set; }
    public string VehicleName { get; set; }
    public string CampaignBusNo { get; set; }
    public string CampaignBusDevice { get; set; }
    public string DeviceName { get; set; }
    public long CampaignId { get; set; }
    public string CampaignKey { get; set; }
    public string CampaignName { get; set; }
    public int CampaignPriority { get; set; }
    public DateTime? DeployedAt { get; set; }
}
