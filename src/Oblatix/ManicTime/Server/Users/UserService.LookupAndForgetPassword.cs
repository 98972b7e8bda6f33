/*
 * Looks up a stored user by type and key, builds the allowed operations for a set of users, and
 * records a password-reset request. Both lookups filter `_userDatabase` by user type and key and
 * use `SingleOrDefault`, so no match yields null and more than one match throws. The permission
 * method reads the license limit and authentication type once and shares them across every user it
 * evaluates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        using var __profiler__ = Profiler.Task();
        var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
        var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
        // Returns null when no stored user matches; throws if several do.
        return users.SingleOrDefault();
    }

    /// <inheritdoc />
    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllUserPermissionsAsync(
        IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
    {
        // Awaited once, so every user in the batch is judged against the same license state.
        var isUserCountBelowLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        var userId = currentUserId == ServerUser.AnonymousUserId ? ServerUser.AnonymousUserId : currentUserId;
        var authType = _globalAppSettings.GetSnapshot().AuthenticationType();
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authType, userId, isUserCountBelowLimit));
        // `ToDictionary` throws if two users share a `UserId`.
        return users.ToDictionary(_ => _.UserId, usersOperationBuilder.BuildAllowedOperationsForUser);
    }

    /// <inheritdoc />
    public async Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default)
    {
        using var __profiler__ = Profiler.Task();
        if (!string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) && manicTimeUser.PasswordResetDate.HasValue)
        {
            var storedUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
                            .ConfigureAwait(false)).SingleOrDefault();
            // A user with a non-empty `LockSecret` is not reset, and the method returns null just
            // as for an unknown user.
            if (storedUser is not null && string.IsNullOrEmpty(storedUser.LockSecret))
            {
                // The reset secret is stored encrypted, not as given.
                var updatedUser = storedUser.ForgetPassword(TripleDesCipher.Encrypt(manicTimeUser.PasswordResetSecret), manicTimeUser.PasswordResetDate.Value);
                return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
            }

            return null;
        }

        // Reached when the secret is null or empty, or the reset date has no value.
        throw new ArgumentException("ForgetPassword arguments are missing.");
    }
}
