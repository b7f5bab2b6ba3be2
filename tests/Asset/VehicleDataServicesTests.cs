/*
 * Integration tests run the vehicle service against a seeded database through its two providers:
 * asset types, resolved with an operator default, and vehicles. They cover create, update, get and
 * delete through the cache, single and batch saves, saving and loading details, database-side
 * filtering and paging, keyword filtering and asset type resolution. Each test builds new services
 * so its caches start empty. Tests that write use vehicle ids 320–389 and the depot East, so the
 * seeded North and South vehicles keep the counts that the filter tests expect. A separate class
 * with an unseeded fixture checks the empty table.
 */
using Prireto.Common.Core;
using Prireto.Common.Core.Enums;
using Prireto.Common.DataAccess.Base;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Settings;
using Prireto.Transitware.Services.API.Interfaces;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

/// <summary>
/// Seven product types (cam..vcg, one property each), asset types 1 (Bus, range 100-199), 2 (Tram,
/// fleet T1,T2) and 3 (the operator's default), and six vehicles in depots North and South.
/// Tests that write use other vehicle ids and depots.
/// </summary>
public class VehicleDatabase : DatabaseFixture
{
    public VehicleDatabase()
    {
        // WITH ORDINALITY gives product types ids 1–7 in the alias order cam, cpu, dem, dpm, poe,
        // sys, vcg. Each type gets one property labelled with its alias plus " serial".
        Scalar("""
            INSERT INTO asset.product_category (name) VALUES ('Onboard');
            INSERT INTO asset.product_type (product_no, alias, code, category_id)
                SELECT 'P-' || a, a, upper(a), 1 FROM unnest(ARRAY['cam','cpu','dem','dpm','poe','sys','vcg']) WITH ORDINALITY t(a, n) ORDER BY n;
            INSERT INTO asset.product_type_property (product_type_id, group_name, label)
                SELECT id, 'General', alias || ' serial' FROM asset.product_type ORDER BY id;
            INSERT INTO asset.asset_type (class, type, config_id, built_year, brand, fleet_ids, overall_quantity, min_vehicle_no, max_vehicle_no) VALUES
                ('Bus', 'City bus', 10, 2016, 'Volvo', NULL, 100, 100, 199),
                ('Tram', 'Low floor', 20, 2024, 'Siemens', 'T1,T2', 2, NULL, NULL),
                ('Bus', 'Default', 10, 2016, 'Other', NULL, 0, NULL, NULL);
            INSERT INTO asset.vehicle (id, asset_type_id, depo) VALUES
                ('101', 1, 'North'), ('102', 1, 'North'), ('103', 1, 'South'), ('104', 1, 'North'), ('T1', 2, 'North'), ('T2', 2, 'South');
            """);
    }
}

/// <summary>The operator settings a host hands in.</summary>
public sealed class DefaultAssetTypeSettings(int? defaultAssetTypeId) : IOperatorInfoSettingsProvider
{
    /// <summary>
    /// Each call returns new settings that carry only the default asset type id given to the
    /// constructor.
    /// </summary>
    public OperatorInfoSettings Get() => new() { DefaultAssetTypeId = defaultAssetTypeId };
}

public class VehicleDataServicesTests(VehicleDatabase db) : IClassFixture<VehicleDatabase>
{
    /// <summary>Joined as a host joins them, with fresh (empty) caches.</summary>
    private VehicleDataServices NewServices() => new(db.AssetFactory,
        new AssetTypeProvider(db.AssetFactory, new DefaultAssetTypeSettings(3)), new VehicleProvider(db.AssetFactory), db.LoggerFactory);

    /// <summary>
    /// Returns the raw column value, or null when no vehicle with that id exists.
    /// </summary>
    private object Column(string column, string vehicleId) => db.Scalar($"SELECT {column} FROM asset.vehicle WHERE id = '{vehicleId}'");

