/*
 * Creates contexts for the asset database. It hands an IConnectionStringProvider, registry and
 * logger factory to DataContextFactoryBase. It builds each context from the settings the base
 * class exposes, and SystemConfigurationDataServices opens one context per call through it.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwareAssetDataContextFactory : DataContextFactoryBase<TransitwareAssetDataContext>, ITransitwareAssetDataContextFactory
    {
        public TransitwareAssetDataContextFactory(IConnectionStringProvider connectionStringProvider, IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory) : base(connectionStringProvider, dataContextRegistry, loggerFactory)
        {
        }

        /// <summary>
        /// Returns a new TransitwareAssetDataContext on each call; callerMemberName defaults to an
        /// empty string, and the services pass their own method names.
        /// </summary>
        public override TransitwareAssetDataContext Create(string callerMemberName = "")
        {
            return new TransitwareAssetDataContext(
                DataContextRegistry,
                ConnectionString, 
                DataSource,
                LoggerFactory,
                callerMemberName);
        }

        /// <summary>
        /// Builds a SystemDataContext from the same connection string, data source, registry and
        /// logger factory as Create.
        /// </summary>
        public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
        {
            return new SystemDataContext(
                DataContextRegistry,
                ConnectionString, 
                DataSource, 
                LoggerFactory,
                callerMemberName);
        }
    }
}
