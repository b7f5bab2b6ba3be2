/*
 * Integration tests cover system configuration loading, the per-category table view, filtering by
 * vehicle and the memoizing quantity provider, all against one seeded database. The seed uses
 * explicit ids so that sums and orderings can be checked by hand. The provider test adds a row
 * behind the cache and removes it in a finally block, so the other tests in the class keep seeing
 * the original seed.
 */
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

/// <summary>Two configurations (10 with three rows, 20 with one), their asset types and vehicles.</summary>
public class SystemConfigurationDatabase : DatabaseFixture
{
    public SystemConfigurationDatabase()
    {
        // Config 10 has rows 2, 3 and 4 (types CAM, DEM, CAM) and config 20 has row 1. Category
        // Empty has no types, and Unknown holds XXX, which no configuration uses.
        Scalar("""
            INSERT INTO asset.product_category (id, name) VALUES (1, 'Camera'), (2, 'Unknown'), (3, 'Empty');
            INSERT INTO asset.product_type (id, alias, code, category_id) VALUES (1, 'CAM', 'C1', 1), (2, 'DEM', 'D1', 1), (3, 'XXX', 'X1', 2);
            INSERT INTO asset.system_configuration (id, config_id, product_type_id, quantity) VALUES (1, 20, 1, 5), (2, 10, 1, 2), (3, 10, 2, 3), (4, 10, 1, 4);
            INSERT INTO asset.asset_type (id, config_id, built_year, overall_quantity) VALUES (1, 10, 2020, 3), (2, 10, 2021, 4), (3, 20, 2022, 1);
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('V1', 1), ('V3', 3);
            """);
    }
}

public class SystemConfigurationTests(SystemConfigurationDatabase db) : IClassFixture<SystemConfigurationDatabase>
{
    private SystemConfigurationDataServices Services => new(db.AssetFactory, db.LoggerFactory);

    [Fact]
    public async Task LoadsConfigurationsWithTheirProductTypesAndOffersThemAsDropdownOptions()
    {
        foreach (var response in new[] { Services.LoadSystemConfigurations(), await Services.LoadSystemConfigurationsAsync() })
        {
            Assert.True(response.IsSuccess, response.Message);
            var rows = response.Value.OrderBy(x => x.Id).ToList();
            // In id order the rows are 1 CAM 5, 2 CAM 2, 3 DEM 3 and 4 CAM 4, and each row carries
            // its loaded product type.
            Assert.Equal(["CAM", "CAM", "DEM", "CAM"], rows.Select(x => x.ProductType.Alias));
            Assert.Equal([5, 2, 3, 4], rows.Select(x => x.Quantity));

            var option = rows[0].ToDropdownResponse();
            // Row 1 belongs to config 20, so its option has the label "20", the value 20 and the
            // category "config_id".
            Assert.Equal(("20", 20, "config_id"), (option.Label, (int)option.Value, option.Category));
        }
    }

    [Fact]
    public async Task TableHasACategoryColumnPerCategoryWithTypesButUnknownAndARowPerConfigId()
    {
        foreach (var response in new[] { Services.LoadSystemConfigurationsTable(), await Services.LoadSystemConfigurationsTableAsync() })
        {
            Assert.True(response.IsSuccess, response.Message);
            // Only Camera becomes a column: Empty has no types, and Unknown is left out even
            // though it holds XXX.
            var column = Assert.Single(response.Value.Columns);
            Assert.Equal("Camera", column.Name);
            // The sub-columns are the category's types, each given as alias and code.
            Assert.Equal([("CAM", "C1"), ("DEM", "D1")], column.SubColumns.OrderBy(x => x.Id).Select(x => (x.Module, x.ModuleType)));

            Assert.Equal([10, 20], response.Value.Data.Select(x => x.Id));
            // TotalAsset adds up the overall quantities of a config's asset types: 3 + 4 = 7 for
            // config 10 and 1 for config 20.
            Assert.Equal([7, 1], response.Value.Data.Select(x => x.TotalAsset));
            // Products adds up quantities per product type: for config 10, type 1 gives 2 + 4 = 6
            // and type 2 gives 3.
            Assert.Equal(new Dictionary<int, int> { [1] = 6, [2] = 3 }, response.Value.Data[0].Products);
            Assert.Equal(new Dictionary<int, int> { [1] = 5 }, response.Value.Data[1].Products);
        }
    }

    [Fact]
    public async Task FilterByVehicleKeepsTheConfigurationsOfTheVehiclesAssetType()
    {
        foreach (var response in new[] { Services.FilterSystemConfigurationsByVehicleId("V1"), await Services.FilterSystemConfigurationsByVehicleIdAsync("V1") })
        {
            Assert.True(response.IsSuccess, response.Message);
            // V1 has asset type 1, which uses config 10, so the rows kept are 2, 3 and 4.
            Assert.Equal([2, 3, 4], response.Value.Select(x => x.Id).Order());
            Assert.All(response.Value, x => Assert.NotNull(x.ProductType));
        }

        var unknown = Services.FilterSystemConfigurationsByVehicleId("nope");
        Assert.True(unknown.IsSuccess, unknown.Message);
        // An unknown vehicle gives a successful empty list, not an error.
        Assert.Empty(unknown.Value);
    }

    [Fact]
    public void ProviderSumsQuantitiesOfAConfigAndProductTypeUntilRefreshed()
    {
        var provider = new SystemConfigurationProvider(db.AssetFactory);
        // Config 10 with type 1 sums rows 2 and 4 (2 + 4 = 6). A null type or a config with no
        // rows gives 0.
        Assert.Equal(6, provider.GetTotalProducts(10, 1));
        Assert.Equal(0, provider.GetTotalProducts(10, null));
        Assert.Equal(0, provider.GetTotalProducts(30, 1));
        // Callers on many threads share the memo.
        Assert.True(Parallel.For(0, 100_000, i => Assert.Equal(i % 2 == 0 ? 6 : 0, provider.GetTotalProducts(i % 2 == 0 ? 10 : 1000 + i, 1))).IsCompleted);

        db.Scalar("INSERT INTO asset.system_configuration (id, config_id, product_type_id, quantity) VALUES (100, 30, 1, 9)");
        try
        {
            // The new row is not counted yet, because the earlier zero result for config 30 is
            // still memoized.
            Assert.Equal(0, provider.GetTotalProducts(30, 1));
            // Refresh drops the memo, so the next read goes to the database and finds 9.
            provider.Refresh();
            Assert.Equal(9, provider.GetTotalProducts(30, 1));
        }
        finally
        {
            // Removing the row here keeps later tests in the class on the original seed.
            db.Scalar("DELETE FROM asset.system_configuration WHERE id = 100");
        }
    }
}
