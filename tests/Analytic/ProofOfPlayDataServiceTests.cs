using Prireto.Transitware.DataAccess.Domain.Analytic;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Analytic;

public class ProofOfPlayDataServiceTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    private readonly ProofOfPlayDataService _service = new(db.AnalyticFactory, db.LoggerFactory);

    private static ProofOfPlayDto Play(string id, string vehicle, string campaign, int start, int seconds,
        string type = "ad", string window = "W1", string source = "S", string line = null, bool onRoute = true) => new()
    {
        Id = id, VehicleId = vehicle, CampaignId = campaign, CampaignName = campaign + " name", CampaignType = type,
        WindowPlayed = window, ContentSource = source, RouteLine = line, RouteColor = line == null ? null : "red",
        StartTime = start, StopTime = start + seconds, TotalSeconds = seconds, IsOnRoute = onRoute,
        CreatedAt = DateTime.UnixEpoch.AddSeconds(start)
    };

    [Fact]
    public async Task CreateAsync_CopiesTheBatch_AndARepeatedBatchInsertsOnlyTheNewIds()
    {
        var first = await _service.CreateAsync([Play("c1", "OP-11-D1", "C", 100, 10), Play("c2", "OP-12-D1", "C", 100, 10)]);
        Assert.True(first.IsSuccess, first.Message);
        Assert.Equal(["c1", "c2"], first.Value.SuccessIds);
        Assert.Equal("11", db.Scalar("SELECT vehicle_id_parsed FROM analytic.proof_of_play WHERE id = 'c1'"));

        var again = await _service.CreateAsync([Play("c2", "OP-99-D1", "C", 100, 10), Play("c3", "OP-13-D1", "C", 100, 10)]);
        Assert.True(again.IsSuccess, again.Message);
        Assert.Equal(["c2", "c3"], again.Value.SuccessIds);
        Assert.Equal(3L, db.Scalar("SELECT count(*) FROM analytic.proof_of_play WHERE id LIKE 'c_'"));
        Assert.Equal("OP-12-D1", db.Scalar("SELECT vehicle_id FROM analytic.proof_of_play WHERE id = 'c2'"));

        var existing = await _service.GetExistingIdsAsync(["c1", "c3", "unknown"]);
        Assert.True(existing.IsSuccess, existing.Message);
        Assert.Equal(["c1", "c3"], existing.Value.Order());

        // An id repeated in one batch is stored once.
        Assert.True((await _service.CreateAsync([Play("c4", "OP-14-D1", "C", 100, 10), Play("c4", "OP-14-D1", "C", 100, 10)])).IsSuccess);
        Assert.Equal(1L, db.Scalar("SELECT count(*) FROM analytic.proof_of_play WHERE id = 'c4'"));
    }

    [Fact]
    public async Task GetWeeklyPlayCountsAsync_CountsOnRoutePlaysOfThisAndLastWeek()
    {
        var now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        const int week = 7 * 24 * 3600;
        await _service.CreateAsync(
        [
            Play("w1", "OP-1-D", "WEEKLY", now - 60, 30), Play("w2", "OP-1-D", "WEEKLY", now - 120, 30),
            Play("w3", "OP-1-D", "WEEKLY", now - week, 30), Play("w4", "OP-1-D", "WEEKLY", now - 60, 30, onRoute: false),
            Play("w5", "OP-1-D", "WEEKLY", now - 3 * week, 30)
        ]);

        var result = await _service.GetWeeklyPlayCountsAsync();

        Assert.True(result.IsSuccess, result.Message);
        var weekly = Assert.Single(result.Value, x => x.CampaignId == "WEEKLY");
        Assert.Equal((2L, 1L), (weekly.CurrentWeek, weekly.LastWeek));
    }

    [Fact]
    public async Task GetProofOfPlayDataAsync_FiltersPagesAndTotalsTheMatchingPlays()
    {
        await _service.CreateAsync(
        [
            Play("l1", "OPX-201-D1", "LIST", 1_000_000, 1800), Play("l2", "OPX-201-D2", "LIST", 2_000_000, 3600),
            Play("l3", "OPY-201-D1", "LIST", 3_000_000, 1800, type: "info"), Play("l4", "OPX-202-D1", "LIST", 1_000_000, 900)
        ]);

        var page = await _service.GetProofOfPlayDataAsync(new ProofOfPlayDashboardFilterParams
            { VehicleId = "201", Campaign = "LIST", PageNumber = 2, PageSize = 2 });

        Assert.Equal((3, 2, 2.0, 3), (page.TotalRecords, page.TotalPages, page.TotalHours, page.TotalVehicles));
        var row = Assert.Single(page.Data);
        Assert.Equal(("l1", "OPX-201-D1", "OPX", "201", "D1"), (row.Id, row.Device, row.Operator, row.VehicleId, row.Display));
        Assert.Equal((1_000_000, 1_001_800, true), (row.StartTime, row.StopTime, row.IsOnRoute));

        // Both dates keep plays overlapping the window; a start date alone keeps plays stopping after it.
        var window = await _service.GetProofOfPlayDataAsync(new ProofOfPlayDashboardFilterParams
        {
            Campaign = "LIST", CampaignType = "ad", PageSize = 0,
            StartDate = DateTime.UnixEpoch.AddSeconds(1_000_500), EndDate = DateTime.UnixEpoch.AddSeconds(1_500_000)
        });
        Assert.Equal(["l1", "l4"], window.Data.Select(x => x.Id).Order());
        Assert.Equal((0.75, 1), (window.TotalHours, window.TotalPages));
        var after = await _service.GetProofOfPlayDataAsync(new ProofOfPlayDashboardFilterParams
            { Campaign = "LIST", StartDate = DateTime.UnixEpoch.AddSeconds(1_500_000) });
        Assert.Equal(["l2", "l3"], after.Data.Select(x => x.Id).Order());

        // Plays made at the same time each show on exactly one page.
        await _service.CreateAsync(Enumerable.Range(0, 40).Select(i => Play($"t{i}", "OP-1-D1", "TIES", 1_000, 10)).ToList());
        var pages = await Task.WhenAll(Enumerable.Range(1, 8).Select(p => _service.GetProofOfPlayDataAsync(
            new ProofOfPlayDashboardFilterParams { Campaign = "TIES", PageNumber = p, PageSize = 5 })));
        Assert.Equal(40, pages.SelectMany(x => x.Data).Select(x => x.Id).Distinct().Count());
    }

    [Fact]
    public async Task GetProofOfPlayGroupedAsync_GroupsByCampaignVehicleWindowAndSource()
    {
        await _service.CreateAsync(
        [
            Play("g1", "A-301-D1", "GROUP", 5000, 1800, line: " 7 "), Play("g2", "B-301-D2", "GROUP", 4000, 1800, line: "3"),
            Play("g3", "A-301-D1", "GROUP", 6000, 3600, line: "7"), Play("g4", "A-302-D1", "GROUP", 9000, 600, source: "T"),
            Play("g5", "A-303-D1", "GROUP", 90_000, 600), Play("g6", "A-302-D1", "GROUP", 9000, 600, source: "T", window: "W2")
        ]);
        var filters = new ProofOfPlayDashboardFilterParams
        {
            Campaign = "GROUP", PageSize = 20,
            StartDate = DateTime.UnixEpoch, EndDate = DateTime.UnixEpoch.AddSeconds(10_000)
        };

        var result = await _service.GetProofOfPlayGroupedAsync(filters);

        Assert.Equal((5, 2, 2.33, 3, 1), (result.TotalPlayed, result.TotalVehicles, result.TotalHours, result.TotalRecords, result.TotalPages));
        var group = Assert.Single(result.Data, x => x.VehicleId == "301");
        Assert.Equal((4000, 9600, 3, 7200L, "3;7", "red"),
            (group.MinStartDate, group.MaxStopDate, group.TotalPlayed, group.TotalSeconds, group.RouteLines, group.RouteColors));
        var other = Assert.Single(result.Data, x => x.VehicleId == "302" && x.WindowPlayed == "W1");
        Assert.Equal(("T", "", ""), (other.ContentSource, other.RouteLines, other.RouteColors));

        // A page size of 0 returns every group on one page.
        filters.PageSize = 0;
        var all = await _service.GetProofOfPlayGroupedAsync(filters);
        Assert.Equal((3, 3, 1), (all.Data.Count, all.TotalRecords, all.TotalPages));
    }
}
