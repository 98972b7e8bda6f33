using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Authentication;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Holds the current user context (async-local) and answers for it.
/// </summary>
public class UserContextScopeFactory : IUserContextScopeFactory, IUserAccessor, IAuthorizationTokenAccessor
{
    private static readonly AsyncLocal<UserContext?> Current = new();

    public IDisposable Create(UserContext userContext)
    {
        var scope = new Scope(Current.Value, GlobalAppSettings.ContextScopes.Value);
        Current.Value = userContext;
        GlobalAppSettings.ContextScopes.Value = userContext.Scopes;
        return scope;
    }

    public ServerUser User => Current.Value?.User ?? throw new InvalidOperationException("There is no current user context.");

    public AuthorizationToken Token => Current.Value?.Token ?? AuthorizationToken.NotSet;

    private sealed class Scope(UserContext? previous, IReadOnlyList<SettingsScope>? previousScopes) : IDisposable
    {
        public void Dispose()
        {
            Current.Value = previous;
            GlobalAppSettings.ContextScopes.Value = previousScopes;
        }
    }
}
