namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings' ClientSettings.
/// </summary>
public class ClientSettingsDto
{
    public LicensingDto? Licensing { get; set; } = new LicensingDto();
}
