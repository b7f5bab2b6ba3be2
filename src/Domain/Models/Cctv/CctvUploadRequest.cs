namespace Prireto.Transitware.Domain.Cctv;

/// <summary>
/// A request to upload camera footage of a vehicle for a period, with its files and status history.
/// </summary>
public class CctvUploadRequest
{
    public string RequestId { get; set; }
    public string RequesterId { get; set; }
    public string VehicleId { get; set; }
    public List<int> CameraIds { get; set; } = new();
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public CctvUploadRequestType UploadType { get; set; }
    public CctvUploadRequestUpdateType Status { get; set; }
    public string Message { get; set; }
    public int Progress { get; set; }
    public string PrimaryVcg { get; set; }
    public string Reasons { get; set; }

    /// <summary>File name to file size in bytes.</summary>
    public Dictionary<string, long> FileList { get; set; } = new();

    public List<CctvUploadRequestUpdate> RequestUpdates { get; set; } = new();
    public DateTime CreateDate { get; set; }
    public DateTime LastUpdate { get; set; }
}
