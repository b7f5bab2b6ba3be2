using Npgsql;
using Prireto.Common.Core.Enums;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

/// <summary>Each test works on displays of its own vehicle.</summary>
public class DisplayConfigurationDatabase : DatabaseFixture
{
    public DisplayConfigurationDatabase()
    {
        Scalar("""
            INSERT INTO asset.asset_type (id, config_id, built_year, overall_quantity) VALUES (1, 1, 2020, 1);
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('V1', 1), ('V2', 1), ('V3', 1), ('V4', 1), ('V5', 1);
            """);
    }
}

public class DisplayConfigurationTests(DisplayConfigurationDatabase db) : IClassFixture<DisplayConfigurationDatabase>
{
    private DisplayConfigurationDataServices Services => new(db.AssetFactory, db.LoggerFactory);

    private static DisplayConfigurationDto Display(string vehicleId, string name, int id = 0) =>
        new() { Id = id, VehicleId = vehicleId, DisplayName = name, SourceVehicleId = "", OnlineCheckMechanisms = "Ping", OnlineCheckMatch = "Any" };

    private string Rows(string vehicleId) => (string)db.Scalar(
        $"SELECT coalesce(string_agg(display_name || '/' || source_vehicle_id || '/' || online_check_match, ',' ORDER BY display_name), '') FROM asset.display WHERE vehicle_id = '{vehicleId}'");

    [Fact]
    public async Task CreatesADisplayAndReadsItBackByVehicleAndInTheFullList()
    {
        var created = await Services.CreateAsync(Display("V1", "front"));
        Assert.True(created.IsSuccess, created.Message);
        Assert.True(created.Value.Id > 0);
        Assert.Equal("front//Any", Rows("V1"));

        var byVehicle = await Services.GetByVehicleIdAsync("V1");
        Assert.True(byVehicle.IsSuccess, byVehicle.Message);
        Assert.Equal([created.Value.Id], byVehicle.Value.Select(x => x.Id));
        Assert.Empty((await Services.GetByVehicleIdAsync("nope")).Value);

        var all = await Services.LoadAllAsync();
        Assert.True(all.IsSuccess, all.Message);
        Assert.Contains(all.Value, x => x.Id == created.Value.Id && x.DisplayName == "front");
        Assert.Equal(all.Value.Select(x => x.Id).Order(), all.Value.Select(x => x.Id));
    }

    [Fact]
    public async Task SaveMultipleInsertsAndUpdatesTogetherOrSavesNothing()
    {
        var existing = (await Services.CreateAsync(Display("V2", "front"))).Value;

        var update = Display("V2", "ignored", existing.Id);
        update.SourceVehicleId = "V1";
        update.OnlineCheckMatch = " ";
        var saved = await Services.SaveMultipleAsync([update, Display("V2", "rear")]);
        Assert.True(saved.IsSuccess, saved.Message);
        Assert.Equal("front/V1/Any,rear//Any", Rows("V2"));

        var unknownId = await Services.SaveMultipleAsync([Display("V2", "side"), Display("V2", "x", 999999)]);
        var sameName = await Services.SaveMultipleAsync([Display("V2", "side"), Display("V2", "rear")]);
        var empty = await Services.SaveMultipleAsync([]);
        Assert.Equal([ResponseLevel.Error, ResponseLevel.Error, ResponseLevel.Error],
            [unknownId.ResponseLevel, sameName.ResponseLevel, empty.ResponseLevel]);
        Assert.Equal("front/V1/Any,rear//Any", Rows("V2"));
    }

    [Fact]
    public async Task DeleteMultipleDeletesAllOrNothing()
    {
        var a = (await Services.CreateAsync(Display("V3", "a"))).Value.Id;
        var b = (await Services.CreateAsync(Display("V3", "b"))).Value.Id;

        var failed = await Services.DeleteMultipleAsync([a, 999999]);
        Assert.Equal(ResponseLevel.Error, failed.ResponseLevel);
        Assert.Contains("999999", failed.Message);
        Assert.Equal("a//Any,b//Any", Rows("V3"));
        Assert.Equal(ResponseLevel.Error, (await Services.DeleteMultipleAsync([])).ResponseLevel);

        var deleted = await Services.DeleteMultipleAsync([a, b]);
        Assert.True(deleted.IsSuccess, deleted.Message);
        Assert.Equal("", Rows("V3"));
    }

    [Fact]
    public async Task MarksNamedDisplaysOnlineAndStoresTheirHashPayload()
    {
        await Services.CreateAsync(Display("V4", "d4-on"));
        await Services.CreateAsync(Display("V4", "d4-off"));

        Assert.True((await Services.UpdateLastOnlineAsync(["d4-on", "unknown"])).IsSuccess);
        Assert.True((await Services.UpdateAvmsHashPayloadAsync("d4-off", "hash-1")).IsSuccess);

        Assert.Equal("d4-off/false//hash-1,d4-on/true/true/", (string)db.Scalar("""
            SELECT string_agg(display_name || '/' || is_online || '/' || coalesce((abs(extract(epoch FROM last_online - (now() AT TIME ZONE 'UTC'))) < 60)::text, '')
                || '/' || coalesce(avms_hash_payload, ''), ',' ORDER BY display_name)
            FROM asset.display WHERE vehicle_id = 'V4'
            """));
        var online = (await Services.GetByVehicleIdAsync("V4")).Value.Single(x => x.DisplayName == "d4-on");
        Assert.InRange(online.LastOnline!.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

        // While another session locks the display, each update gives up after its 5 s statement timeout.
        await using var other = new NpgsqlConnection(db.ConnectionString);
        await other.OpenAsync();
        await using var transaction = await other.BeginTransactionAsync();
        await new NpgsqlCommand("SELECT 1 FROM asset.display WHERE display_name = 'd4-on' FOR UPDATE", other, transaction).ExecuteScalarAsync();
        try
        {
            var results = await Task.WhenAll(Services.UpdateLastOnlineAsync(["d4-on"]), Services.UpdateAvmsHashPayloadAsync("d4-on", "hash-2"))
                .WaitAsync(TimeSpan.FromSeconds(20));
            Assert.All(results, x => Assert.Equal(ResponseLevel.Error, x.ResponseLevel));
        }
        finally
        {
            await transaction.RollbackAsync();
        }
    }

    [Fact]
    public void ProviderGroupsDisplaysByVehicleLowestIdFirst()
    {
        db.Scalar("INSERT INTO asset.display (id, vehicle_id, display_name) VALUES (9002, 'V5', 'second'), (9001, 'V5', 'first')");

        var provider = new DisplayConfigurationProvider(db.AssetFactory);
        Assert.Equal([9001, 9002], provider.GetByVehicleId("V5").Select(x => x.Id));
        Assert.Empty(provider.GetByVehicleId("nope"));
        Assert.Contains(provider.DisplayConfigurations, x => x.Id == 9001);
    }
}
