/*
 * Carries a license key, quantity and name as a System.ComponentModel.License, all fixed once by
 * the constructor.
 */
using System.ComponentModel;

internal class LicenseDetails2 : System.ComponentModel.License
{
    private readonly string _licenseKey;
    private readonly int _quantity;
    private readonly string _licenseName;

    public LicenseDetails2(string licenseKey, int quantity, string licenseName)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _licenseName = licenseName;
    }

    /// <summary>
    /// Nothing to release here: the instance holds only two strings and an int.
    /// </summary>
    public override void Dispose()
    {
    }

    public override string LicenseKey => _licenseKey;
    public string LicenseName => _licenseName;

    public int Quantity => _quantity;
}
