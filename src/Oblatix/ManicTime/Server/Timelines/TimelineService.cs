using System.Globalization;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Server.Timelines;

/// <summary>
/// The timelines kept in the SQLite database; a timeline's tags go with it.
/// </summary>
public class TimelineService : ITimelineService
{
    private const string SelectTimelines = "SELECT timeline_key, owner_id, schema_name, display_name, updated_utc_time, current_change_id, version, device_display_name FROM timelines";

    private readonly SqliteDatabase _database;
    private readonly ILogger<TimelineService> _logger;

    public TimelineService(SqliteDatabase database, ILogger<TimelineService> logger)
    {
        _database = database;
        _logger = logger;
    }

    public async Task<Timeline?> GetTimelineAsync(string timelineKey)
    {
        var timelines = await _database.QueryAsync(SelectTimelines + " WHERE timeline_key = $key", Read, CancellationToken.None, ("$key", timelineKey)).ConfigureAwait(false);
        return timelines.SingleOrDefault();
    }

    public async Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        return (await _database.QueryAsync(SelectTimelines, Read, cancellationToken).ConfigureAwait(false)).ToArray();
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, int? byUserId, CancellationToken cancellationToken)
    {
        await _database.ExecuteAsync("DELETE FROM tags WHERE timeline_key = $key; DELETE FROM timelines WHERE timeline_key = $key", cancellationToken, ("$key", timelineKey)).ConfigureAwait(false);
        _logger.LogInformation("Timeline {timelineKey} deleted by user {byUserId}: {reason}", timelineKey, byUserId, reason);
    }

    private static Timeline Read(SqliteDataReader reader) => new()
    {
        TimelineKey = reader.GetString(0),
        OwnerId = reader.GetInt32(1),
        SchemaName = reader.GetString(2),
        DisplayName = reader.IsDBNull(3) ? null : reader.GetString(3),
        UpdatedUtcTime = DateTime.Parse(reader.GetString(4), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        CurrentChangeId = reader.GetInt32(5),
        Version = reader.IsDBNull(6) ? null : reader.GetString(6),
        DeviceDisplayName = reader.IsDBNull(7) ? null : reader.GetString(7)
    };
}
