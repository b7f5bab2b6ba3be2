namespace Prireto.Transitware.DataAccess.Domain.Cctv;

/// <summary>
/// Row of cctv_upload_request; camera ids are stored as a comma-separated list and the upload type
/// by its enum name.
/// </summary>
public class CctvUploadRequestDto : BaseDto
{
    public long Id { get; set; }
    public string RequestId { get; set; }
    public string RequesterId { get; set; }
    public string VehicleId { get; set; }
    public string CameraIds { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public string UploadType { get; set; }
    public string PrimaryVcg { get; set; }
    public string Reasons { get; set; }

    public ICollection<CctvUploadRequestFileDto> FileList { get; set; } = new List<CctvUploadRequestFileDto>();
    public ICollection<CctvUploadRequestUpdateDto> UpdateList { get; set; } = new List<CctvUploadRequestUpdateDto>();
}
