// Stand-in for the licence-key validation, whose product key data this source does not hold.
// It refuses every name and key (returns null): no key passes the check.
internal class LicenseDataProvider
{
	public LicenseDetails? GetLicenseDetails(string? name, string? key) => null;

	public LicenseDetails? GetEntitlements(string? name, string? key) => GetLicenseDetails(name, key);
}
