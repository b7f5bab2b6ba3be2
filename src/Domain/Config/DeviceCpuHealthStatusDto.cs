namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_cpu_health_status, parsed from a CpuHealthStatus report; ContentJson keeps the
/// raw report (jsonb).
/// </summary>
public class DeviceCpuHealthStatusDto : BaseDto
{
    public long Id { get; set; }
    public long DeviceInfoRequestResultId { get; set; }
    public string DeviceName { get; set; }
    public string CpuUsage { get; set; }
    public string RamUsage { get; set; }
    public string RamCapacity { get; set; }
    public string StorageUsage { get; set; }
    public string StorageCapacity { get; set; }
    public string ContentJson { get; set; }

    /// <summary>When the report was taken (UTC); the time it was received unless the report says otherwise.</summary>
    public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

    /// <summary>Time zone label of the device, if known.</summary>
    public string TimeStampTz { get; set; }
}
