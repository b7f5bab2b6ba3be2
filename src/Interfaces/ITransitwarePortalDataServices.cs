using Prireto.Transitware.DataAccess.Domain.Campaign;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Prireto.Transitware.Domain.Campaign;
using Prireto.Transitware.Domain.Portal;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ITransitwarePortalDataServices
{
    Task<IList<CctvRecordingDownload>> LoadFailedCctvRecordingDownloadAsync();
    Task<ActivityLog> GetLastLogByTypeAsync(string subjectType);
    Task<ActivityLog> AddActivityLogAsync(ActivityLog entity);
    Task<IList<CctvRecordingDownload>> LoadFailedCctvFlipbookHistoryAsync();
    /// <summary>
    /// Status, message and progress are all passed as text.
    /// </summary>
    Task<CctvRecordingDownloadDto> PatchStatusCctvRecordingDownloadAsync(string requestId, string status, string message, string progress);
    Task<CctvFlipbookHistoryDto> PatchStatusCctvFlipbookDownloadAsync(string requestId, string status, string message, string progress);
    IList<DeviceCampaignInfo> LoadDeviceCampaigns();
    Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignsAsync();
    /// <summary>
    /// The vehicle id is a long here, while vehicle services take string ids.
    /// </summary>
    IList<DeviceCampaignInfo> LoadDeviceCampaignsByVehicle(long vehicleId);
    Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignsByVehicleAsync(long vehicleId);
    /// <summary>
    /// Loads campaigns by string ids.
    /// </summary>
    Task<IList<CampaignDto>> LoadCampaignByIdsAsync(IList<string> campaignIds);
    Task<IList<CampaignDto>> LoadAllCampaignAsync();
}
