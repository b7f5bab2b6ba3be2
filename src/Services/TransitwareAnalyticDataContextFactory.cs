/*
 * Creates contexts for the analytic database. It hands an IConnectionStringAnalyticProvider,
 * registry and logger factory to DataContextFactoryBase. It then builds each context from the
 * ConnectionString, DataSource, DataContextRegistry and LoggerFactory that the base class exposes.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwareAnalyticDataContextFactory : DataContextFactoryBase<TransitwareAnalyticDataContext>, ITransitwareAnalyticDataContextFactory
    {
        public TransitwareAnalyticDataContextFactory(IConnectionStringAnalyticProvider connectionStringProvider, IDataContextRegistry dataContextRegistry, ILoggerFactory loggerFactory) : base(connectionStringProvider, dataContextRegistry, loggerFactory)
        {
            
        }

        /// <summary>
        /// Returns a new context on every call, tagged with callerMemberName; the caller owns it
        /// and must dispose it.
        /// </summary>
        public override TransitwareAnalyticDataContext Create(string callerMemberName = "")
        {
            return new TransitwareAnalyticDataContext(
                DataContextRegistry,
                ConnectionString, 
                DataSource,
                LoggerFactory,
                callerMemberName);
        }
        
        /// <summary>
        /// Builds a SystemDataContext over the same connection settings and caller name as Create,
        /// so both kinds of context target the analytic database.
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
