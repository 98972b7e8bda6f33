using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Host.WindowsService;

/// <summary>
/// The Windows service's name; used only when the server runs as a Windows service.
/// </summary>
public static class WindowsServiceHelper
{
    public static string ServiceName { get; private set; } = "ManicTimeServer";

    public static void Initialize(GlobalAppSettings settings)
    {
        ServiceName = settings.GetSnapshotForGlobalScope().Get<string>("WindowsServiceName") ?? ServiceName;
    }
}
