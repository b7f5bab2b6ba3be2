/*
 * Holds one McuSystemStatus report as a flat row. Run hours, counters, temperatures, voltages and
 * currents are decimals, a few status values stay as text, and the rest are state flags.
 * DeviceInfoRequestResultId links the row to the info request result it came from.
 */
namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of device_mcu_system_status, parsed from a McuSystemStatus report.
/// </summary>
public class DeviceMcuSystemStatusDto : BaseDto
{
    public long Id { get; set; }
    public long DeviceInfoRequestResultId { get; set; }
    public string DeviceName { get; set; }
    public decimal HoursTotal { get; set; }
    public decimal HoursEco0 { get; set; }
    public decimal HoursEco1 { get; set; }
    public decimal HoursEco2 { get; set; }
    /// <summary>
    /// Counts are held as decimal like the measurements, not as integers.
    /// </summary>
    public decimal IgnitionCount { get; set; }
    public decimal FullPwrCount { get; set; }
    public decimal PcbTemperature { get; set; }
    public decimal LedBarTemperature { get; set; }
    public decimal LocalTemperature { get; set; }
    public decimal McuTemperature { get; set; }
    public decimal PowerCons { get; set; }
    public decimal InpVolt { get; set; }
    public decimal Volt12 { get; set; }
    public decimal Volt33Cpu { get; set; }
    public decimal Volt33Mcu { get; set; }
    public decimal Volt50 { get; set; }
    public decimal AmbLightSens { get; set; }
    /// <summary>
    /// PftRawData, AlarmXStatus, IgnitionToggle and FullPower stay as text, unlike the numeric
    /// fields around them.
    /// </summary>
    public string PftRawData { get; set; }
    public string AlarmXStatus { get; set; }
    public string IgnitionToggle { get; set; }
    public string FullPower { get; set; }
    public decimal InpCurrent { get; set; }
    public decimal Uptime { get; set; }
    public decimal BlCurrent { get; set; }
    public decimal BlPercentage { get; set; }
    public bool StopRequest { get; set; }
    public bool TftDetected { get; set; }
    public bool InitializationFlag { get; set; }
    public bool MqttConnectedCpu { get; set; }
}
