namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class LicensingDto
{
    /// <summary>
    /// The licence key text (LicenseKey.ToKeyString()).
    /// </summary>
    public string? License { get; set; }
}
