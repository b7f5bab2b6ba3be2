/*
 * Checks the GTFS data provider with an in-memory read service that serves queued vehicle
 * positions and records static stop loads, plus a real lexicon map provider over the database. A
 * realtime refresh replaces the position list with the very instance the read service returned.
 * When the new list has labels that clash ignoring case, the refresh keeps the old list. Static
 * stop rows are cached: a request for no more rows than are cached is answered from the cache,
 * while a larger one reloads with the current lexicon rules.
 */
using Prireto.Integration.GTFS.DataAccess.Domain;
using Prireto.Integration.GTFS.DataAccess.Interfaces;
using Prireto.Integration.GTFS.Domain.API;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Gtfs;

public class GtfsDataProviderTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    /// <summary>The GTFS read service a host hands in: hands out the queued positions and up to 5 stop rows.</summary>
    private sealed class ReadServices : IGtfsDataReadServices
    {
        /// <summary>
        /// Each refresh dequeues one list, and Dequeue throws on an empty queue, so a test must
        /// enqueue one list per refresh.
        /// </summary>
        public Queue<IList<VehiclePosition>> Positions { get; } = new();
        /// <summary>
        /// Records the rules and limit of every stop load, so tests can count loads and inspect the
        /// rules that were passed.
        /// </summary>
        public List<(IDictionary<string, string> Rules, int Limit)> StopLoads { get; } = [];

        public Task<IList<VehiclePosition>> LoadVehiclePositionsAsync() => Task.FromResult(Positions.Dequeue());

        public Task<IReadOnlyList<StopMonitoringDto>> LoadStaticStopMonitoringAsync(IDictionary<string, string> lexiconRules, int limit)
        {
            StopLoads.Add((lexiconRules, limit));
            // Returns min(limit, 5) new rows, so a limit of 8 yields only 5.
            return Task.FromResult<IReadOnlyList<StopMonitoringDto>>(Enumerable.Range(0, Math.Min(limit, 5)).Select(_ => new StopMonitoringDto()).ToList());
        }
    }

    private static VehiclePosition Position(string label, string trip) => new() { VehicleLabel = label, TripId = trip };

    private (GtfsDataProvider, ReadServices) Provider()
    {
        var reads = new ReadServices();
        // Each call builds a new provider and stub, so every test starts with empty caches; the
        // lexicon provider reads public.lexicon_map through the fixture.
        return (new GtfsDataProvider(reads, new LexiconMapProvider(db.PublicFactory), db.LoggerFactory), reads);
    }

    [Fact]
    public async Task RefreshRealtimeDataAsync_ReplacesThePositions_AndKeepsThemWhenLabelsRepeat()
    {
        var (provider, reads) = Provider();
        IList<VehiclePosition> first = [Position("bus-1", "t1"), Position("bus-2", "t2")], second = [Position("bus-1", "t9")];
        reads.Positions.Enqueue(first);
        reads.Positions.Enqueue(second);
        // bus-3 and BUS-3 differ only in case, which is what the third refresh rejects.
        reads.Positions.Enqueue([Position("bus-3", "t3"), Position("BUS-3", "t4")]);

        await provider.RefreshRealtimeDataAsync();
        Assert.Same(first, provider.VehiclePositions);
        await provider.RefreshRealtimeDataAsync();
        Assert.Same(second, provider.VehiclePositions);

        // The rejected batch throws ArgumentException and leaves the second list in place.
        await Assert.ThrowsAsync<ArgumentException>(provider.RefreshRealtimeDataAsync);
        Assert.Same(second, provider.VehiclePositions);
        // With every age at zero, EvictExpiredCache still reports no entries removed.
        Assert.Equal(0, provider.EvictExpiredCache(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero));
    }

    [Fact]
    public async Task GetStaticStopMonitoringAsync_ReusesOrCutsTheCachedRows_AndReloadsWithTheLexiconRulesForMore()
    {
        db.Scalar("INSERT INTO public.lexicon_map (old_chars, new_chars, type, is_active, last_updated) VALUES ('Str.', 'Strasse', 'Text', true, now())");
        var (provider, reads) = Provider();

        var three = await provider.GetStaticStopMonitoringAsync(3);
        // With the same limit, the cached list instance comes back without a load.
        Assert.Same(three, await provider.GetStaticStopMonitoringAsync(3));
        // With fewer rows requested, the result is the first two cached rows and no load happens.
        var two = await provider.GetStaticStopMonitoringAsync(2);
        provider.ClearStaticCache();
        // After ClearStaticCache, a request for 3 still returns the very same list and triggers no
        // load.
        Assert.Same(three, await provider.GetStaticStopMonitoringAsync(3));
        var eight = await provider.GetStaticStopMonitoringAsync(8);
        // Only 5 rows were cached for a limit of 8, so the second request reloads and gets a new
        // list.
        var again = await provider.GetStaticStopMonitoringAsync(8);

        Assert.Equal(three.Take(2), two);
        Assert.Equal((3, 5), (three.Count, eight.Count));
        Assert.NotSame(eight, again);
        // Trace: loads happen for 3 and then for 8 twice; the request for 2 and the repeated
        // requests for 3 were served from the cache.
        Assert.Equal([3, 8, 8], reads.StopLoads.Select(x => x.Limit));
        // Rule keys are looked up ignoring case, so STR. finds the Str. row inserted above.
        Assert.All(reads.StopLoads, x => Assert.Equal("Strasse", x.Rules["STR."]));
    }
}
