namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// Which users to read. All: archived users included, users marked as deleted left out.
	/// </summary>
	public record UserDatabaseQuery
	{
		public static readonly UserDatabaseQuery All = new UserDatabaseQuery { IncludeArchived = true };

		public int[]? UserIds { get; init; }
		public string? UserType { get; init; }
		public string? UserKey { get; init; }
		public bool IncludeArchived { get; init; }
		public bool IncludeMarkedAsDeleted { get; init; }

		public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

		public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

		public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };
	}
}
