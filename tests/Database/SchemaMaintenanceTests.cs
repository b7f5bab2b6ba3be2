using Microsoft.EntityFrameworkCore;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Database;

public class CreateAllStructuresTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public void EveryTableAndColumnOfTheEightModelsExists()
    {
        DbContext[] contexts =
        [
            db.DataFactory.Create(), db.AssetFactory.Create(), db.PublicFactory.Create(), db.PortalFactory.Create(),
            db.ConfigFactory.Create(), db.AnalyticFactory.Create(), db.CctvFactory.Create(), db.DeviceConfigFactory.Create()
        ];
        var missing = new List<string>();
        foreach (var context in contexts)
        {
            using (context)
            {
                foreach (var entity in context.Model.GetEntityTypes())
                {
                    var schema = entity.GetSchema() ?? "public";
                    var table = entity.GetTableName();
                    var storeObject = Microsoft.EntityFrameworkCore.Metadata.StoreObjectIdentifier.Table(table, entity.GetSchema());
                    foreach (var property in entity.GetProperties())
                    {
                        var column = property.GetColumnName(storeObject);
                        var found = db.Scalar($"SELECT count(*) FROM information_schema.columns WHERE table_schema = '{schema}' AND table_name = '{table}' AND column_name = '{column}'");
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
