namespace Prireto.Transitware.Domain.Config;

/// <summary>
/// The outcome of running an update plan (OTA command) on a target device, one item per command.
/// </summary>
public class DeviceUpdateExecutionResult
{
    /// <summary>Name of the device the plan ran on.</summary>
    public string Target { get; set; }
    public string SerialNo { get; set; }
    /// <summary>Name of the update plan that was executed.</summary>
    public string DeviceUpdatePlan { get; set; }
    public IList<DeviceUpdateExecutionResultItem> Items { get; set; } = new List<DeviceUpdateExecutionResultItem>();
}

/// <summary>
/// The response of the device to one command of the plan.
/// </summary>
public class DeviceUpdateExecutionResultItem
{
    public string CommandName { get; set; }
    public string Content { get; set; }
}
