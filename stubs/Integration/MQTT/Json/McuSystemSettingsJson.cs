// Stand-in for the maker's MQTT integration: the McuSystemSettings report a device sends (values kept as text).
namespace Prireto.Integration.MQTT.Domain.Json;

/// <summary>The report's envelope: the settings sit under "system_settings".</summary>
public class McuSystemSettingsJsonResponseNew
{
    public McuSystemSettingsJson system_settings { get; set; }
}

public class McuSystemSettingsJson
{
    public string demserial { get; set; }
    public string dpmserial { get; set; }
    public string warrantymaturity { get; set; }
    public string mcufwversion { get; set; }
    public string cpuswversion { get; set; }
    public string fpgafwversion { get; set; }
    public string webserverversion { get; set; }
    public string mcufwversionV2 { get; set; }
    public string cpuswversionV2 { get; set; }
    public string fpgafwversionV2 { get; set; }
    public string webserverversionV2 { get; set; }
    public string companyid { get; set; }
    public string locationid { get; set; }
    public string positionid { get; set; }
    public string monitorconfig { get; set; }
    public string absensor { get; set; }
    public string pftsensor { get; set; }
    public string pump { get; set; }
    public string fan { get; set; }
    public string oilsensor { get; set; }
    public string shocksensor { get; set; }
    public string humiditysensor { get; set; }
    public string tfttoggle { get; set; }
    public string pushbutton { get; set; }
    public string magneticsw { get; set; }
    public string bluetoothmodule { get; set; }
    public string ibeacon { get; set; }
    public string wifi { get; set; }
    public string ltem { get; set; }
    public string fpgamjpegdecoder { get; set; }
    public string cputoggle { get; set; }
    public string touchscreen { get; set; }
    public string gpsinstalled { get; set; }
    public string nfcinstalled { get; set; }
    public string rtcinstalled { get; set; }
    public string poeinstalled { get; set; }
}
