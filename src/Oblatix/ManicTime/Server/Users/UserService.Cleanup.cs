/*
 * Two cleanup passes load users from the database, filter them in memory and handle each match one
 * at a time, inside a profiler scope. One clears password-reset data older than a day, and the
 * other runs RemoveUserReferencesAsync for every deleted user.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        using var profiler = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync");

        var passwordResetUsers = (await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false))
        .Where(a => a.PasswordResetSecret != null && a.PasswordResetDate.HasValue && _timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc).Subtract(a.PasswordResetDate.Value).TotalDays > 1);

        foreach (var user in passwordResetUsers)
        {
            // Saves run one after another, so a failure or cancellation leaves the remaining users
            // untouched.
            await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
    {
        using var profiler = Profiler.Task("UserService.RemoveAllDeletedUserReferences");

        // The query sets IncludeMarkedAsDeleted to true, and the Where then keeps only users whose
        // Deleted flag is set.
        var deletedUsers = (await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false)).Where(a => a.Deleted);

        foreach (var user in deletedUsers)
        {
            await RemoveUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }
}
