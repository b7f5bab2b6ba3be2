/*
 * Defines the asset database context as a partial class over PostgreSQLDbContext whose
 * constructors only forward their arguments to the base. TransitwareAssetDataContextFactory
 * creates instances through the five-argument constructor, and SystemConfigurationDataServices
 * reads SystemConfigurations, AssetTypes and ProductCategories from those instances.
 */
using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    public partial class TransitwareAssetDataContext : PostgreSQLDbContext
    {
        /// <summary>
        /// Used for migration and database creation.
        /// </summary>
        public TransitwareAssetDataContext() : base()
        {
        }

        /// <summary>
        /// Receives the registry, connection string builder, data source, logger factory and caller
        /// name from TransitwareAssetDataContextFactory.Create and passes them to
        /// PostgreSQLDbContext unchanged, in the same order.
        /// </summary>
        public TransitwareAssetDataContext(IDataContextRegistry dataContextRegistry,
            NpgsqlConnectionStringBuilder connectionString, 
            string dataSource, 
            ILoggerFactory loggerFactory,
            string callerMemberName) : base(dataContextRegistry, 
            connectionString, 
            dataSource, 
            loggerFactory, 
            callerMemberName)
        {
        }
    }
}
