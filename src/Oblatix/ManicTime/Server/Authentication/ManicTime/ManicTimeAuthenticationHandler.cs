using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// The "ManicTime" scheme: HTTP Basic credentials checked against the stored built-in users. Locked, archived and
/// deleted users are refused.
/// </summary>
public class ManicTimeAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "ManicTime";

    private readonly IUserDatabase _userDatabase;
    private readonly PasswordHasher _passwordHasher;

    public ManicTimeAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
        IUserDatabase userDatabase, PasswordHasher passwordHasher)
        : base(options, logger, encoder)
    {
        _userDatabase = userDatabase;
        _passwordHasher = passwordHasher;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header)
            || !"Basic".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase) || header.Parameter == null)
            return AuthenticateResult.NoResult();

        string[] credentials;
        try
        {
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
        }
        catch (FormatException)
        {
            return AuthenticateResult.Fail("Malformed credentials.");
        }

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", credentials[0].ToLowerInvariant()), Context.RequestAborted).ConfigureAwait(false);
        var user = users.SingleOrDefault();
        if (user == null || user.Deleted || user.Archived || user.LockSecret != null || user.Password == null
            || credentials.Length < 2 || !_passwordHasher.VerifyPassword(credentials[1], user.Password))
            return AuthenticateResult.Fail("Invalid user name or password.");

        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()), new Claim(ClaimTypes.Name, user.Username)], SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }
}
