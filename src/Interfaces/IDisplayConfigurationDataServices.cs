/*
 * Async store of display configurations. It creates one, saves or deletes several, loads all or by
 * vehicle, and updates the last-online time or AVMS hash of displays by name.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IDisplayConfigurationDataServices
{
    Task<Response<DisplayConfigurationDto>> CreateAsync(DisplayConfigurationDto displayConfiguration);
    Task<Response<List<DisplayConfigurationDto>>> SaveMultipleAsync(List<DisplayConfigurationDto> displayConfigurations);
    /// <summary>
    /// Answers with a list of ids inside the Response.
    /// </summary>
    Task<Response<List<int>>> DeleteMultipleAsync(List<int> displayConfigurationIds);
    Task<Response<List<DisplayConfigurationDto>>> LoadAllAsync();
    /// <summary>
    /// Takes display names, not ids, like the hash update below.
    /// </summary>
    Task<Response<bool>> UpdateLastOnlineAsync(IList<string> displayNames);
    Task<Response<bool>> UpdateAvmsHashPayloadAsync(string displayName, string hashPayload);
    Task<Response<List<DisplayConfigurationDto>>> GetByVehicleIdAsync(string vehicleId);
}
