using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Users
{
	public interface IUserDatabase
	{
		Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

		/// <summary>
		/// Inserts a new user (UserId 0), else updates it; returns the stored user.
		/// </summary>
		Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

		Task DeleteAsync(int userId, CancellationToken cancellationToken);

		Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

		Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);
	}
}
