/*
 * One test checks that the UICC upsert is keyed by vehicle, device type and name. A second batch
 * replaces the value for a key it repeats, keeps the values it does not mention and adds new keys.
 * It also checks that reads are per vehicle.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

public class UiccPropertyTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    /// <summary>
    /// Each label is the upper-cased name, so the stored label can be checked against a known
    /// value.
    /// </summary>
    private static VehicleUiccUpsert Upsert(string vehicleId, string deviceType, params (string Name, string Value)[] values) => new()
    {
        VehicleId = vehicleId,
        DeviceType = deviceType,
        Values = values.Select(x => new VehicleUiccValue { Name = x.Name, Label = x.Name.ToUpperInvariant(), Value = x.Value }).ToList()
    };

    [Fact]
    public async Task UpsertInsertsNewValuesAndUpdatesTheValueOfAKnownVehicleDeviceTypeAndName()
    {
        var services = new UiccPropertyDataServices(db.AssetFactory, db.LoggerFactory);

        var first = await services.UpsertAsync([Upsert("V1", "modem", ("iccid", "111"), ("imsi", "222")), Upsert("V2", "modem", ("iccid", "999"))]);
        Assert.True(first.IsSuccess, first.Message);
        // This batch changes V1 modem iccid from 111 to 333, does not mention imsi and adds a
        // router iccid under the same vehicle.
        var second = await services.UpsertAsync([Upsert("V1", "modem", ("iccid", "333")), Upsert("V1", "router", ("iccid", "444"))]);
        Assert.True(second.IsSuccess, second.Message);

        var stored = await services.GetByVehicleIdAsync("V1");
        Assert.True(stored.IsSuccess, stored.Message);
        // The imsi value 222 survives from the first batch, and the router row stands apart from
        // the modem row.
        Assert.Equal([("modem", "iccid", "ICCID", "333"), ("modem", "imsi", "IMSI", "222"), ("router", "iccid", "ICCID", "444")],
            stored.Value.OrderBy(x => x.DeviceType).ThenBy(x => x.Name).Select(x => (x.DeviceType, x.Name, x.Label, x.Value)));
        // LastUpdate must fall within a minute of the current UTC time.
        Assert.All(stored.Value, x => Assert.InRange(x.LastUpdate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));
        // V2 only ever received its own value from the first batch.
        Assert.Equal(["999"], (await services.GetByVehicleIdAsync("V2")).Value.Select(x => x.Value));
    }
}
