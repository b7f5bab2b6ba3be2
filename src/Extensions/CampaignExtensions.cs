/*
 * Fills an existing Campaign in place from the current row of a data record, reading each column
 * by its snake_case name.
 */
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Campaign;
using System.Data;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

internal static class CampaignExtensions {
    public static void UpdateFrom(this Campaign thisItem, IDataRecord dataRecord) {
        thisItem.Id = dataRecord.GetLong("id");
        thisItem.Code = dataRecord.GetString("code");
        thisItem.Name = dataRecord.GetString("name");
        thisItem.CreateDate = dataRecord.GetDateTime("create_date");
        // Unlike create_date, last_update is read with the nullable getter.
        thisItem.LastUpdate = dataRecord.GetNullableDateTime("last_update");
    }
}
