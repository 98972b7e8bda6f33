/*
 * Computes the allowed operations for each target user from three values fixed at construction,
 * and each Build call returns a new set.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// What the current user may do to a user.
	/// </summary>
	public class UserAllowedOperationsBuilder
	{
		private readonly string _authenticationType;
		private readonly int _currentUserId;
		private readonly bool _isPaidUser;

		/// <param name="isPaidUser">Whether a licence seat is free.</param>
		public UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isPaidUser)
		{
			_authenticationType = authenticationType;
			_currentUserId = currentUserId;
			_isPaidUser = isPaidUser;
		}

		public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
		{
			HashSet<ServerUserOperation> operations = new HashSet<ServerUserOperation>();
			// Unarchived users always get Edit, and archived ones get it only when _isPaidUser is
			// true.
			if (!user.Archived || _isPaidUser)
				operations.Add(ServerUserOperation.Edit);
			// Nobody may delete their own record, compared by user id.
			if (user.UserId != _currentUserId)
				operations.Add(ServerUserOperation.Delete);
			// Both checks are ordinal and case-sensitive. The user's type and the authentication
			// type must each equal the literal exactly, or neither operation is granted.
			if (user.UserType == "ManicTime" && _authenticationType == "ManicTime")
			{
				operations.Add(ServerUserOperation.ChangeEmail);
				operations.Add(ServerUserOperation.ResetPassword);
			}

			return operations;
		}
	}
}
