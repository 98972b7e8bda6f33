using System.Security.Claims;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Authentication;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Opens the user context of a signed-in caller for the rest of the request, with the token of the user's roles.
/// </summary>
public class UserContextMiddleware
{
    private readonly RequestDelegate _next;

    public UserContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context, IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase, IUserContextScopeFactory userContextScopeFactory)
    {
        if (!int.TryParse(context.User.FindFirstValue(ClaimTypes.NameIdentifier), out int userId))
        {
            await _next(context).ConfigureAwait(false);
            return;
        }

        var user = (await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), context.RequestAborted).ConfigureAwait(false)).Single();
        var token = new AuthorizationToken(await serverRoleDatabase.GetOperationsOfUserAsync(userId, context.RequestAborted).ConfigureAwait(false));
        using (userContextScopeFactory.Create(new UserContext(user, token, SettingsScopes.Global, SettingsScopes.User(userId))))
        {
            await _next(context).ConfigureAwait(false);
        }
    }
}
