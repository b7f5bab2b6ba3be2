namespace Prireto.Transitware.Domain.Portal;

/// <summary>
/// A CCTV recording or flipbook download requested in the portal, with its status.
/// </summary>
public class CctvRecordingDownload
{
    public long Id { get; set; }
    public string RequestId { get; set; }
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public string VehicleId { get; set; }
    public string RequesterId { get; set; }
    public string Reasons { get; set; }
    public string Data { get; set; }
    public string Cameras { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }
    public string Progress { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
