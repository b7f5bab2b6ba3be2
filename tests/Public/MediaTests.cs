/*
 * Integration tests for the media, media property and media object mapping data services, each run
 * against the fresh PostgreSQL database of a DatabaseFixture through its public context factory.
 * MediaData stores rows with fixed field values, and it stores the icon and image media before any
 * property so that the property's media ids point at real rows. The tests check the returned
 * response levels, and they read raw columns with Scalar SQL to confirm what was committed and
 * what was rolled back. xUnit shares one fixture per test class, so rows from one test stay
 * visible to the others, and each test therefore uses its own names and entity ids.
 */
using Microsoft.EntityFrameworkCore;
using Prireto.Common.Core.Enums;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Public;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Public;

internal static class MediaData
{
    /// <summary>
    /// Every media built here has a Value of name plus ".png", a FileSize of 10 and an image/png
    /// file type, and UpdateWithoutValueKeepsTheFileAndUnknownIdsGiveError expects exactly these
    /// values to survive.
    /// </summary>
    public static Media Media(string name) =>
        new() { Name = name, Type = "Image", Value = name + ".png", FileSize = 10, FileType = "image/png", Description = name };

    /// <summary>Stores an icon and an image media and a property that uses both.</summary>
    public static async Task<MediaProperty> PropertyAsync(DatabaseFixture db, string name, bool active = true)
    {
        // Both media are added first because the property needs their generated ids; each
        // response's Value is read without looking at its level.
        var media = new MediaDataServices(db.PublicFactory);
        var icon = (await media.AddAsync(Media(name + "-icon"))).Value;
        var image = (await media.AddAsync(Media(name + "-image"))).Value;
        return (await new MediaPropertyDataServices(db.PublicFactory).AddAsync(new MediaProperty
        {
            Category = "Stop", Name = name, IconMediaId = icon.Id, ImageMediaId = image.Id, Latitude = 52.1, Longitude = 4.3, IsActive = active
        })).Value;
    }

    /// <summary>
    /// EntityId is left unset here because UpdateAsync takes the entity id as its own argument.
    /// </summary>
    public static MediaObjectMapping Mapping(string entityType, long propertyId, int sequence) =>
        new() { EntityType = entityType, MediaPropertyId = propertyId, Sequence = sequence, IsVisible = true };
}

public class MediaDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task AddGetUpdateAndDeleteWorkOnTheStoredRow()
    {
        var services = new MediaDataServices(db.PublicFactory);
        var added = await services.AddAsync(MediaData.Media("logo"));
        var id = added.Value.Id;
        Assert.True(id > 0);
        // The new row must also show up in the full list, matched by id and by the stored file
        // value.
        Assert.Contains((await services.GetAllAsync()).Value, x => x.Id == id && x.Value == "logo.png");

        var update = new Media { Name = "logo2", Type = "Video", Value = "logo2.mp4", FileSize = 99, FileType = "video/mp4", Description = "new" };
        var updated = await services.UpdateAsync(id, update);
        Assert.True(updated.IsSuccess);
        var stored = (await services.GetByIdAsync(id)).Value;
        Assert.Equal(("logo2", "Video", "logo2.mp4", 99L, "video/mp4", "new"),
            (stored.Name, stored.Type, stored.Value, stored.FileSize, stored.FileType, stored.Description));
        // The saved row comes back, and its dates are the UTC time of the add and the update.
        Assert.Equal((id, stored.CreateDate), (updated.Value.Id, updated.Value.CreateDate));
        // Both dates must lie within a minute of the current UTC time, which holds only if the
        // service writes UTC timestamps on add and on update.
        Assert.All([stored.CreateDate, stored.LastUpdate], x => Assert.InRange(x, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));

        Assert.True((await services.DeleteAsync(id)).IsSuccess);
        // A deleted id gives an Error response, not a null value or an exception.
        Assert.Equal(ResponseLevel.Error, (await services.GetByIdAsync(id)).ResponseLevel);
    }

    [Fact]
    public async Task UpdateWithoutValueKeepsTheFileAndUnknownIdsGiveError()
    {
        var services = new MediaDataServices(db.PublicFactory);
        var id = (await services.AddAsync(MediaData.Media("map"))).Value.Id;

        // An empty Value, a zero size and a null file type are sent, and the next assertion
        // expects the stored "map.png", 10 and image/png to be kept while only the name changes.
        await services.UpdateAsync(id, new Media { Name = "map2", Type = "Image", Value = "", FileSize = 0, FileType = null });

        var stored = (await services.GetByIdAsync(id)).Value;
        Assert.Equal(("map2", "map.png", 10L, "image/png"), (stored.Name, stored.Value, stored.FileSize, stored.FileType));
        // Id -1 can never exist, because generated ids are positive, as the first test asserts.
        Assert.Equal(ResponseLevel.Error, (await services.UpdateAsync(-1, MediaData.Media("x"))).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, (await services.DeleteAsync(-1)).ResponseLevel);
    }
}

