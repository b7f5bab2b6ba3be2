using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

public class DemIpAddressProviderTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task MapsVehicleAndModuleWithoutMonPrefixToTheMcuIpOfDemProducts()
    {
        db.Scalar("""
            INSERT INTO asset.product_category (id, name) VALUES (1, 'Display');
            INSERT INTO asset.product_type (id, alias, category_id) VALUES (1, 'DEM', 1), (2, 'CAM', 1);
            INSERT INTO asset.product_type_property (id, product_type_id, group_name, label)
                VALUES (1, 1, 'MCU', 'IP'), (2, 1, 'MCU', 'MAC'), (3, 1, 'LCD', 'IP'), (4, 2, 'MCU', 'IP');
            INSERT INTO asset.asset_type (id, config_id, built_year, overall_quantity) VALUES (1, 1, 2020, 1);
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('4711', 1), ('4712', 1);
            INSERT INTO asset.product (vehicle_id, product_type_id, module)
                VALUES ('4711', 1, 'mon-1'), ('4711', 1, '2'), ('4712', 1, 'mon-1'), ('4711', 2, 'mon-3');
            INSERT INTO asset.dem_property (vehicle_id, product_type_id, module, product_type_property_id, value) VALUES
                ('4711', 1, 'mon-1', 1, '10.0.0.1'), ('4711', 1, 'mon-1', 2, 'aa:bb'), ('4711', 1, 'mon-1', 3, '10.9.9.9'),
                ('4711', 1, '2', 1, '10.0.0.2'), ('4712', 1, 'mon-1', 1, NULL), ('4711', 2, 'mon-3', 4, '10.0.0.3');
            """);

        var provider = new CachedDemIpAddressProvider(db.AssetFactory, db.LoggerFactory);
        var addresses = await provider.GetIpAddressesAsync();

        Assert.Equal(new Dictionary<string, string> { ["4711-1"] = "10.0.0.1", ["4711-2"] = "10.0.0.2", ["4712-1"] = "" }, addresses);
    }
}
