/*
 * Converts a report of an info request result into its stored row and back.
 */
using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_info_request_result_item: one report with its raw content, carrying the
/// header's device name and serial number.
/// </summary>
public class DeviceInfoRequestResultItemDto : BaseDto
{
    public long Id { get; set; }
    public long DeviceInfoRequestResultId { get; set; }
    public string DeviceName { get; set; }
    public string SerialNo { get; set; }
    public string RequestName { get; set; }
    public string Content { get; set; }

    public DeviceInfoRequestResultItemDto()
    {
    }

    /// <summary>
    /// Builds a row from one report. The report holds only a name and content, so the header id,
    /// device name and serial number come from the caller. Id is left at 0.
    /// </summary>
    public DeviceInfoRequestResultItemDto(DeviceInfoRequestResultItem source, long deviceInfoRequestResultId, string deviceName, string serialNo)
    {
        DeviceInfoRequestResultId = deviceInfoRequestResultId;
        DeviceName = deviceName;
        SerialNo = serialNo;
        RequestName = source.RequestName;
        Content = source.Content;
    }

    /// <summary>
    /// The reverse keeps only RequestName and Content, so the header fields and Id are lost.
    /// </summary>
    public DeviceInfoRequestResultItem ToDeviceInfoRequestResultItem() => new() { RequestName = RequestName, Content = Content };
}
