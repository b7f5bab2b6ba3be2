/*
 * Checks the schema management commands against PostgreSQL's catalogs. The tests cover full
 * creation of every mapped table and column, creation and removal of a single schema, removal of
 * all schemas, emptying every table, CSV export and import, and loading static asset CSVs.
 * SchemaStructureTests starts from an empty database, and the other classes start from the
 * fixture's full one. Results are read back through information_schema, pg_namespace or plain
 * counts.
 */
using Microsoft.EntityFrameworkCore;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Database;

public class CreateAllStructuresTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void EveryTableAndColumnOfTheEightModelsExists()
    {
        // One context from each of the eight factories, so every model is checked in the same
        // loop.
        DbContext[] contexts =
        [
            db.DataFactory.Create(), db.AssetFactory.Create(), db.PublicFactory.Create(), db.PortalFactory.Create(),
            db.ConfigFactory.Create(), db.AnalyticFactory.Create(), db.CctvFactory.Create(), db.DeviceConfigFactory.Create()
        ];
        // Missing columns are collected rather than asserted one at a time, so a failure lists
        // every absent column at once.
        var missing = new List<string>();
        foreach (var context in contexts)
        {
            using (context)
            {
                foreach (var entity in context.Model.GetEntityTypes())
                {
                    // An entity without a schema lives in PostgreSQL's default public schema,
                    // which is the name information_schema reports.
                    var schema = entity.GetSchema() ?? "public";
                    var table = entity.GetTableName();
                    // The store object takes the model's own schema, possibly null, because column
                    // names are resolved per mapped table.
                    var storeObject = Microsoft.EntityFrameworkCore.Metadata.StoreObjectIdentifier.Table(table, entity.GetSchema());
                    foreach (var property in entity.GetProperties())
                    {
                        var column = property.GetColumnName(storeObject);
                        var found = db.Scalar($"SELECT count(*) FROM information_schema.columns WHERE table_schema = '{schema}' AND table_name = '{table}' AND column_name = '{column}'");
                        // count(*) comes back as a PostgreSQL bigint, hence the cast to long.
                        if ((long)found == 0)
                        {
                            missing.Add($"{schema}.{table}.{column}");
                        }
                    }
                }
            }
        }

        Assert.Empty(missing);
    }
}

public class SchemaStructureTests(EmptyDatabaseFixture db) : IClassFixture<EmptyDatabaseFixture>
{
    private long Tables(string schema) =>
        (long)db.Scalar($"SELECT count(*) FROM information_schema.tables WHERE table_schema = '{schema}'");

    [Fact]
    public void CreateStructureCreatesOnlyThatSchema()
    {
        db.Management.CreateStructure("cctv");

        // Only cctv was requested, so it holds its three tables while asset has none.
        Assert.Equal(3, Tables("cctv"));
        Assert.Equal(0, Tables("asset"));
    }

    [Fact]
    public void RemoveStructureDropsOnlyThatSchema()
    {
        db.Management.CreateStructure("analytic");
        db.Management.CreateStructure("portal");

        // With two schemas present, removing analytic must delete the namespace itself, not just
        // its tables, and leave portal's tables in place.
        db.Management.RemoveStructure("analytic");

        Assert.Equal(0L, db.Scalar("SELECT count(*) FROM pg_namespace WHERE nspname = 'analytic'"));
        Assert.True(Tables("portal") > 0);
    }
}

public class RemoveAllStructuresTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void DropsTheSixSchemas()
    {
        // The checked list includes public, so the default schema is dropped as well.
        db.Management.RemoveAllStructures();

        Assert.Equal(0L, db.Scalar(
            "SELECT count(*) FROM pg_namespace WHERE nspname IN ('cctv', 'config', 'asset', 'portal', 'analytic', 'public')"));
    }
}

public class RemoveAllDataTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void EmptiesTheTablesOfEverySchema()
    {
        // One row goes into asset and one into public, so emptying has to reach more than one
        // schema.
        db.Scalar("INSERT INTO asset.product_category (name) VALUES ('Camera')");
        db.Scalar("INSERT INTO public.lexicon_map (old_chars, new_chars, is_active, last_updated) VALUES ('ä', 'ae', true, now())");

        db.Management.RemoveAllData();

        Assert.Equal(0L, db.Scalar("SELECT count(*) FROM asset.product_category"));
        Assert.Equal(0L, db.Scalar("SELECT count(*) FROM public.lexicon_map"));
    }
}

