/*
 * Loads the current tenant's assignments and wraps them in an updater that takes over a
 * single-slot semaphore. Only one updater exists at a time, and the next CreateAsync waits until
 * that updater is disposed.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Multitenancy;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings
{
	/// <summary>
	/// Opens updaters of the current tenant's assignments; updaters do not interleave.
	/// </summary>
	public class AssignmentUpdaterFactory
	{
		private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
		private readonly SqliteDatabase _database;
		private readonly IMultitenancySettings _multitenancySettings;

		public AssignmentUpdaterFactory(SqliteDatabase database, IMultitenancySettings multitenancySettings)
		{
			_database = database;
			_multitenancySettings = multitenancySettings;
		}

		public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
		{
			// The tenant id is read from the caller's context before waiting on the semaphore.
			int tenantId = _multitenancySettings.TenantId;
			await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
			try
			{
				var assignments = await _database.QueryAsync("SELECT assignment_id, user_id FROM assignments WHERE tenant_id = $tenantId",
					r => new Assignment(r.GetInt32(0), r.GetInt32(1)), cancellationToken, ("$tenantId", tenantId)).ConfigureAwait(false);
				return new AssignmentUpdater(_database, assignments, _lock);
			}
			catch
			{
				// When loading fails, no updater owns the semaphore, so it is released here;
				// otherwise every later call would wait forever.
				_lock.Release();
				throw;
			}
		}
	}
}
