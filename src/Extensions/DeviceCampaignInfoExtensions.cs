/*
 * Fills a campaign-per-device record from one row of a query result, reading each field by its
 * column name.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.Domain.Campaign;
using System.Data;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

internal static class DeviceCampaignInfoExtensions
{
    #region Public 

    /// <summary>
    /// The query must return these exact column aliases. deployed_at is read as a nullable date, so
    /// a row with no deployment time maps to null.
    /// </summary>
    public static void UpdateFrom(this DeviceCampaignInfo thisItem, IDataRecord dataRecord)
    {
        thisItem.VehicleId = dataRecord.GetLong("vehicle_id");
        thisItem.VehicleName = dataRecord.GetString("vehicle_name");
        thisItem.CampaignBusNo = dataRecord.GetString("campaign_bus_no");
        thisItem.CampaignBusDevice = dataRecord.GetString("campaign_bus_device");
        thisItem.DeviceName = dataRecord.GetString("device_name");
        thisItem.CampaignId = dataRecord.GetLong("campaign_id");
        thisItem.CampaignKey = dataRecord.GetString("campaign_key");
        thisItem.CampaignName = dataRecord.GetString("campaign_name");
        thisItem.CampaignPriority = dataRecord.GetInteger("campaign_priority");
        thisItem.DeployedAt = dataRecord.GetNullableDateTime("deployed_at");
    }
    #endregion
}
