/*
 * Tests the user service against a server container backed by SQLite. The areas covered are
 * creation, locking and unlocking with lock secrets, password resets, e-mail and team changes,
 * seat limits, permissions, deletion cascades, duplicate Windows usernames, roles, user context
 * scopes and visibility. Each test builds its own ServerContainer and disposes it at the end,
 * sometimes with JSON settings or a hand-driven clock. The helpers create and unlock users, write
 * owned and tenant rows straight into the database and count rows by column, so deletions can be
 * checked table by table.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Authentication;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;
using Op = Oblatix.ManicTime.Shared.Users.ServerUserOperation;

namespace Server.Tests;

public class UserServiceTests
{
    /// <summary>
    /// Time provider whose current time the test sets and advances by hand, so expiry thresholds
    /// can be crossed without waiting.
    /// </summary>
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    /// <summary>
    /// Each pair is a table and the column that ties its rows to a user. Seed writes one row per
    /// user into each table, and the delete test expects only the deleted user's rows to disappear.
    /// </summary>
    private static readonly (string Table, string Column)[] Owned =
        [("leaves", "user_id"), ("annual_leaves", "user_id"), ("notifications", "user_id"), ("server_role_users", "user_id"),
         ("team_members", "user_id"), ("assignments", "user_id"), ("timelines", "owner_id")];

    /// <summary>
    /// Builds a built-in credential record. By default it carries password pw, the same lock secret
    /// AddUser creates users with, and the fixed token that the unlock test decrypts.
    /// </summary>
    private static ManicTimeUser Mt(string email, string? password = "pw", string? lockSecret = "lock", string? resetSecret = null)
        => new(email, null, password, "token", "cookie", lockSecret, resetSecret);

    /// <summary>
    /// Creates a user with lock secret lock and unlocks it with a matching record, returning the
    /// activated user. The null-forgiving operator relies on the two secrets matching.
    /// </summary>
    private static async Task<ServerUser> AddUser(ServerContainer s, string email)
    {
        var users = s.Get<IUserService>();
        await users.CreateUserAsync(users.CreateUserSource(email, "Name", lockSecret: "lock"), default);
        return (await users.UnlockUserAsync(Mt(email), default))!;
    }

    /// <summary>
    /// Writes one row into each user-owned table for userId and one into each tenant table for
    /// tenantId, in one batch. Named parameters let the same $u value fill every statement. The
    /// timeline key is built from the user id so that two seeded users do not collide.
    /// </summary>
    private static Task Seed(ServerContainer s, int userId, int tenantId) => s.Get<SqliteDatabase>().ExecuteAsync(
        "INSERT INTO leaves (user_id) VALUES ($u); INSERT INTO annual_leaves (user_id) VALUES ($u); INSERT INTO notifications (user_id) VALUES ($u);"
        + " INSERT INTO server_role_users (role_id, user_id) VALUES (2, $u); INSERT INTO leave_types (tenant_id) VALUES ($t);"
        + " INSERT INTO tag_combination_lists (tenant_id) VALUES ($t); INSERT INTO assignments (tenant_id, user_id) VALUES ($t, $u);"
        + " INSERT INTO timelines (timeline_key, owner_id, schema_name, updated_utc_time) VALUES ('t' || $u, $u, 's', '2026-01-01')",
        default, ("$u", userId), ("$t", tenantId));

    /// <summary>
    /// Counts rows where column equals value. With the defaults the constant 1 is compared with 1,
    /// so the call counts the whole table.
    /// </summary>
    private static async Task<long> Count(ServerContainer s, string table, string column = "1", int value = 1)
        => (long)(await s.Get<SqliteDatabase>().ScalarAsync($"SELECT count(*) FROM {table} WHERE {column} = $v", default, ("$v", value)))!;

    /// <summary>
    /// The updater works on the given user's settings scope only. The value is committed before the
    /// updater is disposed at the end of the using.
    /// </summary>
    private static async Task SetUserSetting(ServerContainer s, int userId, string key, JToken value)
    {
        using var updater = await s.Settings.GetUpdaterAsync([SettingsScopes.User(userId)]);
        updater.SetValue(key, value);
        await updater.CommitAsync(default);
    }

    [Fact]
    public async Task CreateUserStoresABuiltInUserLockedUntilActivated()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        var created = await users.CreateUserAsync(users.CreateUserSource("Ann@Example.com", "Ann", lockSecret: "lock"), default);

        // The e-mail becomes the key in lower case, while the display name keeps its case. A new
        // user is not archived.
        Assert.Equal(("ManicTime", "ann@example.com", "Ann", false), (created.UserType, created.UserKey, created.DisplayName, created.Archived));
        // The lock secret is stored encrypted, so it is decrypted before comparing.
        Assert.Equal("lock", TripleDesCipher.Decrypt((await users.GetAsync(Mt("ann@example.com")))!.LockSecret!));
    }

    [Fact]
    public async Task CreateUserRefusesTheEmailOfALiveUserButNotOfADeletedOne()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        var ann = await AddUser(s, "ann@example.com");

        // A duplicate that differs only in case still fails, at the database level, as a
        // SqliteException, and the existing user stays as it was.
        await Assert.ThrowsAsync<SqliteException>(() => users.CreateUserAsync(users.CreateUserSource("Ann@example.com", lockSecret: "l"), default));
        Assert.Equal(ann, await users.GetAsync(Mt("ann@example.com")));

        // Once the user is deleted, the same address can register again and gets a new user id.
        await users.DeleteUserAsync(ann, default);
        await users.CreateUserAsync(users.CreateUserSource("ann@example.com", lockSecret: "l"), default);
        Assert.NotEqual(ann.UserId, (await users.GetAsync(Mt("ann@example.com")))!.UserId);
    }

    [Theory]
    [InlineData("not an e-mail", "lock")]
    [InlineData("ann@example.com", null)]
    public async Task CreateUserRefusesAnInvalidEmailOrAMissingLockSecret(string email, string? lockSecret)
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        // Both an address that is not an e-mail and a null lock secret are rejected with
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(users.CreateUserSource(email, lockSecret: lockSecret), default));
    }

    [Fact]
    public async Task UnlockActivatesOnlyWithTheLockSecretAndLockLocksAgain()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        await users.CreateUserAsync(users.CreateUserSource("ann@example.com", lockSecret: "lock"), default);

        // A wrong lock secret returns null rather than throwing.
        Assert.Null(await users.UnlockUserAsync(Mt("ann@example.com", lockSecret: "wrong"), default));
        var unlocked = (await users.UnlockUserAsync(Mt("ann@example.com"), default))!;
        // Unlocking clears the lock secret. It stores the password hashed, so it is checked
        // through the hasher rather than by equality, and stores the token encrypted.
        Assert.Null(unlocked.LockSecret);
        Assert.True(s.Get<PasswordHasher>().VerifyPassword("pw", unlocked.Password));
        Assert.False(s.Get<PasswordHasher>().VerifyPassword("px", unlocked.Password));
        Assert.Equal("token", TripleDesCipher.Decrypt(unlocked.Token!));

        // Locking again stores the new lock secret, also encrypted.
        var locked = (await users.LockUserAsync(Mt("ann@example.com", lockSecret: "again"), default))!;
        Assert.Equal("again", TripleDesCipher.Decrypt(locked.LockSecret!));
    }

    [Fact]
    public async Task ForgottenPasswordIsResetOnlyWithTheResetSecretAndHardResetNeedsNone()
    {
        using var s = new ServerContainer();
        var (users, hasher) = (s.Get<IUserService>(), s.Get<PasswordHasher>());
        await AddUser(s, "ann@example.com");

        // The reset date is given as the current UTC time, and a reset secret must be stored
        // afterwards.
        var forgot = await users.ForgetPasswordAsync(new ManicTimeUser("ann@example.com", passwordResetSecret: "reset") { PasswordResetDate = DateTime.UtcNow });
        Assert.NotNull(forgot!.PasswordResetSecret);
        // A wrong reset secret returns null. The right one sets the new password and clears the
        // stored reset secret.
        Assert.Null(await users.ResetPasswordAsync(Mt("ann@example.com", "new", resetSecret: "wrong"), default));
        var reset = (await users.ResetPasswordAsync(Mt("ann@example.com", "new", resetSecret: "reset"), default))!;
        Assert.True(hasher.VerifyPassword("new", reset.Password));
        Assert.Null((await users.GetAsync(Mt("ann@example.com")))!.PasswordResetSecret);

        // The hard reset sets the password without any reset secret.
        await users.ResetPasswordHardAsync(Mt("ann@example.com", "hard"), default);
        Assert.True(hasher.VerifyPassword("hard", (await users.GetAsync(Mt("ann@example.com")))!.Password));
    }

    [Fact]
    public async Task PasswordResetsOlderThanADayAreRemoved()
    {
        var clock = new Clock();
        using var s = new ServerContainer(timeProvider: clock);
        var users = s.Get<IUserService>();
        await AddUser(s, "old@example.com");
        await AddUser(s, "new@example.com");
        // The first reset is made at time T, the second at T plus 20 hours, and the cleanup runs
        // at T plus 25 hours. Only the first is older than a day (25 hours against 5), so only its
        // secret is removed.
        await users.ForgetPasswordAsync(new ManicTimeUser("old@example.com", passwordResetSecret: "r") { PasswordResetDate = clock.Now.UtcDateTime });
        clock.Now += TimeSpan.FromHours(20);
        await users.ForgetPasswordAsync(new ManicTimeUser("new@example.com", passwordResetSecret: "r") { PasswordResetDate = clock.Now.UtcDateTime });
        clock.Now += TimeSpan.FromHours(5);

        await users.RemoveAllExpiredPasswordResetsAsync(default);

        Assert.Null((await users.GetAsync(Mt("old@example.com")))!.PasswordResetSecret);
        Assert.NotNull((await users.GetAsync(Mt("new@example.com")))!.PasswordResetSecret);
    }

    [Fact]
    public async Task EmailMailErrorAndPrimaryTeamAreChanged()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        var ann = await AddUser(s, "ann@example.com");

        // Lookup by the new address ignores case, while the stored username keeps the casing
        // given. The id and password stay the same, the token changes, and the old address no
        // longer finds the user.
        await users.ChangeUserEmailAsync(ann.UserId, "New@Example.com", default);
        var changed = (await users.GetAsync(Mt("NEW@example.com")))!;
        Assert.Equal((ann.UserId, "New@Example.com", ann.Password), (changed.UserId, changed.Username, changed.Password));
        Assert.NotEqual(ann.Token, changed.Token);
        Assert.Null(await users.GetAsync(Mt("ann@example.com")));

        // The call returns the updated user with the new primary team id.
        Assert.Equal(7, (await users.SetPrimaryTeamAsync(ann.UserId, 7, default))!.PrimaryTeamId);

        // A mail error can be set on a user that was created but never unlocked. For the activated
        // user the same call throws InvalidOperationException.
        var invited = await users.CreateUserAsync(users.CreateUserSource("bob@example.com", lockSecret: "l"), default);
        await users.SetMailErrorAsync(invited.UserId, "bounced", default);
        Assert.Equal("bounced", (await users.GetAsync(Mt("bob@example.com")))!.MailError);
        await Assert.ThrowsAsync<InvalidOperationException>(() => users.SetMailErrorAsync(ann.UserId, "bounced", default));
    }

    [Fact]
    public async Task GetOrCreateCreatesOtherSourcesOnceButNeverTheBuiltInType()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        // For a Windows user the key is the identifier and the username is the account name. The
        // first call reports the user as not existing.
        var first = await users.GetOrCreateUserAsync(new WindowsUser("S-1-5-21-7", @"DOM\ann"), default);
        Assert.Equal((false, "Windows", "S-1-5-21-7", @"DOM\ann"), (first.Existing, first.ServerUser.UserType, first.ServerUser.UserKey, first.ServerUser.Username));

        // With the same identifier and a new account name, the existing user is returned with the
        // username updated.
        var again = await users.GetOrCreateUserAsync(new WindowsUser("S-1-5-21-7", @"DOM\ann2"), default);
        Assert.Equal((true, first.ServerUser.UserId, @"DOM\ann2"), (again.Existing, again.ServerUser.UserId, again.ServerUser.Username));
        // The batch form returns users in input order. The second, newly created user comes back
        // archived.
        var both = await users.GetOrCreateUsersAsync([new WindowsUser("S-1-5-21-7", @"DOM\ann2"), new WindowsUser("S-1-5-21-8", @"DOM\bob")], default);
        Assert.Equal(first.ServerUser.UserId, both[0].UserId);
        Assert.True(both[1].Archived);

        // A built-in user is not created on demand: an unknown one throws UserNotFoundException,
        // and only the two Windows users remain.
        await Assert.ThrowsAsync<UserNotFoundException>(() => users.GetOrCreateUserAsync(Mt("ann@example.com"), default));
        Assert.Equal(2, (await s.Get<IUserDatabase>().GetAllUsersAsync(default)).Length);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Trial")]
    [InlineData("Name//Key")]
    public async Task AnUnlicensedServerHasOneSeatAndArchivesUsersCreatedPastIt(string? license)
    {
        // Each license value is treated as unlicensed with one seat. The count is below the limit
        // before the first user and not after it, so the second user is created archived.
        using var s = new ServerContainer(new JObject { ["ClientSettings"] = new JObject { ["Licensing"] = new JObject { ["License"] = license } } });
        var users = s.Get<IUserService>();
        Assert.True(await users.IsUserCountBelowLicenseLimitAsync(default));

        Assert.False((await AddUser(s, "a@example.com")).Archived);
        Assert.False(await users.IsUserCountBelowLicenseLimitAsync(default));
        Assert.True((await AddUser(s, "b@example.com")).Archived);
    }

    [Fact]
    public async Task PermissionsFollowSeatsCurrentUserAndUserType()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        var admin = await AddUser(s, "a@example.com");
        var archived = await AddUser(s, "b@example.com");
        var windows = (await users.GetOrCreateUserAsync(new WindowsUser("S-1-5-21-7", @"DOM\ann"), default)).ServerUser;

        // Permissions are keyed by user id and computed for the first user as the acting one. It
        // may not delete itself, the user held in archived may be deleted, and the Windows user
        // offers only Delete.
        var permissions = await users.GetAllUserPermissionsAsync([admin, archived, windows], admin.UserId);
        Assert.Equal([Op.Edit, Op.ChangeEmail, Op.ResetPassword], permissions[admin.UserId]);
        Assert.Equal([Op.Delete, Op.ChangeEmail, Op.ResetPassword], permissions[archived.UserId]);
        Assert.Equal([Op.Delete], permissions[windows.UserId]);
        Assert.True(await users.IsUserAllowedToPerformOperation(admin.UserId, archived, Op.Delete, default));
        Assert.False(await users.IsUserAllowedToPerformOperation(admin.UserId, admin, Op.Delete, default));

        // After the acting user is deleted, the other user's operations, computed with the deleted
        // user's id still acting, include Edit.
        await users.DeleteUserAsync(admin, default);
        Assert.Contains(Op.Edit, await users.GetAllowedOperationsAsync(archived, admin.UserId));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 1)]
    public async Task DeleteRemovesEverythingTheUserOwnsAndTenantRowsOnlyUnderMultitenancy(bool multitenant, int tenantRowsLeft)
    {
        // The settings name user ids 2 and 3, the ids the second and third users get in a fresh
        // container. The second entry carries an extra Hours value that must survive the rewrite.
        var workTime = JObject.Parse("{ CustomWorkTime: [ { UserIds: [2] }, { UserIds: [3], Hours: 8 } ] }");
        var emailReports = JArray.Parse("[ { UserId: 2 }, { UserId: 3 } ]");
        using var s = new ServerContainer(new JObject { ["MultitenancyEnabled"] = multitenant, ["WorkTime"] = workTime, ["EmailReports"] = emailReports });
        var users = s.Get<IUserService>();
        var (admin, ann, bob) = (await AddUser(s, "a@example.com"), await AddUser(s, "ann@example.com"), await AddUser(s, "bob@example.com"));
        // Under multitenancy each user's tenant rows use its own id as tenant id, otherwise all
        // use tenant 0. That is why only the multitenant case loses a tenant row, leaving 1
        // instead of 2.
        foreach (var user in new[] { ann, bob })
            await Seed(s, user.UserId, multitenant ? user.UserId : 0);
        await s.Get<TeamDatabase>().SaveAsync(new Team(0, [new(ann.UserId, true), new(bob.UserId, false)]), default);
        // A screenshot folder named after the user id is created so its removal can be checked.
        var screenshots = Directory.CreateDirectory(Path.Combine(FileServer.ScreenshotsDir, ann.UserId.ToString())).FullName;
        await SetUserSetting(s, ann.UserId, "Theme", "dark");

        // Delete removes the user and its data immediately, unlike DeleteUserAsync below, which
        // only marks the user.
        await users.Delete(ann.UserId);

        Assert.Equal(0, await Count(s, "users", "user_id", ann.UserId));
        // For every owned table the deleted user has no rows and the other user keeps its single
        // row. The table name is in the tuple so a failure shows which table.
        foreach (var (table, column) in Owned)
            Assert.Equal((table, 0L, 1L), (table, await Count(s, table, column, ann.UserId), await Count(s, table, column, bob.UserId)));
        Assert.Equal(tenantRowsLeft, await Count(s, "leave_types"));
        Assert.Equal(tenantRowsLeft, await Count(s, "tag_combination_lists"));
        // The deleted user's work time entry is dropped, leaving one entry whose other values are
        // kept.
        var customWorkTime = s.Settings.GetSnapshotForGlobalScope().GetWorkTimeCustomWorkTime().Single();
        Assert.Equal([3], customWorkTime.UserIds);
        Assert.Equal(8, (int)customWorkTime.OtherValues["Hours"]);
        Assert.Equal([3], s.Settings.GetSnapshotForGlobalScope().GetValue("EmailReports")!.Select(r => (int)r["UserId"]!));
        Assert.False(Directory.Exists(screenshots));
        // Reading the deleted user's settings scope under another user's context no longer finds
        // the per-user setting.
        using (s.Get<IUserContextScopeFactory>().Create(new UserContext(bob, AuthorizationToken.NotSet, SettingsScopes.User(ann.UserId))))
            Assert.Null(s.Settings.GetSnapshot().GetValue("Theme"));
    }

    [Fact]
    public async Task DeleteUserOnlyMarksDeletedAndTheReferencesGoLater()
    {
        using var s = new ServerContainer();
        var users = s.Get<IUserService>();
        var ann = await AddUser(s, "ann@example.com");
        await Seed(s, ann.UserId, 0);

        // DeleteUserAsync returns the user flagged as deleted and hides it from lookups. Its owned
        // rows stay until RemoveAllDeletedUserReferencesAsync runs, which also removes the user
        // row.
        Assert.True((await users.DeleteUserAsync(ann, default))!.Deleted);
        Assert.Null(await users.GetAsync(Mt("ann@example.com")));
        Assert.Equal(1, await Count(s, "leaves", "user_id", ann.UserId));

        await users.RemoveAllDeletedUserReferencesAsync(default);
        Assert.Equal(0, await Count(s, "leaves", "user_id", ann.UserId));
        Assert.Equal(0, await Count(s, "users", "user_id", ann.UserId));
    }

    [Fact]
    public async Task DuplicateWindowsUsernamesAreRenamedAndNoDirectoryIsReadOutsideWindowsAuthentication()
    {
        using var s = new ServerContainer();
        var (users, database) = (s.Get<IUserService>(), s.Get<IUserDatabase>());
        // Two of the account names differ only in case.
        await users.GetOrCreateUsersAsync([new WindowsUser("S-1", @"DOM\ann"), new WindowsUser("S-2", @"dom\ANN"), new WindowsUser("S-3", @"DOM\bob")], default);

        // The later of the two case-insensitive duplicates gets the _old suffix, while the first
        // and the unrelated user keep their names.
        await users.RenameDuplicateUsernames(default);
        var all = await database.GetAllUsersAsync(default);
        Assert.Equal([@"DOM\ann", @"dom\ANN_old", @"DOM\bob"], all.Select(u => u.Username));

        // Outside Windows authentication, updating names from the directory must leave every
        // stored user unchanged.
        await users.UpdateNamesFromActiveDirectoryAsync(all, default);
        Assert.Equal(all, await database.GetAllUsersAsync(default));
    }

    [Fact]
    public async Task RolesGiveTheFirstUserEveryOperationAndOthersTheDefaultRole()
    {
        using var s = new ServerContainer();
        var (admin, ann) = (await AddUser(s, "a@example.com"), await AddUser(s, "b@example.com"));
        var roles = s.Get<ServerRoleDatabase>();

        // The first user gets every Operation value. Sorting makes the comparison independent of
        // the order returned.
        Assert.Equal(Enum.GetValues<Operation>(), (await roles.GetOperationsOfUserAsync(admin.UserId, default)).Order());
        // A later user gets only UpdateMyTimelines.
        Assert.Equal([Operation.UpdateMyTimelines], await roles.GetOperationsOfUserAsync(ann.UserId, default));
    }

    [Fact]
    public async Task UserContextScopeMakesUserTokenAndSettingsCurrentUntilDisposed()
    {
        using var s = new ServerContainer();
        var ann = await AddUser(s, "ann@example.com");
        // A per-user setting turns multitenancy on for that user's scope only.
        await SetUserSetting(s, ann.UserId, "MultitenancyEnabled", true);
        var token = new AuthorizationToken([Operation.SeeOtherUsers]);

        // Inside the scope the accessors return this user, this exact token and this user's
        // settings.
        using (s.Get<IUserContextScopeFactory>().Create(new UserContext(ann, token, SettingsScopes.User(ann.UserId))))
        {
            Assert.Equal(ann, s.Get<IUserAccessor>().User);
            Assert.Same(token, s.Get<IAuthorizationTokenAccessor>().Token);
            Assert.True(s.Get<IMultitenancySettings>().Enabled);
        }

        // After disposal the token falls back to NotSet and settings to the global value, and
        // reading the user throws.
        Assert.Same(AuthorizationToken.NotSet, s.Get<IAuthorizationTokenAccessor>().Token);
        Assert.False(s.Get<IMultitenancySettings>().Enabled);
        Assert.Throws<InvalidOperationException>(() => s.Get<IUserAccessor>().User);
    }

    /// <summary>
    /// Each case gives the viewer's SeeOtherUsers right, whether it manages a team, multitenancy,
    /// and the expected visible ids. With SeeOtherUsers all three users are visible unless
    /// multitenancy is on, a manager sees its team, and otherwise the viewer sees only itself.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, new[] { 1, 2, 3 })]
    [InlineData(false, false, false, new[] { 1 })]
    [InlineData(false, true, false, new[] { 1, 2 })]
    [InlineData(true, false, true, new[] { 1 })]
    public async Task VisibleUsersFollowSeeOtherUsersManagedTeamsAndMultitenancy(bool seeOtherUsers, bool manager, bool multitenant, int[] expected)
    {
        using var s = new ServerContainer(new JObject { ["MultitenancyEnabled"] = multitenant });
        var me = await AddUser(s, "a@example.com");
        await AddUser(s, "b@example.com");
        await AddUser(s, "c@example.com");
        // The viewer, user 1, manages the first team (with user 2) only when manager is true, and
        // is a plain member of the second team, which user 3 manages. So without SeeOtherUsers,
        // membership alone never reveals user 3.
        await s.Get<TeamDatabase>().SaveAsync(new Team(0, [new(1, manager), new(2, false)]), default);
        await s.Get<TeamDatabase>().SaveAsync(new Team(0, [new(3, true), new(1, false)]), default);
        var token = new AuthorizationToken(seeOtherUsers ? [Operation.SeeOtherUsers] : []);

        using (s.Get<IUserContextScopeFactory>().Create(new UserContext(me, token)))
            Assert.Equal(expected, (await s.Get<VisibleUsersChecker>().GetAllUsersVisibleToCurrentUserAsync()).Select(u => u.UserId));
    }
}
