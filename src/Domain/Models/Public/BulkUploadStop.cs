namespace Prireto.Transitware.Domain.Public;

/// <summary>
/// One row of a bulk stop upload: a stop and the media property ids to attach to it, in order.
/// </summary>
public class BulkUploadStopExcelData
{
    public string StopId { get; set; }
    public List<string> PropertyIds { get; set; } = new();
}

/// <summary>
/// Outcome of updating one stop of a bulk upload.
/// </summary>
public class BulkUploadStopUpdateResult
{
    public string StopId { get; set; }
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public int PropertiesCount { get; set; }
}
