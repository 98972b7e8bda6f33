/*
 * Writes one info log entry: the app time in constant format, then each profiler total sorted by
 * name, as "  Load: 2 x, 8.0 ms". The totals stay in the map afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling
{
	public static class ProfilerController
	{
		public static void Stop(Func<TimeSpan> getAppTime)
		{
			StringBuilder summary = new StringBuilder();
			summary.Append("Profiler summary, app time ").Append(getAppTime().ToString("c", CultureInfo.InvariantCulture));
			foreach (var (name, total) in Profiler.Totals.OrderBy(t => t.Key))
			{
				summary.AppendLine().Append("  ").Append(name).Append(": ").Append(total.Count)
					.Append(" x, ").Append(total.Total.TotalMilliseconds.ToString("0.0", CultureInfo.InvariantCulture)).Append(" ms");
			}

			ApplicationLog.WriteInfo(summary.ToString());
		}
	}
}
