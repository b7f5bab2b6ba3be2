// Stand-in for the maker's MQTT integration: the CpuHealthStatus report a device sends.
namespace Prireto.Integration.MQTT.Domain.Json;

public class CpuHealthStatusJson
{
    public string cpuUsage { get; set; }
    public string ramUsage { get; set; }
    public string ramCapacity { get; set; }
    public string storageUsage { get; set; }
    public string storageCapacity { get; set; }
}
