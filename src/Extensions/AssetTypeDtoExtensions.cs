/*
 * Derives asset-type fields from a spreadsheet-style data row, using column names taken from the
 * settings. UpdateFrom copies each column, splits the service type and maps the build marker to a
 * year. It then stores the fleet-id text, which UpdateVehicleNoRange reads to fill in the vehicle
 * number range and the overall quantity.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.Domain.Settings;
using System.Data;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class AssetTypeDtoExtensions
{
    #region Public 

    #region "Utils" 

    /// <summary>
    /// Reads FleetIds as either a dash range or a comma list. Leaves every field unchanged when the
    /// text is empty or when neither form applies.
    /// </summary>
    public static void UpdateVehicleNoRange(this AssetTypeDto thisItem)
    {
        if (string.IsNullOrEmpty(thisItem.FleetIds))
            return;

        // The dash is tried first. So "101-110" takes the range branch and never reaches the comma
        // count.
        string[] delimiters = ["-", ","];
        foreach (var separator in delimiters)
        {
            if (thisItem.FleetIds.Contains(separator))
            {
                var splitFleetIds = thisItem.FleetIds.SplitAndTrimByDelimiter(separator);

                // A comma list only yields a count, with no min or max. For example, "5,9,12"
                // gives OverallQuantity 3.
                if (separator.Equals(","))
                {
                    thisItem.OverallQuantity = splitFleetIds.Count;
                    return;
                }

                // Only the first and last pieces are used. For example, "101-110" gives min 101,
                // max 110 and quantity 110 - 101 + 1 = 10.
                var min = splitFleetIds.First().ToInteger();
                var max = splitFleetIds.Last().ToInteger();

                // When either end is zero, the range is not stored and the loop goes on to try the
                // comma form.
                if (min != 0 && max != 0)
                {
                    thisItem.MinVehicleNo = min;
                    thisItem.MaxVehicleNo = max;
                    thisItem.OverallQuantity = max - min + 1;
                    return;
                }
            }
        }
    }

    public static void UpdateFrom(this AssetTypeDto thisItem, DataRow dataRow, SystemConfigInfoSettings settings, int index)
    {
        if (dataRow == null)
            return;

        // Id is the caller's row index, not a value read from the row.
        thisItem.Id = index;

        var serviceType = dataRow.GetString(settings.ServiceTypeColumnName);
        // "?" is treated like an empty cell. "A/B" sets ServiceType1 to A and ServiceType2 to B,
        // and any further parts are ignored.
        if (!string.IsNullOrEmpty(serviceType) && !serviceType.Equals("?"))
        {
            var serviceTypeList = serviceType.SplitAndTrimByDelimiter("/");
            thisItem.ServiceType1 = serviceTypeList[0];
            if (serviceTypeList.Count >= 2)
                thisItem.ServiceType2 = serviceTypeList[1];
        }

        // New vs Retro
        var builtYear = dataRow.GetString(settings.BuiltColumnName);
        // Only the exact, case-sensitive text "Retro" gives 2016. Any other value, including an
        // empty cell, gives 2024.
        thisItem.BuiltYear = builtYear.Equals("Retro") ? 2016 : 2024;

        thisItem.Concession = dataRow.GetString(settings.ConcessionColumnName);
        thisItem.Brand = dataRow.GetString(settings.BrandColumnName);
        thisItem.BrandType = dataRow.GetString(settings.BrandTypeColumnName);
        thisItem.FleetIds = dataRow.GetString(settings.FleetIdsColumnName);
        // Must run after FleetIds is assigned, because the range is derived from it.
        UpdateVehicleNoRange(thisItem);
    }
    #endregion
    #endregion
}
