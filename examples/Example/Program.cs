// Joins Back end's factories, services and providers as a host would, stores an asset type and two
// vehicles, and reads them back. The connection string comes from the setting BACKEND_DB.
using Microsoft.Extensions.Logging.Abstractions;
using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.Domain.Settings;
using Prireto.Transitware.Services.API.Interfaces;

// Falls back to a local PostgreSQL connection when BACKEND_DB is unset.
var connectionString = Environment.GetEnvironmentVariable("BACKEND_DB")
    ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=postgres";
var connectionStringProvider = new ConnectionStringProvider(connectionString);
// Both data context factories below get this one registry, so they share it.
var registry = new DataContextRegistry();
var loggerFactory = NullLoggerFactory.Instance;

// Runs before any asset service below, through its own factory that shares the connection string
// provider and registry.
new TransitwareDataManagementServices(
    new TransitwareDataContextFactory(connectionStringProvider, registry, loggerFactory), loggerFactory).CreateAllStructures();

var assetFactory = new TransitwareAssetDataContextFactory(connectionStringProvider, registry, loggerFactory);
var assetTypes = new AssetTypeDataServices(assetFactory, loggerFactory);
// Reuses the first asset type with brand "Example" when the lookup yields one, so a rerun does not
// add another; a null or empty result falls through to creating it.
var assetType = assetTypes.LoadAssetTypesByCriteria(x => x.Brand == "Example").Value?.FirstOrDefault()
    ?? (await assetTypes.CreateAssetTypeAsync(new AssetTypeDto
    {
        Class = "Bus", Type = "Articulated", Brand = "Example", ConfigId = 1, BuiltYear = 2024,
        FleetIds = "2001-2099", MinVehicleNo = 2001, MaxVehicleNo = 2099, OverallQuantity = 99
    })).Value;

// The asset type found or created above becomes the default asset type id that the settings
// provider reports.
var assetTypeProvider = new AssetTypeProvider(assetFactory, new OperatorInfoSettingsProvider(assetType.Id));
var vehicles = new VehicleDataServices(assetFactory, assetTypeProvider, new VehicleProvider(assetFactory), loggerFactory);
foreach (var (id, depo) in new[] { ("2001", "North"), ("2002", "South") })
{
    var saved = await vehicles.SaveVehicleAsync(new VehicleDto { Id = id, AssetTypeId = assetType.Id, Depo = depo });
    // Prints the response level and message instead of assuming the save succeeded.
    Console.WriteLine($"Saved vehicle {id}: {saved.ResponseLevel} {saved.Message}");
}

var byId = await vehicles.GetVehicleByIdAsync("2001");
Console.WriteLine($"By id 2001: {byId.Value}");
// VehicleDto.ToString writes the depot as "Depo: South" among its other "Key: Value" pairs.
var filtered = await vehicles.FilterVehiclesAsync(["Depo:South"]);
// A null Value gives an empty loop rather than an exception.
foreach (var vehicle in filtered.Value ?? [])
{
    Console.WriteLine($"Keyword Depo:South: {vehicle}");
}

internal class ConnectionStringProvider(string connectionString) : IConnectionStringProvider
{
    public string GetConnectionString() => connectionString;
}

/// <summary>
/// Each Get returns a new settings object carrying the id passed in at construction.
/// </summary>
internal class OperatorInfoSettingsProvider(int defaultAssetTypeId) : IOperatorInfoSettingsProvider
{
    public OperatorInfoSettings Get() => new() { DefaultAssetTypeId = defaultAssetTypeId };
}
