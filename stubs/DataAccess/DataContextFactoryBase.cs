// Stand-in for the maker's shared data-access library: the base of the data-context factories.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.Base;

/// <summary>
/// Reads the connection string once and builds one <see cref="NpgsqlDataSource"/> from it; every
/// context the factory creates gets both, with the registry and the logger factory.
/// </summary>
public abstract class DataContextFactoryBase<TDataContext> : IDataContextFactory<TDataContext>
    where TDataContext : DbContext
{
    protected DataContextFactoryBase(IConnectionStringProvider connectionStringProvider,
        IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(connectionStringProvider);
        DataContextRegistry = dataContextRegistry;
        LoggerFactory = loggerFactory;
        ConnectionString = connectionStringProvider.GetConnectionString();
        DataSource = NpgsqlDataSource.Create(ConnectionString);
    }

    public IDataContextRegistry DataContextRegistry { get; }

    public string ConnectionString { get; }

    public NpgsqlDataSource DataSource { get; }

    public ILoggerFactory LoggerFactory { get; }

    public abstract TDataContext Create(string callerMemberName = "");

    public abstract ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}
