using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

public class AssetEnumTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task LoadsAllEnumsAndThoseOfOneCategoryInIdOrder()
    {
        db.Scalar("INSERT INTO asset.enum (id, category) VALUES (3, 'status'), (1, 'status'), (2, 'depo')");
        var services = new AssetEnumDataServices(db.AssetFactory, db.LoggerFactory);

        foreach (var all in new[] { services.LoadAssetEnums(), await services.LoadAssetEnumsAsync() })
        {
            Assert.True(all.IsSuccess, all.Message);
            Assert.Equal([(1, "status"), (2, "depo"), (3, "status")], all.Value.Select(x => (x.Id, x.Category)));
        }

        foreach (var status in new[] { services.LoadAssetEnumsByCategory("status"), await services.LoadAssetEnumsByCategoryAsync("status") })
        {
            Assert.True(status.IsSuccess, status.Message);
            Assert.Equal([1, 3], status.Value.Select(x => x.Id));
        }

        var unknown = services.LoadAssetEnumsByCategory("Status");
        Assert.True(unknown.IsSuccess, unknown.Message);
        Assert.Empty(unknown.Value);
    }
}
