/*
 * Unit tests that feed hand-built DataRows to the UpdateFrom extensions of AssetTypeDto and
 * VehicleDto. The settings objects supply the column names that the import looks up in each row,
 * and the tests check how the cell text is parsed.
 */
using System.Data;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.Domain.Settings;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Unit;

public class SpreadsheetImportTests
{
    /// <summary>
    /// Builds a single-row table whose columns are typed by the runtime type of each value, or
    /// string when the value is null, so a DateTime cell stays a DateTime; the added row is
    /// returned.
    /// </summary>
    private static DataRow Row(params (string Column, object Value)[] cells)
    {
        var table = new DataTable();
        foreach (var (column, value) in cells)
        {
            table.Columns.Add(column, value?.GetType() ?? typeof(string));
        }

        return table.Rows.Add(cells.Select(x => x.Value).ToArray());
    }

    /// <summary>
    /// Maps each imported field to the column names that ImportAssetType uses.
    /// </summary>
    private static readonly SystemConfigInfoSettings ConfigSettings = new()
    {
        ServiceTypeColumnName = "Service", BuiltColumnName = "Built", ConcessionColumnName = "Concession",
        BrandColumnName = "Brand", BrandTypeColumnName = "BrandType", FleetIdsColumnName = "Fleet"
    };

    private static AssetTypeDto ImportAssetType(string service, string built, string fleet)
    {
        var dto = new AssetTypeDto();
        dto.UpdateFrom(Row(("Service", service), ("Built", built), ("Concession", "North"), ("Brand", "Volvo"),
            ("BrandType", "7900"), ("Fleet", fleet)), ConfigSettings, 4);
        return dto;
    }

    [Fact]
    public void AssetTypeRowWithRangeAndServiceTypes()
    {
        // Only the first two service types are kept, and the range 100-105 is inclusive: 105 - 100
        // + 1 = 6.
        var dto = ImportAssetType("City / Regional / Night", "Retro", "100-105");

        Assert.Equal(4, dto.Id);
        Assert.Equal(("City", "Regional"), (dto.ServiceType1, dto.ServiceType2));
        Assert.Equal(2016, dto.BuiltYear);
        Assert.Equal(("North", "Volvo", "7900"), (dto.Concession, dto.Brand, dto.BrandType));
        Assert.Equal((100, 105, 6), (dto.MinVehicleNo, dto.MaxVehicleNo, dto.OverallQuantity));
    }

    [Fact]
    public void AssetTypeRowWithFleetListAndNewBuild()
    {
        // Lowercase "retro" yields a different built year from "Retro", and the list "7, 9,12" is
        // counted as three vehicles despite the uneven spacing, with no minimum number set.
        var dto = ImportAssetType("City / Regional", "retro", "7, 9,12");

        Assert.Equal(("City", "Regional"), (dto.ServiceType1, dto.ServiceType2));
        Assert.Equal(2024, dto.BuiltYear);
        Assert.Equal(3, dto.OverallQuantity);
        Assert.Null(dto.MinVehicleNo);
    }

    [Fact]
    public void AssetTypeRowWithUnknownServiceTypeOrBrokenRangeLeavesThemAlone()
    {
        // An unknown service type and a range with a non-numeric start leave both fields at their
        // defaults, with a quantity of 0.
        var dto = ImportAssetType("?", "2019", "A-105");

        Assert.Null(dto.ServiceType1);
        Assert.Null(dto.MinVehicleNo);
        Assert.Equal(0, dto.OverallQuantity);
    }

    [Fact]
    public void VehicleRowBlankCellsBecomeNullAndNaClearsOnlyTheR1Address()
    {
        var settings = new OnboardingInfoSettings
        {
            StatusColumnName = "Status", DateColumnName = "Date", DepoColumnName = "Depo", ValidatorOkColumnName = "Ok",
            ValidatorNokColumnName = "Nok", R5PackageVersionColumnName = "R5Package", R5IpAddressColumnName = "R5Ip",
            R1PackageVersionColumnName = "R1Package", R1IpAddressColumnName = "R1Ip"
        };
        // The date is local time, and the last assertion expects the import to store it converted
        // to UTC.
        var date = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Local);
        // Only the R1 IP cell differs between the two rows, so the results isolate how "na" is
        // treated there.
        DataRow Cells(string r1Ip) => Row(("Status", "Active"), ("Date", date), ("Depo", "West"), ("Ok", ""), ("Nok", "2"),
            ("R5Package", "5.1"), ("R5Ip", "10.0.0.5"), ("R1Package", ""), ("R1Ip", r1Ip));

        var vehicle = new VehicleDto();
        vehicle.UpdateFrom(Cells("na"), settings);
        var blankR1 = new VehicleDto();
        blankR1.UpdateFrom(Cells(""), settings);

        Assert.Equal(("Active", "West", "2", "5.1", "10.0.0.5"),
            (vehicle.Status, vehicle.Depo, vehicle.ValidatorNok, vehicle.R5PackageVersion, vehicle.R5IpAddress));
        Assert.Null(vehicle.ValidatorOk);
        Assert.Null(vehicle.R1PackageVersion);
        // The "na" cell clears the R1 address, while a blank R1 cell stays an empty string, unlike
        // the other blank cells, which become null.
        Assert.Null(vehicle.R1IpAddress);
        Assert.Equal("", blankR1.R1IpAddress);
        Assert.Equal(date.ToUniversalTime(), vehicle.CommissionDate);
    }
}
