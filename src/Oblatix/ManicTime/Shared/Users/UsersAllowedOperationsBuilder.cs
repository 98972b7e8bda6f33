/*
 * Wraps one UserAllowedOperationsBuilder whose settings hold for every user passed in, so results
 * differ only by the target user.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// Applies a UserAllowedOperationsBuilder to each user.
	/// </summary>
	public class UsersAllowedOperationsBuilder
	{
		private readonly UserAllowedOperationsBuilder _builder;

		public UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder builder)
		{
			_builder = builder;
		}

		public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => _builder.Build(user);

		/// <summary>
		/// An alias of GetAllowedOperations with the same result.
		/// </summary>
		public IReadOnlySet<ServerUserOperation> BuildAllowedOperationsForUser(ServerUser user) => GetAllowedOperations(user);
	}
}
