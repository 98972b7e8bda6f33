using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Stores the licence key text as ClientSettings.Licensing.License in the global settings scope.
/// </summary>
class LicenseWriter(GlobalAppSettings globalAppSettings)
{
    public async Task WriteAsync(LicenseKey licenseKey, CancellationToken cancellationToken)
    {
        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var clientSettings = updater.GetValue("ClientSettings") as JObject ?? new JObject();
        var licensing = clientSettings["Licensing"] as JObject ?? new JObject();
        licensing["License"] = licenseKey.ToKeyString();
        clientSettings["Licensing"] = licensing;
        updater.SetValue("ClientSettings", clientSettings);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
