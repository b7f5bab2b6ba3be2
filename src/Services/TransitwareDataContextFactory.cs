/*
 * Creates data contexts for the main Transitware store. Connection string, data source, registry
 * and logger factory come from the base factory. Each call returns a new context built from those
 * settings.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwareDataContextFactory : DataContextFactoryBase<AppCode.TransitwareDataContext>,
        ITransitwareDataContextFactory
    {
        public TransitwareDataContextFactory(IConnectionStringProvider connectionStringProvider,
            IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory) : base(connectionStringProvider,
            dataContextRegistry, loggerFactory)
        {
        }

        /// <summary>
        /// The optional caller name is passed through to the context. The management services
        /// supply nameof of the calling method.
        /// </summary>
        public override AppCode.TransitwareDataContext Create(string callerMemberName = "")
        {
            return new AppCode.TransitwareDataContext(DataContextRegistry, ConnectionString, DataSource,
                LoggerFactory, callerMemberName);
        }

        /// <summary>
        /// This returns a general SystemDataContext over the same connection. The management
        /// services use it to ensure schemas, remove data or structures, run scripts, and export or
        /// import data.
        /// </summary>
        public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
        {
            return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory,
                callerMemberName);
        }
    }
}
