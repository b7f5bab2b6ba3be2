/*
 * Checks the lexicon map data service and the provider that holds its rules in memory. Imports
 * upsert by OldChars, and loads filter, search and sort the stored rows. The provider keeps a
 * snapshot of the rules until it is refreshed, either directly or from a database change
 * notification that the context's listening loop receives. The Lexicon helper builds import rows
 * and services, so each test states only old and new text, type and active flag.
 */
using Prireto.Common.Core.Enums;
using Prireto.Transitware.DataAccess.Domain.Public;
using Prireto.Transitware.DataAccess.PostgreSQL.Providers;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Public;

internal static class Lexicon
{
    /// <summary>
    /// Type is stored as the enum name, and the description just repeats the old text.
    /// </summary>
    public static LexiconMap Map(string oldChars, string newChars, LexiconMapType type = LexiconMapType.Character, bool active = true) =>
        new() { OldChars = oldChars, NewChars = newChars, Type = type.ToString(), IsActive = active, Description = oldChars };

    public static LexiconMapDataServices Services(DatabaseFixture db) => new(db.PublicFactory, db.LoggerFactory);
}

public class LexiconMapImportTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task ImportInsertsNewOldCharsAndUpdatesKnownOnes()
    {
        var services = Lexicon.Services(db);
        // The rows are passed to the import as an async stream, and the import returns a result
        // whose IsSuccess is checked.
        Assert.True((await services.ImportAsync(new[] { Lexicon.Map("ä", "ae"), Lexicon.Map("ö", "oe") }.ToAsyncEnumerable())).IsSuccess);
        var first = (await services.LoadAllAsync()).Single(x => x.OldChars == "ä");

        // ä is already stored, so its row is updated in place to a, Word and inactive; ü is new
        // and is inserted.
        var again = await services.ImportAsync(new[] { Lexicon.Map("ä", "a", LexiconMapType.Word, false), Lexicon.Map("ü", "ue") }.ToAsyncEnumerable());

        Assert.True(again.IsSuccess);
        var all = await services.LoadAllAsync();
        Assert.Equal(["ä", "ö", "ü"], all.Select(x => x.OldChars).Order(StringComparer.Ordinal));
        // The id read before the second import still finds the row, which shows the update kept
        // the id.
        var updated = await services.GetByIdAsync(first.Id);
        Assert.Equal(("a", "Word", false), (updated.NewChars, updated.Type, updated.IsActive));
        Assert.Equal("ue", all.Single(x => x.OldChars == "ü").NewChars);
        // An unknown id gives null.
        Assert.Null(await services.GetByIdAsync(-1));
    }
}

public class LexiconMapFilterTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task LoadAllAppliesEachFilterTheSearchTermAndTheSort()
    {
        var services = Lexicon.Services(db);
        await services.ImportAsync(new[]
        {
            Lexicon.Map("ä", "ae"), Lexicon.Map("Ö", "OE", active: false),
            Lexicon.Map("Straße", "Strasse", LexiconMapType.Word), Lexicon.Map("st.", "Sankt", LexiconMapType.Word, false)
        }.ToAsyncEnumerable());
        // Old text is mapped to its id, so later filters can pick a row by id.
        var ids = (await services.LoadAllAsync()).ToDictionary(x => x.OldChars, x => x.Id);

        async Task<string[]> Load(LexiconMapFilter filter) =>
            (await services.LoadAllAsync(filter)).Select(x => x.OldChars).Order(StringComparer.Ordinal).ToArray();

        Assert.Equal(["Straße"], await Load(new() { Id = ids["Straße"] }));
        // OldChars is matched ignoring case, so ST finds both Straße and st.
        Assert.Equal(["Straße", "st."], await Load(new() { OldChars = "ST" }));
        // NewChars is matched ignoring case too, so oe finds OE.
        Assert.Equal(["Ö"], await Load(new() { NewChars = "oe" }));
        // Filters combine: only ä is an active Character row.
        Assert.Equal(["ä"], await Load(new() { Type = LexiconMapType.Character, IsActive = true }));
        Assert.Equal(["st.", "Ö"], await Load(new() { IsActive = false }));
        // The search term also matches the type name ignoring case, so WORD finds both Word rows,
        // while sankt on the next line matches new text.
        Assert.Equal(["Straße", "st."], await Load(new() { SearchTerm = "WORD" }));
        Assert.Equal(["st."], await Load(new() { SearchTerm = "sankt" }));
        // SortBy Id with SortDescending returns the ids from highest to lowest.
        Assert.Equal(ids.Values.OrderDescending(), (await services.LoadAllAsync(new() { SortBy = LexiconMapSortBy.Id, SortDescending = true })).Select(x => x.Id));
        // Ascending IsActive puts the two inactive rows first.
        Assert.Equal([false, false, true, true], (await services.LoadAllAsync(new() { SortBy = LexiconMapSortBy.IsActive })).Select(x => x.IsActive));
        // The type passed to LoadAllByTypeAsync is matched ignoring case.
        Assert.Equal(["Straße", "st."], (await services.LoadAllByTypeAsync("WORD")).Select(x => x.OldChars).Order(StringComparer.Ordinal));
    }
}