    [Fact]
    public async Task CreateVehicleStoresItAndTheCachedFormCarriesItsAssetType()
    {
        var services = NewServices();
        Assert.True((await services.LoadVehiclesAsync()).IsSuccess); // the cache is loaded before the create

        var created = await services.CreateVehicleAsync(new VehicleDto { Id = "340", AssetTypeId = 3, Depo = "East" });

        Assert.True(created.IsSuccess, created.Message);
        Assert.Equal(("340", 3, "East"), (created.Value.Id, created.Value.AssetTypeId, created.Value.Depo));
        Assert.Equal("East", Column("depo", "340"));
        // The keyword "default" matches asset type 3's type, so finding 340 by it shows that the
        // cached entry carries its asset type.
        Assert.Contains("340", (await services.FilterVehiclesAsync("default")).Value.Select(v => v.Id));
    }

    [Fact]
    public async Task UpdateVehicleWritesTheAssetTypeOnlyWhenItNeedsUpdatingAndIgnoresUnknownIds()
    {
        db.Scalar("INSERT INTO asset.vehicle (id, asset_type_id, depo) VALUES ('350', 3, 'East')");
        var services = NewServices();

        var updated = await services.UpdateVehicleAsync(new VehicleDto { Id = "350", AssetTypeId = 1, Depo = "East" });
        Assert.True(updated.IsSuccess, updated.Message);
        Assert.Equal(1, updated.Value.AssetTypeId);
        // The new asset type is written to the database as well as returned.
        Assert.Equal(1, Column("asset_type_id", "350"));

        // Same values as cached: nothing is written, so a change made behind the cache stays.
        db.Scalar("UPDATE asset.vehicle SET asset_type_id = 3 WHERE id = '350'");
        Assert.Equal(1, (await services.UpdateVehicleAsync(new VehicleDto { Id = "350", AssetTypeId = 1, Depo = "East" })).Value.AssetTypeId);
        // The database still holds 3, so the second update, which matched the cached values, wrote
        // nothing.
        Assert.Equal(3, Column("asset_type_id", "350"));

        var unknown = await services.UpdateVehicleAsync(new VehicleDto { Id = "359", AssetTypeId = 1 });
        Assert.True(unknown.IsSuccess);
        // An unknown id is a success with an empty DTO, and no row is inserted for it.
        Assert.Null(unknown.Value.Id);
        Assert.Null(Column("id", "359"));
    }

    [Fact]
    public async Task GetAndDeleteVehicleThroughTheCache()
    {
        db.Scalar("INSERT INTO asset.vehicle (id, asset_type_id, depo) VALUES ('360', 3, 'East')");
        var services = NewServices();

        var found = await services.GetVehicleByIdAsync("360");
        Assert.True(found.IsSuccess);
        // The lookup fills in the asset type, here type "Default" from asset type 3.
        Assert.Equal(("East", "Default"), (found.Value.Depo, found.Value.AssetType.Type));

        Assert.True((await services.DeleteVehicleAsync("360")).Value);
        Assert.Null(Column("id", "360"));
        // After the delete, a lookup gives a Warning, not an Error.
        Assert.Equal(ResponseLevel.Warning, (await services.GetVehicleByIdAsync("360")).ResponseLevel);

        var again = await services.DeleteVehicleAsync("360");
        Assert.True(again.IsSuccess);
        // A second delete succeeds but returns false, because there was nothing to remove.
        Assert.False(again.Value);
    }

    [Fact]
    public async Task SaveVehicleInsertsANewOneAndUpdatesAKnownOne()
    {
        var services = NewServices();

        Assert.True((await services.SaveVehicleAsync(new VehicleDto { Id = "320", AssetTypeId = 3 })).IsSuccess);
        Assert.Equal(3, Column("asset_type_id", "320"));
        Assert.Equal("Default", (await services.GetVehicleByIdAsync("320")).Value.AssetType.Type);
        // create_date is kept so the next check can show that updating a known vehicle leaves it
        // unchanged.
        var created = Column("create_date", "320");

        var saved = await services.SaveVehicleAsync(new VehicleDto { Id = "320", AssetTypeId = 1, Depo = "East" }, includePropsFromOnboardingFile: true);
        Assert.True(saved.IsSuccess, saved.Message);
        // The second save updates asset type and depot in place and keeps the original
        // create_date.
        Assert.Equal((1, "East", created), ((int)Column("asset_type_id", "320"), (string)Column("depo", "320"), Column("create_date", "320")));
        Assert.Equal("East", (await services.GetVehicleByIdAsync("320")).Value.Depo);
    }

