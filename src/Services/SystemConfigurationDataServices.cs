/*
 * Reads system configurations and related reference data from the asset database and wraps the
 * results in Response objects. Every method asks the injected factory for a new
 * TransitwareAssetDataContext, tagged with the method's own name. It runs its queries to
 * completion with ToList or ToListAsync and disposes the context on return, so callers get fully
 * loaded objects. The table methods also load asset types and product categories and pass all
 * three lists to SystemConfigurationTableBuilder. The filter methods turn exceptions into error
 * responses, while the load methods let them propagate.
 */
using System.Diagnostics;
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Microsoft.EntityFrameworkCore;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Domain.Asset;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class SystemConfigurationDataServices : ISystemConfigurationDataServices
{
    /// <summary>
    /// Assigned only in the constructor; every method uses it to open a separate context for that
    /// call, so no context is shared between calls.
    /// </summary>
    private readonly ITransitwareAssetDataContextFactory? _dataContextFactory;
    private readonly ILogger<SystemConfigurationDataServices> _logger;
    
    public SystemConfigurationDataServices(ITransitwareAssetDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
    {
        _dataContextFactory = dataContextFactory;
        // The logger is created from the injected factory and is categorized under this class.
        _logger = loggerFactory.CreateLogger<SystemConfigurationDataServices>();
    }
    
    public Response<IList<SystemConfigurationDto>> LoadSystemConfigurations()
    {
        var sw = new Stopwatch();
        sw.Start();

        // The context is disposed when the method returns; ToList below materializes the rows
        // first, so the returned list does not depend on the open context.
        using var repo = _dataContextFactory!.Create(nameof(LoadSystemConfigurations));
        
        // Include loads each configuration's ProductType with it, and AsSplitQuery lets EF Core
        // use separate SQL statements for included data; these entities are tracked, because
        // AsNoTracking is not applied.
        var systemConfigurations = repo.SystemConfigurations
            .AsSplitQuery()
            .Include(x => x.ProductType)
            .ToList();
        sw.Stop();

        return Response<IList<SystemConfigurationDto>>.Success(systemConfigurations, "", nameof(LoadSystemConfigurations));
    }

    public async Task<Response<IList<SystemConfigurationDto>>> LoadSystemConfigurationsAsync()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory!.Create(nameof(LoadSystemConfigurationsAsync));
        
        // Same query as LoadSystemConfigurations, awaited with ToListAsync; await using disposes
        // the context asynchronously.
        var systemConfigurations = await repo.SystemConfigurations
            .AsSplitQuery()
            .Include(x => x.ProductType)
            .ToListAsync();
        stopwatch.Stop();

        return Response<IList<SystemConfigurationDto>>.Success(systemConfigurations, "", nameof(LoadSystemConfigurationsAsync));
    }
    
    public Response<SystemConfigurationTable> LoadSystemConfigurationsTable()
    {
        _logger.LogDebug("LoadSystemConfigurationsTable started");
        
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        using var repo = _dataContextFactory!.Create(nameof(LoadSystemConfigurationsTable));
        var systemConfigurations = repo.SystemConfigurations
            .AsSplitQuery()
            .Include(x => x.ProductType)
            .ToList();

        var assetTypes = repo.AssetTypes.ToList();
        // Categories come with their Types collection, and any category whose Name equals
        // "Unknown" is left out; the Where is part of the query, so the database applies the
        // filter.
        var productCategories = repo.ProductCategories.AsSplitQuery().Include(x => x.Types).Where(x => !x.Name.Equals("Unknown")).ToList();
            
        // The builder takes configurations, then categories, then asset types, an order that
        // differs from the order of the queries above.
        var builder = new SystemConfigurationTableBuilder(systemConfigurations, productCategories, assetTypes);
        var systemConfigurationTable = builder.Build();
        stopwatch.Stop();
        
        // Elapsed time covers opening the context, all three queries and building the table.
        _logger.LogDebug("LoadSystemConfigurationsTable elapsed in [{elapsed}] ms", stopwatch.ElapsedMilliseconds);
        return Response<SystemConfigurationTable>.Success(systemConfigurationTable, "", nameof(LoadSystemConfigurationsTable));
    }

    public async Task<Response<SystemConfigurationTable>> LoadSystemConfigurationsTableAsync()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await using var repo = _dataContextFactory!.Create(nameof(LoadSystemConfigurationsTableAsync));
        // The same three loads and the same table build as LoadSystemConfigurationsTable, but each
        // query uses AsNoTracking, so the change tracker does not hold the loaded entities.
        var systemConfigurations = await repo.SystemConfigurations
            .AsNoTracking()
            .AsSplitQuery()
            .Include(x => x.ProductType)
            .ToListAsync();
        
        var assetTypes = await repo.AssetTypes
            .AsNoTracking()
            .ToListAsync();
        
        var productCategories = await repo.ProductCategories
            .AsNoTracking()
            .AsSplitQuery()
            .Include(x => x.Types)
            .Where(x => !x.Name.Equals("Unknown"))
            .ToListAsync();
            
        var builder = new SystemConfigurationTableBuilder(systemConfigurations, productCategories, assetTypes);
        var systemConfigurationTable = builder.Build();
        stopwatch.Stop();

        return Response<SystemConfigurationTable>.Success(systemConfigurationTable, "", nameof(LoadSystemConfigurationsTableAsync));
    }
    
    public Response<IList<SystemConfigurationDto>> FilterSystemConfigurationsByVehicleId(string vehicleId)
    {
        _logger.LogDebug(
            "FilterSystemConfigurationsByVehicleId => VehicleId [{vehicleId}] started",
            vehicleId
        );
        
        // Context creation and the query both run inside the try, so a connection or query failure
        // is logged and returned as an error Response instead of being thrown.
        try
        {
            var sw = new Stopwatch();
            sw.Start();

            using var repo = _dataContextFactory!.Create(nameof(FilterSystemConfigurationsByVehicleId));
            // Keeps a configuration when at least one of its asset types has a vehicle whose Id
            // equals vehicleId. Example: configuration A has asset type T1 with vehicles V1 and
            // V2, and B has T2 with V3; vehicleId V2 returns only A. The Include chain is
            // unfiltered, so A comes back with all of T1's vehicles, V1 included.
            var configurations = repo.SystemConfigurations
                .AsSplitQuery()
                .Include(x => x.ProductType)
                .Include(x => x.AssetTypes)
                .ThenInclude(x => x.Vehicles)
                .AsNoTracking()
                .Where(config => config.AssetTypes.Any(asset => asset.Vehicles.Any(vehicle => vehicle.Id == vehicleId)))
                .ToList();
            
            sw.Stop();

            _logger.LogDebug(
                "FilterSystemConfigurationsByVehicleId => VehicleId [{vehicleId}] elapsed in [{elapsed}] ms",
                vehicleId,
                sw.ElapsedMilliseconds
            );

            return Response<IList<SystemConfigurationDto>>.Success(configurations, "", nameof(FilterSystemConfigurationsByVehicleId));
        }
        catch (Exception e)
        {
            _logger.LogError(
                e,
                "Error on FilterSystemConfigurationsByVehicleId => VehicleId [{vehicleId}] with exception [{exceptionMessage}]",
                vehicleId,
                e.Message
            );

            // The exception message becomes the error text, and the method name identifies the
            // failed operation.
            return Response<IList<SystemConfigurationDto>>.Error(e.Message, nameof(FilterSystemConfigurationsByVehicleId));
        }
    }

    public async Task<Response<IList<SystemConfigurationDto>>> FilterSystemConfigurationsByVehicleIdAsync(string vehicleId)
    {
        _logger.LogDebug(
            "FilterSystemConfigurationsByVehicleIdAsync => VehicleId [{vehicleId}] started",
            vehicleId
        );
        
        try
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            await using var repo = _dataContextFactory!.Create(nameof(FilterSystemConfigurationsByVehicleIdAsync));
            // Same query, filter and example result as FilterSystemConfigurationsByVehicleId.
            var systems = repo.SystemConfigurations
                .AsSplitQuery()
                .Include(x => x.ProductType)
                .Include(x => x.AssetTypes)
                .ThenInclude(x => x.Vehicles)
                .AsNoTracking()
                .Where(config => config.AssetTypes.Any(asset => asset.Vehicles.Any(vehicle => vehicle.Id == vehicleId)))
                .ToList();
            
            stopwatch.Stop();

            _logger.LogDebug(
                "FilterSystemConfigurationsByVehicleIdAsync => VehicleId [{vehicleId}] elapsed in [{elapsed}] ms",
                vehicleId, 
                stopwatch.ElapsedMilliseconds
            );

            return Response<IList<SystemConfigurationDto>>.Success(systems, "", nameof(FilterSystemConfigurationsByVehicleIdAsync));
        }
        catch (Exception e)
        {
            _logger.LogError(
                e,
                "Error on FilterSystemConfigurationsByVehicleIdAsync => VehicleId [{vehicleId}] with exception [{exceptionMessage}]",
                vehicleId,
                e.Message
            );

            // As in the synchronous overload, a failure yields an error Response carrying the
            // exception message and this method's name.
            return Response<IList<SystemConfigurationDto>>.Error(e.Message, nameof(FilterSystemConfigurationsByVehicleIdAsync));
        }
    }
}
