using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IVehicleProvider
{
    Task<List<VehicleDto>> GetVehiclesAsync();
    Task<Response<VehicleDto>> GetVehicleByIdAsync(string id);
    Task RefreshAsync();
    /// <summary>
    /// Puts one vehicle into the provider's set.
    /// </summary>
    void SetVehicle(VehicleDto vehicle);
}
