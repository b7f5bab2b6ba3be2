/*
 * Maps a domain upload request to the DTOs that are stored: one header row, plus one file row per
 * entry in FileList, linked by the parent's stored id.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.Domain.Cctv;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class CctvUploadRequestExtensions
{
    #region Public 

    /// <summary>
    /// Copies only the request-level fields. Files and updates are written through their own DTOs
    /// using the parent's uploadRequestId. ToUniversalTime shifts Local and Unspecified times to
    /// UTC and leaves Utc values unchanged.
    /// </summary>
    public static CctvUploadRequestDto ToCctvUploadRequestDto(this CctvUploadRequest thisItem)
    {
        var cameraIdCsv = thisItem.CameraIds.ToCsvString();

        var uploadDto = new CctvUploadRequestDto
        {
            RequestId = thisItem.RequestId,
            RequesterId = thisItem.RequesterId,
            VehicleId = thisItem.VehicleId,
            CameraIds = cameraIdCsv,
            PeriodStart = thisItem.PeriodStart.ToUniversalTime(),
            PeriodEnd = thisItem.PeriodEnd.ToUniversalTime(),
            UploadType = thisItem.UploadType.ToString(),
            PrimaryVcg = thisItem.PrimaryVcg,
            Reasons = thisItem.Reasons,
        };

        return uploadDto;
    }

    /// <summary>
    /// Call once per FileList entry. uploadRequestId is the key of the already-saved header row.
    /// </summary>
    public static CctvUploadRequestFileDto ToCctvUploadRequestFileDto(this CctvUploadRequest thisItem, KeyValuePair<string, long> file, long uploadRequestId)
    {
        var fileDto = new CctvUploadRequestFileDto
        {
            RequestId = thisItem.RequestId,
            UploadRequestId = uploadRequestId,
            FileName = file.Key,
            FileSize = file.Value
        };

        return fileDto;
    }
    #endregion
}
