using Prireto.Common.Core.Enums;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

public class AssetTypeDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    private AssetTypeDataServices Services => new(db.AssetFactory, db.LoggerFactory);

    private static AssetTypeDto NewType(string type, int configId = 1) =>
        new() { Class = "Bus", Type = type, ConfigId = configId, BuiltYear = 2020, OverallQuantity = 1 };

    [Fact]
    public async Task CreateGetAndUpdateAssetTypesSyncAndAsync()
    {
        var created = Services.CreateAssetType(NewType("Sync"));
        var createdAsync = await Services.CreateAssetTypeAsync(NewType("Async"));
        Assert.True(created.IsSuccess && createdAsync.IsSuccess);
        Assert.NotEqual(created.Value.Id, createdAsync.Value.Id);
        const string createDates = "SELECT string_agg(create_date::text, ',' ORDER BY id) FROM asset.asset_type";
        var createdAt = db.Scalar(createDates);

        var change = NewType("Sync");
        change.Id = created.Value.Id;
        change.Brand = "Volvo";
        Assert.True(Services.UpdateAssetType(change).IsSuccess);
        change.Id = createdAsync.Value.Id;
        change.FleetIds = "7,9";
        Assert.True((await Services.UpdateAssetTypeAsync(change)).IsSuccess);

        var first = Services.GetAssetTypeById(created.Value.Id).Value;
        var second = (await Services.GetAssetTypeByIdAsync(createdAsync.Value.Id)).Value;
        Assert.Equal(("Sync", "Volvo", (string)null), (first.Type, first.Brand, first.FleetIds));
        Assert.Equal(("Sync", "Volvo", "7,9"), (second.Type, second.Brand, second.FleetIds));
        Assert.Equal(createdAt, db.Scalar(createDates));

        Assert.Equal(ResponseLevel.Error, Services.GetAssetTypeById(9999).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, (await Services.GetAssetTypeByIdAsync(9999)).ResponseLevel);
    }

    [Fact]
    public async Task DeleteRestartsTheIdSequenceAfterTheHighestRemainingId()
    {
        var ids = Enumerable.Range(0, 3).Select(_ => Services.CreateAssetType(NewType("Delete")).Value.Id).ToList();

        Assert.True(Services.DeleteAssetType(ids[1]).Value);
        var next = Services.CreateAssetType(NewType("Delete"));
        Assert.True(next.IsSuccess, next.Message);
        Assert.Equal(ids[2] + 1, next.Value.Id);

        Assert.True((await Services.DeleteAssetTypeAsync(next.Value.Id)).Value);
        Assert.Equal(next.Value.Id, Services.CreateAssetType(NewType("Delete")).Value.Id);
        Assert.Equal(ResponseLevel.Error, Services.GetAssetTypeById(ids[1]).ResponseLevel);

        var unknown = Services.DeleteAssetType(9999);
        Assert.True(unknown.IsSuccess);
        Assert.False(unknown.Value);

        // A create still uncommitted while a delete resets the sequence: its id is not handed out again.
        Assert.True((await db.WhileUncommittedAsync("INSERT INTO asset.asset_type (config_id, built_year, overall_quantity) VALUES (1, 2020, 1)",
            () => Services.DeleteAssetTypeAsync(next.Value.Id))).Value);
        Assert.All(Enumerable.Range(0, 2), _ => Assert.True(Services.CreateAssetType(NewType("Delete")).IsSuccess));
    }

    [Fact]
    public async Task LoadAllByCriteriaAndByProductTypeAlias()
    {
        // Configuration 510 holds two cameras and a CPU; 520 holds no camera and a CPU.
        var withCamera = Services.CreateAssetType(NewType("Load", 510)).Value.Id;
        var withoutCamera = Services.CreateAssetType(NewType("Load", 520)).Value.Id;
        db.Scalar($"""
            INSERT INTO asset.product_category (id, name) VALUES (51, 'Onboard');
            INSERT INTO asset.product_type (id, alias, category_id) VALUES (51, 'cam', 51), (52, 'cpu', 51);
            INSERT INTO asset.system_configuration (config_id, product_type_id, quantity) VALUES (510, 51, 2), (510, 52, 1), (520, 51, 0), (520, 52, 1);
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('L1', {withCamera});
            """);

        foreach (var all in new[] { Services.LoadAssetTypes().Value, (await Services.LoadAssetTypesAsync()).Value })
        {
            Assert.Equal(all.Select(x => x.Id).Order(), all.Select(x => x.Id));
            Assert.Equal(["L1"], all.Single(x => x.Id == withCamera).Vehicles.Select(v => v.Id));
        }

        Assert.Equal([withoutCamera], Services.LoadAssetTypesByCriteria(x => x.ConfigId == 520).Value.Select(x => x.Id));
        Assert.Equal([withCamera], (await Services.LoadAssetTypesByCriteriaAsync(x => x.ConfigId == 510)).Value.Select(x => x.Id));
        Assert.Equal([withCamera], (await Services.LoadAssetTypesByProductTypeAliasAsync("cam")).Value.Select(x => x.Id));
        Assert.Equal([withCamera, withoutCamera], (await Services.LoadAssetTypesByProductTypeAliasAsync("cpu")).Value.Select(x => x.Id).Order());
    }
}
