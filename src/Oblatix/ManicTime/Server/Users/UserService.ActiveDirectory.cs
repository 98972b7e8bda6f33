/*
 * Refreshes a stored user's username, display name and email from Windows or Active Directory when
 * the server uses Windows authentication, and saves only if something changed.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task UpdateNameFromActiveDirectory(ServerUser user, CancellationToken cancellationToken)
		{
			using var profiler = Profiler.Task(nameof(UserService) + "." + nameof(UpdateNameFromActiveDirectory));
			// Under any other authentication type no lookup happens and the method returns without
			// changes.
			var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.FindBySecurityId(user.UserKey) : null;
			if (windowsUser == null)
			{
				return;
			}
			// Details are null when the lookup finds nothing or when the user has no lookup
			// function; the call is limited to 30 seconds plus the caller's token.
			var details = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
			// A null name or email from the directory does not count as a change, but the username
			// is always compared.
			if ((details?.Name != null && user.DisplayName != details.Name) || user.Username != windowsUser.Username || (details?.Email != null && user.Email != details.Email))
			{
				// Null directory values keep the stored display name and email; the user key is
				// never changed.
				await _userDatabase.SaveAsync(user.Update(windowsUser.Username, details?.Name ?? user.DisplayName, user.UserKey, details?.Email ?? user.Email), cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