public class MediaPropertyDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task AddGetUpdateAndDeleteCarryTheIconAndImageMedia()
    {
        var services = new MediaPropertyDataServices(db.PublicFactory);
        var id = (await MediaData.PropertyAsync(db, "harbour")).Id;

        var read = (await services.GetByIdAsync(id)).Value;
        // GetByIdAsync must load both navigation media, not just their ids.
        Assert.Equal(("harbour-icon", "harbour-image"), (read.IconMedia.Name, read.ImageMedia.Name));
        Assert.Contains((await services.GetAllAsync()).Value, x => x.Id == id && x.IconMedia.Name == "harbour-icon");

        // The timestamp is backdated so that the range check after the update proves the update
        // rewrote last_update rather than leaving the insert time in place.
        db.Scalar($"UPDATE public.media_property SET last_update = '2000-01-01' WHERE id = {id}");
        // The former image becomes the icon, and ImageMediaId and Longitude are null, so the later
        // checks show that nulls are written rather than skipped.
        var updated = await services.UpdateAsync(id, new MediaProperty
        {
            Category = "Poi", Name = "harbour2", IconMediaId = read.ImageMediaId, ImageMediaId = null, Latitude = 1.5, IsActive = false
        });
        Assert.True(updated.IsSuccess);
        read = (await services.GetByIdAsync(id)).Value;
        Assert.Equal(("Poi", "harbour2", "harbour-image", 1.5, false), (read.Category, read.Name, read.IconMedia.Name, read.Latitude, read.IsActive));
        Assert.InRange(read.LastUpdate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        Assert.True(read.ImageMedia == null && read.Longitude == null);

        Assert.True((await services.DeleteAsync(id)).IsSuccess);
        Assert.Equal(ResponseLevel.Error, (await services.GetByIdAsync(id)).ResponseLevel);
        // Update and delete on an id that was already deleted must both give Error.
        Assert.Equal(ResponseLevel.Error, (await services.UpdateAsync(id, read)).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, (await services.DeleteAsync(id)).ResponseLevel);
    }

    [Fact]
    public async Task UpdateWithMappingDeletesMappingsOnlyWhenInactiveAndAskedInOneTransaction()
    {
        var services = new MediaPropertyDataServices(db.PublicFactory);
        var property = await MediaData.PropertyAsync(db, "square");
        // Two mappings for entity S-1 reference the property, so the test can count whether they
        // are deleted.
        await new MediaObjectMappingDataServices(db.PublicFactory).UpdateAsync("S-1",
            [MediaData.Mapping("Stop", property.Id, 1), MediaData.Mapping("Stop", property.Id, 2)]);
        // Counts the mapping rows of this property straight from the table, independent of the
        // service's own reads.
        long Mappings() => (long)db.Scalar($"SELECT count(*) FROM public.media_object_mapping WHERE media_property_id = {property.Id}");

        // An inactive property without the delete flag, and then an active property with the flag,
        // must both leave the two mappings in place.
        property.IsActive = false;
        Assert.True((await services.UpdateWithMappingAsync(property.Id, property, false)).IsSuccess);
        property.IsActive = true;
        Assert.True((await services.UpdateWithMappingAsync(property.Id, property, true)).IsSuccess);
        Assert.Equal(2, Mappings());

        // Icon id -1 breaks the foreign key, so the update fails, and the unchanged count of 2
        // shows that the mapping delete was rolled back with it.
        property.IsActive = false;
        property.IconMediaId = -1;
        Assert.Equal(ResponseLevel.Error, (await services.UpdateWithMappingAsync(property.Id, property, true)).ResponseLevel);
        Assert.Equal(2, Mappings());

        // With a valid row, IsActive false and the flag set, the mappings go to 0 while the new
        // name and the inactive state are saved.
        property.IconMediaId = null;
        property.Name = "square2";
        var result = await services.UpdateWithMappingAsync(property.Id, property, true);
        Assert.True(result.IsSuccess);
        Assert.Equal(0, Mappings());
        Assert.Equal(("square2", false), (result.Value.Name, (await services.GetByIdAsync(property.Id)).Value.IsActive));
        Assert.Equal(ResponseLevel.Error, (await services.UpdateWithMappingAsync(-1, property, true)).ResponseLevel);
    }
}

