/*
 * Maps the asset schema of a PostgreSQL database for Entity Framework Core and adds database work
 * that runs outside the change tracker. The constructor sets the schema name. OnModelCreating
 * makes that schema the default and configures each entity through its mapping class. Four Refresh
 * methods each hold their own Npgsql connection, LISTEN on one channel and call the given callback
 * on every notification until the token is cancelled. BulkUpsertUiccPropertiesAsync streams UICC
 * property rows into BulkUpsertBuilder inside one transaction, stamping their dates on the way.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Collections.Generic;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
public partial class TransitwareAssetDataContext : PostgreSQLDbContext
{
    #region DbSets

    public DbSet<VehicleDto> Vehicles { get; set; }
    public DbSet<AssetTypeDto> AssetTypes { get; set; }
    public DbSet<SystemConfigurationDto> SystemConfigurations { get; set; }
    public DbSet<ProductTypeDto> ProductTypes { get; set; }
    public DbSet<ProductCategoryDto> ProductCategories { get; set; }
    public DbSet<ProductDto> Products { get; set; }
    public DbSet<ProductTypePropertyDto> ProductTypeProperties { get; set; }
    public DbSet<AssetEnumDto> AssetEnums { get; set; }
    public DbSet<DemPropertyDto> DemProperties { get; set; }
    public DbSet<DisplayConfigurationDto> DisplayConfigurations { get; set; }
    public DbSet<UiccPropertyDto> UiccProperties { get; set; }

    #endregion

    public TransitwareAssetDataContext(IDataContextRegistry dbContextRegistry, string connectionString, NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "") : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
    {
        // SchemaName is read later by OnModelCreating and by the bulk upsert, so both resolve to
        // "asset".
        SetSchemaName("asset");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base configuration is applied first; the mappings below then add to or override it.
        base.OnModelCreating(modelBuilder);

        modelBuilder.HasDefaultSchema(SchemaName);

        new VehicleDtoMap().Configure(modelBuilder.Entity<VehicleDto>());
        new AssetTypeDtoMap().Configure(modelBuilder.Entity<AssetTypeDto>());
        new SystemConfigurationDtoMap().Configure(modelBuilder.Entity<SystemConfigurationDto>());
        new ProductTypeDtoMap().Configure(modelBuilder.Entity<ProductTypeDto>());
        new ProductCategoryDtoMap().Configure(modelBuilder.Entity<ProductCategoryDto>());
        new ProductDtoMap().Configure(modelBuilder.Entity<ProductDto>());
        new ProductTypePropertyDtoMap().Configure(modelBuilder.Entity<ProductTypePropertyDto>());
        // CamPropertyDto through VcgPropertyDto have no DbSet in this class, so calls like this
        // one are what bring those types into the model.
        new CamPropertyDtoMap().Configure(modelBuilder.Entity<CamPropertyDto>());
        new CpuPropertyDtoMap().Configure(modelBuilder.Entity<CpuPropertyDto>());
        new DemPropertyDtoMap().Configure(modelBuilder.Entity<DemPropertyDto>());
        new DpmPropertyDtoMap().Configure(modelBuilder.Entity<DpmPropertyDto>());
        new PoePropertyDtoMap().Configure(modelBuilder.Entity<PoePropertyDto>());
        new SysPropertyDtoMap().Configure(modelBuilder.Entity<SysPropertyDto>());
        new VcgPropertyDtoMap().Configure(modelBuilder.Entity<VcgPropertyDto>());
        new AssetEnumDtoMap().Configure(modelBuilder.Entity<AssetEnumDto>());
        new DisplayConfigurationDtoMap().Configure(modelBuilder.Entity<DisplayConfigurationDto>());
        new UiccPropertyDtoMap().Configure(modelBuilder.Entity<UiccPropertyDto>());
    }

    /// <summary>
    /// Runs until the token is cancelled and keeps one connection open for that whole time, so each
    /// caller ties up one connection.
    /// </summary>
    public async Task RefreshAssetTypeAsync(Action refresh, CancellationToken cancellationToken)
    {
        await using var connection = await GetOpenNpgsqlConnectionAsync();

        // The handler ignores the sender and the notification arguments, so the payload is never
        // read and every notification on this connection triggers a refresh. It is attached before
        // LISTEN is issued, so it is already in place when the first notification is processed.
        connection.Notification += (_, _) =>
        {
            refresh();
        };

        await using (var command = new NpgsqlCommand("LISTEN asset_types_changed;", connection))
        {
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        // WaitAsync returns after processing a notification, and the loop then waits again. A
        // cancelled token makes WaitAsync throw OperationCanceledException, so the method usually
        // ends with that exception rather than by leaving the loop.
        while (!cancellationToken.IsCancellationRequested)
        {
            await connection.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Uses the same listen loop as RefreshAssetTypeAsync, on the display_configurations_changed
    /// channel.
    /// </summary>
    public async Task RefreshDisplayConfigurationAsync(Action refresh, CancellationToken cancellationToken)
    {
        await using var connection = await GetOpenNpgsqlConnectionAsync();

        connection.Notification += (_, _) =>
        {
            refresh();
        };

        await using (var command = new NpgsqlCommand("LISTEN display_configurations_changed;", connection))
        {
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            await connection.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Uses the same listen loop as RefreshAssetTypeAsync, on the system_configurations_changed
    /// channel.
    /// </summary>
    public async Task RefreshSystemConfigurationAsync(Action refresh, CancellationToken cancellationToken)
    {
        await using var connection = await GetOpenNpgsqlConnectionAsync();

        connection.Notification += (_, _) =>
        {
            refresh();
        };

        await using (var command = new NpgsqlCommand("LISTEN system_configurations_changed;", connection))
        {
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            await connection.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Uses the same listen loop as RefreshAssetTypeAsync, on the vehicles_changed channel.
    /// </summary>
    public async Task RefreshVehicleAsync(Action refresh, CancellationToken cancellationToken)
    {
        await using var connection = await GetOpenNpgsqlConnectionAsync();

        connection.Notification += (_, _) =>
        {
            refresh();
        };

        await using (var command = new NpgsqlCommand("LISTEN vehicles_changed;", connection))
        {
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            await connection.WaitAsync(cancellationToken);
        }
    }

    public async Task BulkUpsertUiccPropertiesAsync(IList<UiccPropertyDto> properties, CancellationToken cancellationToken = default)
    {
        // An empty list returns before any connection is opened.
        if (properties.Count == 0)
        {
            return;
        }

        await using var connection = await GetOpenNpgsqlConnectionAsync();
        // If the upsert throws, the commit is skipped and disposing the uncommitted transaction
        // rolls it back, so either all rows are written or none are.
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

        // Id is left out of the written columns. A row whose vehicle_id, device_type and name
        // match an existing row hits the conflict target and updates that row instead of adding a
        // second one.
        await new BulkUpsertBuilder<UiccPropertyDto>(connection)
            .Schema(SchemaName)
            .Table("uicc_property")
            .ExcludeColumns(nameof(UiccPropertyDto.Id))
            .OnConflict("vehicle_id", "device_type", "name")
            .UseTransaction(transaction)
            .ExecuteAsync(ToAsyncEnumerable(properties, cancellationToken), false, cancellationToken);

        await transaction.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Changes the DTOs it is given, so the caller's objects carry the new dates afterwards. The
    /// timestamp is taken when enumeration starts, and every row shares it.
    /// </summary>
    private static async IAsyncEnumerable<UiccPropertyDto> ToAsyncEnumerable(IList<UiccPropertyDto> properties, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var utcNow = DateTime.UtcNow;
        // Keeps the UTC clock value but drops the Utc kind. For example, 12:00 UTC is written as
        // 12:00 with no zone attached.
        var creationTime = DateTime.SpecifyKind(utcNow, DateTimeKind.Unspecified);

        foreach (var prop in properties)
        {
            // Cancellation is checked before each row, so a cancel stops the stream between rows.
            cancellationToken.ThrowIfCancellationRequested();
            prop.CreateDate = creationTime;
            prop.LastUpdate = creationTime;
            yield return prop;
        }

        // Completes at once; it only gives the async iterator an await.
        await Task.CompletedTask;
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
