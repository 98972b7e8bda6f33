using System;

namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// A stored user. Immutable: each change returns a new instance. A set LockSecret means created
	/// but not yet activated.
	/// </summary>
	public record ServerUser
	{
		public const int AnonymousUserId = -1;

		public int UserId { get; init; }
		public string UserType { get; init; } = "";
		public string UserKey { get; init; } = "";
		public string Username { get; init; } = "";
		public string DisplayName { get; init; } = "";
		public string Name => DisplayName;
		public string? Email { get; init; }
		public string? Password { get; init; }
		public string? Token { get; init; }
		public string? CookieSecret { get; init; }
		public string? LockSecret { get; init; }
		public string? PasswordResetSecret { get; init; }
		public DateTime? PasswordResetDate { get; init; }
		public string? MailError { get; init; }
		public int? PrimaryTeamId { get; init; }
		public bool Archived { get; init; }
		public bool Deleted { get; init; }

		/// <summary>
		/// A user not stored yet (UserId 0). First name, surname and the active flag are not kept:
		/// nothing reads them.
		/// </summary>
		public static ServerUser CreateNew(string userType, string userKey, string username, string? displayName, string? email, string? password,
			string? firstname, string? surname, string? lockSecret, int isActive, int? primaryTeamId = null)
			=> new ServerUser { UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName ?? "", Email = email, Password = password, LockSecret = lockSecret, PrimaryTeamId = primaryTeamId };

		/// <summary>
		/// A null e-mail keeps the stored one.
		/// </summary>
		public ServerUser Update(string username, string name, string userKey, string? email = null)
			=> this with { Username = username, DisplayName = name, UserKey = userKey, Email = email ?? Email };

		public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

		public ServerUser Unlock(string password, string token, string cookieSecret)
			=> ResetPasswordHard(password, token, cookieSecret) with { LockSecret = null };

		public ServerUser ResetPassword(string password, string token, string cookieSecret)
			=> this with { Password = password, Token = token, CookieSecret = cookieSecret, PasswordResetSecret = null, PasswordResetDate = null };

		/// <summary>
		/// Sets the password without a reset secret; a pending reset ends as well.
		/// </summary>
		public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

		public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate)
			=> this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

		public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

		public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

		public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };

		public ServerUser Archive() => this with { Archived = true };

		/// <summary>
		/// Marks the user deleted; the row stays until its references are removed.
		/// </summary>
		public ServerUser Delete() => this with { Deleted = true };

		public ServerUser Deactivate() => Delete();
	}
}
