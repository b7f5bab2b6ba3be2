/*
 * Exposes display configurations as a list and per vehicle id, with a sync Refresh but no async
 * one.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IDisplayConfigurationProvider
{
    IList<DisplayConfigurationDto> DisplayConfigurations { get; }
    IList<DisplayConfigurationDto> GetByVehicleId(string vehicleId);
    void Refresh();
}
