/*
 * Holds one tenant's assignments in memory, records which of them are removed, and deletes those
 * rows when committed. The factory hands over the loaded list and the semaphore it already holds,
 * and disposing gives that semaphore back exactly once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings
{
	/// <summary>
	/// Edits a tenant's assignments; changes are written on commit. Holds the factory's lock until disposed.
	/// </summary>
	public sealed class AssignmentUpdater : IDisposable
	{
		private readonly SqliteDatabase _database;
		private readonly List<Assignment> _assignments;
		private readonly List<Assignment> _deleted = new List<Assignment>();
		private SemaphoreSlim? _lock;

		internal AssignmentUpdater(SqliteDatabase database, List<Assignment> assignments, SemaphoreSlim updaterLock)
		{
			_database = database;
			_assignments = assignments;
			_lock = updaterLock;
		}

		public void DeleteAll() => DeleteRange(_ => true);

		public void DeleteRange(Func<Assignment, bool> predicate)
		{
			// Removed items are captured before RemoveAll drops them from the list, so the commit
			// still knows their ids.
			_deleted.AddRange(_assignments.Where(predicate));
			_assignments.RemoveAll(a => predicate(a));
		}

		public async Task CommitAsync(CancellationToken cancellationToken)
		{
			// The ids go in as one JSON array; with nothing deleted it is [], json_each yields no
			// rows, and nothing is removed.
			await _database.ExecuteAsync("DELETE FROM assignments WHERE assignment_id IN (SELECT value FROM json_each($ids))", cancellationToken,
				("$ids", JsonConvert.SerializeObject(_deleted.Select(a => a.Id)))).ConfigureAwait(false);
			_deleted.Clear();
		}

		public void Dispose() => Interlocked.Exchange(ref _lock, null)?.Release();
	}
}
