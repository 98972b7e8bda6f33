/*
 * Resolves Windows accounts by name or SID into WindowsUser objects and looks up their display
 * name and email on the local machine and then in the domain. Each WindowsUser it creates gets
 * this finder's GetUserDetailsAsync as its lookup function, so later detail requests come back
 * here on a thread-pool thread. Lookup errors are logged and turned into null.
 */
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Windows;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Oblatix.ManicTime.Server.Users
{
	public class WindowsUserFinder : IWindowsUserFinder
	{
		[SupportedOSPlatform("windows")]
		public WindowsUser? Find(string username)
		{
			// A bare name such as "alice" is qualified with the machine's NetBIOS domain; names
			// with "\" or "@" are used as they are.
			var name = username.Contains('\\') || username.Contains('@') ? username : $"{SharedWindowsHelper.GetMachineNetBiosDomain()}\\{username}";
			var account = new NTAccount(name);
			try
			{
				return FindByIdentityReference(account.Translate(typeof(SecurityIdentifier)));
			}
			catch (SystemException)
			{
				// Translate throws IdentityNotMappedException for an unknown account, which is a
				// SystemException, so unknown names give null.
				return null;
			}
		}

		[SupportedOSPlatform("windows")]
		public WindowsUser? FindBySecurityId(string securityIdentifier)
		{
			// No try here: a malformed SID string makes the SecurityIdentifier constructor throw
			// to the caller.
			return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
		}

		[SupportedOSPlatform("windows")]
		public async Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
		{
			return await Task.Run(() =>
			{
				try
				{
					// The machine store is searched first, and the domain only if the machine
					// gives no result with a name.
					foreach (var contextType in new[] { ContextType.Machine, ContextType.Domain })
					{
						// Cancellation is checked only between directory calls; a call that has
						// already started runs to the end.
						cancellationToken.ThrowIfCancellationRequested();
						var details = GetUserDetails(securityIdentifier, contextType);
						cancellationToken.ThrowIfCancellationRequested();
						if (details?.Name != null)
						{
							return details;
						}
					}
				}
				catch (Exception ex)
				{
					// Cancellation raised inside the loop also ends up here, so it is logged and
					// gives null rather than a cancelled task.
					ApplicationLog.WriteError(ex);
				}
				return null;
			}, cancellationToken);
		}
		[SupportedOSPlatform("windows")]
		private UserDetails? GetUserDetails(string identity, ContextType contextType)
		{
			try
			{
				using var principalContext = new PrincipalContext(contextType);
				using var user = UserPrincipal.FindByIdentity(principalContext, identity);
				if (user != null)
				{
					// If there is no display name, the principal's name is used instead; the email
					// may be null.
					return new UserDetails(user.DisplayName ?? user.Name, user.EmailAddress);
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
			return null;
		}

		[SupportedOSPlatform("windows")]
		private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
		{
			try
			{
				var accountName = identityReference.Translate(typeof(NTAccount));
				// The lookup function passed in here is this finder's own GetUserDetailsAsync.
				return new WindowsUser(securityId: identityReference.ToString(), username: accountName.Value, getUserDetailsBySidAsync: GetUserDetailsAsync);
			}
			catch (IdentityNotMappedException)
			{
				return null;
			}
		}
	}
}
