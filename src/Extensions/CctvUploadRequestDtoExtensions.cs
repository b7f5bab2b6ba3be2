/*
 * Builds the domain upload request from its stored DTO. It parses the camera-id CSV and turns the
 * file list into a name-to-size map. Overall status, message, progress and last-update time come
 * from the update history, and a single 100% update anywhere in that history marks the request as
 * completed.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Common.Core.Utils;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.Domain.Cctv;
using System.Linq;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class CctvUploadRequestDtoExtensions
{
    #region Public 

    public static CctvUploadRequest ToCctvUploadRequest(this CctvUploadRequestDto thisItem)
    {
        var uploadType = TypeConverter.StringToEnum<CctvUploadRequestType>(thisItem.UploadType);
        // Entries that don't parse are dropped, so "3,x,7" gives [3, 7]. An entry of "-1" is
        // dropped too, because -1 is the skip marker.
        var cameras = string.IsNullOrWhiteSpace(thisItem.CameraIds)
                      ? new List<int>()
                      : thisItem.CameraIds.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                .Select(id => int.TryParse(id, out var x) ? x : -1)
                                .Where(id => id != -1)
                                .ToList();

        // File names must be unique, because ToDictionary throws on a duplicate key.
        var files = thisItem.FileList?.Any() == true
                  ? thisItem.FileList.ToDictionary(x => x.FileName, x => x.FileSize)
                  : new Dictionary<string, long>();
        // normalize the data
        var status = new CctvUploadRequestUpdateType{};
        // These empty defaults remain when there are no updates. The request then takes the enum's
        // default status, a null message and default progress and date.
        var latestUpdate = new CctvUploadRequestUpdateDto{};
        List<CctvUploadRequestUpdate> updateList = new List<CctvUploadRequestUpdate>{};

        if (thisItem.UpdateList?.Any() == true)
        {
            // The newest update by CreateDate supplies the message, progress and LastUpdate.
            latestUpdate = thisItem.UpdateList.OrderByDescending(x => x.CreateDate).First();

            status = TypeConverter.StringToEnum<CctvUploadRequestUpdateType>(latestUpdate.Status);

            // This overrides the newest update. Say the updates are 40% at t1, 100% at t2 and a
            // failure with 0% at t3: the result is Completed with progress 100 and LastUpdate t2.
            // The first 100% entry in list order is used.
            var reachedHundredPercentOnce = thisItem.UpdateList.FirstOrDefault(x => x.Progress == 100);
            if (reachedHundredPercentOnce != null)
            {
                latestUpdate = new CctvUploadRequestUpdateDto
                {
                    CreateDate = reachedHundredPercentOnce.CreateDate,
                    Progress = reachedHundredPercentOnce.Progress,
                    Status = reachedHundredPercentOnce.Status,
                    Message = "upload completed successfully",
                };
                status = CctvUploadRequestUpdateType.Completed;
            }

            // The full history is converted in its stored order, whether or not the override
            // applied.
            updateList = thisItem.UpdateList
                .Select(x => x.ToCctvUploadRequestUpdate())
                .ToList();
        }

        return new CctvUploadRequest
        {
            RequestId = thisItem.RequestId,
            RequesterId = thisItem.RequesterId,
            VehicleId = thisItem.VehicleId,
            CameraIds = cameras,
            PeriodStart = thisItem.PeriodStart,
            PeriodEnd = thisItem.PeriodEnd,
            UploadType = uploadType,
            Status = status,
            Message = latestUpdate.Message,
            FileList = files,
            RequestUpdates = updateList,
            CreateDate = thisItem.CreateDate,
            Progress = latestUpdate.Progress,
            PrimaryVcg = thisItem.PrimaryVcg,
            Reasons = thisItem.Reasons,
            LastUpdate = latestUpdate.CreateDate,
        };
    }
    #endregion
}
