// Stand-in for the maker's shared data-access library: the PostgreSQL base DbContext.
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.PostgreSQL;

/// <summary>
/// Base of the data contexts. A derived context calls <see cref="SetSchemaName"/> in its
/// constructor; the connection (EF's and the ones handed out by GetOpen*) then uses
/// SearchPath "&lt;schema&gt;,public", so unqualified raw SQL resolves to the context's schema.
/// Columns follow the snake_case naming convention.
/// </summary>
public class PostgreSQLDbContext : DbContext
{
    private readonly string _connectionString;

    /// <summary>Unconfigured context (design-time tooling); it has no connection string.</summary>
    public PostgreSQLDbContext()
    {
    }

    public PostgreSQLDbContext(IDataContextRegistry dataContextRegistry, string connectionString,
        NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
    {
        DataContextRegistry = dataContextRegistry;
        _connectionString = connectionString;
        DataSource = dataSource;
        LoggerFactory = loggerFactory;
        loggerFactory?.CreateLogger(GetType()).LogDebug("{DataContext} created for [{Caller}]", GetType().Name, context);
    }

    /// <summary><paramref name="dataSource"/>, when given, names the database host.</summary>
    public PostgreSQLDbContext(IDataContextRegistry dataContextRegistry, NpgsqlConnectionStringBuilder connectionString,
        string dataSource, ILoggerFactory loggerFactory, string callerMemberName)
        : this(dataContextRegistry, WithHost(connectionString, dataSource), null, loggerFactory, callerMemberName)
    {
    }

    public string SchemaName { get; private set; }

    protected IDataContextRegistry DataContextRegistry { get; }

    /// <summary>The factory's shared pool; used for connections of a context without a schema.</summary>
    protected NpgsqlDataSource DataSource { get; }

    protected ILoggerFactory LoggerFactory { get; }

    /// <summary>Call before the model is built (in the constructor).</summary>
    protected void SetSchemaName(string schemaName) => SchemaName = schemaName;

    public NpgsqlConnection GetOpenNpgsqlConnection()
    {
        var connection = CreateConnection();
        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    public async Task<NpgsqlConnection> GetOpenNpgsqlConnectionAsync()
    {
        var connection = CreateConnection();
        try
        {
            await connection.OpenAsync();
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    public DbConnection GetOpenDbConnection() => GetOpenNpgsqlConnection();

    public async Task<DbConnection> GetOpenDbConnectionAsync() => await GetOpenNpgsqlConnectionAsync();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (optionsBuilder.IsConfigured)
        {
            return;
        }

        var connectionString = BuildConnectionString();
        if (connectionString == null)
        {
            optionsBuilder.UseNpgsql();
        }
        else
        {
            optionsBuilder.UseNpgsql(connectionString);
        }

        optionsBuilder.UseSnakeCaseNamingConvention();
        if (LoggerFactory != null)
        {
            optionsBuilder.UseLoggerFactory(LoggerFactory);
        }
    }

    private NpgsqlConnection CreateConnection()
    {
        if (string.IsNullOrEmpty(SchemaName) && DataSource != null)
        {
            return DataSource.CreateConnection();
        }

        return new NpgsqlConnection(BuildConnectionString()
            ?? throw new InvalidOperationException($"{GetType().Name} has no connection string."));
    }

    private string BuildConnectionString()
    {
        if (string.IsNullOrEmpty(_connectionString) || string.IsNullOrEmpty(SchemaName))
        {
            return string.IsNullOrEmpty(_connectionString) ? null : _connectionString;
        }

        var builder = new NpgsqlConnectionStringBuilder(_connectionString)
        {
            SearchPath = SchemaName == "public" ? "public" : SchemaName + ",public"
        };
        return builder.ConnectionString;
    }

    private static string WithHost(NpgsqlConnectionStringBuilder connectionString, string dataSource)
    {
        ArgumentNullException.ThrowIfNull(connectionString);
        var builder = new NpgsqlConnectionStringBuilder(connectionString.ConnectionString);
        if (!string.IsNullOrEmpty(dataSource))
        {
            builder.Host = dataSource;
        }

        return builder.ConnectionString;
    }
}