    [Fact]
    public async Task SaveVehiclesWritesTheWholeBatchInOneSaveOrNothing()
    {
        db.Scalar("INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('332', 3)");
        var services = NewServices();

        var failed = await services.SaveVehiclesAsync([new VehicleDto { Id = "330", AssetTypeId = 3 }, new VehicleDto { Id = "331", AssetTypeId = 999 }]);
        Assert.Equal(ResponseLevel.Error, failed.ResponseLevel);
        // Asset type 999 does not exist, so the whole batch fails and the valid vehicle 330 is not
        // stored either.
        Assert.Null(Column("id", "330"));

        var saved = await services.SaveVehiclesAsync([new VehicleDto { Id = "330", AssetTypeId = 3 }, new VehicleDto { Id = "332", AssetTypeId = 1 }]);
        Assert.True(saved.IsSuccess, saved.Message);
        // One batch can mix an insert (330) with an update of a known vehicle (332, from type 3 to
        // 1).
        Assert.Equal((3, 1), ((int)Column("asset_type_id", "330"), (int)Column("asset_type_id", "332")));
    }

    [Fact]
    public async Task SaveVehicleWithDetailsMergesProductsAndPropertiesOnlyWhenAsked()
    {
        // Vehicle 370 starts with one cam product in module M1 whose property value is "old".
        db.Scalar("""
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('370', 3);
            INSERT INTO asset.product (vehicle_id, product_type_id, module) VALUES ('370', 1, 'M1');
            INSERT INTO asset.cam_property (vehicle_id, product_type_id, module, product_type_property_id, value) VALUES ('370', 1, 'M1', 1, 'old');
            """);
        // Builds a new DTO each time, so the second save does not see anything the first call
        // changed.
        VehicleDto Incoming() => new()
        {
            Id = "370", AssetTypeId = 3, Products =
            [
                new ProductDto { VehicleId = "370", ProductTypeId = 1, Module = "M1", CamProperties = [new CamPropertyDto { VehicleId = "370", ProductTypeId = 1, Module = "M1", ProductTypePropertyId = 1, Value = "new" }] },
                new ProductDto { VehicleId = "370", ProductTypeId = 2, Module = "M2", CpuProperties = [new CpuPropertyDto { VehicleId = "370", ProductTypeId = 2, Module = "M2", ProductTypePropertyId = 2, Value = "cpu" }] }
            ]
        };
        var services = NewServices();

        Assert.True((await services.SaveVehicleWithDetailsAsync(Incoming())).IsSuccess);
        // With the default arguments the products are not merged: only the seeded product exists.
        Assert.Equal(1L, db.Scalar("SELECT count(*) FROM asset.product WHERE vehicle_id = '370'"));

        var saved = await services.SaveVehicleWithDetailsAsync(Incoming(), skipProducts: false, includeAllProducts: true);
        Assert.True(saved.IsSuccess, saved.Message);
        // With products included, the existing cam property gets the new value and a cpu product
        // with its property is added in module M2.
        Assert.Equal("new", db.Scalar("SELECT value FROM asset.cam_property WHERE vehicle_id = '370'"));
        Assert.Equal("cpu", db.Scalar("SELECT value FROM asset.cpu_property WHERE vehicle_id = '370' AND module = 'M2'"));
    }

    [Fact]
    public async Task GetVehicleWithDetailsLoadsAssetTypeProductsAndTheSevenPropertyLists()
    {
        // Vehicle 380 gets one product in module M1 for each of the seven types, and the procedure
        // then fills in their properties.
        db.Scalar("""
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('380', 3);
            INSERT INTO asset.product (vehicle_id, product_type_id, module) SELECT '380', id, 'M1' FROM asset.product_type;
            CALL asset.populate_product_properties();
            """);
        var services = NewServices();

        var vehicle = (await services.GetVehicleWithDetailsByIdAsync("380")).Value;

        Assert.Equal("Default", vehicle.AssetType.Type);
        Assert.Equal(7, vehicle.Products.Count);
        string[] aliases = ["cam", "cpu", "dem", "dpm", "poe", "sys", "vcg"];
        foreach (var product in vehicle.Products)
        {
            Assert.Equal("Onboard", product.ProductType.Category.Name);
            IEnumerable<ProductPropertyBaseDto>[] lists =
                [product.CamProperties, product.CpuProperties, product.DemProperties, product.DpmProperties, product.PoeProperties, product.SysProperties, product.VcgProperties];
            var labels = lists.Select(list => string.Join("|", list.Select(p => p.ProductTypeProperty.Label)));
            // The seven lists are in alias order. Only the list that matches the product's own
            // type holds its single label, and every other list joins to an empty string.
            Assert.Equal(aliases.Select(a => a == product.ProductType.Alias ? a + " serial" : ""), labels);
        }

        var unknown = await services.GetVehicleWithDetailsByIdAsync("389");
        Assert.True(unknown.IsSuccess);
        // An unknown id is a success with an empty DTO, not an error.
        Assert.Null(unknown.Value.Id);
    }