public class MediaObjectMappingDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    [Fact]
    public async Task UpdateReplacesOneEntitysMappingsAndGetsLoadTheirMedia()
    {
        var services = new MediaObjectMappingDataServices(db.PublicFactory);
        var a = await MediaData.PropertyAsync(db, "a");
        var b = await MediaData.PropertyAsync(db, "b");
        // Z-1 gets two Zone mappings, Z-2 one Zone mapping and Z-1 one Route mapping, to show
        // which rows a later replace touches.
        await services.UpdateAsync("Z-1", [MediaData.Mapping("Zone", a.Id, 1), MediaData.Mapping("Zone", b.Id, 2)]);
        await services.UpdateAsync("Z-2", [MediaData.Mapping("Zone", a.Id, 1)]);
        await services.UpdateAsync("Z-1", [MediaData.Mapping("Route", a.Id, 1)]);

        // Replacing Z-1 with one Zone mapping must drop property a's Zone row, keep b with
        // sequence 5, and leave Z-1's Route row and Z-2 untouched.
        var replaced = await services.UpdateAsync("Z-1", [MediaData.Mapping("Zone", b.Id, 5)]);

        Assert.True(replaced.IsSuccess);
        var zone = (await services.GetByEntityIdAsync("Z-1", "Zone")).Value.Single();
        Assert.Equal((b.Id, 5, "b-icon", "b-image"), (zone.MediaPropertyId, zone.Sequence, zone.MediaProperty.IconMedia.Name, zone.MediaProperty.ImageMedia.Name));
        Assert.Single((await services.GetByEntityIdAsync("Z-1", "Route")).Value);
        Assert.Equal(["Z-1", "Z-2"], (await services.GetAllAsync("Zone")).Value.Select(x => x.EntityId).Order());
        // An empty list and an unknown property id both give Error, and the single Zone row that
        // is still there afterwards shows that a failed replace deletes nothing.
        Assert.Equal(ResponseLevel.Error, (await services.UpdateAsync("Z-1", [])).ResponseLevel);
        Assert.Equal(ResponseLevel.Error, (await services.UpdateAsync("Z-1", [MediaData.Mapping("Zone", -1, 1)])).ResponseLevel);
        Assert.Single((await services.GetByEntityIdAsync("Z-1", "Zone")).Value);

        Assert.True((await services.DeleteAsync(zone.Id)).IsSuccess);
        Assert.Empty((await services.GetByEntityIdAsync("Z-1", "Zone")).Value);
        // Deleting the same mapping id a second time gives Error.
        Assert.Equal(ResponseLevel.Error, (await services.DeleteAsync(zone.Id)).ResponseLevel);
    }

    [Fact]
    public async Task ProcessStopsReplacesTheirMappingsAndOneBadIdRollsAllBack()
    {
        var services = new MediaObjectMappingDataServices(db.PublicFactory);
        var a = await MediaData.PropertyAsync(db, "c");
        var b = await MediaData.PropertyAsync(db, "d");
        // STOP-1 starts with a Stop mapping to property c and a Route mapping to property d.
        await services.UpdateAsync("STOP-1", [MediaData.Mapping("Stop", a.Id, 1)]);
        await services.UpdateAsync("STOP-1", [MediaData.Mapping("Route", b.Id, 1)]);
        // Joins the "property:sequence" pairs of a stop's Stop mappings in sequence order, for
        // example "12:1,11:2", or returns null when the stop has none.
        string Stored(string stop) => db.Scalar("SELECT string_agg(media_property_id || ':' || sequence, ',' ORDER BY sequence) " +
            $"FROM public.media_object_mapping WHERE entity_id = '{stop}' AND entity_type = 'Stop'") as string;

        // Sequences follow the position in PropertyIds starting at 1, so STOP-1 is expected as
        // b:1,a:2, which replaces its earlier a:1, and STOP-2 as a:1.
        var result = await services.ProcessAndUpdateStopsWithTransaction(
        [
            new BulkUploadStopExcelData { StopId = "STOP-1", PropertyIds = [b.Id.ToString(), a.Id.ToString()] },
            new BulkUploadStopExcelData { StopId = "STOP-2", PropertyIds = [a.Id.ToString()] }
        ]);

        Assert.True(result.IsSuccess);
        Assert.Equal([("STOP-1", 2), ("STOP-2", 1)], result.Value.Select(x => (x.StopId, x.PropertiesCount)));
        Assert.Equal($"{b.Id}:1,{a.Id}:2", Stored("STOP-1"));
        // The Route mapping of STOP-1 must survive the bulk replace of its Stop mappings.
        Assert.Single((await services.GetByEntityIdAsync("STOP-1", "Route")).Value);

        // STOP-2's property id cannot be parsed, so the whole batch fails, and STOP-1's valid
        // change must be rolled back too, as the next assertion checks.
        var failed = await services.ProcessAndUpdateStopsWithTransaction(
        [
            new BulkUploadStopExcelData { StopId = "STOP-1", PropertyIds = [a.Id.ToString()] },
            new BulkUploadStopExcelData { StopId = "STOP-2", PropertyIds = ["not-an-id"] }
        ]);

        Assert.Equal(ResponseLevel.Error, failed.ResponseLevel);
        Assert.Equal(($"{b.Id}:1,{a.Id}:2", $"{a.Id}:1"), (Stored("STOP-1"), Stored("STOP-2")));
    }

    [Fact]
    public async Task AWriteNotifiesTheListenerWhichReloadsTheMappings()
    {
        var services = new MediaObjectMappingDataServices(db.PublicFactory);
        var property = await MediaData.PropertyAsync(db, "e");
        // RunContinuationsAsynchronously keeps TrySetResult from running the test's own
        // continuation inline on the listener's callback.
        var reloaded = new TaskCompletionSource<IList<MediaObjectMapping>>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The 30 second cancellation ends the listen loop even if an assertion fails before the
        // explicit Cancel.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await using var context = db.PublicFactory.Create();
        // The loop is started but not awaited, and it runs on the test's own context until it is
        // cancelled.
        var loop = context.RefreshMediaObjectMappingAsync(async () =>
        {
            // UpdateAsync deletes, then inserts: each statement notifies; wait for the reload that sees the row.
            var mappings = (await services.GetAllAsync("Line")).Value;
            if (mappings.Count > 0) reloaded.TrySetResult(mappings);
        }, cancel.Token);
        // PostgreSQL delivers a NOTIFY only to sessions that are already listening, so the write
        // must wait until the LISTEN appears in pg_stat_activity.
        await db.UntilListeningAsync("media_object_mapping_changed");

        await services.UpdateAsync("L-1", [MediaData.Mapping("Line", property.Id, 3)]);

        var mappings = await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("L-1", 3), (mappings.Single().EntityId, mappings.Single().Sequence));
        cancel.Cancel();
        // After Cancel the loop must end with a cancellation exception within ten seconds, and
        // ThrowsAnyAsync also accepts TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loop.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
