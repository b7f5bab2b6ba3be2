using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_info_request_result: the header of one device's answers to an info request.
/// </summary>
public class DeviceInfoRequestResultDto : BaseDto
{
    public long Id { get; set; }
    public string DeviceName { get; set; }
    public string SerialNo { get; set; }

    public DeviceInfoRequestResultDto()
    {
    }

    public DeviceInfoRequestResultDto(DeviceInfoRequestResult source)
    {
        DeviceName = source.DeviceName;
        SerialNo = source.SerialNo;
    }

    /// <summary>The header without its items; the caller adds them.</summary>
    public DeviceInfoRequestResult ToDeviceInfoRequestResult() => new() { DeviceName = DeviceName, SerialNo = SerialNo };
}
