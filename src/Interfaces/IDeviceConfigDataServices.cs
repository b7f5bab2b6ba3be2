/*
 * Saves update execution results and info request results, and loads all info request results
 * back. These calls are synchronous and, unlike the other data services, return no Response
 * wrapper.
 */
using Prireto.Integration.MQTT.Domain.Json;
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IDeviceConfigDataServices
{
    void SaveDeviceUpdateExecutionResult(DeviceUpdateExecutionResult executionResult);
    void SaveDeviceInfoRequestResult(DeviceInfoRequestResult infoRequestResult);
    IList<DeviceInfoRequestResult> LoadAllInfoRequestResults();
}
