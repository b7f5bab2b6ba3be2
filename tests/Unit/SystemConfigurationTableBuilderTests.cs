/*
 * Unit test for SystemConfigurationTableBuilder.Build, which turns configurations, categories and
 * asset types into columns and one data row per configuration id.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Unit;

public class SystemConfigurationTableBuilderTests
{
    [Fact]
    public void OneColumnPerCategoryWithTypesAndRowsMergedPerConfigOrderedById()
    {
        var camera = new ProductTypeDto { Id = 1, Alias = "cam" };
        var cpu = new ProductTypeDto { Id = 2, Alias = "cpu" };
        var categories = new List<ProductCategoryDto>
        {
            new() { Id = 1, Name = "Video", Types = [camera, cpu] },
            new() { Id = 2, Name = "Empty", Types = [] },
        };
        // Config 20 is listed first, yet the rows must come out in id order, 10 then 20; config 10
        // has two camera entries, 2 and 5, which are summed to the 7 asserted for product 1.
        var configs = new List<SystemConfigurationDto>
        {
            new() { ConfigId = 20, ProductType = camera, Quantity = 1 },
            new() { ConfigId = 10, ProductType = camera, Quantity = 2 },
            new() { ConfigId = 10, ProductType = camera, Quantity = 5 },
            new() { ConfigId = 10, ProductType = cpu, Quantity = 1 },
        };
        // TotalAsset is the sum of OverallQuantity per config: 3 + 4 = 7 for config 10 and 9 for
        // config 20.
        var assetTypes = new List<AssetTypeDto>
        {
            new() { ConfigId = 10, OverallQuantity = 3 },
            new() { ConfigId = 10, OverallQuantity = 4 },
            new() { ConfigId = 20, OverallQuantity = 9 },
        };

        var table = new SystemConfigurationTableBuilder(configs, categories, assetTypes).Build();

        // The category with no types gets no column, so only "Video" is left.
        var column = Assert.Single(table.Columns);
        Assert.Equal("Video", column.Name);
        Assert.Equal([1, 2], column.SubColumns.Select(x => x.Id));
        Assert.Equal([10, 20], table.Data.Select(x => x.Id));
        Assert.Equal(7, table.Data[0].TotalAsset);
        Assert.Equal(7, table.Data[0].Products[1]);
        Assert.Equal(1, table.Data[0].Products[2]);
        Assert.Equal(9, table.Data[1].TotalAsset);
    }
}
