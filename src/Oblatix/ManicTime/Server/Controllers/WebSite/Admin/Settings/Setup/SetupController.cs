/*
 * Backs the admin setup page for deploying tracker clients. Get returns the stored deployment
 * settings after checking them. CheckUser tests whether a client account will authenticate, and
 * Post returns the deployment settings as a downloadable JSON attachment with a default server
 * URL. Every action asserts the ServerAdminEdit operation. Account checks go to the user database
 * under ManicTime authentication and to Windows credential validation otherwise.
 */
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Helpers.DynamicSettings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [Authorize]
    [HttpGet("")]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ServerAdminEdit);

        DeploymentFileDto clientSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        // Called with true here, while CheckUser calls Check with false.
        clientSettings.Check(true);
        return clientSettings;
    }

    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [Authorize]
    [HttpGet("checkUser")]
    public async Task<object> CheckUser(string clientUsername, string? clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ServerAdminEdit);

        // Any exception inside the try, whether from the database, the settings or the split, is
        // logged and reported as Invalid instead of reaching the client.
        try
        {
            if (string.IsNullOrEmpty(clientUsername))
                return ClientValidStatus.Invalid;

            IGlobalAppSettingsSnapshot appSettingsSnapshot = _globalAppSettings.GetSnapshot();
            if (appSettingsSnapshot.AuthenticationType() == "ManicTime")
            {
                // The username is lowercased before lookup, so "Alice" and "alice" find the same
                // ManicTime account.
                ServerUser[] users =
                    await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), cancellationToken);

                // Found accounts count as Valid only when exactly one has no LockSecret, and none
                // gives NotLogged. More than one makes SingleOrDefault throw, which the catch
                // turns into Invalid.
                if (users.Length != 0)
                    return users.SingleOrDefault(a => a.LockSecret == null) != null
                        ? ClientValidStatus.Valid
                        : ClientValidStatus.NotLogged;

                return ClientValidStatus.Invalid;
            }

            string[] split = clientUsername.Split('\\');
            if (split.Length != 2)
                return ClientValidStatus.Invalid;

            // When set, the supplied password is replaced by the one already stored in the
            // deployment settings, which may be null.
            if (updateClientPassword)
            {
                DeploymentFileDto? deployment = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                deployment.Check(false);
                clientPassword = deployment?.Server?.Password;
            }

            return CheckWindowsUser(split[0], split[1], clientPassword)
                ? ClientValidStatus.Valid
                : ClientValidStatus.Invalid;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [Authorize]
    [HttpPost("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ServerAdminEdit);

        // Headers are set before the result is written. The Content-Disposition makes browsers
        // save the body as ManicTimeTrackerSettings.json.
        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");

        DeploymentFileDto clientSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
        
        ClientSettingsServerDto server = clientSettings.Server ??= new ClientSettingsServerDto();
        server.Url ??= $"{Request.Scheme}://{Request.Host}";

        // The downloaded file always carries _override set to forbid.
        clientSettings._override = "forbid";

        // Properties come out camel-cased and indented, and null properties are left out of the
        // file entirely.
        var options = new Newtonsoft.Json.JsonSerializerSettings
        {
            Formatting = Newtonsoft.Json.Formatting.Indented,
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };
        return Json(clientSettings, options);
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string username, string? password)
    {
        // A domain equal to this machine's name, ignoring case, is validated against local
        // accounts; any other value is treated as a domain.
        ContextType contextType = domain.EqualsIgnoringCase(Environment.MachineName)
            ? ContextType.Machine
            : ContextType.Domain;
        try
        {
            using PrincipalContext context = new PrincipalContext(contextType, domain);
            return context.ValidateCredentials(username, password);
        }
        catch (Exception e)
        {
            // Failures creating the context or validating are logged and count as invalid
            // credentials.
            _logger.LogError(e, "Error checking Windows user {user}", username);
            return false;
        }
    }
}
