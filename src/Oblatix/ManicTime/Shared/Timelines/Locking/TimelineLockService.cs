using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AsyncHelpers;

namespace Oblatix.ManicTime.Shared.Timelines.Locking
{
	/// <summary>
	/// Locks timelines for update: one holder per timeline key at a time.
	/// </summary>
	public class TimelineLockService
	{
		private readonly AsyncLockWithKey _locks = new AsyncLockWithKey(false);

		/// <summary>
		/// Waits for the timeline's lock, throwing <see cref="TimeoutException"/> past the timeout; disposing the result releases it.
		/// </summary>
		public Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
			=> _locks.LockAsync("Timeline " + timelineKey, timeout, cancellationToken);
	}
}
