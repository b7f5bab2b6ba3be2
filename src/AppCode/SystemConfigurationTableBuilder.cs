/*
 * Turns flat system-configuration rows into a table. Columns come from product categories, each
 * with its product types as sub-columns. Rows come from configuration entries grouped by
 * configuration id. Build fills the columns first, then the rows, using a dictionary created fresh
 * in each call, so two calls give two independent tables from the same input lists.
 */
using System.Collections.Generic;
using System.Linq;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.Domain.Asset;


namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    public class SystemConfigurationTableBuilder
    {
        private IList<SystemConfigurationDto> _configDtos;
        private IList<ProductCategoryDto> _categoryDtos;
        private IList<AssetTypeDto> _assetTypeDtos;
        public SystemConfigurationTableBuilder(IList<SystemConfigurationDto> configDtos, IList<ProductCategoryDto> categoryDtos, IList<AssetTypeDto> assetTypeDtos)
        {
            _configDtos = configDtos;
            _categoryDtos = categoryDtos;
            _assetTypeDtos = assetTypeDtos;
        }
        public SystemConfigurationTable Build()
        {
            var result = new SystemConfigurationTable();
            var dataDict = new Dictionary<int, SystemConfigurationData>();
            BuildColumns(result);
            BuildRowData(result, dataDict);
            return result;
        }
        private void BuildColumns(SystemConfigurationTable result)
        {
            foreach (var item in _categoryDtos)
            {
                var column = new SystemConfigurationColumn
                {
                    Name = item.Name,
                    SubColumns = item.Types.Select(item => item.ToProductType()).ToList()
                };
                // Categories with no product types are left out, so there can be fewer columns
                // than categories.
                if (column.SubColumns.Count > 0)
                {
                    result.Columns.Add(column);
                }

            }
        }
        private void BuildRowData(SystemConfigurationTable result, Dictionary<int, SystemConfigurationData> dataDict)
        {
            foreach (var dto in _configDtos)
            {

                if (!dataDict.TryGetValue(dto.ConfigId, out var data))
                {
                    // Total assets are summed only the first time a configuration id is seen; an
                    // id with no matching asset types gets 0.
                    var totalAssets = _assetTypeDtos
                        .Where(x => x.ConfigId == dto.ConfigId)
                        .Select(x=>x.OverallQuantity).Sum();

                    data = new SystemConfigurationData
                    {
                        Id = dto.ConfigId,
                        TotalAsset = totalAssets,
                    };
                    dataDict.Add(dto.ConfigId, data);

                }
                // A product not yet recorded leaves value at 0, so quantities add up: two entries
                // for config 3, product 7, with quantities 2 and 5 give Products[7] = 7.
                data.Products.TryGetValue(dto.ProductType.Id, out int value);
                data.Products[dto.ProductType.Id] = value + dto.Quantity;
            }
            // Rows come out ordered by configuration id ascending, whatever order the entries
            // arrived in.
            result.Data = [.. dataDict.Values.OrderBy(x => x.Id)];

        }

    }
}
