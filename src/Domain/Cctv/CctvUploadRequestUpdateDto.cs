namespace Prireto.Transitware.DataAccess.Domain.Cctv;

/// <summary>
/// Row of cctv_upload_request_update: one status report of an upload request, linked by
/// UploadRequestId; the status is stored by its enum name.
/// </summary>
public class CctvUploadRequestUpdateDto : BaseDto
{
    public long Id { get; set; }
    public string RequestId { get; set; }
    public long UploadRequestId { get; set; }
    public CctvUploadRequestDto UploadRequest { get; set; }
    public string Status { get; set; }
    public int Progress { get; set; }
    public string Message { get; set; }
}
