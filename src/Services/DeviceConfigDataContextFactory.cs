using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>Represents a data context factory.</summary>
    /// <seealso cref="DataContextFactoryBase{TDataContext}"/>
    /// <seealso cref="IDataContextFactory{TDataContext}"/>
    public class DeviceConfigDataContextFactory : DataContextFactoryBase<DeviceConfigDataContext>, IDeviceConfigDataContextFactory
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceConfigDataContextFactory"/> class.</summary>
        /// <param name="connectionStringProvider">The connection string provider.</param>
        /// <param name="dataContextRegistry">The data context registry.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public DeviceConfigDataContextFactory(IConnectionStringProvider connectionStringProvider, IDataContextRegistry dataContextRegistry,
            ILoggerFactory loggerFactory) : base(connectionStringProvider, dataContextRegistry, loggerFactory)
        {

        }

        /// <summary>Creates the data context.</summary>
        /// <param name="callerMemberName">Name of the caller.</param>
        /// <returns>The data context.</returns>
        public override DeviceConfigDataContext Create(string callerMemberName = "")
        {
            // The caller name is passed through to the context along with the registry, connection
            // string and data source held by the base factory, so every context built here shares
            // the same database settings.
            return new DeviceConfigDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
        }

        /// <summary>Creates the system data context. Which has no mappings and is ment to be used to set application locks etc.</summary>
        /// <param name="callerMemberName">Name of the caller.</param>
        /// <returns>The data context.</returns>
        public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
        {
            // This context has no entity mappings. Use it only for database-level work such as
            // application locks, never for reading or writing result tables.
            return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
        }
    }
}
