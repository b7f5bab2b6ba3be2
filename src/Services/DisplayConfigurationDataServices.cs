/*
 * Creates, batch-saves, deletes, reads and flags display configuration rows, each call building
 * its own data context from the injected factory and disposing it on return. Results come back
 * wrapped in Response Success or Error, and exceptions raised inside each try block become Error
 * responses carrying the exception message. The batch save and batch delete run inside an explicit
 * transaction so a list is applied whole or not at all. The two raw-SQL updates open the
 * connection before setting a session timeout, so the following UPDATE runs under it.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Diagnostics;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>
    /// Holds no per-call state; the factory and logger are the only fields, so concurrent calls
    /// each work on a separate context.
    /// </summary>
    public class DisplayConfigurationDataServices : IDisplayConfigurationDataServices
    {
		private readonly ILogger<DisplayConfigurationDataServices> _logger;
		/// <summary>
		/// Each method passes its own name to Create, and every context made here lives only for
		/// one method call.
		/// </summary>
		ITransitwareAssetDataContextFactory _dataContextFactory;

        public DisplayConfigurationDataServices(ITransitwareAssetDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
        {
            _dataContextFactory = dataContextFactory;
			_logger = loggerFactory.CreateLogger<DisplayConfigurationDataServices>();
        }

        /// <summary>
        /// Inserts one record and returns the same instance that was passed in, now tracked and
        /// saved by the context.
        /// </summary>
        public async Task<Response<DisplayConfigurationDto>> CreateAsync(DisplayConfigurationDto displayConfiguration)
        {
			_logger.LogDebug("DisplayConfigurationServices.CreateAsync started");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            using var repo = _dataContextFactory.Create("CreateAsync");
            try
            {
				// Called before Add with isLocal false, the same call the batch path makes on new
				// and updated rows.
				displayConfiguration.SetKindUtc(isLocal:false);
                repo.DisplayConfigurations.Add(displayConfiguration);

                // A failure here, such as a constraint violation, lands in the catch below and is
                // returned as an Error rather than thrown.
                await repo.SaveChangesAsync();

                stopwatch.Stop();
                _logger.LogDebug("DisplayConfigurationServices.CreateAsync elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
                return Response<DisplayConfigurationDto>.Success(displayConfiguration, "", "CreateAsync");
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger.LogError(ex, "Error on DisplayConfigurationServices.CreateAsync with exception: [{exceptionMessage}] ms", ex.Message);
                return Response<DisplayConfigurationDto>.Error(ex.Message, "CreateAsync");
            }
        }

        /// <summary>
        /// An Id of 0 means insert and any other Id means update an existing row; every change is
        /// flushed by one SaveChangesAsync and then committed. Example: [{Id 5}, {Id 0}] updates
        /// row 5 and adds a new row, but if row 5 does not exist the transaction is rolled back and
        /// neither change is written.
        /// </summary>
        public async Task<Response<List<DisplayConfigurationDto>>> SaveMultipleAsync(List<DisplayConfigurationDto> displayConfigurations)
        {
            _logger.LogDebug("DisplayConfigurationServices.SaveMultipleAsync started with [{count}] records",
                displayConfigurations?.Count ?? 0);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Null and empty lists are rejected before any context or transaction is created.
            if (displayConfigurations == null || !displayConfigurations.Any())
            {
                _logger.LogWarning("SaveMultipleAsync called with empty or null list");
                return Response<List<DisplayConfigurationDto>>.Error("No display configurations provided", "SaveMultipleAsync");
            }

            using var repo = _dataContextFactory.Create("SaveMultipleAsync");

            // Start a transaction
            using var transaction = await repo.Database.BeginTransactionAsync();
            try
            {
                foreach (var displayConfiguration in displayConfigurations)
                {
                    // A non-zero Id must match a stored row; it is never treated as an insert with
                    // a chosen key.
                    if (displayConfiguration.Id != 0)
                    {
                        //check if the id is asigned with a value so we update the record
                        var existingDisplayConfiguration = await repo.DisplayConfigurations.FindAsync(displayConfiguration.Id);

                        // FindAsync checks entities already tracked by this context before
                        // querying, so a repeated Id in the list resolves to the same tracked
                        // object.
                        if (existingDisplayConfiguration is not null)
                        {
                            // SourceVehicleId is always copied, even when null, while the two
                            // online-check fields below are copied only when non-blank, so blank
                            // input keeps the stored value; other incoming fields are not copied
                            // at all.
                            existingDisplayConfiguration.SourceVehicleId = displayConfiguration.SourceVehicleId;
                            if (!string.IsNullOrWhiteSpace(displayConfiguration.OnlineCheckMechanisms))
                            {
                                existingDisplayConfiguration.OnlineCheckMechanisms = displayConfiguration.OnlineCheckMechanisms;
                            }
                            if (!string.IsNullOrWhiteSpace(displayConfiguration.OnlineCheckMatch))
                            {
                                existingDisplayConfiguration.OnlineCheckMatch = displayConfiguration.OnlineCheckMatch;
                            }

                            existingDisplayConfiguration.SetKindUtc(isLocal: false);
                            // LastUpdate is set after SetKindUtc, so this fresh UTC stamp is what
                            // gets saved.
                            existingDisplayConfiguration.LastUpdate = DateTime.UtcNow;
                            // Update marks the whole entity modified, so all mapped columns are
                            // written, not only the ones changed above.
                            repo.DisplayConfigurations.Update(existingDisplayConfiguration);
                            _logger.LogDebug("Updating DisplayConfiguration with Id [{id}]", displayConfiguration.Id);

                        }
                        else
                        {
                            // Nothing has been saved yet at this point, so the rollback plus early
                            // return leaves the database unchanged by this batch.
                            await transaction.RollbackAsync();
                            stopwatch.Stop();
                            _logger.LogWarning("DisplayConfiguration with Id [{id}] not found", displayConfiguration.Id);
                            return Response<List<DisplayConfigurationDto>>.Error($"DisplayConfiguration with Id {displayConfiguration.Id} not found ", "SaveMultipleAsync");
                        }
                    }
                    else
                    {
                        //check if there is another display with the same displayname and vehiclieId
                        var checkDisplaySameDisplayNameVehicleId = await repo.DisplayConfigurations
                        .Where(x => x.VehicleId == displayConfiguration.VehicleId && x.DisplayName == displayConfiguration.DisplayName)
                        .FirstOrDefaultAsync();

                        // The lookup reads the database, so it finds rows already stored, not
                        // entities added earlier in this same loop.
                        if (checkDisplaySameDisplayNameVehicleId != null)
                        {
                            return Response<List<DisplayConfigurationDto>>.Error($"DisplayConfiguration with Display Name {displayConfiguration.DisplayName} already exist ", "SaveMultipleAsync");
                        }

                        // New rows get the same SetKindUtc call as updates before being tracked
                        // for insertion.
                        displayConfiguration.SetKindUtc(isLocal: false);
                        repo.DisplayConfigurations.Add(displayConfiguration);

                        _logger.LogDebug("Creating new DisplayConfiguration");
                    }
                }

                // All inserts and updates go out in this single save, and the commit afterwards
                // makes them visible together.
                await repo.SaveChangesAsync();
                await transaction.CommitAsync();

                stopwatch.Stop();
                _logger.LogDebug("DisplayConfigurationServices.SaveMultipleAsync elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);

                // Success returns the input list itself, holding the entities that were added or
                // used as update sources.
                return Response<List<DisplayConfigurationDto>>.Success(displayConfigurations, "", "SaveMultipleAsync");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the save, undoes the whole batch.
                await transaction.RollbackAsync();
                stopwatch.Stop();
                _logger.LogError(ex, "Error on DisplayConfigurationServices.SaveMultipleAsync with exception: [{exceptionMessage}]", ex.Message);
                return Response<List<DisplayConfigurationDto>>.Error(ex.Message, "SaveMultipleAsync");
            }
        }

        /// <summary>
        /// All-or-nothing delete that checks every Id before deciding, so the error names all
        /// missing Ids rather than only the first. Example: [3, 7, 9] with 7 and 9 absent returns
        /// "DisplayConfigurations with IDs [7, 9] not found" and deletes nothing, not even 3.
        /// </summary>
        public async Task<Response<List<int>>> DeleteMultipleAsync(List<int> displayConfigurationIds)
        {
            _logger.LogDebug("DisplayConfigurationServices.DeleteMultipleAsync started with [{count}] records",
                displayConfigurationIds?.Count ?? 0);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Null and empty lists fail before a context is created.
            if (displayConfigurationIds == null || !displayConfigurationIds.Any())
            {
                _logger.LogWarning("DeleteMultipleAsync called with empty or null list");
                return Response<List<int>>.Error("No display configuration IDs provided", "DeleteMultipleAsync");
            }

            using var repo = _dataContextFactory.Create("DeleteMultipleAsync");

            // Start a transaction
            using var transaction = await repo.Database.BeginTransactionAsync();
            try
            {

                // List to track missing IDs
                List<int> missingIds = new List<int>();

                // First, verify all records exist and collect missing IDs
                foreach (var id in displayConfigurationIds)
                {
                    // Each Id costs one lookup, or none if the entity is already tracked by this
                    // context.
                    var displayConfiguration = await repo.DisplayConfigurations.FindAsync(id);

                    if (displayConfiguration is null)
                    {
                        missingIds.Add(id);
                        _logger.LogWarning("DisplayConfiguration with Id [{id}] not found", id);
                        continue;
                    }

                    // Remove only marks the entity; the DELETE runs at SaveChangesAsync, which is
                    // why a later missing Id can still cancel it.
                    repo.DisplayConfigurations.Remove(displayConfiguration);
                    _logger.LogDebug("Deleting DisplayConfiguration with Id [{id}]", id);
                }

                // If any records were not found, rollback and return error
                if (missingIds.Any())
                {
                    // The rollback discards the marked removals because SaveChangesAsync has not
                    // been called.
                    await transaction.RollbackAsync();
                    stopwatch.Stop();
                    _logger.LogWarning("DeleteMultipleAsync failed - IDs not found: [{ids}]", string.Join(", ", missingIds));
                    return Response<List<int>>.Error($"DisplayConfigurations with IDs [{string.Join(", ", missingIds)}] not found", "DeleteMultipleAsync");
                }

                // Save all changes
                await repo.SaveChangesAsync();
                await transaction.CommitAsync();

                stopwatch.Stop();
                _logger.LogDebug("DisplayConfigurationServices.DeleteMultipleAsync elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);

                // On success the caller gets back the same Id list it sent.
                return Response<List<int>>.Success(displayConfigurationIds, "", "DeleteMultipleAsync");
            }
            catch (Exception ex)
            {
                // A failure during the save or commit leaves every row in place.
                await transaction.RollbackAsync();
                stopwatch.Stop();
                _logger.LogError(ex, "Error on DisplayConfigurationServices.DeleteMultipleAsync with exception: [{exceptionMessage}]", ex.Message);
                return Response<List<int>>.Error(ex.Message, "DeleteMultipleAsync");
            }
        }

        /// <summary>
        /// Returns every record ordered by Id as untracked objects, so changing them has no effect
        /// on the database.
        /// </summary>
        public async Task<Response<List<DisplayConfigurationDto>>> LoadAllAsync()
        {
            try
            {
                // The context is created inside the try here, so a factory failure also becomes an
                // Error response.
                using var repo = _dataContextFactory.Create("LoadAllAsync");
                var result = await repo.DisplayConfigurations
                                       .AsNoTracking()
                                       .AsSplitQuery()
                                       .OrderBy(x => x.Id)
                                       .ToListAsync();

                return Response<List<DisplayConfigurationDto>>.Success(result, "", "LoadAllAsync");
            }
            catch (Exception ex)
			{
				_logger.LogError(ex, "Error on DisplayConfigurationServices.LoadAllAsync with exception: [{exceptionMessage}]", ex.Message);
                return Response<List<DisplayConfigurationDto>>.Error(ex.Message, "LoadAllAsync");
            }
        }

        /// <summary>
        /// One UPDATE marks every display whose name is in the list as online and writes the same
        /// UTC time to its three timestamp columns. Names with no matching row are ignored, and the
        /// result is Success(true) however many rows changed; an empty list matches nothing.
        /// </summary>
        public async Task<Response<bool>> UpdateLastOnlineAsync(IList<string> displayNames)
        {
            try
            {
                using var repo = _dataContextFactory.Create("UpdateLastOnlineAsync");

                // Set statement_timeout to 5 seconds for this batch update to prevent server hangs;
                // the connection is opened first, so that the SET and the UPDATE share one session
                await repo.Database.OpenConnectionAsync();
                await repo.Database.ExecuteSqlRawAsync("SET statement_timeout = 5000");

                // Single parameterized UPDATE for all given display names
                await repo.Database.ExecuteSqlInterpolatedAsync($@"
                    UPDATE display
                    SET is_online = true,
                        last_checked = now() AT TIME ZONE 'UTC',
                        last_update = now() AT TIME ZONE 'UTC',
                        last_online = now() AT TIME ZONE 'UTC'
                    WHERE display_name = ANY({displayNames.ToArray()})");

                // Success means the statement ran, not that any row matched.
                return Response<bool>.Success(true, "", "UpdateLastOnlineAsync");

            }
            catch (Exception ex)
            {
                // Errors here are returned to the caller but not logged, unlike the read and batch
                // methods.
                return Response<bool>.Error(ex.Message, "UpdateLastOnlineAsync");
            }
        }

        /// <summary>
        /// Writes the hash to every row whose display_name equals the given name; both values go in
        /// as SQL parameters, and no match still returns Success(true).
        /// </summary>
        public async Task<Response<bool>> UpdateAvmsHashPayloadAsync(string displayName, string hashPayload)
        {
            try
            {
                using var repo = _dataContextFactory.Create("UpdateAvmsHashPayloadAsync");

                // The 5000 is in milliseconds, so the UPDATE below is cancelled by the server
                // after 5 seconds instead of waiting on locks indefinitely. The connection is
                // opened first, so that the SET and the UPDATE share one session.
                await repo.Database.OpenConnectionAsync();
                await repo.Database.ExecuteSqlRawAsync("SET statement_timeout = 5000");

                await repo.Database.ExecuteSqlInterpolatedAsync(
                    $@"UPDATE display SET avms_hash_payload = {hashPayload} WHERE display_name = {displayName}");

                return Response<bool>.Success(true, "", "UpdateAvmsHashPayloadAsync");
            }
            catch (Exception ex)
            {
                return Response<bool>.Error(ex.Message, "UpdateAvmsHashPayloadAsync");
            }
        }

        /// <summary>
        /// Returns only the rows for one vehicle, filtered in the database and ordered by Id, as
        /// untracked objects.
        /// </summary>
        public async Task<Response<List<DisplayConfigurationDto>>> GetByVehicleIdAsync(string vehicleId)
        {
            try
            {
                using var repo = _dataContextFactory.Create("GetByVehicleIdAsync");
                var result = await repo.DisplayConfigurations
                             .AsNoTracking()
                             .AsSplitQuery()
                             .Where(x => x.VehicleId == vehicleId)
                             .OrderBy(x => x.Id)
                             .ToListAsync();

                // A vehicle with no displays gives Success with an empty list, not an Error.
                return Response<List<DisplayConfigurationDto>>.Success(result, "", "GetByVehicleIdAsync");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error on DisplayConfigurationServices.GetByVehicleIdAsync with exception: [{exceptionMessage}]", ex.Message);
                return Response<List<DisplayConfigurationDto>>.Error(ex.Message, "GetByVehicleIdAsync");
            }
        }
    }
}
