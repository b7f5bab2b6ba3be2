/*
 * Builds data contexts for CCTV upload requests, plus a system data context, from settings held by
 * the base factory. Both methods construct a new instance on every call and pass along a caller
 * name.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class CctvUploadRequestDataContextFactory : DataContextFactoryBase<CctvUploadRequestDataContext>, ICctvUploadRequestDataContextFactory
{
    /// <summary>
    /// Hands all three dependencies to the base class, from which both Create methods read their
    /// registry, connection string, data source and logger factory.
    /// </summary>
    public CctvUploadRequestDataContextFactory(
        IConnectionStringProvider connectionStringProvider,
        IDataContextRegistry dataContextRegistry,
        ILoggerFactory loggerFactory)
        : base(connectionStringProvider, dataContextRegistry, loggerFactory)
    {
    }

    /// <summary>
    /// The caller name is passed through unchanged and is an empty string when omitted.
    /// </summary>
    public override CctvUploadRequestDataContext Create(string callerMemberName = "")
    {
        return new CctvUploadRequestDataContext(
            DataContextRegistry,
            ConnectionString,
            DataSource,
            LoggerFactory,
            callerMemberName);
    }

    /// <summary>
    /// Uses the same settings as Create, but returns a SystemDataContext through its
    /// ISystemDataContext interface.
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
