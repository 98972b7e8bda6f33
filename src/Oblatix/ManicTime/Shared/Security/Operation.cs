/*
 * The operations an AuthorizationToken can hold and IsAuthorized checks.
 */
namespace Oblatix.ManicTime.Shared.Security
{
	public enum Operation
	{
		ViewLicensing,
		ServerPersonalSettingsEdit,
		ServerAdminEdit,
		UpdateMyTimelines,
		SeeOtherUsers
	}
}
