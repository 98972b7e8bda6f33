namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings' Deployment section: what the tracker settings file holds.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }

    public string? _override { get; set; }

    /// <summary>
    /// With hidePassword the server password is cleared, so the admin page never receives it.
    /// </summary>
    public void Check(bool hidePassword)
    {
        if (hidePassword && Server != null)
            Server.Password = null;
    }
}
