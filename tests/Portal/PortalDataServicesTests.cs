/*
 * Checks the portal data service against rows inserted with raw SQL. It covers failed CCTV
 * downloads and flipbook history, status patches, activity logs, and campaign rows with their
 * parsed date and time text. It also covers per-device campaign rows, read all at once or by
 * vehicle, in both synchronous and asynchronous forms. Each access to Services builds a new
 * service over the fixture's portal context factory, so tests keep one instance in a local.
 */
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Portal;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Portal;

public class PortalDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    private TransitwarePortalDataServices Services => new(db.PortalFactory, db.LoggerFactory);

    [Fact]
    public async Task FailedDownloadsAreThoseNotSuccessInAnyCaseAndPatchingStatusChangesThem()
    {
        // Both tables get the same five statuses per prefix: failed, SUCCESS, NULL, Pending and
        // success.
        foreach (var (table, prefix) in new[] { ("cctv_recording_download", "r"), ("cctv_flipbook_history", "f") })
        {
            db.Scalar($"INSERT INTO portal.{table} (request_id, vehicle_id, status) VALUES ('{prefix}1', 'V1', 'failed'), " +
                      $"('{prefix}2', 'V1', 'SUCCESS'), ('{prefix}3', 'V1', NULL), ('{prefix}4', 'V2', 'Pending'), ('{prefix}5', 'V2', 'success')");
        }

        var services = Services;
        // Trace: SUCCESS and success are both excluded, so success is matched ignoring case, and
        // the NULL row r3 is not reported as failed, which leaves r1 and r4.
        Assert.Equal(["r1", "r4"], (await services.LoadFailedCctvRecordingDownloadAsync()).Select(x => x.RequestId).Order());
        Assert.Equal(["f1", "f4"], (await services.LoadFailedCctvFlipbookHistoryAsync()).Select(x => x.RequestId).Order());

        // The patch arguments are request id, status, message and progress, and the patched entity
        // is returned.
        var recording = await services.PatchStatusCctvRecordingDownloadAsync("r4", "Success", "done", "100");
        var flipbook = await services.PatchStatusCctvFlipbookDownloadAsync("f1", "error", "camera offline", "10");

        Assert.Equal(("V2", "Success", "done", "100"), (recording.VehicleId, recording.Status, recording.Message, recording.Progress));
        Assert.Equal(("error", "camera offline", "10"), (flipbook.Status, flipbook.Message, flipbook.Progress));
        // r4 now has the status Success and drops out of the failed list.
        Assert.Equal(["r1"], (await services.LoadFailedCctvRecordingDownloadAsync()).Select(x => x.RequestId));
        // f1 was patched to error, which is still not success, so both flipbook rows stay failed.
        Assert.Equal(["f1", "f4"], (await services.LoadFailedCctvFlipbookHistoryAsync()).Select(x => x.RequestId).Order());
        // An unknown request id gives null rather than an exception.
        Assert.Null(await services.PatchStatusCctvRecordingDownloadAsync("none", "x", "x", "x"));
        Assert.Null(await services.PatchStatusCctvFlipbookDownloadAsync("none", "x", "x", "x"));
    }

    [Fact]
    public async Task LastLogByTypeIsTheNewestAddedLogOfThatType()
    {
        var services = Services;
        var now = DateTime.UtcNow;
        var batch = Guid.NewGuid();
        // The first row added is the newest by CreatedAt, so the result shows ordering by
        // CreatedAt rather than by insertion.
        await services.AddActivityLogAsync(new ActivityLog { SubjectType = "Vehicle", Description = "newest", Event = "updated", CauserId = 7, BatchUuid = batch, CreatedAt = now });
        await services.AddActivityLogAsync(new ActivityLog { SubjectType = "Vehicle", Description = "older", CreatedAt = now.AddHours(-1) });
        // The Stop row is newer still but has another subject type, so it must not be picked.
        await services.AddActivityLogAsync(new ActivityLog { SubjectType = "Stop", Description = "other", CreatedAt = now.AddHours(1) });

        var last = await services.GetLastLogByTypeAsync("Vehicle");

        Assert.Equal(("newest", "updated", 7L, batch), (last.Description, last.Event, last.CauserId.Value, last.BatchUuid.Value));
        // A type with no logs gives null.
        Assert.Null(await services.GetLastLogByTypeAsync("Route"));
    }

    [Fact]
    public async Task CampaignsLoadAllOrOnlyTheGivenCampaignIds()
    {
        // DateRaw and TimeRaw hold free text: a date range, a time range, NULLs and a single date.
        db.Scalar("INSERT INTO portal.nc_campaigns (campaign_id, campaign_name, campaign_category, date, time, updated_at) VALUES " +
                  "('C1', 'Summer', 'Advertisement', '2025-06-01 - 2025-08-31', '08:00 - 20:00', now()), " +
                  "('C2', 'Safety', 'Internal', NULL, NULL, now()), ('C3', 'Winter', 'Advertisement', '2025-12-01', NULL, now())");
        var services = Services;

        // C9 has no row and is skipped without error.
        var some = await services.LoadCampaignByIdsAsync(["C1", "C3", "C9"]);

        Assert.Equal(["Summer", "Winter"], some.Select(x => x.CampaignName).Order());
        var summer = some.Single(x => x.CampaignId == "C1");
        Assert.Equal(("2025-06-01 - 2025-08-31", "08:00 - 20:00", true, false), (summer.DateRaw, summer.TimeRaw, summer.IsAdvertisement, summer.IsInternal));
        // From the raw text, Summer ends on 2025-08-31 and starts at 08:00.
        Assert.Equal((new DateTime(2025, 8, 31), new TimeSpan(8, 0, 0), false), (summer.EndDate, summer.StartTime, summer.IsActiveCampaign));
        var winter = some.Single(x => x.CampaignId == "C3");
        // A single date serves as both start and end date, and a NULL time leaves EndTime null.
        Assert.Equal((new DateTime(2025, 12, 1), new DateTime(2025, 12, 1), (TimeSpan?)null), (winter.StartDate, winter.EndDate, winter.EndTime));
        // An empty id list returns no campaigns.
        Assert.Empty(await services.LoadCampaignByIdsAsync([]));
        var all = await services.LoadAllCampaignAsync();
        Assert.Equal(["C1", "C2", "C3"], all.Select(x => x.CampaignId).Order());
        // C2 is internal and, with no date or time at all, counts as an active campaign.
        Assert.Equal((true, true), (all.Single(x => x.CampaignId == "C2").IsInternal, all.Single(x => x.CampaignId == "C2").IsActiveCampaign));
    }

    [Fact]
    public async Task DeviceCampaignsReadTheLatestRowsAllOrByVehicleSyncAndAsync()
    {
        // The insert has no column list, so the values follow the table's column order: vehicle
        // id, vehicle name, bus number, bus device, device name, campaign id, key, name, priority
        // and deployment time.
        db.Scalar("INSERT INTO portal.campaign_by_device_latest VALUES " +
                  "(1, 'Bus 1', 'B001', 'B001-DEM1', 'DEM1', 10, 'k10', 'Summer', 2, '2025-05-01 10:00:00+00'), " +
                  "(1, 'Bus 1', 'B001', 'B001-DEM2', 'DEM2', 11, 'k11', 'Winter', 0, NULL), " +
                  "(2, 'Bus 2', 'B002', 'B002-DEM1', 'DEM1', 10, 'k10', 'Summer', 1, '2025-05-02 00:00:00+00')");
        var services = Services;

        var all = services.LoadDeviceCampaigns();
        var allAsync = await services.LoadDeviceCampaignsAsync();
        var bus1 = services.LoadDeviceCampaignsByVehicle(1);
        var bus1Async = await services.LoadDeviceCampaignsByVehicleAsync(1);

        Assert.Equal(["B001-DEM1", "B001-DEM2", "B002-DEM1"], all.Select(x => x.CampaignBusDevice).Order());
        Assert.Equal(all.Select(x => x.CampaignBusDevice).Order(), allAsync.Select(x => x.CampaignBusDevice).Order());
        Assert.Equal(["DEM1", "DEM2"], bus1.Select(x => x.DeviceName).Order());
        Assert.Equal(["DEM1", "DEM2"], bus1Async.Select(x => x.DeviceName).Order());
        var dem1 = bus1.Single(x => x.DeviceName == "DEM1");
        // The deployment time was written with a +00 offset, so it is compared after conversion to
        // UTC.
        Assert.Equal((1L, "Bus 1", "B001", 10L, "k10", "Summer", 2, new DateTime(2025, 5, 1, 10, 0, 0, DateTimeKind.Utc)),
            (dem1.VehicleId, dem1.VehicleName, dem1.CampaignBusNo, dem1.CampaignId, dem1.CampaignKey, dem1.CampaignName, dem1.CampaignPriority, dem1.DeployedAt.Value.ToUniversalTime()));
        // The NULL deployment time reads back as null.
        Assert.Null(bus1Async.Single(x => x.DeviceName == "DEM2").DeployedAt);
        // Vehicle 3 has no rows, so both forms return an empty list.
        Assert.Empty(services.LoadDeviceCampaignsByVehicle(3));
        Assert.Empty(await services.LoadDeviceCampaignsByVehicleAsync(3));
    }
}
