/*
 * Starts the server either as a Windows service or as a console process that runs until SIGINT or
 * SIGTERM. The stopwatch, settings and file log are set up first. The web host controller is then
 * initialized without starting, and the service or console path starts it. Both paths end in
 * Shutdown. The console path stops the controller with the signal's name as reason and returns 1
 * only when starting throws.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;

namespace Server.Shell
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Stopwatch appTime = Stopwatch.StartNew();
			ServerStartupArguments arguments = ServerStartupArguments.Parse(args);
			GlobalAppSettings settings = new GlobalAppSettings(arguments.SettingsFile);
			FileLoggerWriter fileLoggerWriter = new FileLoggerWriter(settings.GetSnapshotForGlobalScope().LogsDir());
			ApplicationLog.Initialize(fileLoggerWriter);

			WebHostController controller = new WebHostController(settings, fileLoggerWriter, () => appTime.Elapsed, new ServerRuntimeContext(TimeProvider.System));
			controller.Initialize<Startup>(arguments, [], start: false);

			// A non-interactive Windows process is run as a service, and ServiceBase.Run blocks
			// until the service stops.
			if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
			{
				HostEnvironment.Type = HostEnvironmentType.WindowsService;
				ServiceBase.Run(new WebHostService(controller));
				controller.Shutdown();
				return 0;
			}

			using CancellationTokenSource stopSource = new CancellationTokenSource();
			string reason = "Ctrl+C";
			using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => RequestStop(context, "Ctrl+C"));
			using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => RequestStop(context, "SIGTERM"));

			try
			{
				Console.WriteLine("Listening on " + controller.Start(stopSource.Token));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				ApplicationLog.WriteError(ex);
				controller.Stop("Start failed");
				controller.Shutdown();
				return 1;
			}

			// Blocks until a signal handler cancels the token.
			stopSource.Token.WaitHandle.WaitOne();
			controller.Stop(reason);
			controller.Shutdown();
			return 0;

			void RequestStop(PosixSignalContext context, string signal)
			{
				// Cancelling the default signal handling keeps the process alive so the controller
				// can be stopped in order. The reason is set before Cancel, so the code after the
				// wait reads the signal's name.
				context.Cancel = true;
				reason = signal;
				stopSource.Cancel();
			}
		}
	}
}
