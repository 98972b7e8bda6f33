/*
 * Deletes every stored reference to a server user, then the user record itself. Timelines, server
 * roles, leaves, notifications and annual leaves are removed while a user context scope for that
 * user is open. In multitenant mode, tenant-wide leave types, tag combination lists and all
 * assignments are also cleared inside that scope. After the scope closes, the user is taken out of
 * teams, and custom work time, screenshots and user-scoped settings are deleted. In single-tenant
 * mode only that user's assignments are removed, and the user row goes last, so a failure in any
 * earlier step leaves the user record in place.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Authentication;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using var trace = Profiler.Task("UserService.RemoveAllUserReferences");

            // The context pairs the user with AuthorizationToken.NotSet and a settings scope for
            // this user. It is active only until the using block ends, so the team, settings and
            // assignment steps below run outside it.
            var userContext = new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId));
            using (var userContextScope = _userContextScopeFactory.Create(userContext))
            {
                await DeleteUserTimelines(user.UserId, cancellationToken).ConfigureAwait(false);

                await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);
                await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);
                await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

                // Remove annual leaves
                var annualLeaves =
                    (await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(al => al.UserId == user.UserId).ToArray();
                // Each delete passes CancellationToken.None, so once the list is loaded the
                // caller's token cannot stop the loop between deletions.
                foreach (var annualLeave in annualLeaves)
                {
                    await _annualLeaveDatabase.DeleteAsync(annualLeave.Id, CancellationToken.None).ConfigureAwait(false);
                }

                // In multitenant mode the user is the tenant: the tenant-wide leave types, tag
                // combination lists and assignments go with the user.
                if (_multitenancySettings.Enabled == true)
                {
                    // Remove leave types
                    await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    // Remove all tag combination lists
                    await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    // Remove all assignments
                    using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                    // In multitenant mode all assignments are dropped, not only this user's; the
                    // single-tenant branch below filters by UserId instead.
                    assignmentUpdater.DeleteAll();
                    await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // Remove user from the team
            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            foreach (var team in teams)
            {
                // Teams that do not list the user are skipped, so only teams whose membership
                // changes are saved.
                if (!team.Members.Any(m => m.UserId == user.UserId))
                    continue;

                await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
            }

            // Remove custom work-time settings
            await DeleteCustomWorkTime(user.UserId, cancellationToken).ConfigureAwait(false);

            // Remove screenshots
            await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

            // Remove user settings
            var globalAppSettingsUpdater = await this._globalAppSettings
                                                     .GetUpdaterAsync([
                                                                          new SettingsScope("User", user.UserId.ToString())
                                                                      ], ct: cancellationToken)
                                                     .ConfigureAwait(false);
            using (globalAppSettingsUpdater)
            {
                // Every root key in this user's User scope is deleted, and the email report
                // cleanup uses the same updater, so both are written by the single CommitAsync
                // below.
                var allKeys = globalAppSettingsUpdater.GetAllRootKeys();
                foreach (var key in allKeys)
                    globalAppSettingsUpdater.Delete(key);

                globalAppSettingsUpdater.CollectUserEmailReportGarbage(user.UserId, this._logger, this._timeProvider);

                await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Remove assignments of the user
            if (_multitenancySettings.Enabled == false)
            {
                // This branch matches only when Enabled equals false; when it equals true, every
                // assignment was already deleted inside the scoped block above.
                using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                assignmentUpdater.DeleteRange(a => a.UserId == user.UserId);

                await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Remove the user
            await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }
    }
}
