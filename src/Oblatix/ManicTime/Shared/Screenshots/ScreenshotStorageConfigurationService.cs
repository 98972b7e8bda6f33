/*
 * At startup, checks the screenshot provider name, creates the screenshots folder if it is
 * missing, and logs the folder's path. Stopping does nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.Screenshots
{
	public class ScreenshotStorageConfigurationService : IStartupService
	{
		public static string DefaultProviderName { get; set; } = "LocalDisk";

		public Task StartAsync(CancellationToken cancellationToken)
		{
			// The match is ordinal and case-sensitive; any other name stops startup before a
			// folder is made.
			if (DefaultProviderName != "LocalDisk")
			{
				throw new NotSupportedException($"Screenshot storage provider '{DefaultProviderName}' is not supported.");
			}

			// FileServer.Initialize must have run first.
			Directory.CreateDirectory(FileServer.ScreenshotsDir);
			ApplicationLog.WriteInfo("Screenshots folder: " + FileServer.ScreenshotsDir);
			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
	}
}
