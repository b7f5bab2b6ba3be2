/*
 * Checks that the device configuration service writes update and info request results into the
 * config schema, and reads the stored rows back with raw SQL through the shared fixture. An update
 * result becomes one header row plus item rows that copy the header's device name and serial
 * number. An info request result keeps every raw item, and the report names the service knows are
 * also parsed into typed report tables linked by the header id. Content that cannot be parsed
 * leaves only the raw item. xUnit makes a new class instance per test, so the service field is
 * built anew for each test over the fixture's device config context factory.
 */
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Config;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Config;

public class DeviceConfigDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    private readonly DeviceConfigDataServices _service = new(db.DeviceConfigFactory, db.LoggerFactory);

    [Fact]
    public void SaveDeviceUpdateExecutionResult_StoresHeaderAndItems_AndDropsAResultWithoutTargetOrPlan()
    {
        // Only the first of these three results has both a target and an update plan; the second
        // lacks Target and the third lacks DeviceUpdatePlan, and neither of them may leave any
        // row.
        _service.SaveDeviceUpdateExecutionResult(new DeviceUpdateExecutionResult
        {
            Target = "DEV-U1", SerialNo = "SN-U1", DeviceUpdatePlan = "plan-7",
            Items = [new() { CommandName = "flash", Content = "ok" }, new() { CommandName = "reboot", Content = "done" }]
        });
        _service.SaveDeviceUpdateExecutionResult(new DeviceUpdateExecutionResult { SerialNo = "SN-U2", DeviceUpdatePlan = "plan-7", Items = [new() { CommandName = "x" }] });
        _service.SaveDeviceUpdateExecutionResult(new DeviceUpdateExecutionResult { Target = "DEV-U3", SerialNo = "SN-U3", Items = [new() { CommandName = "x" }] });

        // string_agg over the whole header table yields exactly one entry, which proves the two
        // incomplete results wrote no header; Target ends up in the device_name column.
        Assert.Equal("DEV-U1/SN-U1/plan-7", db.Scalar("SELECT string_agg(device_name || '/' || serial_no || '/' || device_update_plan, ',') FROM config.device_update_command_result"));
        // Items are ordered by command name so the expected string is stable; each item carries
        // the header's device and serial and is reached through the header id.
        Assert.Equal("flash:ok:DEV-U1:SN-U1,reboot:done:DEV-U1:SN-U1", db.Scalar(
            "SELECT string_agg(i.command_name || ':' || i.content || ':' || i.device_name || ':' || i.serial_no, ',' ORDER BY i.command_name) " +
            "FROM config.device_update_command_result_item i JOIN config.device_update_command_result r ON r.id = i.device_update_command_result_id"));
    }

    [Fact]
    public void SaveDeviceInfoRequestResult_StoresItemsAndTheParsedReports()
    {
        // The first three request names are reports the service parses; Other has no report table
        // and is kept only as a raw item.
        _service.SaveDeviceInfoRequestResult(new DeviceInfoRequestResult
        {
            DeviceName = "talsator-7", SerialNo = "SN-I1",
            Items =
            [
                new() { RequestName = "McuSystemStatus", Content = """{"hourstotal":"12.5","volt12":11.9,"pftrawdata":"raw","stoprequest":"1","tftdetected":"false"}""" },
                new() { RequestName = "McuSystemSettings", Content = """{"system_settings":{"demserial":"D-1","mcufwversion":"1.0","mcufwversionV2":"2.0.1","cpuswversion":"3.0","cpuswversionV2":"","wifi":"true","ibeacon":"1"}}""" },
                new() { RequestName = "CpuHealthStatus", Content = """{"ramUsage":"40%","storageCapacity":"32GB","timestamp":"2024-05-01T10:00:00Z"}""" },
                new() { RequestName = "Other", Content = "{}" }
            ]
        });

        // The header id is read once and spliced into the following queries, which ties every
        // checked row to this one request.
        var header = db.Scalar("SELECT id FROM config.device_info_request_result WHERE serial_no = 'SN-I1'");
        Assert.Equal(4L, db.Scalar($"SELECT count(*) FROM config.device_info_request_result_item WHERE device_info_request_result_id = {header} AND device_name = 'talsator-7' AND serial_no = 'SN-I1'"));
        // The status values trace the conversions: the string 12.5 and the number 11.9 are kept as
        // they are, stoprequest 1 reads as true and the string false as false.
        Assert.Equal("12.5/11.9/raw/true/false", db.Scalar($"SELECT hours_total || '/' || volt12 || '/' || pft_raw_data || '/' || stop_request || '/' || tft_detected FROM config.device_mcu_system_status WHERE device_info_request_result_id = {header}"));
        // Traced values: mcufwversionV2 2.0.1 wins over mcufwversion 1.0, while the empty
        // cpuswversionV2 falls back to cpuswversion 3.0; ibeacon 1 becomes true and fan, absent
        // from the JSON, is stored as false.
        Assert.Equal("D-1/2.0.1/3.0/true/true/false", db.Scalar($"SELECT dem_serial || '/' || mcu_fw_version || '/' || cpu_sw_version || '/' || wifi || '/' || ibeacon || '/' || fan FROM config.device_mcu_system_settings WHERE device_info_request_result_id = {header}"));
        // In PostgreSQL a NULL operand turns the whole || chain NULL, so the leading empty segment
        // shows cpu_usage is stored as an empty string; the timestamp is compared in UTC, and
        // content_json keeps the raw report.
        Assert.Equal("/40%/32GB/Pacific Standard Time/2024-05-01 10:00:00/32GB", db.Scalar(
            $"SELECT cpu_usage || '/' || ram_usage || '/' || storage_capacity || '/' || time_stamp_tz || '/' || to_char(time_stamp AT TIME ZONE 'UTC', 'YYYY-MM-DD HH24:MI:SS') || '/' || (content_json->>'storageCapacity') " +
            $"FROM config.device_cpu_health_status WHERE device_info_request_result_id = {header} AND device_name = 'talsator-7'"));
    }

    [Fact]
    public void SaveDeviceInfoRequestResult_KeepsOnlyTheRawItemOfUnreadableReports_AndLoadAllReadsThemBack()
    {
        // Each content fails its parser in a different way: not JSON at all, JSON without the
        // system_settings object, and truncated JSON.
        _service.SaveDeviceInfoRequestResult(new DeviceInfoRequestResult
        {
            DeviceName = "DEV-B", SerialNo = "SN-B",
            Items =
            [
                new() { RequestName = "McuSystemStatus", Content = "not json" },
                new() { RequestName = "McuSystemSettings", Content = """{"other":{}}""" },
                new() { RequestName = "CpuHealthStatus", Content = "[1," }
            ]
        });

        var header = db.Scalar("SELECT id FROM config.device_info_request_result WHERE serial_no = 'SN-B'");
        // All three raw items are kept even though none of them parsed.
        Assert.Equal(3L, db.Scalar($"SELECT count(*) FROM config.device_info_request_result_item WHERE device_info_request_result_id = {header}"));
        Assert.Equal(0L, db.Scalar($"SELECT (SELECT count(*) FROM config.device_mcu_system_status WHERE device_info_request_result_id = {header}) + " +
                               $"(SELECT count(*) FROM config.device_mcu_system_settings WHERE device_info_request_result_id = {header}) + " +
                               $"(SELECT count(*) FROM config.device_cpu_health_status WHERE device_info_request_result_id = {header})"));

        // LoadAllInfoRequestResults returns every stored request, so the one from this test is
        // picked by serial number; its items come back with raw content unchanged and in the order
        // they were saved.
        var loaded = Assert.Single(_service.LoadAllInfoRequestResults(), x => x.SerialNo == "SN-B");
        Assert.Equal("DEV-B", loaded.DeviceName);
        Assert.Equal(["McuSystemStatus:not json", "McuSystemSettings:{\"other\":{}}", "CpuHealthStatus:[1,"],
            loaded.Items.Select(x => x.RequestName + ":" + x.Content));
    }
}
