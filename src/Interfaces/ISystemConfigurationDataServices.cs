using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ISystemConfigurationDataServices
{
    Response<IList<SystemConfigurationDto>> LoadSystemConfigurations();
    Task<Response<IList<SystemConfigurationDto>>> LoadSystemConfigurationsAsync();
    Response<SystemConfigurationTable> LoadSystemConfigurationsTable();
    Task<Response<SystemConfigurationTable>> LoadSystemConfigurationsTableAsync();
    /// <summary>
    /// Filters the configurations by vehicle id.
    /// </summary>
    Response<IList<SystemConfigurationDto>> FilterSystemConfigurationsByVehicleId(string vehicleId);
    Task<Response<IList<SystemConfigurationDto>>> FilterSystemConfigurationsByVehicleIdAsync(string vehicleId);
}
