using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Server;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests;

/// <summary>
/// The server started as the program starts it, on port 0 with a settings file in a new temporary folder.
/// </summary>
public sealed class RunningServer : IDisposable
{
    public RunningServer(JObject? settings = null, Assembly[]? additionalControllerAssemblies = null, bool start = true)
    {
        Folder = Directory.CreateTempSubdirectory("server-tests-").FullName;
        SettingsFile = Path.Combine(Folder, "settings.json");
        settings ??= new JObject();
        settings["Url"] ??= "http://127.0.0.1:0";
        File.WriteAllText(SettingsFile, settings.ToString());

        Settings = new GlobalAppSettings(SettingsFile);
        var logger = new FileLoggerWriter(Settings.GetSnapshotForGlobalScope().LogsDir());
        ApplicationLog.Initialize(logger);
        var appTime = Stopwatch.StartNew();
        Controller = new WebHostController(Settings, logger, () => appTime.Elapsed, new ServerRuntimeContext(TimeProvider.System));
        Controller.Initialize<Startup>(new ServerStartupArguments(SettingsFile), additionalControllerAssemblies ?? [], start: false);
        if (start)
        {
            Url = Controller.Start(CancellationToken.None);
            Client = new HttpClient { BaseAddress = new Uri(Url) };
        }
    }

    public string Folder { get; }
    public string SettingsFile { get; }
    public GlobalAppSettings Settings { get; }
    public WebHostController Controller { get; }
    public string? Url { get; }
    public HttpClient? Client { get; }
    public string LogFile => Path.Combine(Folder, "Logs", "Server.log");

    public void Dispose()
    {
        Client?.Dispose();
        Controller.Stop("Test finished");
        Controller.Shutdown();
    }
}
