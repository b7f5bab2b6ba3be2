namespace Prireto.Transitware.Domain.Config;

/// <summary>
/// The answers of one device to an info request, one item per requested report.
/// </summary>
public class DeviceInfoRequestResult
{
    public string DeviceName { get; set; }
    public string SerialNo { get; set; }
    public IList<DeviceInfoRequestResultItem> Items { get; set; } = new List<DeviceInfoRequestResultItem>();

    public void Add(DeviceInfoRequestResultItem item) => Items.Add(item);
}

/// <summary>
/// One report of an info request (e.g. McuSystemStatus, McuSystemSettings, CpuHealthStatus) with
/// its raw JSON content.
/// </summary>
public class DeviceInfoRequestResultItem
{
    public string RequestName { get; set; }
    public string Content { get; set; }
}
