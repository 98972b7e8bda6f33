/*
 * Works out which other users the current user may see through the teams they manage. It loads
 * every team from TeamDatabase and filters the teams in memory.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Teams
{
	public class TeamMembersChecker
	{
		private readonly TeamDatabase _teamDatabase;
		private readonly IUserAccessor _userAccessor;

		public TeamMembersChecker(TeamDatabase teamDatabase, IUserAccessor userAccessor)
		{
			_teamDatabase = teamDatabase;
			_userAccessor = userAccessor;
		}

		/// <summary>
		/// For SeeOtherUsers, the other members of the teams the current user manages; else none.
		/// </summary>
		public async Task<TeamMember[]> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
		{
			if (operation != Operation.SeeOtherUsers)
			{
				return Array.Empty<TeamMember>();
			}

			int userId = _userAccessor.User.UserId;
			Team[] teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
			// Only teams the user manages count. Their members, minus the user, are merged by
			// UserId, keeping the first one seen; user 8 in two managed teams is returned once.
			return teams.Where(t => t.Members.Any(m => m.UserId == userId && m.IsManager))
				.SelectMany(t => t.Members).Where(m => m.UserId != userId).DistinctBy(m => m.UserId).ToArray();
		}
	}
}
