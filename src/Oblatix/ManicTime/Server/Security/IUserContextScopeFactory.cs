using Oblatix.ManicTime.Shared.Authentication;

namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Makes the context current (with its settings scopes) until the returned scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);
}
