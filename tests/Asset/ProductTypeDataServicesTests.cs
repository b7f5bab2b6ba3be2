/*
 * Integration tests run product type reads, lookups, creates, updates and deletes against a
 * PostgreSQL database that a class fixture seeds once. They also cover the id sequence, category
 * loading and the cached product type provider. All tests in the class share that database, so
 * tests that write add rows with their own aliases (poe, vcg, dem, sys) and check by id or alias
 * rather than by row count. Most tests call both the sync and async forms and expect the same
 * result from each.
 */
using Prireto.Common.Core.Enums;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Asset;

/// <summary>Categories 1 Video and 2 Network; product type cam (Video, two properties).</summary>
public class ProductTypeDatabase : DatabaseFixture
{
    public ProductTypeDatabase()
    {
        // The literal id 1 in the type and property inserts relies on the fresh tables giving 1 to
        // the first category and the first type.
        Scalar("""
            INSERT INTO asset.product_category (name) VALUES ('Video'), ('Network');
            INSERT INTO asset.product_type (alias, code, category_id) VALUES ('cam', 'C1', 1);
            INSERT INTO asset.product_type_property (product_type_id, label) VALUES (1, 'Serial'), (1, 'Firmware');
            """);
    }
}

public class ProductTypeDataServicesTests(ProductTypeDatabase db) : IClassFixture<ProductTypeDatabase>
{
    /// <summary>
    /// Each access builds a new service, so only the database carries state from one call to the
    /// next.
    /// </summary>
    private ProductTypeDataServices Services => new(db.AssetFactory, db.LoggerFactory);

    /// <summary>
    /// The code is the upper-cased alias ("poe" gives "POE"), and category 2 (Network) keeps new
    /// types out of cam's Video category.
    /// </summary>
    private static ProductTypeDto NewType(string alias) => new() { Alias = alias, Code = alias.ToUpperInvariant(), CategoryId = 2 };

    [Fact]
    public async Task LoadProductTypesWithCategoryAndPropertiesAndGetById()
    {
        foreach (var types in new[] { Services.LoadProductTypes(), await Services.LoadProductTypesAsync() })
        {
            // Comparing the ids with their sorted order requires the list to come back in
            // ascending id order.
            Assert.Equal(types.Select(x => x.Id).Order(), types.Select(x => x.Id));
            var cam = types.Single(x => x.Alias == "cam");
            Assert.Equal("Video", cam.Category.Name);
            // Property order is not part of the contract, so the labels are sorted before they are
            // compared.
            Assert.Equal(["Firmware", "Serial"], cam.Properties.Select(p => p.Label).Order());
        }

        Assert.Equal("cam", Services.GetProductTypeById(1).Value.Alias);
        Assert.Equal("C1", (await Services.GetProductTypeByIdAsync(1)).Value.Code);
        // A missing id gives an Error response rather than a successful empty value.
        Assert.Equal(ResponseLevel.Error, Services.GetProductTypeById(9999).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, (await Services.GetProductTypeByIdAsync(9999)).ResponseLevel);
    }

    [Fact]
    public async Task CreateAndUpdateProductTypesSyncAndAsync()
    {
        var created = Services.CreateProductType(NewType("poe")).Value;
        var createdAsync = (await Services.CreateProductTypeAsync(NewType("vcg"))).Value;
        Assert.NotEqual(created.Id, createdAsync.Id);
        // All create dates joined in id order form one fingerprint string; it is compared after
        // the updates to show that an update leaves create_date as it was.
        const string createDates = "SELECT string_agg(create_date::text, ',' ORDER BY id) FROM asset.product_type";
        var createdAt = db.Scalar(createDates);

        created.Description = "switch";
        Assert.True(Services.UpdateProductType(created).IsSuccess);
        createdAsync.Description = "gateway";
        Assert.True((await Services.UpdateProductTypeAsync(createdAsync)).IsSuccess);

        Assert.Equal(["poe switch", "vcg gateway"],
            new[] { created.Id, createdAsync.Id }.Select(id => Services.GetProductTypeById(id).Value).Select(x => $"{x.Alias} {x.Description}"));
        Assert.Equal(createdAt, db.Scalar(createDates));
    }

    [Fact]
    public async Task DeleteRestartsTheIdSequenceAfterTheHighestRemainingId()
    {
        // Three types share the alias "dem", so the alias does not have to be unique.
        var types = Enumerable.Range(0, 3).Select(_ => Services.CreateProductType(NewType("dem")).Value).ToList();

        // Deleting one in the middle: the next id follows the highest, not the row count.
        Assert.True(Services.DeleteProductType(types[1]).Value);
        var next = Services.CreateProductType(NewType("dem"));
        Assert.True(next.IsSuccess, next.Message);
        // With ids n, n+1 and n+2, deleting n+1 and creating again gives n+3, not a reused n+1.
        Assert.Equal(types[2].Id + 1, next.Value.Id);

        Assert.True((await Services.DeleteProductTypeAsync(next.Value)).Value);
        // Deleting the highest id restarts the sequence after the highest id left, so the next
        // create gets that same id again.
        Assert.Equal(next.Value.Id, Services.CreateProductType(NewType("dem")).Value.Id);
        Assert.Equal(ResponseLevel.Error, Services.GetProductTypeById(types[1].Id).ResponseLevel);

        // A create still uncommitted while a delete resets the sequence: its id is not handed out again.
        Assert.True((await db.WhileUncommittedAsync("INSERT INTO asset.product_type (alias, category_id) VALUES ('dem', 2)",
            () => Services.DeleteProductTypeAsync(next.Value))).Value);
        // Both creates must succeed, so the reset did not rewind the sequence onto the id held by
        // the insert that was still uncommitted.
        Assert.All(Enumerable.Range(0, 2), _ => Assert.True(Services.CreateProductType(NewType("dem")).IsSuccess));
    }

    [Fact]
    public async Task LoadProductCategoriesInIdOrder()
    {
        var services = new ProductCategoryDataServices(db.AssetFactory, db.LoggerFactory);

        // Categories come back in id order, Video before Network, not in alphabetical order.
        Assert.Equal(["Video", "Network"], services.LoadProductCategories().Value.Select(c => c.Name));
        Assert.Equal(["Video", "Network"], (await services.LoadProductCategoriesAsync()).Value.Select(c => c.Name));
    }

    [Fact]
    public async Task CachedProductTypeProviderServesOneCacheToSyncAndAsyncCallers()
    {
        // The provider wraps a service, and its first read fills the cache with types that include
        // their categories.
        var provider = new CachedProductTypeProvider(Services, db.LoggerFactory);
        var first = provider.GetProductTypes();
        Assert.Equal("Video", first.Single(x => x.Alias == "cam").Category.Name);

        var added = Services.CreateProductType(NewType("sys")).Value;

        // The type created after the first read is not seen: sync and async calls return the same
        // cached list instance.
        Assert.Same(first, provider.GetProductTypes());
        Assert.Same(first, await provider.GetProductTypesAsync());
        // Only a new provider, with an empty cache, sees the added type.
        Assert.Contains(added.Id, (await new CachedProductTypeProvider(Services, db.LoggerFactory).GetProductTypesAsync()).Select(x => x.Id));
    }
}
