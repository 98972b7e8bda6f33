using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Helpers.DynamicSettings;

public static class DeploymentSettingsExtensions
{
    /// <summary>
    /// The settings' Deployment section; a new empty one when none is stored.
    /// </summary>
    public static DeploymentFileDto GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DeploymentFileDto>("Deployment") ?? new DeploymentFileDto();
}
