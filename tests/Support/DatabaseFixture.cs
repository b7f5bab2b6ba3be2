/*
 * Creates a database with a unique name on the server given by BACKEND_DB, or by the local
 * default, and points every data context factory at it through one connection string provider, one
 * registry and a null logger factory. Unless a subclass passes false, the management services
 * build all structures in the constructor. Scalar and WhileUncommittedAsync open their own
 * connections for direct SQL, and Dispose clears the connection pools and then force-drops the
 * database.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

/// <summary>
/// A database of its own on the local PostgreSQL (setting BACKEND_DB), with every structure made by
/// CreateAllStructures, and the real factories a host would join; dropped afterwards.
/// </summary>
public class DatabaseFixture : IDisposable
{
    /// <summary>
    /// Used only to create and drop test databases, and as the base that the test database's
    /// connection string is built from.
    /// </summary>
    public static readonly string ServerConnectionString = Environment.GetEnvironmentVariable("BACKEND_DB")
        ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=postgres";

    /// <summary>
    /// The server connection string with only its Database replaced by the generated name.
    /// </summary>
    public string ConnectionString { get; }
    public ILoggerFactory LoggerFactory { get; } = NullLoggerFactory.Instance;
    public IDataContextRegistry Registry { get; } = new DataContextRegistry();
    public ConnectionStringProvider ConnectionStringProvider { get; }

    public TransitwareDataContextFactory DataFactory { get; }
    public TransitwareAssetDataContextFactory AssetFactory { get; }
    public TransitwarePublicDataContextFactory PublicFactory { get; }
    public TransitwarePortalDataContextFactory PortalFactory { get; }
    public TransitwareConfigDataContextFactory ConfigFactory { get; }
    public TransitwareAnalyticDataContextFactory AnalyticFactory { get; }
    public CctvUploadRequestDataContextFactory CctvFactory { get; }
    public DeviceConfigDataContextFactory DeviceConfigFactory { get; }
    public TransitwareDataManagementServices Management { get; }

    public DatabaseFixture() : this(true)
    {
    }

    protected DatabaseFixture(bool createStructures)
    {
        // Format "N" gives 32 lowercase hex digits with no dashes, so the name is a valid unquoted
        // identifier; CREATE DATABASE takes no parameters, so the name is interpolated.
        var name = "backend_test_" + Guid.NewGuid().ToString("N");
        // Runs on the server database, because the new database does not exist yet.
        Execute(ServerConnectionString, $"CREATE DATABASE {name}");
        ConnectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = name }.ConnectionString;
        ConnectionStringProvider = new ConnectionStringProvider(ConnectionString);

        DataFactory = new TransitwareDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        AssetFactory = new TransitwareAssetDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        PublicFactory = new TransitwarePublicDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        PortalFactory = new TransitwarePortalDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        ConfigFactory = new TransitwareConfigDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        AnalyticFactory = new TransitwareAnalyticDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        CctvFactory = new CctvUploadRequestDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        DeviceConfigFactory = new DeviceConfigDataContextFactory(ConnectionStringProvider, Registry, LoggerFactory);
        // The management services use DataFactory alone for structure creation.
        Management = new TransitwareDataManagementServices(DataFactory, LoggerFactory);
        if (createStructures)
        {
            // EmptyDatabaseFixture passes false, so its database stays without any tables.
            Management.CreateAllStructures();
        }
    }

    /// <summary>Runs one SQL statement on this fixture's database and returns the first value.</summary>
    public object Scalar(string sql)
    {
        // Opens a new connection for each call; ExecuteScalar returns null when there is no row,
        // and count(*) comes back as a long.
        using var connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Starts the action while another session holds the statement uncommitted, commits it after the
    /// action ends or a second has passed, then awaits the action.
    /// </summary>
    public async Task<T> WhileUncommittedAsync<T>(string sql, Func<Task<T>> action)
    {
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = await connection.BeginTransactionAsync();
        // The statement runs inside the open transaction, so its row changes and locks stay held
        // until the commit below.
        await new NpgsqlCommand(sql, connection, transaction).ExecuteNonQueryAsync();
        var task = action();
        // Waits until the action finishes or one second passes, whichever comes first, so an
        // action that blocks on the held lock is released by the commit.
        await Task.WhenAny(task, Task.Delay(1000));
        await transaction.CommitAsync();
        // The action is awaited after the commit, so its result or exception reaches the caller.
        return await task;
    }

    public void Dispose()
    {
        // Closes idle pooled connections to the database, and WITH (FORCE) then ends any session
        // still open, such as a listener, so the drop can succeed.
        NpgsqlConnection.ClearAllPools();
        var name = new NpgsqlConnectionStringBuilder(ConnectionString).Database;
        Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS {name} WITH (FORCE)");
        GC.SuppressFinalize(this);
    }

    private static void Execute(string connectionString, string sql)
    {
        using var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}

/// <summary>The connection string providers a host hands in.</summary>
public class ConnectionStringProvider(string connectionString) : IConnectionStringAnalyticProvider
{
    public string GetConnectionString() => connectionString;
}

/// <summary>A database of its own with no structures.</summary>
public class EmptyDatabaseFixture() : DatabaseFixture(false);
