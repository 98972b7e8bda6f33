using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.Tagging
{
	/// <summary>
	/// Copies the tags of one timeline into another.
	/// </summary>
	public class TagImportService
	{
		private const string ReplaceSql =
			"DELETE FROM tags WHERE timeline_key = $target AND EXISTS (SELECT 1 FROM tags s WHERE s.timeline_key = $source" +
			" AND julianday(s.start_time) < julianday(tags.end_time) AND julianday(s.end_time) > julianday(tags.start_time));" +
			"INSERT INTO tags (timeline_key, start_time, end_time, tags) SELECT $target, start_time, end_time, tags FROM tags WHERE timeline_key = $source";

		private readonly SqliteDatabase _database;

		public TagImportService(SqliteDatabase database)
		{
			_database = database;
		}

		/// <summary>
		/// Copies the source's tags into the target; in <see cref="TagMode.Replace"/> (the only mode) a copied tag replaces
		/// the target tags that overlap its time range, the others stay.
		/// </summary>
		public async Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode tagMode, CancellationToken cancellationToken)
		{
			await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
			using SqliteTransaction transaction = connection.BeginTransaction();
			using SqliteCommand command = SqliteDatabase.CreateCommand(connection, ReplaceSql, ("$target", target.TimelineKey), ("$source", source.TimelineKey));
			command.Transaction = transaction;
			await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
			transaction.Commit();
		}
	}
}
