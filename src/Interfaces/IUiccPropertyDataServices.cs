using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IUiccPropertyDataServices
{
    /// <summary>
    /// Upserts a list of vehicle UICC items.
    /// </summary>
    Task<Response<bool>> UpsertAsync(IList<VehicleUiccUpsert> items);
    Task<Response<IList<UiccPropertyDto>>> GetByVehicleIdAsync(string vehicleId);
}
