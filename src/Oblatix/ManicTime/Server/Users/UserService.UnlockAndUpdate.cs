/*
 * Loads users from `_userDatabase`, changes one record and saves it back: recording a mail error,
 * setting the primary team, or unlocking an account with new credentials, plus a loop that
 * refreshes names from Active Directory. Each method runs inside a `Profiler` scope that covers
 * both the database read and the write. The single-user methods query the database, take the sole
 * match, reassign the result of a `Set…`/`Unlock` call on it, and pass that to `SaveAsync`.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.SetMailErrorAsync", null))
            {
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(new[] { userId }), cancellationToken).ConfigureAwait(false);
                // `SingleOrDefault` gives null when nothing matches and throws if the query
                // returns more than one user.
                var user = users.SingleOrDefault();
                if (user == null)
                    throw new ArgumentException($"User with id {userId} could not be found.");
                // Only users of type "ManicTime" with a non-empty lock secret pass; any other case
                // throws `InvalidOperationException`.
                if (user.UserType != "ManicTime")
                    throw new InvalidOperationException("Invalid user type");
                if (string.IsNullOrEmpty(user.LockSecret))
                    throw new InvalidOperationException("Invalid user active status.");

                user = user.SetMailError(mailError);
                await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.SetPrimaryTeamAsync", null))
            {
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false);
                var user = users.SingleOrDefault();
                // A missing user returns null here instead of throwing.
                if (user == null)
                    return null;

                user = user.SetPrimaryTeamId(primaryTeamId);
                return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UnlockUserAsync", null))
            {
                // The cast throws `InvalidCastException` when the source is not a `ManicTimeUser`.
                var manicTimeUser = (ManicTimeUser)user;
                if (string.IsNullOrEmpty(manicTimeUser.LockSecret)
                    || string.IsNullOrEmpty(manicTimeUser.Password)
                    || string.IsNullOrEmpty(manicTimeUser.Token)
                    || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
                    throw new ArgumentException("UnlockUser arguments are missing.");

                // The user is found by type and key rather than by id.
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), CancellationToken.None).ConfigureAwait(false);
                var serverUser = users.SingleOrDefault();
                if (serverUser == null || serverUser.LockSecret == null)
                    return null;
                // The stored lock secret is encrypted, so it is decrypted before comparison.
                // `FixedTimeEquals` takes the same time wherever the bytes differ and returns
                // false on differing lengths. A failed decrypt or a mismatch returns null, the
                // same as a missing user.
                var storedLockSecret = TripleDesCipher.Decrypt(serverUser.LockSecret);
                if (storedLockSecret == null
                    || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(storedLockSecret), Encoding.UTF8.GetBytes(manicTimeUser.LockSecret)))
                    return null;

                // The password is stored hashed, while the token and cookie secret go through the
                // same cipher as the lock secret.
                var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
                var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
                var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
                var unlockedUser = serverUser.Unlock(passwordHash, token, cookieSecret);
                return await _userDatabase.SaveAsync(unlockedUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UpdateNamesFromActiveDirectory", null))
            {
                // Users are updated one at a time, each awaited in turn, so a failure stops the
                // rest; an empty sequence does nothing.
                foreach (var user in users)
                    await UpdateNameFromActiveDirectory(user, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
