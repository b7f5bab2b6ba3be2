namespace Prireto.Transitware.Domain.Cctv;

/// <summary>
/// One status report on an upload request.
/// </summary>
public class CctvUploadRequestUpdate
{
    public string RequestId { get; set; }
    public CctvUploadRequestUpdateType Status { get; set; }
    public int Progress { get; set; }
    public string Message { get; set; }
    public DateTime CreateDate { get; set; }
}
