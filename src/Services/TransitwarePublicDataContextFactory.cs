/*
 * Builds TransitwarePublicDataContext instances and system data contexts from the connection
 * string, data source, registry and logger factory kept by DataContextFactoryBase, and each call
 * returns a new instance.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwarePublicDataContextFactory : DataContextFactoryBase<TransitwarePublicDataContext>, ITransitwarePublicDataContextFactory
    {
        public TransitwarePublicDataContextFactory(
            IConnectionStringProvider connectionStringProvider,
            IDataContextRegistry dataContextRegistry,
            ILoggerFactory loggerFactory)
            : base(
                  connectionStringProvider,
                  dataContextRegistry,
                  loggerFactory)
        {

        }

        /// <summary>
        /// callerMemberName defaults to empty and is only forwarded to the context; nothing here
        /// fills it in.
        /// </summary>
        public override TransitwarePublicDataContext Create(
            string callerMemberName = "")
        {
            return new TransitwarePublicDataContext(
                DataContextRegistry,
                ConnectionString,
                DataSource,
                LoggerFactory,
                callerMemberName);
        }

        public override ISystemDataContext CreateSystemDataContext(
            string callerMemberName = "")
        {
            // The name is fully qualified because the system context comes from the common
            // PostgreSQL library. It receives the same arguments as Create.
            return new Common.DataAccess.PostgreSQL.SystemDataContext(
                DataContextRegistry,
                ConnectionString,
                DataSource,
                LoggerFactory,
                callerMemberName);
        }
    }
}
