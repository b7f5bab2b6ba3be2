/*
 * Writes device command results and device info results to the database, and reads info results
 * back. Each public method creates its own DeviceConfigDataContext from the factory and disposes
 * it at the end of its using block, so no context is shared between calls. A result is stored as a
 * header row, then one row per item, and each item copies the header's Id, DeviceName and
 * SerialNo. For info results, items named McuSystemStatus, McuSystemSettings or CpuHealthStatus
 * also have their JSON content parsed into typed rows, which are added to the same context and
 * written by its final save. Loading rebuilds domain objects from the header and item rows.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Common.Core.Utils;
using Prireto.Integration.MQTT.DataAccess.AppCode;
using Prireto.Integration.MQTT.Domain.Json;
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Domain.Config;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>Firmware DataServices</summary>
    public class DeviceConfigDataServices : IDeviceConfigDataServices
    {
        #region private variables

        /// <summary>
        /// The factory is the only way this class gets a data context; each public method asks it
        /// for a new context, named after the calling method.
        /// </summary>
        private IDeviceConfigDataContextFactory _dataContextFactory;
        private readonly ILogger<DeviceConfigDataServices> _logger;

        #endregion

        #region (public) Constructor

        /// <summary>To avoid too many database connections, request the IDeviceConfigDataContextFactory object in the<br /> constructor</summary>
        /// <param name="dataContextFactory">The data context factory</param>
        /// <param name="loggerFactory">The logger factory</param>
        public DeviceConfigDataServices(IDeviceConfigDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
        {
            _dataContextFactory = dataContextFactory;
            _logger = loggerFactory.CreateLogger<DeviceConfigDataServices>();
        }

        #endregion

        #region (public) DeviceUpdateExecutionResult

        /// <summary>save DeviceUpdateExecutionResult(OTA Command)</summary>
        /// <param name="executionResult"></param>
        public void SaveDeviceUpdateExecutionResult(DeviceUpdateExecutionResult executionResult)
        {
            // Both Target and DeviceUpdatePlan must be set. Otherwise the whole result is logged
            // as JSON and the method returns without writing anything or throwing.
            if(executionResult.Target == null || executionResult.DeviceUpdatePlan == null)
            {
                _logger.LogError("SaveDeviceUpdateExecutionResult - Invalid executionResult - [{executionResult}]", JsonConvert.SerializeObject(executionResult));
                return;
            }

            using(DeviceConfigDataContext repo = _dataContextFactory.Create("SaveDeviceUpdateExecutionResult"))
            {
                var requestResultDto = new DeviceUpdateCommandResultDto(executionResult);                
                repo.DeviceUpdateCommandResults.Add(requestResultDto);
                // The header is saved before any item is built, because each item reads
                // requestResultDto.Id and that value is read only after this save.
                repo.SaveChanges();

                foreach(var item in executionResult.Items)
                {
                    // DeviceName and SerialNo come from the header DTO, not from executionResult,
                    // so items always match the stored header.
                    var requestResultItemDto = new DeviceUpdateCommandResultItemDto(item, requestResultDto.Id, requestResultDto.DeviceName, requestResultDto.SerialNo);
                    repo.DeviceUpdateCommandResultItems.Add(requestResultItemDto);
                }
                // All items are written together in this second save; with an empty Items list it
                // writes nothing new.
                repo.SaveChanges();


                DoSaveDeviceUpdateExecutionResult(executionResult);
            }
        }

        private void DoSaveDeviceUpdateExecutionResult(DeviceUpdateExecutionResult executionResult)
        {
            if(executionResult == null) { throw new ArgumentNullException("executionResult"); }

        }

        #endregion

        #region (public) DeviceInfoRequestResult

        /// <summary>SaveDeviceInfoRequestResult</summary>
        /// <param name="infoRequestResult"></param>
        public void SaveDeviceInfoRequestResult(DeviceInfoRequestResult infoRequestResult)
        {
            // The context created here also receives the typed status and settings rows added by
            // the DoSave helpers below.
            using(DeviceConfigDataContext repo = _dataContextFactory.Create("SaveDeviceInfoRequestResult"))
            {
                var requestResultDto = new DeviceInfoRequestResultDto(infoRequestResult);
                repo.DeviceInfoRequestResults.Add(requestResultDto);
                // The header is saved first so that its Id is available as the link value for
                // every item and typed row built in the loop.
                repo.SaveChanges();


                foreach(var item in infoRequestResult.Items)
                {
                    var requestResultItemDto = new DeviceInfoRequestResultItemDto(item, requestResultDto.Id, requestResultDto.DeviceName, requestResultDto.SerialNo);
                    repo.DeviceInfoRequestResultItems.Add(requestResultItemDto);

                    // Dispatch uses exact, case-sensitive string equality on RequestName. Any
                    // other name, such as "mcusystemstatus", is stored only as a generic item row.
                    if(requestResultItemDto.RequestName == "McuSystemStatus")
                    {
                        DoSaveMcuSystemStatus(repo, requestResultItemDto.Content, requestResultDto.Id, requestResultDto.DeviceName);
                    }
                    else if(requestResultItemDto.RequestName == "McuSystemSettings")
                    {
                        DoSaveMcuSystemSettings(repo, requestResultItemDto.Content, requestResultDto.Id, requestResultDto.DeviceName);
                    }
                    else if(requestResultItemDto.RequestName == "CpuHealthStatus")
                    {
                        DoSaveCpuHealthStatus(repo, requestResultItemDto.Content, requestResultDto.Id, requestResultDto.DeviceName);
                    }
                }

                // A single save writes every item row and every typed row the helpers added. If a
                // helper throws before this line, none of them are written, but the header saved
                // above remains.
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Turns McuSystemStatus JSON into a DeviceMcuSystemStatusDto and adds it to the caller's
        /// context without saving. A failed deserialization adds no row. A failed conversion still
        /// adds a partly filled row.
        /// </summary>
        private void DoSaveMcuSystemStatus(DeviceConfigDataContext repo, string responseContent, long requestResultId, string deviceName)
        {
            // The second argument is a label naming the caller. A null result is handled just
            // below.
            SystemStatusJson mcuSystemStatus = MTJsonConvert.DeserializeObject<SystemStatusJson>(responseContent, "DoSaveMcuSystemStatus");
            if(mcuSystemStatus == null)
            {
                _logger.LogWarning("DoSaveMcuSystemStatus - Failed to Deserialize McuSystemStatus - [{content}]", responseContent);
                return;
            }

            // Link fields are set before the try block, so even a partly converted row still
            // points at its header and device.
            var dto = new DeviceMcuSystemStatusDto() { DeviceInfoRequestResultId = requestResultId, DeviceName = deviceName };
            // SystemStatus
            try
            {
                // Conversions run in order. If, for example, ignitioncount fails to convert,
                // HoursTotal through HoursEco2 already hold values, and every later field keeps
                // its default.
                dto.HoursTotal = mcuSystemStatus.hourstotal.ToDecimal();
                dto.HoursEco0 = mcuSystemStatus.hourseco0.ToDecimal();
                dto.HoursEco1 = mcuSystemStatus.hourseco1.ToDecimal();
                dto.HoursEco2 = mcuSystemStatus.hourseco2.ToDecimal();
                dto.IgnitionCount = mcuSystemStatus.ignitioncount.ToDecimal();
                dto.FullPwrCount = mcuSystemStatus.fullpwrcount.ToDecimal();
                dto.PcbTemperature = mcuSystemStatus.pcbtemperature.ToDecimal();
                dto.LedBarTemperature = mcuSystemStatus.ledbartemperature.ToDecimal();
                dto.LocalTemperature = mcuSystemStatus.localtemperature.ToDecimal();
                dto.McuTemperature = mcuSystemStatus.mcutemperature.ToDecimal();
                dto.PowerCons = mcuSystemStatus.powercons.ToDecimal();
                dto.InpVolt = mcuSystemStatus.inpvolt.ToDecimal();
                dto.Volt12 = mcuSystemStatus.volt12.ToDecimal();
                dto.Volt33Cpu = mcuSystemStatus.volt33cpu.ToDecimal();
                dto.Volt33Mcu = mcuSystemStatus.volt33mcu.ToDecimal();
                dto.Volt50 = mcuSystemStatus.volt50.ToDecimal();
                dto.AmbLightSens = mcuSystemStatus.amblightsens.ToDecimal();
                // These four fields are copied unchanged, with no numeric or boolean conversion.
                dto.PftRawData = mcuSystemStatus.pftrawdata;
                dto.AlarmXStatus = mcuSystemStatus.alarmxstatus;
                dto.IgnitionToggle = mcuSystemStatus.ignitiontoggle;
                dto.FullPower = mcuSystemStatus.fullpower;
                dto.InpCurrent = mcuSystemStatus.inpcurrent.ToDecimal();
                dto.Uptime = mcuSystemStatus.uptime.ToDecimal();
                dto.BlCurrent = mcuSystemStatus.blcurrent.ToDecimal();
                dto.BlPercentage = mcuSystemStatus.blpercentage.ToDecimal();
                dto.StopRequest = mcuSystemStatus.stoprequest.ToBoolean();
                dto.TftDetected = mcuSystemStatus.tftdetected.ToBoolean();
                dto.InitializationFlag = mcuSystemStatus.initializationflag.ToBoolean();
                dto.MqttConnectedCpu = mcuSystemStatus.mqttconnectedcpu.ToBoolean();
            }
            catch(Exception ex)
            {
                // The exception is logged and then swallowed, so the caller's loop goes on and the
                // partial row is still stored.
                _logger.LogError(ex, "DoSaveMcuSystemStatus - Failed to Deserialize McuSystemStatus - [{content}]", responseContent);
            }

            // This line runs after the catch, so the row is added whether or not every conversion
            // succeeded.
            repo.DeviceMcuSystemStatuses.Add(dto);
        }

        /// <summary>
        /// Turns McuSystemSettings JSON into a DeviceMcuSystemSettingsDto. The payload must contain
        /// a system_settings object; otherwise only a warning is logged and no row is added.
        /// </summary>
        private void DoSaveMcuSystemSettings(DeviceConfigDataContext repo, string responseContent, long requestResultId, string deviceName)
        {
            McuSystemSettingsJsonResponseNew mcuSystemSettings = MTJsonConvert.DeserializeObject<McuSystemSettingsJsonResponseNew>(responseContent, "DoSaveMcuSystemSettings");
            if(mcuSystemSettings == null || mcuSystemSettings.system_settings == null)
            {
                _logger.LogWarning("DoSaveMcuSystemSettings - Failed to Deserialize mcuSystemSettings - [{content}]", responseContent);
                return;
            }

            var ss = mcuSystemSettings.system_settings;
            var dto = new DeviceMcuSystemSettingsDto() { DeviceInfoRequestResultId = requestResultId, DeviceName = deviceName };
            // SystemSetting
            try
            {
                dto.DemSerial = ss.demserial;
                dto.DpmSerial = ss.dpmserial;
                dto.WarrantyMaturity = ss.warrantymaturity;
                // This value may be replaced below by the V2 field.
                dto.McuFWVwersion = ss.mcufwversion;
                dto.CpuSWversion = ss.cpuswversion;
                dto.FpgaFWversion = ss.fpgafwversion;
                dto.WebserverVersion = ss.webserverversion;
                dto.CompanyId = ss.companyid;
                dto.LocationId = ss.locationid;
                dto.PositionId = ss.positionid;
                dto.MonitorConfig = ss.monitorconfig;
                dto.AbSensor = ss.absensor.ToBoolean();
                dto.PftSensor = ss.pftsensor.ToBoolean();
                dto.Pump = ss.pump.ToBoolean();
                dto.Fan = ss.fan.ToBoolean();
                dto.OilSensor = ss.oilsensor.ToBoolean();
                dto.ShockSensor = ss.shocksensor.ToBoolean();
                dto.HumiditySensor = ss.humiditysensor.ToBoolean();
                dto.TftToggle = ss.tfttoggle.ToBoolean();
                dto.PushButton = ss.pushbutton.ToBoolean();
                dto.MagneticSW = ss.magneticsw.ToBoolean();
                dto.BluetoothModule = ss.bluetoothmodule.ToBoolean();
                dto.IBeacon = ss.ibeacon.ToBoolean();
                dto.Wifi = ss.wifi.ToBoolean();
                dto.Ltem = ss.ltem.ToBoolean();
                dto.FpgamJpegDecoder = ss.fpgamjpegdecoder.ToBoolean();
                dto.CpuToggle = ss.cputoggle.ToBoolean();
                dto.TouchScreen = ss.touchscreen.ToBoolean();
                dto.GpsInstalled = ss.gpsinstalled.ToBoolean();
                dto.NfcInstalled = ss.nfcinstalled.ToBoolean();
                dto.RtcInstalled = ss.rtcinstalled.ToBoolean();
                dto.PoeInstalled = ss.poeinstalled.ToBoolean();

                // Each V2 version field, when not null or empty, overrides the value set above.
                // For example, mcufwversion "1.0" with mcufwversionV2 "2.1" stores "2.1". An empty
                // mcufwversionV2 keeps "1.0".
                if(!string.IsNullOrEmpty(ss.mcufwversionV2))
                {
                    dto.McuFWVwersion = ss.mcufwversionV2;
                }
                if(!string.IsNullOrEmpty(ss.cpuswversionV2))
                {
                    dto.CpuSWversion = ss.cpuswversionV2;
                }
                if(!string.IsNullOrEmpty(ss.fpgafwversionV2))
                {
                    dto.FpgaFWversion = ss.fpgafwversionV2;
                }
                if(!string.IsNullOrEmpty(ss.webserverversionV2))
                {
                    dto.WebserverVersion = ss.webserverversionV2;
                }
            }
            catch(Exception ex)
            {
                // As in the status helper, the error is logged and the partly filled row is still
                // added below.
                _logger.LogError(ex, "DoSaveMcuSystemSettings - Failed to Deserialize McuSystemSettings - [{content}]", responseContent);
            }

            repo.DeviceMcuSystemSettings.Add(dto);
        }

        /// <summary>
        /// Turns CpuHealthStatus JSON into a DeviceCpuHealthStatusDto. Unlike the other two
        /// helpers, it has no try block around field assignment, and it keeps the raw JSON in
        /// ContentJson.
        /// </summary>
        private void DoSaveCpuHealthStatus(DeviceConfigDataContext repo, string responseContent, long requestResultId, string deviceName)
        {
            CpuHealthStatusJson cpuHealthStatus = MTJsonConvert.DeserializeObject<CpuHealthStatusJson>(responseContent, "DoSaveCpuHealthStatus");
            if(cpuHealthStatus == null)
            {
                _logger.LogWarning("DoSaveCpuHealthStatus - Failed to Deserialize CpuHealthStatusJson - [{content}]", responseContent);
                return;
            }

            // CpuUsage goes through OrEmpty while the other usage and capacity values are copied
            // directly. ContentJson stores responseContent unchanged.
            var dto = new DeviceCpuHealthStatusDto()
            {
                DeviceInfoRequestResultId = requestResultId, DeviceName = deviceName
                , CpuUsage = cpuHealthStatus.cpuUsage.OrEmpty(), RamUsage = cpuHealthStatus.ramUsage, RamCapacity = cpuHealthStatus.ramCapacity
                , StorageUsage = cpuHealthStatus.storageUsage, StorageCapacity = cpuHealthStatus.storageCapacity
                , ContentJson = responseContent
            };

            // Device names starting with "TALSATOR", compared without regard to case, get this
            // time zone name. Other devices leave TimeStampTz at its default.
            if(deviceName.StartsWith("TALSATOR", StringComparison.InvariantCultureIgnoreCase))
            {
                dto.TimeStampTz = "Pacific Standard Time";
            }

            // The timestamp is parsed from the raw JSON text rather than from the deserialized
            // object. When Parse returns null, TimeStamp keeps its default value.
            DateTime? dtUtc = MqttTimeStampHelper.Parse(responseContent);
            if(dtUtc.HasValue)
            {
                dto.TimeStamp = dtUtc.Value;
            }

            // The row is only added to the context here; the caller's final SaveChanges writes it.
            repo.DeviceCpuHealthStatuses.Add(dto);
        }
        #endregion

        #region (public) LoadAllInfoRequestResults

        /// <summary>LoadAllInfoRequestResults</summary>
        public IList<DeviceInfoRequestResult> LoadAllInfoRequestResults()
        {
            // Returned as is, so it is empty when no header rows exist.
            IList<DeviceInfoRequestResult> list = new List<DeviceInfoRequestResult>();
            using(DeviceConfigDataContext repo = _dataContextFactory.Create("LoadAllInfoRequestResults"))
            {
                // Every header row is loaded, with no filter or paging.
                List<DeviceInfoRequestResultDto> requestResultList = repo.DeviceInfoRequestResults.ToList();
                foreach(var requestResult in requestResultList)
                {
                    DeviceInfoRequestResult requestResultEntity = requestResult.ToDeviceInfoRequestResult();
                    list.Add(requestResultEntity);

                    // Items are queried once per header, so N headers take N + 1 queries in total,
                    // all on the same open context.
                    List<DeviceInfoRequestResultItemDto> responseItemDtoList = repo.DeviceInfoRequestResultItems.Where(x => x.DeviceInfoRequestResultId == requestResult.Id).ToList();
                    foreach(DeviceInfoRequestResultItemDto responseItemDto in responseItemDtoList)
                    {
                        DeviceInfoRequestResultItem responseItemEntity = responseItemDto.ToDeviceInfoRequestResultItem();
                        // Items are attached to the domain entity that was already added to the
                        // list, so the list entry gains them too.
                        requestResultEntity.Add(responseItemEntity);
                    }
                }
            }

            return list;
        }
        #endregion
    }
}
