namespace Prireto.Transitware.Domain.Cctv;

/// <summary>What an upload request asks for: a video recording or a flipbook of stills.</summary>
public enum CctvUploadRequestType
{
    Recording,
    Flipbook
}

/// <summary>
/// Status of an upload request. Complete, Failed and Rejected end a request; Completed is what a
/// request reads as once any update reached 100 percent.
/// </summary>
public enum CctvUploadRequestUpdateType
{
    Pending,
    InProgress,
    Completed,
    Complete,
    Failed,
    Rejected
}