public class LexiconMapProviderTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task RulesIgnoreCaseAndRefreshReloadsTheStoredRows()
    {
        var services = Lexicon.Services(db);
        await services.ImportAsync(new[] { Lexicon.Map("St.", "Sankt") }.ToAsyncEnumerable());
        var provider = new LexiconMapProvider(db.PublicFactory);
        // The constructor loads the rules, and keys are looked up ignoring case.
        Assert.Equal("Sankt", provider.Rules["ST."]);

        await services.ImportAsync(new[] { Lexicon.Map("St.", "Saint"), Lexicon.Map("Nr.", "Nummer") }.ToAsyncEnumerable());
        // A later import does not reach the provider's snapshot until it refreshes.
        Assert.Equal("Sankt", provider.Rules["st."]);
        provider.Refresh();
        // After Refresh, both the changed value and the new rule appear.
        Assert.Equal(("Saint", "Nummer"), (provider.Rules["st."], provider.Rules["NR."]));

        await services.ImportAsync(new[] { Lexicon.Map("Str.", "Strasse") }.ToAsyncEnumerable());
        await provider.RefreshAsync();
        Assert.Equal("Strasse", provider.Rules["STR."]);
    }

    [Fact]
    public async Task UpdateNotifiesTheListenerWhichRefreshesTheProvider()
    {
        var services = Lexicon.Services(db);
        await services.ImportAsync(new[] { Lexicon.Map("Pl.", "Platz") }.ToAsyncEnumerable());
        var id = (await services.LoadAllAsync()).Single(x => x.OldChars == "Pl.").Id;
        var provider = new LexiconMapProvider(db.PublicFactory);
        // RunContinuationsAsynchronously stops the awaiting test from resuming inline on the
        // listener's thread when TrySetResult runs.
        var refreshed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The 30-second token bounds the listening loop and is also what ends it at the close.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await using var context = db.PublicFactory.Create();
        var calls = 0;
        // RefreshLexiconMapAsync calls the callback for each notification until the token is
        // cancelled.
        var loop = context.RefreshLexiconMapAsync(async () =>
        {
            // The first refresh fails; the listener goes on to the next notification.
            if (Interlocked.Increment(ref calls) == 1) throw new InvalidOperationException("refresh failed");
            await provider.RefreshAsync();
            refreshed.TrySetResult();
        }, cancel.Token);
        // Data changes start only after the fixture reports a listener on the lexicon_map_changed
        // channel; the import's notification meets the failing first call, and the update's
        // notification meets the second.
        await db.UntilListeningAsync("lexicon_map_changed");
        await services.ImportAsync(new[] { Lexicon.Map("Rd.", "Road") }.ToAsyncEnumerable());

        var update = new LexiconMapUpdate { OldChars = "Pl.", NewChars = "Place", Type = LexiconMapType.Word, Description = "d", IsActive = false };
        // UpdateAsync replaces every field of the row with the given id and sets LastUpdated.
        var result = await services.UpdateAsync(id, update);

        Assert.True(result.IsSuccess);
        // Waits up to ten seconds for the refresh that the update's notification triggers.
        await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Place", provider.Rules["PL."]);
        var stored = await services.GetByIdAsync(id);
        Assert.Equal(("Place", "Word", false), (stored.NewChars, stored.Type, stored.IsActive));
        // Both the returned value and the stored row carry a LastUpdated within a minute of now,
        // in UTC.
        Assert.All([result.Value.LastUpdated, stored.LastUpdated], x => Assert.InRange(x, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));
        // An unknown id gives a result at Error level rather than an exception.
        Assert.Equal(ResponseLevel.Error, (await services.UpdateAsync(-1, update)).ResponseLevel);

        cancel.Cancel();
        // Cancelling ends the loop with an OperationCanceledException or a subtype, which the
        // ten-second wait surfaces.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loop.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
