using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// The ASP.NET Core host on Kestrel; its services live in a child lifetime scope of the Autofac root.
/// </summary>
public class KestrelWebHost : IWebHost, IDisposable
{
    private readonly ILifetimeScope _rootScope;
    private readonly GlobalAppSettings _globalAppSettings;
    private IHost? _host;

    public KestrelWebHost(ILifetimeScope rootScope, GlobalAppSettings globalAppSettings)
    {
        _rootScope = rootScope;
        _globalAppSettings = globalAppSettings;
    }

    public string Url { get; private set; } = "";

    /// <summary>
    /// Initialize must run before Start, which dereferences the host without a check.
    /// </summary>
    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
    {
        string url = _globalAppSettings.GetSnapshotForGlobalScope().Url();
        _host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(_rootScope))
            .ConfigureAppConfiguration(config => config.AddJsonFile(_globalAppSettings.SettingsFile, optional: true))
            .ConfigureLogging(logging => logging.ClearProviders().AddProvider(fileLoggerWriter))
            .ConfigureWebHostDefaults(web => web
                .UseUrls(url)
                .UseStartup<TStartup>()
                .ConfigureServices(services =>
                {
                    var mvc = services.AddControllers();
                    foreach (Assembly assembly in additionalControllerAssemblies)
                        mvc.AddApplicationPart(assembly);
                    // The UI request types and their handlers, of the server and of the additional assemblies.
                    var requestTypeCache = new RequestTypeCache([typeof(KestrelWebHost).Assembly, .. additionalControllerAssemblies]);
                    services.AddSingleton(requestTypeCache);
                    // Handlers are transient, so each resolution gets a new instance.
                    foreach (var (service, implementation) in requestTypeCache.Handlers)
                        services.AddTransient(service, implementation);
                }))
            .Build();
        // This holds the configured URL until Start replaces it with the bound address. With port
        // 0 in the URL, that is the port Kestrel actually got.
        Url = url;
    }

    public bool Start()
    {
        _host!.Start();
        Url = _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return true;
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
        // Blocks for up to 30 seconds while requests finish.
        _host?.StopAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        // Nulling the host makes a second Dispose a no-op.
        _host?.Dispose();
        _host = null;
    }
}
