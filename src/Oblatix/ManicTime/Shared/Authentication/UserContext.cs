using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Authentication
{
	/// <summary>
	/// Who the current work is done for: the user, what they may do and their settings scopes.
	/// </summary>
	public record UserContext(ServerUser User, AuthorizationToken Token, params SettingsScope[] Scopes);
}
