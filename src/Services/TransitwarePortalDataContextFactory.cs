/*
 * Creates data contexts for the Transitware portal store. It uses the connection string, data
 * source, registry and logger factory held by the base factory. Every call returns a new context
 * instance.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwarePortalDataContextFactory : DataContextFactoryBase<AppCode.TransitwarePortalDataContext>,
        ITransitwarePortalDataContextFactory
    {
        public TransitwarePortalDataContextFactory(IConnectionStringProvider connectionStringProvider,
            IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory) : base(connectionStringProvider,
            dataContextRegistry, loggerFactory)
        {
        }

        /// <summary>
        /// Returns a new typed portal context on each call. The caller name is passed through to
        /// the context as a label.
        /// </summary>
        public override AppCode.TransitwarePortalDataContext Create(string callerMemberName = "")
        {
            return new AppCode.TransitwarePortalDataContext(DataContextRegistry, ConnectionString, DataSource,
                LoggerFactory, callerMemberName);
        }

        /// <summary>
        /// Returns the general SystemDataContext over the portal connection settings, for
        /// schema-level and script work rather than typed queries.
        /// </summary>
        public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
        {
            return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory,
                callerMemberName);
        }
    }
}
