/*
 * Stores, updates, deletes and looks up vehicle records, using an EF Core data context for writes
 * and detailed queries and a vehicle provider for most reads. Each public write creates its own
 * context from the factory, stages the change through shared helpers, and saves once. The helpers
 * find any existing copy of the vehicle, attach it if needed, then either copy the new values onto
 * it or add the vehicle as new. After saving, the single-vehicle create, update and save paths
 * hand the result to the provider, and delete reloads it. Most public methods catch exceptions and
 * return them as an error Response carrying the message. Keyword filters match "key:value" strings
 * against each vehicle's text form.
 */
using Prireto.Common.Core;
using Prireto.Common.Core.Enums;
using Prireto.Common.Core.Extensions;
using Prireto.Common.Core.Model.Pagination;
using Prireto.Common.DataAccess.Base;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>
    /// Public operations sit in the IVehicleDataService region and private helpers in the helpers
    /// region; the helpers receive the caller's context so that all staged changes share one
    /// SaveChangesAsync.
    /// </summary>
    public class VehicleDataServices : IVehicleDataServices
    {
        /// <summary>
        /// Creates a new data context for each operation; the context is disposed by the await
        /// using in that operation.
        /// </summary>
        private ITransitwareAssetDataContextFactory _transitwareDataContextFactory;
        private IAssetTypeProvider _assetTypeProvider;
        /// <summary>
        /// Holds the vehicle copies that most reads are served from; writes push changes into it
        /// via SetVehicle or RefreshAsync.
        /// </summary>
        private IVehicleProvider _vehicleProvider;
        private readonly ILogger<VehicleDataServices> _logger;

        /// <summary>
        /// The logger comes from the injected factory, which ties its category to this class.
        /// </summary>
        public VehicleDataServices(
            ITransitwareAssetDataContextFactory dataContextFactory,
            IAssetTypeProvider assetTypeProvider,
            IVehicleProvider vehicleProvider,
            ILoggerFactory loggerFactory)
        {
            _transitwareDataContextFactory = dataContextFactory;

            _assetTypeProvider = assetTypeProvider;
            _vehicleProvider = vehicleProvider;
            _logger = loggerFactory.CreateLogger<VehicleDataServices>();
        }

        #region IVehicleDataService 
        /// <summary>
        /// All vehicles are staged in one context and written by a single SaveChangesAsync. If
        /// staging any vehicle throws, the save is never reached and an error Response is returned.
        /// This path does not update the provider.
        /// </summary>
        public async Task<Response<bool>> SaveVehiclesAsync(IList<VehicleDto> vehicles, bool includePropsFromOnboardingFile = false, bool includeDeviceLatestOnline = false)
        {
            _logger.LogDebug(
                "SaveVehiclesAsync started");


            // The context is disposed when the method exits, on both success and error returns.
            await using var repo = _transitwareDataContextFactory.Create(nameof(SaveVehiclesAsync));
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                foreach (var vehicle in vehicles)
                {                  
                    // A vehicle whose provider lookup comes back at Error level is skipped without
                    // being staged, and the batch carries on.
                    await DoSaveVehicleOnlyAsync(repo, vehicle, includePropsFromOnboardingFile, includeDeviceLatestOnline);
                }

                await repo.SaveChangesAsync();

                stopwatch.Stop();
                _logger.LogDebug(
                    "SaveVehiclesAsync saved [{vehiclesCount}] in [{executionTime}] ms",
                    vehicles.Count,
                    stopwatch.ElapsedMilliseconds);

                return Response<bool>.Success(true, null, nameof(SaveVehiclesAsync));
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Error on SaveVehiclesAsync with [{exceptionMessage}]",
                    e.Message);

                return Response<bool>.Error(e.Message, nameof(SaveVehiclesAsync));
            }
        }

        /// <summary>
        /// Saves a single vehicle the same way as the batch path. After a successful save, it also
        /// resolves the asset type and updates the provider.
        /// </summary>
        public async Task<Response<bool>> SaveVehicleAsync(VehicleDto vehicle, bool includePropsFromOnboardingFile = false)
        {
            await using var repo = _transitwareDataContextFactory.Create(nameof(SaveVehicleAsync));
            try
            {
                var saved = await DoSaveVehicleOnlyAsync(repo, vehicle, includePropsFromOnboardingFile);

                await repo.SaveChangesAsync();
             
                // This runs only after the save succeeds, so a failed save leaves the provider's
                // copy as it was.
                saved.AssetType = _assetTypeProvider.GetAssetType(saved.Id);
                _vehicleProvider.SetVehicle(saved);
                return Response<bool>.Success(true, null, nameof(SaveVehicleAsync));
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Error on SaveVehicleAsync with [{exceptionMessage}]",
                    e.Message);

                return Response<bool>.Error(e.Message, nameof(SaveVehicleAsync));
            }
        }

        /// <summary>
        /// Unlike the other save paths, this one reads the existing vehicle from the database,
        /// loading its products according to the flags, rather than from the provider. It does not
        /// update the provider afterwards.
        /// </summary>
        public async Task<Response<bool>> SaveVehicleWithDetailsAsync(VehicleDto vehicle, bool includePropsFromOnboardingFile = false, bool skipProducts = true, bool includeAllProducts = false)
        {
            await using var repo = _transitwareDataContextFactory.Create(nameof(SaveVehicleWithDetailsAsync));
            try
            {
                // skipProducts is passed both to the product loading and to the decision on
                // whether to merge incoming products; only skipProducts = false merges them.
                await DoSaveVehicleWithProductsAsync(repo, vehicle, includePropsFromOnboardingFile, skipProducts: skipProducts, includeAllProducts: includeAllProducts);

                await repo.SaveChangesAsync();

                return Response<bool>.Success(true, null, nameof(SaveVehicleWithDetailsAsync));
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Error on SaveVehicleWithDetailsAsync with [{exceptionMessage}]",
                    e.Message);

                return Response<bool>.Error(e.Message, nameof(SaveVehicleWithDetailsAsync));
            }
        }

        /// <summary>
        /// Always adds the vehicle as new, without looking for an existing one. On success it
        /// returns the provider's copy after SetVehicle, not the object that was passed in.
        /// </summary>
        public async Task<Response<VehicleDto>> CreateVehicleAsync(VehicleDto vehicle)
        {
            _logger.LogDebug(
                "CreateVehicleAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            await using var repo = _transitwareDataContextFactory.Create(nameof(CreateVehicleAsync));
            try
            {
                // Creating a new vehicle passes false here, and updating an existing one passes
                // true, both here and in DoUpdateVehicle.
                vehicle.SetKindUtc(false);

                await repo.Vehicles.AddAsync(vehicle);
                await repo.SaveChangesAsync();

                vehicle.AssetType = _assetTypeProvider.GetAssetType(vehicle.Id);
                _vehicleProvider.SetVehicle(vehicle);

                stopwatch.Stop();

                _logger.LogDebug(
                    "CreateVehicleAsync elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);

                var response = await _vehicleProvider.GetVehicleByIdAsync(vehicle.Id);

                // If the row was saved but the provider lookup fails, the caller still gets an
                // error Response.
                return response.IsSuccess
                    ? Response<VehicleDto>.Success(response.Value, null, nameof(CreateVehicleAsync))
                    : Response<VehicleDto>.Error(response.Message, nameof(CreateVehicleAsync));
            }
            catch (Exception ex)
            {
                stopwatch.Stop();

                _logger.LogError(ex,
                    "Error on CreateVehicleAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);

                return Response<VehicleDto>.Error(ex.Message, nameof(CreateVehicleAsync));
            }
        }

        /// <summary>
        /// Changes are written only when NeedsUpdating reports a difference. In every successful
        /// case, the result is re-read from the provider.
        /// </summary>
        public async Task<Response<VehicleDto>> UpdateVehicleAsync(VehicleDto vehicle)
        {
            _logger.LogDebug(
                "UpdateVehicleAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            await using var repo = _transitwareDataContextFactory.Create(nameof(UpdateVehicleAsync));
            try
            {
                var existing = await _vehicleProvider.GetVehicleByIdAsync(vehicle.Id);
                if (!existing.IsSuccess)
                {
                    // An unknown id is reported as success carrying a new, empty VehicleDto, not
                    // as an error.
                    return Response<VehicleDto>.Success(new VehicleDto(), null, nameof(UpdateVehicleAsync));
                }

                // Works on the result of Clone, so the context attaches and tracks that object
                // rather than the instance the provider returned.
                var existingItem = existing.Value.Clone();

                if (existingItem.NeedsUpdating(vehicle))
                {
                    // Attach starts tracking the entity as Unchanged. Detaching AssetType keeps
                    // the related asset type out of this context, so only the vehicle's own
                    // changes are written.
                    if (repo.Entry(existingItem).State == EntityState.Detached)
                    {
                        repo.Attach(existingItem);

                        if (existingItem.AssetType != null)
                        {
                            repo.Entry(existingItem.AssetType).State = EntityState.Detached;
                        }
                    }

                    // The values must change after Attach. Attach snapshots the original values,
                    // so attaching after the update would record the new values as original and
                    // SaveChangesAsync would write nothing.
                    existingItem.UpdateFromSource(vehicle);
                    existingItem.SetKindUtc(true);
                    await repo.SaveChangesAsync();

                    existingItem.AssetType = _assetTypeProvider.GetAssetType(existingItem.Id);
                    _vehicleProvider.SetVehicle(existingItem);
                }

                stopwatch.Stop();

                _logger.LogDebug(
                    "UpdateVehicleAsync elapsed in [{elapsed}] ms",
                    stopwatch.ElapsedMilliseconds);

                // Runs whether or not an update happened, so an unchanged vehicle is still
                // returned from the provider.
                var response = await _vehicleProvider.GetVehicleByIdAsync(vehicle.Id);

                return response.IsSuccess
                    ? Response<VehicleDto>.Success(response.Value, null, nameof(UpdateVehicleAsync))
                    : Response<VehicleDto>.Error(response.Message, nameof(UpdateVehicleAsync));
            }
            catch (Exception ex)
            {
                stopwatch.Stop();

                _logger.LogError(ex,
                    "Error on UpdateVehicleAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);

                return Response<VehicleDto>.Error(ex.Message, nameof(UpdateVehicleAsync));
            }
        }

        /// <summary>
        /// Returns Success(false) for an id the provider does not know, and Success(true) once the
        /// row is removed and the provider is reloaded.
        /// </summary>
        public async Task<Response<bool>> DeleteVehicleAsync(string id)
        {
            _logger.LogDebug(
                "DeleteVehicleAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            await using var repo = _transitwareDataContextFactory.Create(nameof(DeleteVehicleAsync));
            try
            {
                var response = await _vehicleProvider.GetVehicleByIdAsync(id);
                if (!response.IsSuccess)
                {
                    return Response<bool>.Success(false, null, nameof(DeleteVehicleAsync));
                }

                var existing = response.Value;
                // Remove on the provider's instance, which this context does not yet track,
                // attaches it and marks it Deleted, so SaveChangesAsync issues the delete.
                repo.Vehicles.Remove(existing);
                await repo.SaveChangesAsync();
                // Reloads the provider as a whole, rather than calling SetVehicle, so the removed
                // vehicle no longer appears in it.
                await _vehicleProvider.RefreshAsync();
                stopwatch.Stop();

                _logger.LogDebug(
                    "DeleteVehicleAsync => Id = [{id}] elapsed in [{elapsed}] ms",
                    id,
                    stopwatch.ElapsedMilliseconds);

                return Response<bool>.Success(true, null, nameof(DeleteVehicleAsync));
            }
            catch (Exception ex)
            {
                stopwatch.Stop();

                _logger.LogError(ex,
                    "Error on DeleteVehicleAsync with exception: [{exceptionMessage}] ms",
                    ex.Message);

                return Response<bool>.Error(ex.Message, nameof(DeleteVehicleAsync));
            }
        }

        /// <summary>
        /// An empty list comes back as an error with "Vehicle data is empty", so callers cannot
        /// tell an empty store from a failure by IsSuccess alone.
        /// </summary>
        public async Task<Response<IList<VehicleDto>>> LoadVehiclesAsync(bool includeAssetType = false)
        {
            var result = await _vehicleProvider.GetVehiclesAsync();

            return result.Count == 0
                ? Response<IList<VehicleDto>>.Error("Vehicle data is empty", nameof(LoadVehiclesAsync))
                : Response<IList<VehicleDto>>.Success(result, null, nameof(LoadVehiclesAsync));
        }

        /// <summary>
        /// Queries the database directly, with no catch, so exceptions reach the caller. The count
        /// is taken after filtering and before paging: with 45 matches, Skip 20 and PageSize 10,
        /// Items holds matches 21 to 30 and TotalCount is 45.
        /// </summary>
        public async Task<PagedResult<VehicleDto>> LoadVehiclesAsync(DynamicFilterParams filterParams)
        {
            _logger.LogDebug(
                "LoadVehiclesAsync paginated started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            await using var repo = _transitwareDataContextFactory.Create(nameof(LoadVehiclesAsync));

            // AsNoTracking is used because the results are only read; sorting comes before Skip
            // and Take so that the pages follow a stable order.
            var query = repo.Vehicles
                .AsNoTracking()
                .ApplyFilters(filterParams.Filters)
                .ApplySorting(filterParams.Sorts);

            var totalCount = await query.CountAsync();
            var result = await query
                .Skip(filterParams.Pagination.Skip)
                .Take(filterParams.Pagination.PageSize)
                .ToListAsync();

            stopwatch.Stop();

            _logger.LogDebug(
                "LoadVehiclesAsync paginated total [{vehiclesCount}] in [{executionTime}] ms",
                totalCount,
                stopwatch.ElapsedMilliseconds);

            return new PagedResult<VehicleDto>()
            {
                Items = result,
                TotalCount = totalCount,
                PageNumber = filterParams.Pagination.PageNumber,
                PageSize = filterParams.Pagination.PageSize
            };
        }

        /// <summary>
        /// Each keyword further narrows the previous result, so every keyword must match. An empty
        /// keyword list returns all vehicles.
        /// </summary>
        public async Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(IList<string> keywords)
        {
            var result = await _vehicleProvider.GetVehiclesAsync();

            result = DoFilterVehicles(keywords, result);

            return result.Count == 0
                ? Response<IList<VehicleDto>>.Error("Vehicle data is empty", nameof(FilterVehiclesAsync))
                : Response<IList<VehicleDto>>.Success(result, null, nameof(FilterVehiclesAsync));
        }

        /// <summary>
        /// Keeps vehicles whose asset type Class or Type contains vehicleType; no match gives the
        /// same error as an empty store.
        /// </summary>
        public async Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(string vehicleType)
        {
            var result = await _vehicleProvider.GetVehiclesAsync();

            result = DoFilterVehicles(vehicleType, result);

            return result.Count == 0
                ? Response<IList<VehicleDto>>.Error("Vehicle data is empty", nameof(FilterVehiclesAsync))
                : Response<IList<VehicleDto>>.Success(result, null, nameof(FilterVehiclesAsync));
        }

        /// <summary>
        /// Filters by type first, then applies every keyword to what remains.
        /// </summary>
        public async Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(string vehicleType, IList<string> keywords)
        {
            var result = await _vehicleProvider.GetVehiclesAsync();

            result = DoFilterVehicles(vehicleType, result);
            result = DoFilterVehicles(keywords, result);

            return result.Count == 0
                ? Response<IList<VehicleDto>>.Error("Vehicle data is empty", nameof(FilterVehiclesAsync))
                : Response<IList<VehicleDto>>.Success(result, null, nameof(FilterVehiclesAsync));
        }

        /// <summary>
        /// Passes the call straight to the provider and only turns thrown exceptions into an error
        /// Response.
        /// </summary>
        public async Task<Response<VehicleDto>> GetVehicleByIdAsync(string id, bool includeAssetType = false)
        {
            try
            {
                return await _vehicleProvider.GetVehicleByIdAsync(id);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,
                    "Error on GetVehicleByIdAsync => Id [{vehicleId}] with exception [{exceptionMessage}]",
                    id,
                    exception.Message);

                return Response<VehicleDto>.Error(exception.Message, nameof(GetVehicleByIdAsync));
            }
        }

        /// <summary>
        /// Loads the vehicle from the database with its asset type and its products. Each product
        /// comes with its type and category and all seven property collections, each with its
        /// product type property.
        /// </summary>
        public async Task<Response<VehicleDto>> GetVehicleWithDetailsByIdAsync(string id)
        {
            await using var repo = _transitwareDataContextFactory.Create(nameof(GetVehicleWithDetailsByIdAsync));

            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // AsSplitQuery runs a separate SQL query for each included collection, instead of
                // one join that would multiply rows across the seven property collections.
                var response = await repo.Vehicles
                    .AsSplitQuery()
                    .Include(x => x.AssetType)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.ProductType)
                    .ThenInclude(x => x.Category)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.CamProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.CpuProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.DemProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.DpmProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.PoeProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.SysProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .Include(x => x.Products)
                    .ThenInclude(x => x.VcgProperties)
                    .ThenInclude(x => x.ProductTypeProperty)
                    .FirstOrDefaultAsync(x => x.Id == id);

                stopwatch.Stop();

                // An id that is not found gives success with an empty VehicleDto, the same
                // convention as UpdateVehicleAsync.
                if (response == null)
                {
                    return Response<VehicleDto>.Success(new VehicleDto(), null,
                        nameof(GetVehicleWithDetailsByIdAsync));
                }

                return Response<VehicleDto>.Success(response, null, nameof(GetVehicleWithDetailsByIdAsync));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,
                    "Error on GetVehicleWithDetailByIdAsync => Id [{vehicleId}] with exception [{exceptionMessage}]",
                    id,
                    exception.Message);

                return Response<VehicleDto>.Error(exception.Message, nameof(GetVehicleWithDetailsByIdAsync));
            }
        }

        /// <summary>
        /// Sets AssetTypeId only on the object passed in; nothing is saved and the provider is not
        /// touched.
        /// </summary>
        public Response<bool> UpdateVehicleAssetType(VehicleDto vehicleDto)
        {
            try
            {
                vehicleDto.AssetTypeId = _assetTypeProvider.GetAssetTypeId(vehicleDto.Id);

                return Response<bool>.Success(true, null, nameof(UpdateVehicleAssetType));
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Error on UpdateVehicleAssetType with exception [{exceptionMessage}]",
                    e.Message);

                return Response<bool>.Error(e.Message, nameof(UpdateVehicleAssetType));
            }
        }
        #endregion  

        #region helpers

        /// <summary>
        /// The vehicle loaded here comes from the caller's context and is already tracked, so
        /// DoSaveVehicleAsync does not attach it again. A null result makes the incoming vehicle be
        /// added as new.
        /// </summary>
        private static async Task<VehicleDto> DoSaveVehicleWithProductsAsync(
            TransitwareAssetDataContext repo,
            VehicleDto vehicle,
            bool includePropsFromOnboardingFile = false,
            bool includeDeviceLatestOnline = false,
            bool skipProducts = true,
            bool includeAllProducts = false)
        {
            var existingVehicle = await repo.Vehicles
                .IncludeProductsIf(skipProducts, includeAllProducts)
                .FirstOrDefaultAsync(x => x.Id == vehicle.Id);

            return await DoSaveVehicleAsync(repo, vehicle, existingVehicle, includePropsFromOnboardingFile,
                includeDeviceLatestOnline, skipProducts);
        }

        /// <summary>
        /// Looks up the existing vehicle in the provider, not the database. An Error-level response
        /// returns the input unstaged. Any other unsuccessful response is treated as not found, so
        /// the vehicle is added as new.
        /// </summary>
        private async Task<VehicleDto> DoSaveVehicleOnlyAsync(TransitwareAssetDataContext repo, VehicleDto vehicle, bool includePropsFromOnboardingFile = false, bool includeDeviceLatestOnline = false)
        {
            var response = await _vehicleProvider.GetVehicleByIdAsync(vehicle.Id);
            if (response.ResponseLevel == ResponseLevel.Error)
            {
                return vehicle;
            }

            // A clone is attached rather than the provider's own instance, for the same reason as
            // in UpdateVehicleAsync.
            var existingVehicle = response.IsSuccess ? response.Value.Clone() : null;

            return await DoSaveVehicleAsync(repo, vehicle, existingVehicle, includePropsFromOnboardingFile, includeDeviceLatestOnline);
        }

        /// <summary>
        /// Returns the entity that SaveChangesAsync will write. For an existing vehicle this is the
        /// updated tracked copy; otherwise it is the incoming vehicle, which has been added.
        /// </summary>
        private static async Task<VehicleDto> DoSaveVehicleAsync(
            TransitwareAssetDataContext repo,
            VehicleDto vehicle,
            VehicleDto existingVehicle,
            bool includePropsFromOnboardingFile = false,
            bool includeDeviceLatestOnline = false,
            bool skipProducts = true)
        {
            if (existingVehicle != null)
            {
                // Detached copies, such as provider clones, are attached before their values are
                // changed, so the change tracker picks up the changes. The asset type is detached
                // so that it is not written with the vehicle.
                if (repo.Entry(existingVehicle).State == EntityState.Detached)
                {
                    repo.Attach(existingVehicle);

                    if (existingVehicle.AssetType != null)
                    {
                        repo.Entry(existingVehicle.AssetType).State = EntityState.Detached;
                    }
                }
                

                // Products are merged only when skipProducts is false. By default it is true,
                // which keeps the existing product set as it is.
                DoUpdateVehicle(vehicle, existingVehicle, includePropsFromOnboardingFile, includeDeviceLatestOnline, !skipProducts);

                return existingVehicle;
            }

            vehicle.SetKindUtc(false);
            await repo.Vehicles.AddAsync(vehicle);

            return vehicle;
        }

        /// <summary>
        /// Copies incoming values onto the tracked vehicle. With includeDeviceLatestOnline,
        /// UpdateIncludeDevice is used instead of UpdateFromSource, and
        /// includePropsFromOnboardingFile then has no effect.
        /// </summary>
        private static void DoUpdateVehicle(VehicleDto vehicle,
            VehicleDto existingVehicle,
            bool includePropsFromOnboardingFile = false,
            bool includeDeviceLatestOnline = false,
            bool includeProducts = false)
        {
            if (includeDeviceLatestOnline)
            {
                existingVehicle.UpdateIncludeDevice(vehicle);
            }
            else
            {
                existingVehicle.UpdateFromSource(vehicle, includePropsFromOnboardingFile);
            }

            existingVehicle.SetKindUtc(true);

            if (includeProducts)
            {
                // Merges the incoming products into the existing collection, so the collection
                // must already be loaded, as it is on the database path.
                existingVehicle.Products.AddOrUpdate(vehicle.Products);
            }
        }

        /// <summary>
        /// Each keyword is split on ":" into a key and a value, and a vehicle is kept if either its
        /// own text or its asset type's text contains that key with a matching value. A null
        /// AssetType would throw inside this lambda.
        /// </summary>
        private static List<VehicleDto> DoFilterVehicles(IList<string> keywords, List<VehicleDto> result)
        {
            return keywords.Aggregate(result, (current, keyword) =>
            {
                return current
                    .Where(vehicle =>
                    {
                        var keywordPair = keyword.ToKeyValuePairFromSplit(":");
                        return DoesKeywordExist(vehicle.ToString(), keywordPair) ||
                               DoesKeywordExist(vehicle.AssetType.ToString(), keywordPair);
                    })
                    .ToList();
            });
        }

        /// <summary>
        /// The match is a case-insensitive substring, so "bus" matches a Type of "Articulated Bus".
        /// Both AssetType and its Class and Type must be non-null.
        /// </summary>
        private static List<VehicleDto> DoFilterVehicles(string vehicleType, List<VehicleDto> result)
        {
            result = result
                .Where(vehicle =>
                    vehicle.AssetType.Class.Contains(vehicleType, StringComparison.OrdinalIgnoreCase) ||
                    vehicle.AssetType.Type.Contains(vehicleType, StringComparison.OrdinalIgnoreCase))
                .ToList();
            return result;
        }

        /// <summary>
        /// Reads the value as comma-separated "key:value" parts. With "Id:7, Color:Red", if the
        /// split gives Color and Red, then a keyword Color:re matches, because the key lookup and
        /// the contains check both ignore case.
        /// </summary>
        private static bool DoesKeywordExist(string value, KeyValuePair<string, string> keywordPair)
        {
            // ToDictionary throws if two parts share a key ignoring case, and the exception
            // reaches the FilterVehiclesAsync caller, since those methods have no catch.
            var pairs = value
                .SplitAndTrimByDelimiter(",")
                .Select(x => x.ToKeyValuePairFromSplit(":"))
                .ToDictionary(StringComparer.InvariantCultureIgnoreCase);

            return pairs.TryGetValue(keywordPair.Key, out var foundValue) &&
                   foundValue.Contains(keywordPair.Value, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
    }
}
