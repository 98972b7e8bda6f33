/*
 * Gets the allowed operations of one user by calling the batch permission query with a one-element
 * list and taking its single entry.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
	public static class UserServiceExtensions
	{
		public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
		{
			var allowedOperationsOfUsers = await userService.GetAllUserPermissionsAsync([user], currentUserId, cancellationToken).ConfigureAwait(false);
			// Single throws InvalidOperationException unless the result has exactly one entry.
			return allowedOperationsOfUsers.Single().Value;
		}
	}
}
