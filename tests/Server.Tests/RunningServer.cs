/*
 * Runs the real server in process for HTTP tests, built as Program builds it but on a temporary
 * folder and an OS-chosen port. A second container, built lazily on the same settings file, gives
 * tests direct service and SQL access for seeding users. Tests in this assembly run one at a time,
 * and each server re-initializes the static ApplicationLog.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests;

/// <summary>
/// The server started as the program starts it, on port 0 with a settings file in a new temporary folder.
/// </summary>
public sealed class RunningServer : IDisposable
{
    public RunningServer(JObject? settings = null, Assembly[]? additionalControllerAssemblies = null, bool start = true, string? folder = null)
    {
        // Passing a folder reuses an earlier server's files, as a restart test needs.
        Folder = folder ?? Directory.CreateTempSubdirectory("server-tests-").FullName;
        SettingsFile = Path.Combine(Folder, "settings.json");
        settings ??= new JObject();
        // Filled in only when the settings lack a Url; port 0 lets the OS pick a free port.
        settings["Url"] ??= "http://127.0.0.1:0";
        File.WriteAllText(SettingsFile, settings.ToString());

        Settings = new GlobalAppSettings(SettingsFile);
        var logger = new FileLoggerWriter(Settings.GetSnapshotForGlobalScope().LogsDir());
        ApplicationLog.Initialize(logger);
        var appTime = Stopwatch.StartNew();
        Controller = new WebHostController(Settings, logger, () => appTime.Elapsed, new ServerRuntimeContext(TimeProvider.System));
        // With start false, Url and Client stay null and the test calls Controller.Start itself.
        Controller.Initialize<Startup>(new ServerStartupArguments(SettingsFile), additionalControllerAssemblies ?? [], start: false);
        if (start)
        {
            // Start returns the actual address, including the chosen port.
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

    /// <summary>
    /// A second container of the server on the same settings, as examples/AddUser builds it.
    /// </summary>
    public IServiceProvider Services => _services ??= AutofacConfiguratorFactory.Create(Settings, new ServerStartupArguments(SettingsFile), new ServerRuntimeContext(TimeProvider.System)).Configure();

    /// <summary>
    /// Built on first use and kept for this server's lifetime.
    /// </summary>
    private IServiceProvider? _services;

    public Task<int> SqlAsync(string sql) => Services.GetRequiredService<SqliteDatabase>().ExecuteAsync(sql, CancellationToken.None);

    /// <summary>
    /// Creates a built-in user and, unless told not to, activates it with the password.
    /// </summary>
    public async Task<ServerUser> AddUserAsync(string email, string password = "secret", bool unlock = true)
    {
        var users = Services.GetRequiredService<IUserService>();
        var created = await users.CreateUserAsync(users.CreateUserSource(email, lockSecret: "lock"), CancellationToken.None);
        // The second source repeats the lock secret "lock" given at creation. With unlock false,
        // the created, still locked user is returned.
        return unlock ? await users.UnlockUserAsync(users.CreateUserSource(email, null, password, "token", "cookie", "lock"), CancellationToken.None) : created;
    }

    /// <summary>
    /// Each call builds a new client that sends email:password as Basic credentials. It needs a
    /// started server, because it reads Url.
    /// </summary>
    public HttpClient SignedIn(string email, string password = "secret") => new()
    {
        BaseAddress = new Uri(Url!),
        DefaultRequestHeaders = { Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + password))) }
    };

    public void Dispose()
    {
        // Stops before Shutdown, the same order Program uses.
        Client?.Dispose();
        Controller.Stop("Test finished");
        Controller.Shutdown();
    }
}
