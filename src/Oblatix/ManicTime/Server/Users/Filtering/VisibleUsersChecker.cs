/*
 * Works out which users the current user may see, either all of them or only those among a given
 * list of ids. A null list means every user, and an empty list gives an empty result at once. With
 * multitenancy, only the current user is visible. Otherwise the users are loaded from the user
 * database. A user with the SeeOtherUsers permission gets every loaded user; anyone else gets only
 * themselves and the members of teams where they are authorized for that operation.
 */
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users.Filtering
{
	public class VisibleUsersChecker
	{
		private readonly IUserAccessor _userAccessor;
		private readonly IUserDatabase _userDatabase;
		private readonly IMultitenancySettings _multitenancySettings;
		private readonly TeamMembersChecker _teamMembersChecker;
		private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

		public VisibleUsersChecker(
				IAuthorizationTokenAccessor authorizationTokenAccessor,
				IUserAccessor userAccessor,
				IUserDatabase userDatabase,
				IMultitenancySettings multitenancySettings,
				TeamMembersChecker teamMembersChecker)
		{
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_userAccessor = userAccessor;
			_userDatabase = userDatabase;
			_multitenancySettings = multitenancySettings;
			_teamMembersChecker = teamMembersChecker;
		}

		public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
		{
			var users = await GetUsersVisibleToCurrentUserAsync(userIdsToCheck: null, cancellationToken).ConfigureAwait(false);
			return users;
		}

		public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck, CancellationToken cancellationToken = default)
		{
			// Only an empty array stops here; a null array continues and means "all users".
			if (userIdsToCheck?.Length == 0)
			{
				return Array.Empty<ServerUser>();
			}

			// No database query and no permission check: the result is just the accessor's user or
			// nothing. For example, ids [5, 7] with current user 7 give [current user].
			if (_multitenancySettings.Enabled)
			{
				return userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId)
					? [_userAccessor.User]
					: Array.Empty<ServerUser>();
			}

			// A request for only yourself skips both the database and the team lookup, and returns
			// the accessor's user object rather than a freshly loaded row.
			if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
			{
				return [ _userAccessor.User ];
			}

			var users = await (userIdsToCheck == null
				? _userDatabase.GetAllUsersAsync(cancellationToken)
				: _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck)).ConfigureAwait(false);

			// Ids that are not found in the database are simply missing from the result, even for
			// users with full permission.
			if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.SeeOtherUsers))
			{
				return users;
			}

			// check if current user is team manager and he is allowed to see single user
			var usersInManagedTeams = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.SeeOtherUsers, cancellationToken).ConfigureAwait(false);
			// The current user is added so they always see themselves. Example: managed team
			// members {3, 4}, current user 9, ids [3, 5, 9]; the database returns 3, 5 and 9, and
			// the result is 3 and 9.
			var returnUserIds = usersInManagedTeams.Select(a=>a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
			return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
		}
	}
}
