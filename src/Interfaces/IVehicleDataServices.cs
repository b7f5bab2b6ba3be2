using Prireto.Common.Core;
using Prireto.Common.Core.Model.Pagination;
using Prireto.Common.DataAccess.Base;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IVehicleDataServices
{
    /// <summary>
    /// Both extra sources default to off.
    /// </summary>
    Task<Response<bool>> SaveVehiclesAsync(IList<VehicleDto> vehicles, bool includePropsFromOnboardingFile = false, bool includeDeviceLatestOnline = false);
    Task<Response<bool>> SaveVehicleAsync(VehicleDto vehicle, bool includePropsFromOnboardingFile = false);
    /// <summary>
    /// skipProducts defaults to true, so products are left out unless the caller asks for them.
    /// </summary>
    Task<Response<bool>> SaveVehicleWithDetailsAsync(VehicleDto vehicle, bool includePropsFromOnboardingFile = false, bool skipProducts = true, bool includeAllProducts = false);
    Task<Response<VehicleDto>> CreateVehicleAsync(VehicleDto vehicle);
    Task<Response<VehicleDto>> UpdateVehicleAsync(VehicleDto vehicle);
    Task<Response<bool>> DeleteVehicleAsync(string id);
    Task<Response<IList<VehicleDto>>> LoadVehiclesAsync(bool includeAssetType = false);
    Task<PagedResult<VehicleDto>> LoadVehiclesAsync(DynamicFilterParams filterParams);
    /// <summary>
    /// Keywords take the form field:value, as in Depo:South.
    /// </summary>
    Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(IList<string> keywords);
    /// <summary>
    /// A single string selects this overload by vehicle type, not by keyword.
    /// </summary>
    Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(string vehicleType);
    Task<Response<IList<VehicleDto>>> FilterVehiclesAsync(string vehicleType, IList<string> keywords);
    Task<Response<VehicleDto>> GetVehicleByIdAsync(string id, bool includeAssetType = false);
    Task<Response<VehicleDto>> GetVehicleWithDetailsByIdAsync(string id);
    Response<bool> UpdateVehicleAssetType(VehicleDto vehicleDto);
}
