/*
 * Tests GlobalAppSettings scopes and updaters, each on a fresh settings file in a temporary
 * folder.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Authentication;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class SettingsScopeTests
{
    [Fact]
    public async Task ACommittedUpdaterIsReadBackAndAUserScopesRootKeyWinsInItsContext()
    {
        var folder = Directory.CreateTempSubdirectory("settings-tests-").FullName;
        var settings = new GlobalAppSettings(Path.Combine(folder, "settings.json"));
        // Each updater is disposed after its commit, which releases the scope for the next
        // updater.
        using (var global = await settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            global.Set("AuthenticationType", "Windows");
            global.Set("LogsDir", "Logs");
            await global.CommitAsync(CancellationToken.None);
        }
        // Writes the same key, but in user 7's scope only.
        using (var user = await settings.GetUpdaterAsync([SettingsScopes.User(7)], ct: CancellationToken.None))
        {
            user.Set("AuthenticationType", "OpenIdConnect");
            await user.CommitAsync(CancellationToken.None);
        }

        var snapshot = settings.GetSnapshot();
        // With no user context, the global value is read.
        Assert.Equal("Windows", snapshot.AuthenticationType());
        // A relative LogsDir resolves against the settings file's folder.
        Assert.Equal(Path.Combine(folder, "Logs"), snapshot.LogsDir());
        var user7 = new UserContext(new ServerUser { UserId = 7 }, AuthorizationToken.NotSet, SettingsScopes.Global, SettingsScopes.User(7));
        // Inside a context whose scopes include User(7), that scope's value replaces the global
        // one.
        using (new UserContextScopeFactory().Create(user7))
            Assert.Equal("OpenIdConnect", settings.GetSnapshot().AuthenticationType());
    }

    [Fact]
    public async Task UpdatersOfOneScopeDoNotInterleave()
    {
        var settings = new GlobalAppSettings(Path.Combine(Directory.CreateTempSubdirectory("settings-tests-").FullName, "settings.json"));
        var first = await settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        // Not awaited: while the first updater is held, the second must stay pending.
        var second = settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        Assert.False(second.IsCompleted);

        // Releasing the first lets the second complete; if it did not, the await below would hang.
        first.Dispose();
        (await second).Dispose();
    }
}
