/*
 * Reads and writes asset type rows in PostgreSQL through EF Core, taking a fresh data context from
 * the injected factory for each call and disposing it when the call ends. Each public operation
 * comes in a synchronous and an asynchronous form with matching logic, and each wraps its result
 * in a Response. Create, update and delete catch exceptions and turn them into Error responses,
 * while the load and get methods let exceptions reach the caller. After a row is deleted, the id
 * sequence is reset so the next insert continues from the highest remaining id. The class holds no
 * state between calls apart from the factory and the logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>
    /// Stateless apart from its two fields, so concurrent calls do not share an EF Core context:
    /// every method builds and disposes its own.
    /// </summary>
    public class AssetTypeDataServices : IAssetTypeDataServices
    {
        #region Variables

        /// <summary>
        /// Called once per public method, with that method's name passed to Create as a label for
        /// the context.
        /// </summary>
        private ITransitwareAssetDataContextFactory _dataContextFactory;
        /// <summary>
        /// Built from the logger factory in the constructor, so log entries carry this class as
        /// their category.
        /// </summary>
        private readonly ILogger<AssetTypeDataServices> _logger;

        #endregion

        #region Constructors

        public AssetTypeDataServices(ITransitwareAssetDataContextFactory dataContextFactory,
            ILoggerFactory loggerFactory)
        {
            _dataContextFactory = dataContextFactory;
            _logger = loggerFactory.CreateLogger<AssetTypeDataServices>();
        }

        #endregion

        #region LoadAssetTypes

        /// <summary>
        /// Returns every asset type with its Vehicles loaded, ordered by Id, and always as Success.
        /// An empty table gives an empty list, not an error.
        /// </summary>
        public Response<IList<AssetTypeDto>> LoadAssetTypes()
        {
            _logger.LogDebug("LoadAssetTypes started");

            // The stopwatch covers context creation and the query, and its elapsed time is written
            // to the debug log below.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(LoadAssetTypes));
            // Include loads each asset type's Vehicles in the same query, so callers can read them
            // after the context is disposed.
            var assetTypes = repo.AssetTypes
                .Include(x => x.Vehicles)
                .OrderBy(x => x.Id)
                .ToList();
            stopwatch.Stop();
            _logger.LogDebug(
                "LoadAssetTypes with total: [{count}] elapsed in [{elapsed}] ms",
                assetTypes.Count,
                stopwatch.ElapsedMilliseconds);
            return Response<IList<AssetTypeDto>>.Success(assetTypes);
        }

        /// <summary>
        /// Filters inside the SQL query on the related Config row: only asset types whose product
        /// type alias matches exactly and whose Config.Quantity is above 0 are returned. Unlike the
        /// other load methods, it loads Config and ProductType but not Vehicles, and it does not
        /// sort the result.
        /// </summary>
        public async Task<Response<IList<AssetTypeDto>>> LoadAssetTypesByProductTypeAliasAsync(string productTypeAlias)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(LoadAssetTypesByProductTypeAliasAsync));
            // AsNoTracking returns objects the context does not track, which suits a result read
            // once and returned after the context is disposed.
            var assetTypes = repo.AssetTypes
                .AsNoTracking()
                .Include(at => at.Config)
                .ThenInclude(scf => scf.ProductType)
                .Where(at => at.Config.ProductType.Alias == productTypeAlias && at.Config.Quantity > 0)
                .ToList();
            stopwatch.Stop();
            return Response<IList<AssetTypeDto>>.Success(assetTypes);
        }

        /// <summary>
        /// Same query and result as LoadAssetTypes, except that it uses AsNoTracking and writes no
        /// debug log.
        /// </summary>
        public async Task<Response<IList<AssetTypeDto>>> LoadAssetTypesAsync()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(LoadAssetTypesAsync));
            var assetTypes = repo.AssetTypes
                .AsNoTracking()
                .Include(x => x.Vehicles)
                .OrderBy(x => x.Id)
                .ToList();
            stopwatch.Stop();
            return Response<IList<AssetTypeDto>>.Success(assetTypes);
        }

        /// <summary>
        /// Because criteria is a Func rather than an expression, Where binds to the in-memory LINQ
        /// overload. Every asset type and its vehicles is read from the database, then criteria
        /// runs on each object and the matches are sorted in memory. For example, criteria x =&gt;
        /// x.Id &gt; 10 still loads all rows and drops those with Id 10 or below afterwards.
        /// </summary>
        public Response<IList<AssetTypeDto>> LoadAssetTypesByCriteria(Func<AssetTypeDto, bool> criteria)
        {
            _logger.LogDebug("LoadAssetTypesByCriteria started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(LoadAssetTypesByCriteria));
            // The query runs when Where starts enumerating, so OrderBy and ToList below work on
            // objects already in memory.
            var assetTypes = repo.AssetTypes
                .Include(x => x.Vehicles)
                .Where(criteria)
                .OrderBy(x => x.Id)
                .ToList();
            stopwatch.Stop();
            _logger.LogDebug(
                "LoadAssetTypesByCriteria with total: [{count}] elapsed in [{elapsed}] ms",
                assetTypes.Count,
                stopwatch.ElapsedMilliseconds);
            return Response<IList<AssetTypeDto>>.Success(assetTypes);
        }

        /// <summary>
        /// Filters the same way as LoadAssetTypesByCriteria, with criteria applied in memory after
        /// all rows are loaded.
        /// </summary>
        public async Task<Response<IList<AssetTypeDto>>> LoadAssetTypesByCriteriaAsync(
            Func<AssetTypeDto, bool> criteria)
        {
            _logger.LogDebug("LoadAssetTypesByCriteriaAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(LoadAssetTypesByCriteriaAsync));
            var assetTypes = repo.AssetTypes
                .Include(x => x.Vehicles)
                .Where(criteria)
                .OrderBy(x => x.Id)
                .ToList();
            stopwatch.Stop();
            _logger.LogDebug(
                "LoadAssetTypesByCriteriaAsync with total: [{count}] elapsed in [{elapsed}] ms",
                assetTypes.Count,
                stopwatch.ElapsedMilliseconds);
            return Response<IList<AssetTypeDto>>.Success(assetTypes);
        }

        #endregion

        #region GetAssetType

        /// <summary>
        /// Returns Success with the matching asset type and its Vehicles, or Error when no row has
        /// this id.
        /// </summary>
        public Response<AssetTypeDto> GetAssetTypeById(int id)
        {
            _logger.LogDebug("GetAssetTypeById started");
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(GetAssetTypeById));
            var assetType = repo.AssetTypes
                .Include(x => x.Vehicles)
                .FirstOrDefault(x => x.Id == id);
            stopwatch.Stop();
            // A missing id returns before the timing log, so only successful lookups log elapsed
            // time.
            if (assetType == null)
                return Response<AssetTypeDto>.Error(
                    $"Can't found assetType with Id = [{id}]",
                    nameof(GetAssetTypeById));

            _logger.LogDebug(
                "GetAssetTypeById => Id = [{assetTypeId}] elapsed in [{elapsed}] ms",
                id,
                stopwatch.ElapsedMilliseconds);
            return Response<AssetTypeDto>.Success(
                assetType);
        }

        /// <summary>
        /// Same lookup as GetAssetTypeById; only the FirstOrDefaultAsync round trip is awaited.
        /// </summary>
        public async Task<Response<AssetTypeDto>> GetAssetTypeByIdAsync(int id)
        {
            _logger.LogDebug("GetAssetTypeByIdAsync started");
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(GetAssetTypeByIdAsync));
            var assetType = await repo.AssetTypes
                .Include(x => x.Vehicles)
                .FirstOrDefaultAsync(x => x.Id == id);
            stopwatch.Stop();
            if (assetType == null)
                return Response<AssetTypeDto>.Error(
                    $"Can't found assetType with Id = [{id}]",
                    nameof(GetAssetTypeByIdAsync));

            _logger.LogDebug(
                "GetAssetTypeByIdAsync => Id = [{assetTypeId}] elapsed in [{elapsed}] ms",
                id,
                stopwatch.ElapsedMilliseconds);
            return Response<AssetTypeDto>.Success(
                assetType);
        }

        #endregion

        #region CreateAssetType

        /// <summary>
        /// Inserts the given object and returns that same instance in the Success response. If the
        /// database generates the Id, EF Core writes it back onto assetType during SaveChanges, so
        /// the caller sees the new key. Any exception, including a failed insert, becomes an Error
        /// response carrying the exception message.
        /// </summary>
        public Response<AssetTypeDto> CreateAssetType(AssetTypeDto assetType)
        {
            _logger.LogDebug("CreateAssetType started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(CreateAssetType));
            try
            {
                // Called with false on this insert path and with true on the update paths; it runs
                // before Add so the saved row holds the adjusted values.
                assetType.SetKindUtc(false);
                repo.AssetTypes.Add(assetType);
                // The insert reaches the database only here. An exception skips the debug log and
                // goes to the catch block.
                repo.SaveChanges();
                stopwatch.Stop();
                _logger.LogDebug(
                    "CreateAssetType elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                // The stopwatch is stopped here as well, but its time is not logged on the error
                // path.
                stopwatch.Stop();
                _logger.LogError(ex, "Error on CreateAssetType with exception: [{exceptionMessage}] ms", ex.Message);
                return Response<AssetTypeDto>.Error(
                    ex.Message,
                    nameof(CreateAssetType));
            }

            // Reached only after SaveChanges succeeds, since the catch block returns early.
            return Response<AssetTypeDto>.Success(assetType);
        }

        /// <summary>
        /// Async twin of CreateAssetType, with AddAsync and SaveChangesAsync awaited. Errors are
        /// caught and returned the same way.
        /// </summary>
        public async Task<Response<AssetTypeDto>> CreateAssetTypeAsync(AssetTypeDto assetType)
        {
            _logger.LogDebug("CreateAssetTypeAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(CreateAssetTypeAsync));
            try
            {
                assetType.SetKindUtc(false);
                await repo.AssetTypes.AddAsync(assetType);
                await repo.SaveChangesAsync();
                stopwatch.Stop();
                _logger.LogDebug(
                    "CreateAssetTypeAsync elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on CreateAssetTypeAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);
                return Response<AssetTypeDto>.Error(
                    ex.Message,
                    nameof(CreateAssetTypeAsync));
            }

            return Response<AssetTypeDto>.Success(assetType);
        }

        #endregion

        #region UpdateAssetType

        /// <summary>
        /// Copies the incoming values onto the row stored under the same Id and saves it. It
        /// returns the caller's object, not the stored entity. If no row has that Id, the result is
        /// still Success, but it holds a new empty AssetTypeDto instead of an Error.
        /// </summary>
        public Response<AssetTypeDto> UpdateAssetType(AssetTypeDto assetType)
        {
            _logger.LogDebug("UpdateAssetType started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(UpdateAssetType));
            try
            {
                // Loaded without AsNoTracking, so the context tracks the entity and SaveChanges
                // detects the property changes made by UpdateFromSource.
                var entity = repo.AssetTypes.FirstOrDefault(x => x.Id == assetType.Id);
                if (entity == null) return Response<AssetTypeDto>.Success(new AssetTypeDto());
                // The incoming object is never attached; only the tracked entity is changed, so
                // assetType itself is not written.
                entity.UpdateFromSource(assetType);
                // Runs after UpdateFromSource, so it acts on the values just copied from the
                // source.
                entity.SetKindUtc(true);
                repo.SaveChanges();
                stopwatch.Stop();
                _logger.LogDebug(
                    "UpdateAssetType elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on UpdateAssetType with exception: [{exceptionMessage}] ms", ex.Message);
                return Response<AssetTypeDto>.Error(
                    ex.Message,
                    nameof(UpdateAssetType));
            }

            // Reached only when a row was found and saved; the early return above and the catch
            // block both leave before this point.
            return Response<AssetTypeDto>.Success(
                assetType);
        }

        /// <summary>
        /// Async twin of UpdateAssetType, including the Success-with-empty-DTO result when the Id
        /// does not exist.
        /// </summary>
        public async Task<Response<AssetTypeDto>> UpdateAssetTypeAsync(AssetTypeDto assetType)
        {
            _logger.LogDebug("UpdateAssetTypeAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(UpdateAssetTypeAsync));
            try
            {
                var entity = await repo.AssetTypes.FirstOrDefaultAsync(x => x.Id == assetType.Id);
                if (entity == null) return Response<AssetTypeDto>.Success(new AssetTypeDto());
                entity.UpdateFromSource(assetType);
                entity.SetKindUtc(true);
                await repo.SaveChangesAsync();
                stopwatch.Stop();
                _logger.LogDebug(
                    "UpdateAssetTypeAsync elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on UpdateAssetTypeAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);
                return Response<AssetTypeDto>.Error(
                    ex.Message,
                    nameof(UpdateAssetTypeAsync));
            }

            return Response<AssetTypeDto>.Success(
                assetType);
        }

        #endregion

        #region DeleteAssetType

        /// <summary>
        /// Returns Success(true) after a row is deleted and the sequence reset, Success(false) when
        /// the id does not exist, and Error when any step throws.
        /// </summary>
        public Response<bool> DeleteAssetType(int id)
        {
            _logger.LogDebug("DeleteAssetType started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using var repo = _dataContextFactory.Create(nameof(DeleteAssetType));
            try
            {
                var assetType = repo.AssetTypes.FirstOrDefault(x => x.Id == id);
                // A missing id returns Success(false) before anything is removed or reset.
                if (assetType == null) return Response<bool>.Success(false);
                repo.AssetTypes.Remove(assetType);
                repo.SaveChanges();

                // Runs after SaveChanges has committed the delete, in a separate transaction. If
                // the reset throws, the row stays deleted but the caller receives an Error
                // response.
                ResetIdSequence(repo);

                stopwatch.Stop();
                _logger.LogDebug(
                    "DeleteAssetType => Id = [{id}] elapsed in [{elapsed}] ms",
                    id,
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on DeleteAssetType with exception: [{exceptionMessage}] ms", ex.Message);
                return Response<bool>.Error(
                    ex.Message,
                    nameof(DeleteAssetType));
            }

            return Response<bool>.Success(
                true);
        }

        /// <summary>
        /// Async twin of DeleteAssetType, with the same three possible results.
        /// </summary>
        public async Task<Response<bool>> DeleteAssetTypeAsync(int id)
        {
            _logger.LogDebug("DeleteAssetTypeAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await using var repo = _dataContextFactory.Create(nameof(DeleteAssetTypeAsync));
            try
            {
                var assetType = repo.AssetTypes.FirstOrDefault(x => x.Id == id);
                // The lookup runs synchronously; only the save and the sequence reset are awaited.
                if (assetType == null) return Response<bool>.Success(false);
                repo.AssetTypes.Remove(assetType);
                await repo.SaveChangesAsync();

                // Like the synchronous path, this runs after the delete is saved, so it reads the
                // highest Id from the table as it is now.
                await ResetIdSequenceAsync(repo);

                stopwatch.Stop();
                _logger.LogDebug(
                    "DeleteAssetTypeAsync => Id = [{id}] elapsed in [{elapsed}] ms",
                    id,
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on DeleteAssetTypeAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);
                return Response<bool>.Error(
                    ex.Message,
                    nameof(DeleteAssetTypeAsync));
            }

            return Response<bool>.Success(
                true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Static, and it works only through the context passed in, so it joins no other state and
        /// the caller keeps ownership of the context.
        /// </summary>
        private static void ResetIdSequence(TransitwareAssetDataContext repo)
        {
            // Sets the sequence to the current highest remaining Id plus one, so new inserts
            // continue right after it. Example: after deleting Id 7 when Ids 1, 2 and 5 remain,
            // the next insert gets 6. If the table is now empty, the nullable cast makes Max
            // return null, the value falls back to 0, and the sequence restarts at 1.
            // The table stays locked until the reset commits: a create waits for it, and the
            // highest id is read only after every uncommitted create has ended.
            using var transaction = repo.Database.BeginTransaction();
            repo.Database.ExecuteSqlRaw("LOCK TABLE asset.asset_type IN EXCLUSIVE MODE");
            var lastAssetTypeId = repo.AssetTypes.Select(x => (int?)x.Id).Max() ?? 0;
            repo.Database.OpenConnection();
            using (var command = repo.Database.GetDbConnection().CreateCommand())
            {
                // lastAssetTypeId is an int read from the table, so only digits enter the command
                // text. With Ids 1, 2 and 5 left, the command restarts the sequence at 6.
                command.CommandText = $"ALTER SEQUENCE asset.asset_type_id_seq RESTART WITH {lastAssetTypeId + 1}";
                command.ExecuteNonQuery();
                repo.Database.CloseConnection();
            }
            transaction.Commit();
        }

        /// <summary>
        /// Performs the same steps as ResetIdSequence with each database call awaited, so the table
        /// lock and the highest-id rule hold in the same way.
        /// </summary>
        private static async Task ResetIdSequenceAsync(TransitwareAssetDataContext repo)
        {
            // The transaction must start before the lock: the lock is held until CommitAsync, and
            // the Max read and the sequence change both happen while it is held.
            await using var transaction = await repo.Database.BeginTransactionAsync();
            await repo.Database.ExecuteSqlRawAsync("LOCK TABLE asset.asset_type IN EXCLUSIVE MODE");
            var lastAssetTypeId = repo.AssetTypes.Select(x => (int?)x.Id).Max() ?? 0;
            await repo.Database.OpenConnectionAsync();
            // The command is disposed when the method ends, after the transaction has committed.
            await using var command = repo.Database.GetDbConnection().CreateCommand();
            command.CommandText = $"ALTER SEQUENCE asset.asset_type_id_seq RESTART WITH {lastAssetTypeId + 1}";
            await command.ExecuteNonQueryAsync();
            await repo.Database.CloseConnectionAsync();
            await transaction.CommitAsync();
        }

        #endregion
    }
}
