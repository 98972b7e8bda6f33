using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.ServerTagging
{
	/// <summary>
	/// Finds a user's server tag timeline: the timeline of the server-tags schema that the user owns.
	/// </summary>
	public class ServerTagTimelineService
	{
		/// <summary>
		/// The schema name of server tag timelines.
		/// </summary>
		public const string ServerTagsSchemaName = "ServerTags";

		private readonly SqliteDatabase _database;
		private readonly ITimelineService _timelineService;

		public ServerTagTimelineService(SqliteDatabase database, ITimelineService timelineService)
		{
			_database = database;
			_timelineService = timelineService;
		}

		public async Task<Timeline?> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken)
		{
			object? timelineKey = await _database.ScalarAsync("SELECT timeline_key FROM timelines WHERE owner_id = $owner AND schema_name = $schema LIMIT 1",
				cancellationToken, ("$owner", ownerId), ("$schema", ServerTagsSchemaName)).ConfigureAwait(false);
			return timelineKey is string key ? await _timelineService.GetTimelineAsync(key).ConfigureAwait(false) : null;
		}
	}
}
