/*
 * Integration tests cover the CCTV upload request service: saving requests with their file lists,
 * recording status updates, reading the latest request and its history, and deleting. A request is
 * identified by its id and its upload type. Each test uses its own request ids, because the class
 * shares one database. Outstanding requests and the full history are read across the whole table,
 * so they are tested in a second class with a fixture of its own.
 */
using Prireto.Common.Core.Enums;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Cctv;
using static Prireto.Transitware.Domain.Cctv.CctvUploadRequestUpdateType;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Cctv;

public class CctvUploadRequestDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    /// <summary>
    /// xUnit creates a new test class instance per test, so each test gets a new service over the
    /// shared database.
    /// </summary>
    private readonly CctvUploadRequestDataServices _service = new(db.CctvFactory, db.LoggerFactory);

    /// <summary>
    /// Every request gets the same requester, vehicle, cameras and five-minute UTC window. The
    /// default file list is a.mp4 with size 10.
    /// </summary>
    internal static CctvUploadRequest Request(string id, CctvUploadRequestType type = CctvUploadRequestType.Recording,
        Dictionary<string, long> files = null) => new()
    {
        RequestId = id, RequesterId = "user", VehicleId = "V1", CameraIds = [1, 3], UploadType = type,
        PeriodStart = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), PeriodEnd = new DateTime(2024, 5, 1, 8, 5, 0, DateTimeKind.Utc),
        PrimaryVcg = "vcg", Reasons = "incident", FileList = files ?? new() { ["a.mp4"] = 10 }
    };

    /// <summary>
    /// The message is just the status name.
    /// </summary>
    internal static CctvUploadRequestUpdate Update(string id, CctvUploadRequestUpdateType status, int progress = 0) =>
        new() { RequestId = id, Status = status, Progress = progress, Message = status.ToString() };

    /// <summary>
    /// Counts the rows for one request id in a cctv table by building SQL from the given table name
    /// and id.
    /// </summary>
    private long Count(string table, string requestId) =>
        (long)db.Scalar($"SELECT count(*) FROM cctv.{table} WHERE request_id = '{requestId}'");

    [Fact]
    public async Task SaveUploadRequestAsync_StoresTheRequestWithItsFilesOncePerIdAndType()
    {
        Assert.True((await _service.SaveUploadRequestAsync(Request("S1", files: new() { ["a.mp4"] = 10, ["b.mp4"] = 20 }))).IsSuccess);
        Assert.True((await _service.SaveUploadRequestAsync(Request("S1", files: new() { ["c.mp4"] = 30 }))).IsSuccess);
        Assert.True((await _service.SaveUploadRequestAsync(Request("S1", CctvUploadRequestType.Flipbook))).IsSuccess);
        // The second Recording save for S1 adds no row, and its c.mp4 is not stored. That leaves 2
        // requests (Recording and Flipbook) and 3 files (2 + 1).
        Assert.Equal((2L, 3L), (Count("cctv_upload_request", "S1"), Count("cctv_upload_request_file", "S1")));

        var latest = await _service.GetLatestRequestAsync("S1", CctvUploadRequestType.Recording);

        Assert.True(latest.IsSuccess, latest.Message);
        // The latest Recording request still holds the file list from the first save.
        Assert.Equal(new Dictionary<string, long> { ["a.mp4"] = 10, ["b.mp4"] = 20 }, latest.Value.FileList);
        Assert.Equal([1, 3], latest.Value.CameraIds);
        // The status is Pending when no update exists. DateTime equality compares ticks only, so
        // the unspecified-kind expected value matches the stored time.
        Assert.Equal(("V1", Pending, new DateTime(2024, 5, 1, 8, 0, 0)), (latest.Value.VehicleId, latest.Value.Status, latest.Value.PeriodStart));

        var unknown = await _service.GetLatestRequestAsync("S1-unknown", CctvUploadRequestType.Recording);
        // An unknown request is an Info response with an empty value, not an error.
        Assert.Equal(ResponseLevel.Info, unknown.ResponseLevel);
        Assert.Null(unknown.Value.RequestId);

        // Files that cannot be stored leave no request behind, so a later call stores it with its files.
        db.Scalar("ALTER TABLE cctv.cctv_upload_request_file ADD CONSTRAINT file_size_known CHECK (file_size >= 0)");
        var unknownSize = new Dictionary<string, long> { ["a.mp4"] = -1 };
        Assert.Equal(ResponseLevel.Error, (await _service.SaveUploadRequestAsync(Request("S2", files: unknownSize))).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, _service.SaveUploadRequest(Request("S2", files: unknownSize)).ResponseLevel);
        // Both failed saves left no request behind, so this save stores S2 with its single file.
        Assert.True((await _service.SaveUploadRequestAsync(Request("S2"))).IsSuccess);
        Assert.Equal((1L, 1L), (Count("cctv_upload_request", "S2"), Count("cctv_upload_request_file", "S2")));
    }

    [Fact]
    public async Task SaveUploadRequestUpdateAsync_SkipsARepeatedStatusUnlessInProgress()
    {
        await _service.SaveUploadRequestAsync(Request("U1"));

        var missing = await _service.SaveUploadRequestUpdateAsync(Update("U1", Pending), CctvUploadRequestType.Flipbook);
        // Saving an update for an upload type with no stored request is an Error.
        Assert.Equal(ResponseLevel.Error, missing.ResponseLevel);
        foreach (var (status, progress) in new[] { (Pending, 0), (Pending, 0), (InProgress, 10), (InProgress, 50), (Complete, 100), (Complete, 100) })
        {
            Assert.True((await _service.SaveUploadRequestUpdateAsync(Update("U1", status, progress), CctvUploadRequestType.Recording)).IsSuccess);
        }

        var history = await _service.LoadRequestHistoryByRequestAsync("U1", CctvUploadRequestType.Recording);
        Assert.True(history.IsSuccess, history.Message);
        // Six updates leave four entries: a repeated Pending or Complete adds nothing, but each
        // InProgress is kept.
        Assert.Equal([Pending, InProgress, InProgress, Complete], history.Value.RequestUpdates.OrderBy(x => x.CreateDate).Select(x => x.Status));
        // The request itself now shows the Completed status and the last update's progress of 100.
        Assert.Equal((Completed, 100), (history.Value.Status, history.Value.Progress));
        Assert.All(history.Value.RequestUpdates, x => Assert.Equal("U1", x.RequestId));
        // The history lookup is per type, and no Flipbook request exists for U1.
        Assert.Equal(ResponseLevel.Error, (await _service.LoadRequestHistoryByRequestAsync("U1", CctvUploadRequestType.Flipbook)).ResponseLevel);
    }

    [Fact]
    public void SyncPath_SavesUpdatesByTheSameRule_AndLoadRequestUpdatesListsThemInOrder()
    {
        Assert.True(_service.SaveUploadRequest(Request("Y1")).IsSuccess);
        // Saving the same id and type a second time still reports success, but no second row is
        // stored.
        Assert.True(_service.SaveUploadRequest(Request("Y1")).IsSuccess);
        foreach (var (status, progress) in new[] { (InProgress, 10), (InProgress, 20), (Failed, 20), (Failed, 20) })
        {
            Assert.True(_service.SaveUploadRequestUpdate(Update("Y1", status, progress), CctvUploadRequestType.Recording).IsSuccess);
        }
        // An update for a request that was never saved is an Error.
        Assert.Equal(ResponseLevel.Error, _service.SaveUploadRequestUpdate(Update("Y2", Pending), CctvUploadRequestType.Recording).ResponseLevel);

        var updates = _service.LoadRequestUpdates("Y1", CctvUploadRequestType.Recording);

        Assert.True(updates.IsSuccess, updates.Message);
        // The repeated Failed is dropped, and the updates come back in the order they were saved.
        Assert.Equal([(InProgress, 10), (InProgress, 20), (Failed, 20)], updates.Value.Select(x => (x.Status, x.Progress)));
        Assert.Equal(1L, Count("cctv_upload_request", "Y1"));
        Assert.Equal(ResponseLevel.Error, _service.LoadRequestUpdates("Y1", CctvUploadRequestType.Flipbook).ResponseLevel);
        // The latest request shows the status of its last update.
        Assert.Equal(Failed, _service.GetLatestRequest("Y1", CctvUploadRequestType.Recording).Value.Status);
    }

    [Fact]
    public async Task DeleteUploadRequestAsync_RemovesTheRequestWithItsFilesAndUpdates()
    {
        await _service.SaveUploadRequestAsync(Request("D1"));
        await _service.SaveUploadRequestUpdateAsync(Update("D1", InProgress, 5), CctvUploadRequestType.Recording);

        Assert.True((await _service.DeleteUploadRequestAsync("D1")).IsSuccess);

        // Deleting the request removes its files and its updates as well.
        Assert.Equal((0L, 0L, 0L), (Count("cctv_upload_request", "D1"), Count("cctv_upload_request_file", "D1"), Count("cctv_upload_request_update", "D1")));
        // Deleting a request that no longer exists is an Error.
        Assert.Equal(ResponseLevel.Error, (await _service.DeleteUploadRequestAsync("D1")).ResponseLevel);
    }
}

