/*
 * Converts a stored upload-request update, which may be null, into its domain form, filling
 * neutral defaults for missing values.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Common.Core.Utils;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.Domain.Cctv;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class CctvUploadRequestUpdateDtoExtensions
{
    #region Public 

    public static CctvUploadRequestUpdate ToCctvUploadRequestUpdate(this CctvUploadRequestUpdateDto? thisItem)
    {
        // A null item, or a status text that doesn't match the enum, becomes Pending.
        var status = thisItem == null
                   ? CctvUploadRequestUpdateType.Pending
                   : TypeConverter.StringToEnum(thisItem.Status, CctvUploadRequestUpdateType.Pending);

        // A null item gives an empty RequestId and message, 0 progress and DateTime.MinValue. A
        // non-null item reads RequestId through UploadRequest, so that link must be loaded.
        var update = new CctvUploadRequestUpdate
        {
            RequestId = thisItem?.UploadRequest.RequestId ?? String.Empty,
            Status = status,
            Progress = thisItem?.Progress ?? 0,
            Message = thisItem?.Message ?? String.Empty,
            CreateDate = thisItem?.CreateDate ?? DateTime.MinValue,
        };

        return update;
    }
    #endregion
}
