/*
 * Represents a Windows account as a user source, keyed by its security identifier string, with an
 * optional async function that looks up its display name and email. WindowsUserFinder creates
 * instances and passes in its own lookup. GetUserDetailsAsync limits each lookup by a timeout and
 * by the caller's token.
 */
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Oblatix.ManicTime.Server.Users
{
	[SupportedOSPlatform("windows")]
	public class WindowsUser : IUserSource
	{
		/// <summary>
		/// When this is null, GetUserDetailsAsync always returns null.
		/// </summary>
		private readonly Func<string, CancellationToken, Task<UserDetails?>>? _getUserDetailsBySidAsync;

		public WindowsUser(
			string securityId,
			string username,
			Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
		{
			UserKey = securityId;
			Username = username;
			_getUserDetailsBySidAsync = getUserDetailsBySidAsync;
		}

		public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
		{
			if (windowsIdentity == null)
			{
				throw new ArgumentNullException(nameof(windowsIdentity));
			}
			// An anonymous identity has no SID, so it cannot serve as a user key.
			if (windowsIdentity.User == null)
			{
				throw new ArgumentException($"Cannot create anonymous windows user.", nameof(windowsIdentity));
			}
			return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
		}

		public string UserType => "Windows";
		public string UserKey { get; }
		public string Username { get; }

		/// <summary>
		/// Gets user details of windows user. Returns null in case user is not found.
		/// </summary>
		public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
		{
			if (_getUserDetailsBySidAsync == null)
			{
				return null;
			}
			using var timeoutCancellationTokenSource = new CancellationTokenSource(timeout);
			// When the caller cancels, the timeout source is cancelled too.
			using var _ = cancellationToken.Register(timeoutCancellationTokenSource.Cancel);
			// The linked token fires on whichever comes first, the caller's cancellation or the
			// timeout; with a 30-second timeout, the lookup is cancelled after 30 seconds at the
			// latest.
			using var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token);
			return await _getUserDetailsBySidAsync.Invoke(UserKey, combinedCancellationTokenSource.Token);
		}
	}
}
