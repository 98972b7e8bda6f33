/*
 * A built-in account source that stores the credentials and secrets it is given. It builds user
 * details from its display name and username without any lookup.
 */
using System;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// A user of the built-in type: the username is an e-mail, the key is the username lower-cased.
	/// </summary>
	public class ManicTimeUser : IUserSource
	{
		public ManicTimeUser(string username, string? displayName = null, string? password = null, string? token = null, string? cookieSecret = null,
			string? lockSecret = null, string? passwordResetSecret = null)
		{
			Username = username;
			DisplayName = displayName;
			Password = password;
			Token = token;
			CookieSecret = cookieSecret;
			LockSecret = lockSecret;
			PasswordResetSecret = passwordResetSecret;
		}

		public string UserType => "ManicTime";
		/// <summary>
		/// Invariant lower-casing makes usernames that differ only in case share one key.
		/// </summary>
		public string UserKey => Username.ToLowerInvariant();
		public string Username { get; }
		public string? DisplayName { get; }
		public string? Password { get; }
		public string? Token { get; }
		public string? CookieSecret { get; }
		public string? LockSecret { get; }
		public string? PasswordResetSecret { get; }
		public DateTime? PasswordResetDate { get; init; }

		/// <summary>
		/// This is true only when the whole username is one bare address; a form with a display
		/// name parses, but its Address differs, so it fails.
		/// </summary>
		public bool ValidateEmail() => MailAddress.TryCreate(Username, out MailAddress? address) && address.Address == Username;

		/// <summary>
		/// The timeout and token are ignored because the details are already in hand.
		/// </summary>
		public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
			=> Task.FromResult<UserDetails?>(new UserDetails(DisplayName, Username));
	}
}
