/*
 * Deletes a user and clears data tied to that user. Delete loads the user by id, saves the result
 * of user.Delete(), then passes the saved copy to RemoveUserReferencesAsync. The private helpers
 * strip the user's id from custom work-time settings and delete timelines whose UserId matches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService {
	public async Task Delete(int userId, CancellationToken cancellationToken = default) {
		using (Profiler.Task("UserService.Delete")) {
			var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
			var user = users.SingleOrDefault();

			// An unknown id or an already deleted user makes the call a no-op, so repeated deletes
			// are harmless.
			if (user != null && !user.Deleted) {
				user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);
				await RemoveUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	// Removes the user's custom work time settings
	private async Task DeleteCustomWorkTime(int userId, CancellationToken cancellationToken) {
		var currentSettings = _globalAppSettings.GetSnapshot();

		IGlobalAppSettingsUpdater updater;
		// The scoped updater is used only when OpenIdConnect authentication and multitenancy are
		// both on; every other setup edits global-scope settings.
		if (currentSettings.AuthenticationType() == "OpenIdConnect" && currentSettings.MultitenancyEnabled()) {
			updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
		} else {
			updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
		}

		using (updater) {
			var customWorkTimeSettings = updater.GetWorkTimeCustomWorkTime();
			// remove any settings with this userId
			var toRemove = customWorkTimeSettings.Where(x => x.UserIds.Contains(userId)).ToArray();
			// Nothing is written or committed when no entry references the user.
			if (toRemove.Any()) {
				customWorkTimeSettings.RemoveRange(toRemove);
				updater.SetWorkTimeCustomWorkTime(customWorkTimeSettings);

				await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}
		}
	}

	private async Task DeleteUserTimelines(int userId, CancellationToken cancellationToken) {
		var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

		// Each matching timeline is deleted with its own call, tagged "DeleteUser".
		var userTimelines = timelines.Where(x => x.UserId == userId);
		foreach (var timeline in userTimelines) {
			await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
		}
	}
}
