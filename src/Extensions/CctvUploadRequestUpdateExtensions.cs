/*
 * Converts a domain upload-request update into its stored DTO under a given parent id.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.Domain.Cctv;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class CctvUploadRequestUpdateExtensions
{
    #region Public 

    /// <summary>
    /// Status is stored as its enum name, which the reverse mapping parses back. CreateDate is not
    /// copied here.
    /// </summary>
    public static CctvUploadRequestUpdateDto ToCctvUploadRequestUpdateDto(this CctvUploadRequestUpdate thisItem, long uploadRequestId)
    {
        var uploadRequestUpdateDto = new CctvUploadRequestUpdateDto
        {
            RequestId = thisItem.RequestId,
            UploadRequestId = uploadRequestId,
            Status = thisItem.Status.ToString(),
            Progress = thisItem.Progress,
            Message = thisItem.Message
        };

        return uploadRequestUpdateDto;
    }
    #endregion
}
