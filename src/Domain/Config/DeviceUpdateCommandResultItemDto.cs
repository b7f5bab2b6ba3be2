/*
 * Maps one command response of an executed update plan to its stored row, copying the header's id,
 * device name and serial number into it.
 */
using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_update_command_result_item: one command's response, carrying the header's device
/// name and serial number.
/// </summary>
public class DeviceUpdateCommandResultItemDto : BaseDto
{
    public long Id { get; set; }
    public long DeviceUpdateCommandResultId { get; set; }
    public string DeviceName { get; set; }
    public string SerialNo { get; set; }
    public string CommandName { get; set; }
    public string Content { get; set; }

    public DeviceUpdateCommandResultItemDto()
    {
    }

    /// <summary>
    /// Id stays 0. Unlike DeviceInfoRequestResultItemDto, this class has no method that maps a row
    /// back to a response.
    /// </summary>
    public DeviceUpdateCommandResultItemDto(DeviceUpdateExecutionResultItem source, long deviceUpdateCommandResultId, string deviceName, string serialNo)
    {
        DeviceUpdateCommandResultId = deviceUpdateCommandResultId;
        DeviceName = deviceName;
        SerialNo = serialNo;
        CommandName = source.CommandName;
        Content = source.Content;
    }
}
