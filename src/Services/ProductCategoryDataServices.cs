/*
 * Reads all product categories ordered by Id, in a synchronous and an asynchronous form that
 * mirror each other step for step. Each call obtains its own data context from the factory, named
 * after the calling method, and disposes it when the method returns. Each call logs at debug level
 * when it starts and again with the row count and elapsed time. The list is always wrapped in a
 * Success response, and nothing is caught, so query exceptions reach the caller.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

/// <summary>
/// ProductCategories Services
/// </summary>
public class ProductCategoryDataServices : IProductCategoryDataServices
{
    private ITransitwareAssetDataContextFactory _dataContextFactory;

    private readonly ILogger<ProductCategoryDataServices> _logger;

    /// <summary>
    /// Only the logger is built here; each query later takes a fresh context from the factory, so
    /// an instance holds no open connection between calls.
    /// </summary>
    public ProductCategoryDataServices(ITransitwareAssetDataContextFactory dataContextFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        _dataContextFactory = dataContextFactory;
        _logger = loggerFactory.CreateLogger<ProductCategoryDataServices>();
    }

    public Response<IList<ProductCategoryDto>> LoadProductCategories()
    {
        _logger.LogDebug("LoadProductCategories started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        using var repo = _dataContextFactory.Create(nameof(LoadProductCategories));

        // Sorting by Id gives callers a stable order; an empty table yields an empty list, which
        // is still returned as Success.
        var productCategories = repo.ProductCategories.OrderBy(x => x.Id).ToList();

        stopwatch.Stop();

        _logger.LogDebug("LoadProductCategories with total: [{count}] elapsed in [{elapsed}] ms", productCategories.Count, stopwatch.ElapsedMilliseconds);

        return Response<IList<ProductCategoryDto>>.Success(productCategories);
    }

    public async Task<Response<IList<ProductCategoryDto>>> LoadProductCategoriesAsync()
    {
        _logger.LogDebug("LoadProductCategoriesAsync started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory.Create(nameof(LoadProductCategoriesAsync));

        var productCategories = await repo.ProductCategories.OrderBy(x => x.Id).ToListAsync();

        stopwatch.Stop();

        _logger.LogDebug("LoadProductCategoriesAsync with total: [{count}] elapsed in [{elapsed}] ms", productCategories.Count, stopwatch.ElapsedMilliseconds);

        return Response<IList<ProductCategoryDto>>.Success(productCategories);
    }
}
