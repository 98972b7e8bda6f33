using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Timelines.Locking
{
	/// <summary>
	/// Locks timelines for update: one holder per timeline key at a time.
	/// </summary>
	public class TimelineLockService
	{
		private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new ConcurrentDictionary<string, SemaphoreSlim>();

		/// <summary>
		/// Waits for the timeline's lock, throwing <see cref="TimeoutException"/> past the timeout; disposing the result releases it.
		/// </summary>
		public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
		{
			SemaphoreSlim semaphore = _locks.GetOrAdd(timelineKey, _ => new SemaphoreSlim(1, 1));
			if (!await semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
			{
				throw new TimeoutException($"Timeline {timelineKey} is locked for update.");
			}

			return new Releaser(semaphore);
		}

		private sealed class Releaser : IDisposable
		{
			private SemaphoreSlim? _semaphore;

			public Releaser(SemaphoreSlim semaphore)
			{
				_semaphore = semaphore;
			}

			public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
		}
	}
}
