/*
 * Unit tests for the ToApi and ToDto extensions, which convert between the text columns of
 * DisplayConfigurationDto and the enum values of DisplayConfiguration.
 */
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.Domain.Asset;
using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Unit;

public class DisplayConfigurationConversionTests
{
    [Fact]
    public void StoredTextParsesToTheApiModelAndBack()
    {
        var dto = new DisplayConfigurationDto
        {
            Id = 3, DisplayName = "front", VehicleId = "1001", SourceVehicleId = "1002",
            OnlineCheckMechanisms = "Mqtt, Avms", OnlineCheckMatch = "All", LastOnline = new DateTime(2024, 1, 2)
        };

        var api = dto.ToApi();
        var back = api.ToDto();

        // The comma-separated names become a flag combination, and ToDto writes them back as the
        // same "Mqtt, Avms" text.
        Assert.Equal(OnlineCheckMechanism.Mqtt | OnlineCheckMechanism.Avms, api.OnlineCheckMechanisms);
        Assert.Equal(OnlineCheckMatch.All, api.OnlineCheckMatch);
        Assert.Equal(new DateTime(2024, 1, 2), api.LastOnline);
        Assert.Equal((3, "front", "1001", "1002", "Mqtt, Avms", "All"),
            (back.Id, back.DisplayName, back.VehicleId, back.SourceVehicleId, back.OnlineCheckMechanisms, back.OnlineCheckMatch));
    }

    [Fact]
    public void MissingValuesStayNullExceptTheSourceVehicle()
    {
        // Text that names no known mechanism gives a null value instead of throwing.
        var api = new DisplayConfigurationDto { DisplayName = "rear", OnlineCheckMechanisms = "Carrier pigeon" }.ToApi();
        var dto = new DisplayConfiguration { DisplayName = "rear" }.ToDto();

        Assert.Null(api.OnlineCheckMechanisms);
        Assert.Null(api.OnlineCheckMatch);
        // A missing SourceVehicleId becomes an empty string in the dto, while the other missing
        // values stay null.
        Assert.Equal("", dto.SourceVehicleId);
        Assert.Null(dto.OnlineCheckMechanisms);
        Assert.Null(dto.OnlineCheckMatch);
    }
}
