/*
 * Exposes the server-wide screenshot settings to the admin web UI. A GET returns them, and a POST
 * writes them through a global-scope updater that is committed and then disposed. Both actions
 * require the ServerPersonalSettingsEdit operation on the caller's token. When the authentication
 * type is OpenIdConnect, reads return only the enabled flag and writes are ignored.
 */
using Oblatix.ManicTime.Server.Helpers.DynamicSettings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor, IGlobalAppSettingsSnapshot appSettingsSnapshot,
        GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }

    [HttpGet("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        // Takes a fresh snapshot for each request, whereas the save action reads the
        // authentication type from the injected snapshot.
        IGlobalAppSettingsSnapshot appSettingsSnapshot = _globalAppSettings.GetSnapshot();
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ServerPersonalSettingsEdit);

        ScreenshotsSettings screenshotsSettings = appSettingsSnapshot.GetScreenshotsSettings();
        // Under OpenIdConnect, KeepDays and Dir stay null in the result, so the client sees only
        // whether screenshots are on.
        return appSettingsSnapshot.AuthenticationType() == "OpenIdConnect"
            ? new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled
            }
            : new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled,
                KeepDays = screenshotsSettings.KeepDays,
                Dir = screenshotsSettings.Dir
            };
    }

    [HttpPost("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string? path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ServerPersonalSettingsEdit);

        // Returning early leaves the stored settings untouched, which matches the GET hiding the
        // path and retention fields in this mode.
        if (_appSettingsSnapshot.AuthenticationType() == "OpenIdConnect")
            return; // Do not allow incorrect postback

        if (screenshotsEnabled)
        {
            using IGlobalAppSettingsUpdater appSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // Enabling replaces every stored screenshot value. A default path is stored as a null
            // dir, the weekday minimum time span is cleared, and a null daysLimitValue becomes a
            // null keepDays.
            appSettings.SetScreenshotsSettings(new ScreenshotsSettings(
                enabled: true,
                dir: isPathDefault ? null : path,
                weekDaysMinTimeSpan: null,
                keepDays: daysLimitValue,
                replaceExistingValues: true
            ));
            // Nothing is persisted until CommitAsync, and the using disposes the updater after the
            // commit.
            await appSettings.CommitAsync(CancellationToken.None);
        }
        else
        {
            using IGlobalAppSettingsUpdater appSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // Disabling sends only the flag, so the path, isPathDefault and days arguments are
            // ignored in this branch.
            appSettings.SetScreenshotsEnabled(screenshotsEnabled);
            await appSettings.CommitAsync(CancellationToken.None);
        }
    }
}
