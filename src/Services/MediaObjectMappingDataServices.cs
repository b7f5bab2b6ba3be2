/*
 * Reads and replaces media-object mapping rows, which link an entity (an id string plus a type
 * string) to media properties, through an EF Core context. Each method creates its own context
 * from the injected factory, so no tracked state is shared between calls. The replace methods
 * delete the old rows for the target entities and insert new ones inside one transaction, so a
 * failed save leaves the old rows. UpdateAsync and the bulk stop method return exceptions as error
 * responses; the other methods let them propagate.
 */
using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Domain.Public;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class MediaObjectMappingDataServices : IMediaObjectMappingDataServices
    {
        #region Properties

        /// <summary>
        /// Only a factory is held; every method passes its own name to Create and disposes the
        /// context it gets.
        /// </summary>
        private readonly ITransitwarePublicDataContextFactory _dataContextFactory;

        #endregion

        #region Ctor

        public MediaObjectMappingDataServices(ITransitwarePublicDataContextFactory dataContextFactory)
        {
            _dataContextFactory = dataContextFactory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only stored rows whose EntityType matches the first model's are deleted, but every model
        /// is inserted under entityId whatever its own EntityType.
        /// </summary>
        public async Task<Response<bool>> UpdateAsync(string entityId, List<MediaObjectMapping> models)
        {
            try
            {
                // Returns before opening a context, so an empty list never clears an entity's
                // mappings.
                if (models == null || models.Count == 0)
                    return Response<bool>.Error("Data cannot be empty", "UpdateAsync");

                // The bulk delete below runs immediately against the database, outside
                // SaveChangesAsync; it shares one transaction with the save, so if the save fails,
                // the old rows are kept.
                await using var context = _dataContextFactory.Create("UpdateAsync");
                await using var transaction = await context.Database.BeginTransactionAsync();

                // Extract EntityType from the first model (assuming all models belong to the same EntityType)
                var entityType = models[0].EntityType;

                // Delete existing records using ExecuteDeleteAsync
                await context.MediaObjectMappings
                    .Where(x => x.EntityId == entityId && x.EntityType == entityType)
                    .ExecuteDeleteAsync();

                // One timestamp is shared by every inserted row. The caller's model objects are
                // changed in place: their EntityId is overwritten.
                DateTime now = DateTime.UtcNow;
                models.ForEach(x =>
                {
                    x.EntityId = entityId;
                    x.CreateDate = now;
                });
                await context.MediaObjectMappings.AddRangeAsync(models);

                await context.SaveChangesAsync();
                // The transaction is committed only after the inserts succeed.
                await transaction.CommitAsync();

                return Response<bool>.Success(true, "", "UpdateAsync");
            }
            catch (Exception ex)
            {
                // A failure is reported as a normal error response, with the exception message
                // appended.
                return Response<bool>.Error($"Failed to update media object mappings: {ex.Message}", "UpdateAsync");
            }
        }

        /// <summary>
        /// Deletes by primary key. A missing row gives an error response, while database exceptions
        /// are not caught here.
        /// </summary>
        public async Task<Response<bool>> DeleteAsync(int id)
        {
            await using var context = _dataContextFactory.Create("DeleteAsync");

            // FindAsync is called on a fresh context, so it queries the database.
            var mapping = await context.MediaObjectMappings.FindAsync(id);

            if (mapping == null)
                return Response<bool>.Error("Media Object Mapping not found", "DeleteAsync");

            context.MediaObjectMappings.Remove(mapping);
            await context.SaveChangesAsync();

            return Response<bool>.Success(true, "", "DeleteAsync");
        }

        /// <summary>
        /// Two Include chains both start at MediaProperty because each ThenInclude follows a single
        /// path; this loads both IconMedia and ImageMedia. No match gives a success response with
        /// an empty list.
        /// </summary>
        public async Task<Response<IList<MediaObjectMapping>>> GetByEntityIdAsync(string entityId, string entityType)
        {
            await using var context = _dataContextFactory.Create("GetByEntityIdAsync");

            var result = await context.MediaObjectMappings
                .Include(m => m.MediaProperty)
                    .ThenInclude(p => p.IconMedia)
                .Include(m => m.MediaProperty)
                    .ThenInclude(p => p.ImageMedia)
                .Where(x => x.EntityId == entityId && x.EntityType == entityType)
                .ToListAsync();

            return Response<IList<MediaObjectMapping>>.Success(result, "", "GetByEntityIdAsync");
        }

        /// <summary>
        /// Same eager loading as GetByEntityIdAsync, filtered only by type, so it returns every
        /// mapping of that type.
        /// </summary>
        public async Task<Response<IList<MediaObjectMapping>>> GetAllAsync(string entityType)
        {
            await using var context = _dataContextFactory.Create("GetAllAsync");

            var result = await context.MediaObjectMappings
                .Include(m => m.MediaProperty)
                    .ThenInclude(p => p.IconMedia)
                .Include(m => m.MediaProperty)
                    .ThenInclude(p => p.ImageMedia)
                .Where(x => x.EntityType == entityType)
                .ToListAsync();

            return Response<IList<MediaObjectMapping>>.Success(result, "", "GetAllAsync");
        }

        public async Task<Response<List<BulkUploadStopUpdateResult>>> ProcessAndUpdateStopsWithTransaction(List<BulkUploadStopExcelData> data)
        {
            var timer = Stopwatch.StartNew();
            var results = new List<BulkUploadStopUpdateResult>();
            await using var context = _dataContextFactory.Create("ProcessAndUpdateStopsWithTransaction");
            await using var transaction = await context.Database.BeginTransactionAsync();

            try
            {
                // Remove all existing mediaobjectmapping records for the target stops
                var stopIds = data.Select(x => x.StopId).ToList();
                // Existing rows are loaded and tracked so their deletes go out in the same
                // SaveChangesAsync as the inserts. If a StopId repeats in data, the property lists
                // of each of those entries are inserted.
                var existingMappings = await context.MediaObjectMappings
                    .Where(x => stopIds.Contains(x.EntityId) && x.EntityType == "Stop")
                    .ToListAsync();
                context.MediaObjectMappings.RemoveRange(existingMappings);

                // Insert all new mapping records in one go
                var newMappings = new List<MediaObjectMapping>();
                foreach (var item in data)
                {
                    // Sequence restarts at 1 for each stop and follows PropertyIds order; for
                    // example, ["7","3"] gives property 7 sequence 1 and property 3 sequence 2.
                    int sequence = 1;
                    foreach (var propertyId in item.PropertyIds)
                    {
                        // A non-numeric property id makes long.Parse throw. That sends control to
                        // the catch and rolls back the whole batch, so no stop is updated.
                        // CreateDate is taken per row here, unlike the single timestamp in
                        // UpdateAsync.
                        newMappings.Add(new MediaObjectMapping
                        {
                            EntityType = "Stop",
                            EntityId = item.StopId,
                            MediaPropertyId = long.Parse(propertyId),
                            Sequence = sequence++,
                            IsVisible = true,
                            CreateDate = DateTime.UtcNow
                        });
                    }

                    // Each stop is marked successful before anything is saved. If the save fails,
                    // this list is discarded and only the error is returned.
                    results.Add(new BulkUploadStopUpdateResult
                    {
                        StopId = item.StopId,
                        IsSuccess = true,
                        Message = "Updated successfully",
                        PropertiesCount = item.PropertyIds.Count
                    });
                }
                await context.MediaObjectMappings.AddRangeAsync(newMappings);

                // Time the actual database save operation
                var saveTimer = Stopwatch.StartNew();
                await context.SaveChangesAsync();
                saveTimer.Stop();

                await transaction.CommitAsync();

                timer.Stop();
                // Total elapsed time, including building the rows, is written to the console.
                Console.WriteLine($"ProcessAndUpdateStopsWithTransaction Total Time: {timer.ElapsedMilliseconds} ms");

                return Response<List<BulkUploadStopUpdateResult>>.Success(results, "", "ProcessAndUpdateStopsWithTransaction");
            }
            catch (Exception ex)
            {
                // Rolling back discards the tracked removals and inserts as one unit, so the old
                // mappings for every stop remain.
                await transaction.RollbackAsync();
                return Response<List<BulkUploadStopUpdateResult>>.Error(ex.Message, "ProcessAndUpdateStopsWithTransaction");
            }
        }

        #endregion
    }
}
