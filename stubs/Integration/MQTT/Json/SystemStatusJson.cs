// Stand-in for the maker's MQTT integration: the McuSystemStatus report a device sends (values kept as text).
namespace Prireto.Integration.MQTT.Domain.Json;

public class SystemStatusJson
{
    public string hourstotal { get; set; }
    public string hourseco0 { get; set; }
    public string hourseco1 { get; set; }
    public string hourseco2 { get; set; }
    public string ignitioncount { get; set; }
    public string fullpwrcount { get; set; }
    public string pcbtemperature { get; set; }
    public string ledbartemperature { get; set; }
    public string localtemperature { get; set; }
    public string mcutemperature { get; set; }
    public string powercons { get; set; }
    public string inpvolt { get; set; }
    public string volt12 { get; set; }
    public string volt33cpu { get; set; }
    public string volt33mcu { get; set; }
    public string volt50 { get; set; }
    public string amblightsens { get; set; }
    public string pftrawdata { get; set; }
    public string alarmxstatus { get; set; }
    public string ignitiontoggle { get; set; }
    public string fullpower { get; set; }
    public string inpcurrent { get; set; }
    public string uptime { get; set; }
    public string blcurrent { get; set; }
    public string blpercentage { get; set; }
    public string stoprequest { get; set; }
    public string tftdetected { get; set; }
    public string initializationflag { get; set; }
    public string mqttconnectedcpu { get; set; }
}
