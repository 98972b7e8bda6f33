using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Jobs;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.Licensing;
using Oblatix.ManicTime.Server.Timelines;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Workplaces;
using Microsoft.AspNetCore.WebUtilities;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        return await dataAccessObject.ResetPasswordAsync(manicTimeUser, cancellationToken);
    }

    public async Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        return await dataAccessObject.ResetPasswordHardAsync(manicTimeUser, cancellationToken);
    }

    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.ChangeUserEmailAsync(userId, email, cancellationToken);
    }

    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.RemoveAllExpiredPasswordResetsAsync(cancellationToken);
    }

    public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.SetMailErrorAsync(userId, mailError, cancellationToken);
    }

    /// <summary>
    /// Callable only on Windows, since the directory service it resolves is marked for that
    /// platform.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var serverUser = await Container.Resolve<ActiveDirectoryService>().UpdateUserActiveDirectoryInformationAsync(user, cancellationToken);
        // A null result from the directory lookup is treated as the user no longer existing there,
        // and the user is passed on for deactivation by last-modified date instead of having
        // details updated.
        if (serverUser == null)
        {
            // The cutoff is read only on this path, so users the directory still returns never
            // trigger the lookup.
            var cutoffDate = await GetDeleteNonExistentActiveDirectoryUsersDateAsync(cancellationToken);
            await DeactivateUserByLastModifiedDateAsync(user, cutoffDate, cancellationToken);
            return;
        }

        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.UpdateUserDetailsFromWindowsAsync(serverUser, cancellationToken);
    }

    private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
    {
        // Timeline ids are collected before the data access object is opened and are passed along
        // so the removal covers productivity timelines this user owns.
        var userTimelineIds = Container.Resolve<ProductivityTimelineService>().GetProductivityTimelinesByOwner(user.UserId).Select(t => t.Id).ToList();
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.RemoveAllUserReferencesAsync(user, userTimelineIds, cancellationToken);
    }

    private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
    {
        // Only settings whose OwnerId matches are passed on; an empty list reaches the delete call
        // when the user has none.
        var setting = Container.Resolve<IReadOnlyList<CustomWorkTimeSettings>>();
        var userSetting = setting.Where(s => s.OwnerId == userId).ToList();
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.DeleteCustomWorkTimeSettingsAsync(userSetting, cancellationToken);
    }

    private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
    {
        var timelines = Container.Resolve<IReadOnlyList<Timeline>>();
        // The filter is materialized with ToList so the delete works on a fixed snapshot of the
        // resolved timelines.
        var userTimelines = timelines.Where(t => t.OwnerId == userId).ToList();
        using var dataAccessObject = CreateDataAccessObject();
        await dataAccessObject.DeleteUserTimelinesAsync(userTimelines, cancellationToken);
    }

    public IUserSource CreateUserSource(string username, string displayName = null, string password = null, string token = null, string cookieSecret = null, string lockSecret = null, string passwordResetSecret = null)
        => new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);

    public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        using var dataAccessObject = CreateDataAccessObject();
        return await dataAccessObject.DeactivateAsync(serverUser, cancellationToken);
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
    {
        using var dataAccessObject = CreateDataAccessObject();
        var product = await Container.Resolve<ILicenseService>().GetProductAsync(cancellationToken);
        // Single throws if the product's license statistics hold no MaximumUserCount entry or more
        // than one, so every license must carry exactly one.
        var maximumUserCountStatistics = product.LicenseStatistics.Statistics.Single(s => s.Type == (int)StatisticType.MaximumUserCount);
        // The count must be strictly below the limit, so a limit of 10 with 10 users gives false
        // and one more user cannot be added. The unlimited value is checked separately because the
        // count comparison alone could fail against it.
        return await dataAccessObject.GetUserCountAsync(cancellationToken) < maximumUserCountStatistics.Limit ||
               maximumUserCountStatistics.Limit == ManicTimeLicense.UnlimitedValue;
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users,
        int currentUserId, CancellationToken cancellationToken = default)
    {
        // The builder is resolved per call with the current user id, so permissions are always
        // computed from that user's point of view.
        var operationBuilder = Container.Resolve<UsersAllowedOperationsBuilder>(new TypedParameter(typeof(int), currentUserId));
        // The builder is filled with the whole user set before any single user is queried.
        operationBuilder.FillUsersAllowedOperations(users);
        // ToDictionary throws on duplicate user ids, so the input must not repeat a user.
        var usersOperations = users.ToDictionary(u => u.UserId, u => operationBuilder.GetAllowedOperations(u));
        return usersOperations;
    }

    public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
    {
        var operations = await GetAllowedOperationsAsync([user], currentUserId, cancellationToken);
        // With a one-user input the dictionary holds at most that user, so Any checks just their
        // set.
        return operations.Any(o => o.Value.Contains(serverUserOperation));
    }
}
