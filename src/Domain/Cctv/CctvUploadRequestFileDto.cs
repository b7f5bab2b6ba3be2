namespace Prireto.Transitware.DataAccess.Domain.Cctv;

/// <summary>
/// Row of cctv_upload_request_file: one file of an upload request, linked by UploadRequestId.
/// </summary>
public class CctvUploadRequestFileDto : BaseDto
{
    public long Id { get; set; }
    public string RequestId { get; set; }
    public long UploadRequestId { get; set; }
    public CctvUploadRequestDto UploadRequest { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
}
