/*
 * Maps the header of an executed update plan to its stored row. The plan's items go to
 * DeviceUpdateCommandResultItemDto.
 */
using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_update_command_result: the header of one executed update plan.
/// </summary>
public class DeviceUpdateCommandResultDto : BaseDto
{
    public long Id { get; set; }
    public string DeviceName { get; set; }
    public string SerialNo { get; set; }
    public string DeviceUpdatePlan { get; set; }

    public DeviceUpdateCommandResultDto()
    {
    }

    public DeviceUpdateCommandResultDto(DeviceUpdateExecutionResult source)
    {
        // The result's Target becomes the device name. Id stays 0 here.
        DeviceName = source.Target;
        SerialNo = source.SerialNo;
        DeviceUpdatePlan = source.DeviceUpdatePlan;
    }
}
