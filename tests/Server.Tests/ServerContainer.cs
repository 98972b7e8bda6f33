/*
 * Builds the server's dependency-injection container without a web host, for tests that call
 * services directly. Logging and FileServer are initialized before the container is created. The
 * constructor then waits for every startup service to start. Dispose stops those services,
 * allowing ten seconds, before disposing the provider. An optional TimeProvider replaces the
 * system clock in the runtime context.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Server.Tests;

/// <summary>
/// The server's container built as the program builds it, on a settings file in a new temporary folder,
/// with its startup services started (so the schema exists).
/// </summary>
public sealed class ServerContainer : IDisposable
{
    public ServerContainer(JObject? settings = null, TimeProvider? timeProvider = null)
    {
        Folder = Directory.CreateTempSubdirectory("server-tests-").FullName;
        var file = Path.Combine(Folder, "settings.json");
        File.WriteAllText(file, (settings ?? new JObject()).ToString());
        Settings = new GlobalAppSettings(file);
        ApplicationLog.Initialize(new FileLoggerWriter(Settings.GetSnapshotForGlobalScope().LogsDir()));
        FileServer.Initialize(Settings);
        Provider = AutofacConfiguratorFactory.Create(Settings, new ServerStartupArguments(file), new ServerRuntimeContext(timeProvider ?? TimeProvider.System)).Configure();
        // Blocking wait, since a constructor cannot await; a failed start throws out of the
        // constructor.
        Get<StartupServiceController>().StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
    }

    public string Folder { get; }
    public GlobalAppSettings Settings { get; }
    public IServiceProvider Provider { get; }

    /// <summary>
    /// Throws through GetRequiredService when T is not registered.
    /// </summary>
    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    public void Dispose()
    {
        Get<StartupServiceController>().StopAllServicesAsync(TimeSpan.FromSeconds(10), CancellationToken.None).GetAwaiter().GetResult();
        (Provider as IDisposable)?.Dispose();
    }
}