/// <summary>Outstanding requests and the history are read over the whole table: a database of their own.</summary>
public class CctvOutstandingRequestTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    /// <summary>
    /// This class has its own fixture, so the whole-table reads see only the six requests saved
    /// here.
    /// </summary>
    private readonly CctvUploadRequestDataServices _service = new(db.CctvFactory, db.LoggerFactory);

    [Fact]
    public async Task LoadOutstandingRequestsAsync_ReturnsUnfinishedRequestsOldestFirst_UpToTheLimit()
    {
        (string, CctvUploadRequestUpdateType?)[] requests = [("O1", Complete), ("O2", InProgress), ("O3", Failed), ("O4", Pending), ("O5", Rejected), ("O6", null)];
        foreach (var (id, status) in requests)
        {
            // O6 is saved with no update, so it keeps the status of a new request.
            await _service.SaveUploadRequestAsync(CctvUploadRequestDataServicesTests.Request(id));
            if (status != null)
            {
                await _service.SaveUploadRequestUpdateAsync(CctvUploadRequestDataServicesTests.Update(id, status.Value), CctvUploadRequestType.Recording);
            }
        }

        // The history is read before the outstanding queries and covers every saved request.
        var history = await _service.LoadRequestHistoryAsync();

        // Outstanding means InProgress, Pending or never updated, oldest first. Complete, Failed
        // and Rejected are left out, and a limit of 2 cuts off O6.
        Assert.Equal(["O2", "O4"], (await _service.LoadOutstandingRequestsAsync(2)).Value.Select(x => x.RequestId));
        Assert.Equal(["O2", "O4", "O6"], (await _service.LoadOutstandingRequestsAsync(10)).Value.Select(x => x.RequestId));
        Assert.Equal(["O1", "O2", "O3", "O4", "O5", "O6"], history.Value.Select(x => x.RequestId).Order());
        Assert.Equal(Rejected, history.Value.Single(x => x.RequestId == "O5").Status);
        // Each history entry carries its file list; O6 has the single default file.
        Assert.Equal(1, history.Value.Single(x => x.RequestId == "O6").FileList.Count);
    }
}
