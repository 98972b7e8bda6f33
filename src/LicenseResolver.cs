/*
 * Reads the licensing string from the global client settings and parses it into a key. For
 * registered keys it then looks up the entitlements.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

class LicenseResolver(
    GlobalAppSettings globalAppSettings,
    LicenseDataProvider licenseDataProvider
)
{
    public LicenseInfo? ResolveLicense()
    {
        var globalSnapshot = globalAppSettings.GetSnapshotForGlobalScope();
        var clientSettings = globalSnapshot.GetClientSettings().DeserializeGlobal();
        var licensing = clientSettings?.Licensing;

        System.Diagnostics.Debug.Assert(licensing is not null);
        var licenseKey = LicenseKey.Parse(licensing?.License);
        // Null means no usable license: the setting is missing or malformed, or no details were
        // found for the key.
        if (licenseKey == null)
            return null;
        // Trial keys skip the lookup and get the shared inactive result.
        if (licenseKey.Kind == LicenseType.Trial)
            return LicenseInfo.Invalid;
        
        var licenseDetails = licenseDataProvider.GetLicenseDetails(licenseKey.Name, licenseKey.Value);
        if (licenseDetails == null)
            return null;
        
        return new LicenseInfo(licenseKey, licenseDetails);
    }
}
