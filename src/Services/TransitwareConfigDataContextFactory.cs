/*
 * Creates data contexts for the Transitware configuration store. The base factory supplies the
 * connection string, data source, registry and logger factory. Each call here wraps those shared
 * settings into a new context instance.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwareConfigDataContextFactory : DataContextFactoryBase<AppCode.TransitwareConfigDataContext>,
        ITransitwareConfigDataContextFactory
    {
        public TransitwareConfigDataContextFactory(IConnectionStringProvider connectionStringProvider,
            IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory) : base(connectionStringProvider,
            dataContextRegistry, loggerFactory)
        {
        }

        /// <summary>
        /// callerMemberName defaults to empty. The services in this code pass nameof of their own
        /// method, so every context is labelled with the operation that opened it.
        /// </summary>
        public override AppCode.TransitwareConfigDataContext Create(string callerMemberName = "")
        {
            return new AppCode.TransitwareConfigDataContext(DataContextRegistry, ConnectionString, DataSource,
                LoggerFactory, callerMemberName);
        }

        /// <summary>
        /// Uses the same connection settings as Create but returns the general SystemDataContext.
        /// This is the kind of context used for schema-level creation, removal and script runs.
        /// </summary>
        public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
        {
            return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory,
                callerMemberName);
        }
    }
}
