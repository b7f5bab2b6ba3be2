/*
 * Reads, creates, updates and deletes product types over the asset data context, each in a
 * synchronous and an asynchronous form that mirror each other step for step. Every call creates
 * its own context from the factory and disposes it at the end, so entities passed in arrive
 * untracked and are attached by Add, Update or Remove. Lookups and writes return a Response, and
 * write failures are caught, logged and turned into Error responses, while the Load methods return
 * plain lists and let exceptions propagate. After a delete, the id sequence is restarted just past
 * the highest remaining id.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Diagnostics;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

/// <summary>
/// ProductTypes Services
/// </summary>
public class ProductTypeDataServices : IProductTypeDataServices
{
    private ITransitwareAssetDataContextFactory _dataContextFactory;

    private readonly ILogger<ProductTypeDataServices> _logger;


    public ProductTypeDataServices(ITransitwareAssetDataContextFactory dataContextFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        _dataContextFactory = dataContextFactory;
        _logger = loggerFactory.CreateLogger<ProductTypeDataServices>();
    }


    /// <summary>
    /// Returns the list without a Response wrapper; an empty table yields an empty list.
    /// </summary>
    public IList<ProductTypeDto> LoadProductTypes()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        using var repo = _dataContextFactory.Create(nameof(LoadProductTypes));

        // AsSplitQuery loads Category and Properties with separate SQL statements instead of one
        // join, so a type with many Properties is not repeated once per property row.
        var productTypes = repo.ProductTypes
            .AsSplitQuery()
            .Include(x => x.Category)
            .Include(x => x.Properties)
            .OrderBy(x => x.Id)
            .ToList();

        stopwatch.Stop();

        return productTypes;
    }

    public async Task<IList<ProductTypeDto>> LoadProductTypesAsync()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory.Create(nameof(LoadProductTypesAsync));

        var productTypes = await repo.ProductTypes
            .AsSplitQuery()
            .Include(x => x.Category)
            .Include(x => x.Properties)
            .OrderBy(x => x.Id)
            .ToListAsync();

        stopwatch.Stop();

        return productTypes;
    }

    public Response<ProductTypeDto> GetProductTypeById(int id)
    {
        _logger.LogDebug("GetProductTypeById started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        using var repo = _dataContextFactory.Create(nameof(GetProductTypeById));
        // There is no Include here, so this lookup reads only the product type row; an unknown id
        // gives null and becomes an Error response that names the id.
        var productType = repo.ProductTypes.FirstOrDefault(x => x.Id == id);
        stopwatch.Stop();
        if (productType == null)
        {
            // Only the success path logs the timing; a missing id returns without a second debug
            // entry.
            return Response<ProductTypeDto>.Error($"Can't found productType with Id = [{id}]");
        }
        _logger.LogDebug("GetProductTypeById => Id = [{productTypeId}] elapsed in [{elapsed}] ms", id, stopwatch.ElapsedMilliseconds);
        return Response<ProductTypeDto>.Success(productType);
    }

    public async Task<Response<ProductTypeDto>> GetProductTypeByIdAsync(int id)
    {
        _logger.LogDebug("GetProductTypeByIdAsync started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory.Create(nameof(GetProductTypeByIdAsync));

        var productType = await repo.ProductTypes.FirstOrDefaultAsync(x => x.Id == id);

        stopwatch.Stop();
        if (productType == null)
        {
            return Response<ProductTypeDto>.Error($"Can't found productType with Id = [{id}]");
        }
        _logger.LogDebug("GetProductTypeByIdAsync => Id = [{productTypeId}] elapsed in [{elapsed}] ms", id, stopwatch.ElapsedMilliseconds);
        return Response<ProductTypeDto>.Success(productType);
    }

    public Response<ProductTypeDto> CreateProductType(ProductTypeDto productType)
    {
        _logger.LogDebug("CreateProductType started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        using var repo = _dataContextFactory.Create(nameof(CreateProductType));
        try
        {
            // SetKindUtc runs before the entity is added; create passes false and update passes
            // true.
            productType.SetKindUtc(false);
            // Add marks the entity as new, and SaveChanges writes any store-generated key back
            // into this same instance, which is what Success returns.
            repo.ProductTypes.Add(productType);
            repo.SaveChanges();
            stopwatch.Stop();
            _logger.LogDebug("CreateProductType elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
            return Response<ProductTypeDto>.Success(productType);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            // Any exception, including a database error from SaveChanges, is logged with its stack
            // trace, and its message is returned in the Error response instead of being rethrown.
            _logger.LogError(ex, "Error on CreateProductType with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<ProductTypeDto>.Error(ex.Message);
        }
    }

    public async Task<Response<ProductTypeDto>> CreateProductTypeAsync(ProductTypeDto productType)
    {
        _logger.LogDebug("CreateProductTypeAsync started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory.Create(nameof(CreateProductTypeAsync));

        try
        {
            productType.SetKindUtc(false);
            repo.ProductTypes.Add(productType);
            await repo.SaveChangesAsync();
            stopwatch.Stop();
            _logger.LogDebug("CreateProductTypeAsync elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
            return Response<ProductTypeDto>.Success(productType);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Error on CreateProductTypeAsync with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<ProductTypeDto>.Error(ex.Message);
        }
    }

    public Response<ProductTypeDto> UpdateProductType(ProductTypeDto productType)
    {
        _logger.LogDebug("UpdateProductType started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        using var repo = _dataContextFactory.Create(nameof(UpdateProductType));

        try
        {
            productType.SetKindUtc(true);
            // Update attaches the detached instance and marks it Modified, so every column is
            // written from the values the caller sent, not only the changed ones; related entities
            // reachable from it are attached as well.
            repo.ProductTypes.Update(productType);
            repo.SaveChanges();
            stopwatch.Stop();
            _logger.LogDebug("UpdateProductType elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
            return Response<ProductTypeDto>.Success(productType);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Error on UpdateProductType with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<ProductTypeDto>.Error(ex.Message);
        }
    }

    public async Task<Response<ProductTypeDto>> UpdateProductTypeAsync(ProductTypeDto productType)
    {
        _logger.LogDebug("UpdateProductTypeAsync started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        await using var repo = _dataContextFactory.Create(nameof(UpdateProductTypeAsync));

        try
        {
            productType.SetKindUtc(true);
            repo.ProductTypes.Update(productType);
            await repo.SaveChangesAsync();
            stopwatch.Stop();
            _logger.LogDebug("UpdateProductTypeAsync elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
            return Response<ProductTypeDto>.Success(productType);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Error on UpdateProductTypeAsync with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<ProductTypeDto>.Error(ex.Message);
        }
    }

    public Response<bool> DeleteProductType(ProductTypeDto productType)
    {
        _logger.LogDebug("DeleteProductType started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        using var repo = _dataContextFactory.Create(nameof(DeleteProductType));
        try
        {
            // Remove attaches the instance and marks it Deleted, so only its key has to match a
            // row; SaveChanges commits the delete before the sequence reset begins.
            repo.ProductTypes.Remove(productType);
            repo.SaveChanges();
            // The reset runs in its own transaction after the delete is saved, so if it throws,
            // the row is already gone yet the caller receives an Error.
            ResetIdSequence(repo);
            stopwatch.Stop();
            _logger.LogDebug("DeleteProductType => Id = [{id}] elapsed in [{elapsed}] ms", productType.Id, stopwatch.ElapsedMilliseconds);

            return Response<bool>.Success(true);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Error on DeleteProductType with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<bool>.Error(ex.Message);
        }
    }

    public async Task<Response<bool>> DeleteProductTypeAsync(ProductTypeDto productType)
    {
        _logger.LogDebug("DeleteProductTypeAsync started");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        await using var repo = _dataContextFactory.Create(nameof(DeleteProductTypeAsync));
        try
        {
            repo.ProductTypes.Remove(productType);
            await repo.SaveChangesAsync();
            await ResetIdSequenceAsync(repo);
            stopwatch.Stop();
            _logger.LogDebug("DeleteProductTypeAsync => Id = [{id}] elapsed in [{elapsed}] ms", productType.Id, stopwatch.ElapsedMilliseconds);

            return Response<bool>.Success(true);
        }
        catch (System.Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Error on DeleteProductTypeAsync with exception: [{exceptionMessage}] ms", ex.Message);
            return Response<bool>.Error(ex.Message);
        }
    }


    /// <summary>
    /// Fragmentation free id in combination with Faulty id management, implemented with EntityFramework.
    /// </summary>
    private static void ResetIdSequence(TransitwareAssetDataContext repo)
    {
        // The table stays locked until the reset commits: a create waits for it, and the highest
        // id is read only after every uncommitted create has ended.
        using var transaction = repo.Database.BeginTransaction();
        // In PostgreSQL, EXCLUSIVE mode still lets other sessions read the table but blocks their
        // inserts, updates and deletes until this transaction ends.
        repo.Database.ExecuteSqlRaw("LOCK TABLE asset.product_type IN EXCLUSIVE MODE");
        // Casting to int? lets Max return null on an empty table, which becomes 0; for example,
        // remaining ids 1, 2 and 5 give 5 and a restart at 6, while an empty table gives a restart
        // at 1.
        var lastProductTypeId = repo.ProductTypes.Select(x => (int?)x.Id).Max() ?? 0;

        // The raw command is built on the context's own DbConnection, the one holding the
        // transaction and the lock, and opening it here keeps it open while the command runs.
        repo.Database.OpenConnection();
        using (var command = repo.Database.GetDbConnection().CreateCommand())
        {
            // The sequence restarts after the highest remaining id.
            command.CommandText = $"ALTER SEQUENCE asset.product_type_id_seq RESTART WITH {lastProductTypeId + 1}";
            command.ExecuteNonQuery();

            // This matches the OpenConnection above; the transaction is committed only afterwards,
            // which releases the table lock.
            repo.Database.CloseConnection();
        }
        transaction.Commit();
    }

    private static async Task ResetIdSequenceAsync(TransitwareAssetDataContext repo)
    {
        await using var transaction = await repo.Database.BeginTransactionAsync();
        await repo.Database.ExecuteSqlRawAsync("LOCK TABLE asset.product_type IN EXCLUSIVE MODE");
        // Max is evaluated synchronously here, inside the same transaction and lock, as in the
        // synchronous version.
        var lastProductTypeId = repo.ProductTypes.Select(x => (int?)x.Id).Max() ?? 0;

        await repo.Database.OpenConnectionAsync();

        // await using disposes the command when the method ends, after the commit below, whereas
        // the synchronous version disposes it at the end of its block.
        await using var command = repo.Database.GetDbConnection().CreateCommand();

        // The sequence restarts after the highest remaining id.
        command.CommandText = $"ALTER SEQUENCE asset.product_type_id_seq RESTART WITH {lastProductTypeId + 1}";
        await command.ExecuteNonQueryAsync();

        await repo.Database.CloseConnectionAsync();
        // The commit ends the transaction and releases the EXCLUSIVE lock, so waiting inserts
        // continue with the restarted sequence value.
        await transaction.CommitAsync();
    }
}
