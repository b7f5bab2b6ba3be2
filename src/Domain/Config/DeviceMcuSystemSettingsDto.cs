/*
 * Holds one McuSystemSettings report as a flat row. Identity, location and version values are kept
 * as text, and each piece of hardware gets one flag. DeviceInfoRequestResultId ties the row to the
 * info request result it was parsed from.
 */
namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_mcu_system_settings, parsed from a McuSystemSettings report.
/// </summary>
public class DeviceMcuSystemSettingsDto : BaseDto
{
    public long Id { get; set; }
    /// <summary>
    /// This is the same header id that the DeviceInfoRequestResultItemDto rows of that request
    /// carry, so the parsed row can be matched to its raw report.
    /// </summary>
    public long DeviceInfoRequestResultId { get; set; }
    public string DeviceName { get; set; }
    public string DemSerial { get; set; }
    public string DpmSerial { get; set; }
    /// <summary>
    /// Kept as text, not as a date.
    /// </summary>
    public string WarrantyMaturity { get; set; }
    public string McuFWVwersion { get; set; }
    public string CpuSWversion { get; set; }
    public string FpgaFWversion { get; set; }
    public string WebserverVersion { get; set; }
    public string CompanyId { get; set; }
    public string LocationId { get; set; }
    public string PositionId { get; set; }
    public string MonitorConfig { get; set; }
    /// <summary>
    /// The flags from here on are plain bools, so the row cannot tell an absent value from false.
    /// </summary>
    public bool AbSensor { get; set; }
    public bool PftSensor { get; set; }
    public bool Pump { get; set; }
    public bool Fan { get; set; }
    public bool OilSensor { get; set; }
    public bool ShockSensor { get; set; }
    public bool HumiditySensor { get; set; }
    public bool TftToggle { get; set; }
    public bool PushButton { get; set; }
    public bool MagneticSW { get; set; }
    public bool BluetoothModule { get; set; }
    public bool IBeacon { get; set; }
    public bool Wifi { get; set; }
    public bool Ltem { get; set; }
    public bool FpgamJpegDecoder { get; set; }
    public bool CpuToggle { get; set; }
    public bool TouchScreen { get; set; }
    public bool GpsInstalled { get; set; }
    public bool NfcInstalled { get; set; }
    public bool RtcInstalled { get; set; }
    public bool PoeInstalled { get; set; }
}