public class ExportImportTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void ConfigTablesGoToCsvFilesAndBack()
    {
        // A new temporary folder receives one CSV file per table.
        var dir = Directory.CreateTempSubdirectory().FullName;
        // 'SP,2' contains a comma, so the round trip must keep a value that holds the CSV
        // separator.
        db.Scalar("INSERT INTO config.software_product (product_no) VALUES ('SP-1'), ('SP,2')");

        db.Management.ExportAllData(dir);
        // The table is emptied between export and import, so the rows seen afterwards can only
        // come from the files.
        db.Scalar("TRUNCATE config.software_product");
        db.Management.ImportAllData(dir);

        Assert.True(File.Exists(Path.Combine(dir, "software_product.csv")));
        Assert.Equal("SP-1|SP,2", db.Scalar("SELECT string_agg(product_no, '|' ORDER BY id) FROM config.software_product"));
        // The id sequence moved past the imported ids; an empty table's identity still starts at 100.
        Assert.Equal(3L, db.Scalar("INSERT INTO config.software_product (product_no) VALUES ('SP-3') RETURNING id"));
        Assert.Equal(100L, db.Scalar("INSERT INTO config.device_cpu_health_status (device_info_request_result_id, time_stamp) VALUES (1, now()) RETURNING id"));
        Directory.Delete(dir, true);
    }
}

public class PopulateStaticAssetDataTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void LoadsEachCsvIntoItsTableThenFillsThePropertyTables()
    {
        // The seed rows form the chain from category through product type, its properties, system
        // configuration and asset type to vehicle 1001, which the product CSV refers to.
        db.Scalar("""
            INSERT INTO asset.product_category (id, name) VALUES (1, 'Camera');
            INSERT INTO asset.product_type (id, alias, category_id) VALUES (1, 'CAM', 1), (2, 'dem', 1);
            INSERT INTO asset.product_type_property (id, product_type_id, label) VALUES (1, 1, 'Ip'), (2, 1, 'Mac'), (3, 2, 'Ip');
            INSERT INTO asset.system_configuration (config_id, product_type_id, quantity) VALUES (1, 1, 1);
            INSERT INTO asset.asset_type (id, config_id, built_year, overall_quantity) VALUES (1, 1, 2020, 1);
            INSERT INTO asset.vehicle (id, asset_type_id) VALUES ('1001', 1);
            """);
        // The server reads the files, so their folder must be open to its user.
        var dir = Directory.CreateTempSubdirectory();
        var staticDir = dir.CreateSubdirectory("static");
        // Each CSV is named after its target table and starts with a header row of column names.
        File.WriteAllText(Path.Combine(staticDir.FullName, "product.csv"), "vehicle_id,product_type_id,module\n1001,1,front\n1001,1,rear\n");
        File.WriteAllText(Path.Combine(staticDir.FullName, "enum.csv"), "category\nDepo\n");
        // The Unix mode gives the owner read, write and execute and gives group and others read
        // and execute, on both folders.
        dir.UnixFileMode = staticDir.UnixFileMode = (UnixFileMode)0b111_101_101;

        // Only the parent folder is passed; the files are read from its static subfolder.
        db.Management.PopulateStaticAssetData(dir.FullName);

        Assert.Equal(2L, db.Scalar("SELECT count(*) FROM asset.product"));
        // enum.csv has a single category column, and its one data row lands in asset.enum.
        Assert.Equal("Depo", db.Scalar("SELECT category FROM asset.enum"));
        // Two CAM products with two CAM properties each; the DEM product type has no product.
        Assert.Equal(4L, db.Scalar("SELECT count(*) FROM asset.cam_property"));
        // Property tables take the product type alias in lower case, so CAM fills cam_property and
        // dem maps to dem_property.
        Assert.Equal(0L, db.Scalar("SELECT count(*) FROM asset.dem_property"));
        dir.Delete(true);
    }
}
