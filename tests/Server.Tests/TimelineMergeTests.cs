/*
 * Tests the import of tags from one timeline into the server-tags timeline, the per-key timeline
 * locks, and the merge endpoint. The helpers insert timeline and tag rows straight into SQLite.
 * st1 uses the server-tags schema and, like src1, has owner 1, while src2 belongs to owner 2. Tag
 * times are hours after a fixed UTC midnight.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;

namespace Server.Tests;

public class TimelineMergeTests
{
    private static readonly DateTime Day = new(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);

    private static async Task<SqliteDatabase> AddTimelinesAsync(IServiceProvider services)
    {
        var database = services.GetRequiredService<SqliteDatabase>();
        foreach (var (key, owner, schema) in new[] { ("st1", 1, ServerTagTimelineService.ServerTagsSchemaName), ("src1", 1, "Other"), ("src2", 2, "Other") })
            await database.ExecuteAsync("INSERT INTO timelines (timeline_key, owner_id, schema_name, updated_utc_time) VALUES ($k, $o, $s, $t)",
                CancellationToken.None, ("$k", key), ("$o", owner), ("$s", schema), ("$t", Day));
        return database;
    }

    /// <summary>
    /// Hours may be fractional: 9.5 gives 09:30 on that day.
    /// </summary>
    private static Task AddTagAsync(SqliteDatabase database, string key, double from, double to, string tags) =>
        database.ExecuteAsync("INSERT INTO tags (timeline_key, start_time, end_time, tags) VALUES ($k, $s, $e, $t)", CancellationToken.None,
            ("$k", key), ("$s", Day.AddHours(from)), ("$e", Day.AddHours(to)), ("$t", tags));

    [Fact]
    public async Task ReplaceCopiesSourceTagsAndReplacesOnlyOverlappingTargetTags()
    {
        using var container = new ServerContainer();
        var services = container.Provider;
        var database = await AddTimelinesAsync(services);
        await AddTagAsync(database, "st1", 8, 9, "kept before");
        await AddTagAsync(database, "st1", 9.5, 11, "overlapped");
        await AddTagAsync(database, "st1", 12, 13, "kept after");
        await AddTagAsync(database, "src1", 9, 10, "copied 1");
        await AddTagAsync(database, "src1", 10.5, 11.5, "copied 2");
        var timelines = services.GetRequiredService<ITimelineService>();

        await services.GetRequiredService<TagImportService>().ImportFromTimelineAsync(
            (await timelines.GetTimelineAsync("st1"))!, (await timelines.GetTimelineAsync("src1"))!, TagMode.Replace, CancellationToken.None);

        var target = await database.QueryAsync("SELECT tags FROM tags WHERE timeline_key = 'st1' ORDER BY start_time", r => r.GetString(0), CancellationToken.None);
        // Only the 9.5–11 target tag overlaps a source tag (9–10 and 10.5–11.5), so only it is
        // dropped. 8–9 merely touches 9–10 at 9 and stays, as does 12–13, and rows come back by
        // start time.
        Assert.Equal(["kept before", "copied 1", "copied 2", "kept after"], target);
        // The source keeps both its tags; SQLite's COUNT comes back as a long.
        Assert.Equal(2L, await database.ScalarAsync("SELECT COUNT(*) FROM tags WHERE timeline_key = 'src1'", CancellationToken.None));
    }

    [Fact]
    public async Task ASecondHolderOfTheSameKeyTimesOutAnotherKeyDoesNotWait()
    {
        using var container = new ServerContainer();
        var locks = container.Get<TimelineLockService>();

        // TimeSpan.Zero is enough when the key is free.
        var held = await locks.LockTimelineForUpdateAsync("a", TimeSpan.Zero, CancellationToken.None);
        // The same key waits its 50 ms and fails with TimeoutException, while a different key is
        // granted at once even though "a" is still held.
        await Assert.ThrowsAsync<TimeoutException>(() => locks.LockTimelineForUpdateAsync("a", TimeSpan.FromMilliseconds(50), CancellationToken.None));
        (await locks.LockTimelineForUpdateAsync("b", TimeSpan.Zero, CancellationToken.None)).Dispose();
        // Once released, "a" is granted again with no wait.
        held.Dispose();
        (await locks.LockTimelineForUpdateAsync("a", TimeSpan.Zero, CancellationToken.None)).Dispose();
    }

    [Fact]
    public async Task MergeOverHttpCopiesTheTagsAndDeletesTheSourceOrIsRefused()
    {
        using var server = new RunningServer();
        await server.AddUserAsync("admin@example.com");
        var database = await AddTimelinesAsync(server.Services);
        await AddTagAsync(database, "st1", 9, 10, "old");
        await AddTagAsync(database, "src1", 9.5, 10.5, "new");
        var admin = server.SignedIn("admin@example.com");
        // Merges the given timeline into st1, as the asserts on st1 show.
        Task<HttpResponseMessage> MergeAsync(string key) => admin.PostAsync($"ui-api/myTimelines/{key}/merge", null);

        Assert.Equal(HttpStatusCode.OK, (await MergeAsync("src1")).StatusCode);
        // The old 9–10 tag overlaps the new 9.5–10.5 one and is replaced.
        Assert.Equal(["new"], await database.QueryAsync("SELECT tags FROM tags WHERE timeline_key = 'st1'", r => r.GetString(0), CancellationToken.None));
        // The source timeline is deleted after the merge.
        Assert.Null(await server.Services.GetRequiredService<ITimelineService>().GetTimelineAsync("src1"));

        // A second merge of the deleted src1 finds nothing, so the answer is 404.
        Assert.Equal(HttpStatusCode.NotFound, (await MergeAsync("src1")).StatusCode);
        // Merging st1 itself, or src2 of owner 2, is a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync("st1")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync("src2")).StatusCode);
        // With every role reduced to ViewLicensing, the same src2 request now gets 403, so the
        // permission check comes before the check that gave 400.
        await server.SqlAsync("UPDATE server_roles SET operations = 'ViewLicensing'");
        Assert.Equal(HttpStatusCode.Forbidden, (await MergeAsync("src2")).StatusCode);
    }
}
