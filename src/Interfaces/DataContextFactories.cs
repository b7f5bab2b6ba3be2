/*
 * Declares eight factory interfaces of the same shape. Each returns its own concrete data context
 * type from Create and a general ISystemDataContext from CreateSystemDataContext.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;

// One factory per data context: each call returns a new context that the caller owns and disposes.

public interface ITransitwareAssetDataContextFactory
{
    /// <summary>
    /// Returns the concrete TransitwareAssetDataContext, so callers get its own members and not
    /// only those of an interface. The caller name is optional.
    /// </summary>
    TransitwareAssetDataContext Create(string callerMemberName = "");
    /// <summary>
    /// Returns only the ISystemDataContext interface. Like Create, it takes an optional caller
    /// name.
    /// </summary>
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface ITransitwarePublicDataContextFactory
{
    TransitwarePublicDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface ITransitwarePortalDataContextFactory
{
    TransitwarePortalDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface ITransitwareConfigDataContextFactory
{
    TransitwareConfigDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface ITransitwareAnalyticDataContextFactory
{
    TransitwareAnalyticDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface ITransitwareDataContextFactory
{
    TransitwareDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

/// <summary>
/// CctvUploadRequestDataContext and DeviceConfigDataContext lack the Transitware prefix but follow
/// the same two-method shape.
/// </summary>
public interface ICctvUploadRequestDataContextFactory
{
    CctvUploadRequestDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

public interface IDeviceConfigDataContextFactory
{
    DeviceConfigDataContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}
