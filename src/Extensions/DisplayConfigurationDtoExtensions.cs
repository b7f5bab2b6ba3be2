/*
 * Maps display configurations between the stored DTO and the API model, converting the
 * online-check settings between their text and structured forms through OnlineCheck.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.Domain.Asset;
using Prireto.Transitware.Domain.Settings;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class DisplayConfigurationDtoExtensions
{
    /// <summary>
    /// The mechanisms and match texts are parsed by OnlineCheck. OnlineCheckMatch is passed to its
    /// parser as if it were non-null.
    /// </summary>
    public static DisplayConfiguration ToApi(this DisplayConfigurationDto dto)
    {
        return new DisplayConfiguration
        {
            Id = dto.Id,
            DisplayName = dto.DisplayName,
            VehicleId = dto.VehicleId,
            SourceVehicleId = dto.SourceVehicleId,
            OnlineCheckMechanisms = OnlineCheck.ParseMechanisms(dto.OnlineCheckMechanisms),
            OnlineCheckMatch = OnlineCheck.ParseMatch(dto.OnlineCheckMatch!),
            LastOnline = dto.LastOnline
        };
    }

    /// <summary>
    /// A null SourceVehicleId is stored as "". Null online-check values stay null, and the match is
    /// stored as its enum name. LastOnline is not written back.
    /// </summary>
    public static DisplayConfigurationDto ToDto(this DisplayConfiguration displayConfiguration)
    {
        return new DisplayConfigurationDto
        {
            Id = displayConfiguration.Id,
            DisplayName = displayConfiguration.DisplayName,
            VehicleId = displayConfiguration.VehicleId,
            SourceVehicleId = displayConfiguration.SourceVehicleId ?? "",
            OnlineCheckMechanisms = displayConfiguration.OnlineCheckMechanisms == null ? null : OnlineCheck.Format(displayConfiguration.OnlineCheckMechanisms.Value),
            OnlineCheckMatch = displayConfiguration.OnlineCheckMatch == null ? null : displayConfiguration.OnlineCheckMatch!.Value.ToString()
        };
    }
}
