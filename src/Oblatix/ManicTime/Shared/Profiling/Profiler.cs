/*
 * Accumulates a call count and elapsed time per name in a shared concurrent map. Each handle
 * starts a stopwatch when created and, when disposed, adds one call and its elapsed time; for
 * example, runs of 3 ms and 5 ms under one name give (2, 8 ms).
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Oblatix.ManicTime.Shared.Profiling
{
	/// <summary>
	/// Times named pieces of work; ProfilerController writes the totals to the log.
	/// </summary>
	public static class Profiler
	{
		internal static readonly ConcurrentDictionary<string, (int Count, TimeSpan Total)> Totals = new ConcurrentDictionary<string, (int Count, TimeSpan Total)>();

		public static IDisposable NewTask(string name)
		{
			return new ProfilerTask(name);
		}

		/// <summary>
		/// When no name is passed, it defaults to the calling member's name.
		/// </summary>
		public static IDisposable Task([CallerMemberName] string name = "", string? details = null)
		{
			return new ProfilerTask(name);
		}

		private sealed class ProfilerTask : IDisposable
		{
			private readonly string _name;
			private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

			public ProfilerTask(string name)
			{
				_name = name;
			}

			public void Dispose()
			{
				TimeSpan elapsed = _stopwatch.Elapsed;
				Totals.AddOrUpdate(_name, (1, elapsed), (_, total) => (total.Count + 1, total.Total + elapsed));
			}
		}
	}
}