    [Fact]
    public async Task LoadVehiclesFiltersSortsAndPagesInTheDatabase()
    {
        var services = NewServices();
        // At least 6 rather than exactly 6, because other tests in the class add vehicles.
        Assert.True((await services.LoadVehiclesAsync()).Value.Count >= 6);

        var page = await services.LoadVehiclesAsync(new DynamicFilterParams
        {
            Filters = [new DynamicFilter { Field = "Depo", Operator = "eq", Value = "North" }, new DynamicFilter { Field = "AssetType.Class", Operator = "eq", Value = "Bus" }],
            Sorts = [new DynamicSort { Field = "Id", Descending = true }],
            Pagination = new DynamicPagination { PageNumber = 2, PageSize = 2 }
        });

        // North buses are 101, 102 and 104. Sorted descending they are 104, 102, 101, so page 2 of
        // size 2 holds only 101.
        Assert.Equal(["101"], page.Items.Select(v => v.Id));
        // TotalCount counts every filtered match (3), not only the rows on the page.
        Assert.Equal((3, 2, 2), (page.TotalCount, page.PageNumber, page.PageSize));
    }

    [Fact]
    public async Task FilterVehiclesByKeywordsByTypeAndByBoth()
    {
        var services = NewServices();
        static IEnumerable<string> Ids(Response<IList<VehicleDto>> r) => r.Value.Select(v => v.Id).Order();

        // Depo comes from the vehicle's pairs, Brand from its asset type's.
        Assert.Equal(["101", "102", "104"], Ids(await services.FilterVehiclesAsync(["depo:nor", "Brand:volvo"])));
        // Matching ignores case: "TRAM" finds the Tram class.
        Assert.Equal(["T1", "T2"], Ids(await services.FilterVehiclesAsync("TRAM")));
        // "city" matches the City bus type, and the South depot pair narrows the result to 103.
        Assert.Equal(["103"], Ids(await services.FilterVehiclesAsync("city", ["Depo:South"])));
        // When no vehicle matches both the keyword and the pair, the result is an Error rather
        // than an empty list.
        Assert.Equal(ResponseLevel.Error, (await services.FilterVehiclesAsync("tram", ["Brand:volvo"])).ResponseLevel);
    }

    [Fact]
    public void UpdateVehicleAssetTypeResolvesByRangeThenFleetListThenTheOperatorDefault()
    {
        var services = NewServices();

        // Select is lazy, so the UpdateVehicleAssetType calls run only when Assert.Equal
        // enumerates the result.
        var resolved = new[] { "150", "T2", "250", "A1" }.Select(id =>
        {
            var vehicle = new VehicleDto { Id = id };
            Assert.True(services.UpdateVehicleAssetType(vehicle).IsSuccess);
            return vehicle.AssetTypeId;
        });

        // 150 falls within 100–199 and gets 1, and T2 is in the fleet list and gets 2. 250 and A1
        // match neither, so both fall back to default 3.
        Assert.Equal([1, 2, 3, 3], resolved);
    }
}

public class VehicleDataServicesEmptyTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task LoadVehiclesWithNoneStoredGivesError()
    {
        // This fixture has no seed, and no default asset type is configured.
        var services = new VehicleDataServices(db.AssetFactory, new AssetTypeProvider(db.AssetFactory, new DefaultAssetTypeSettings(null)),
            new VehicleProvider(db.AssetFactory), db.LoggerFactory);

        // An empty vehicle table gives an Error response.
        Assert.Equal(ResponseLevel.Error, (await services.LoadVehiclesAsync()).ResponseLevel);
    }
}
