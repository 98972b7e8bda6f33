/*
 * Renames surplus Windows accounts that share a username regardless of case, and resets a user's
 * password either after checking a stored reset secret or without that check. Both reset paths
 * load the single user matching the given type and key. They then hash the new password, encrypt
 * the token and cookie secret with TripleDesCipher, and save the updated user through the user
 * database. A missing user yields null rather than an exception.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.Settings;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {

        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(RenameDuplicateUsernames));
            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

            // Only Windows-type users are grouped, case-insensitively, so "Ann" and "ann" share a
            // group; groups with a single member are dropped.
            var duplicates = users
              .Where(a => a.UserType == "Windows")
              .GroupBy(a => a.Username, StringComparer.OrdinalIgnoreCase)
              .ToDictionary(a => a.Key, a => a.ToArray())
              .Where(a => a.Value.Length > 1);

            foreach (var (username, usersWithSameName) in duplicates)
            {
                // The directory lookup runs only when the global authentication type is Windows;
                // otherwise the first stored user in the group is the one kept.
                var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
                    ? _windowsUserFinder.Find(username)
                    : null;

                // If the found Windows user's key matches no one in the group, this falls back to
                // the first element; SingleOrDefault throws if two users in the group share that
                // key.
                ServerUser activeUser = windowsUser is not null
                    ? (usersWithSameName.SingleOrDefault(a => a.UserKey == windowsUser.UserKey) ?? usersWithSameName[0])
                    : usersWithSameName[0];

                var count = 0;
                foreach (var user in usersWithSameName.Where(a => a.UserKey != activeUser.UserKey))
                {
                    // The suffix is appended to each user's own casing of the name; for example,
                    // three "ann" accounts with the first kept leave "ann", "ann_old" and
                    // "ann_old1".
                    var usernameOld = user.Username + "_old" + (count == 0 ? "" : count.ToString());
                    await _userDatabase.SaveAsync(user.Update(usernameOld, user.DisplayName, user.UserKey), cancellationToken).ConfigureAwait(false);
                    count = count + 1;

                    ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {usernameOld}.");
                }
            }
        }

        public async Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(ResetPasswordAsync));

            // All four values must be non-empty, and the check runs before any database access.
            if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret)
                || string.IsNullOrEmpty(manicTimeUser.Password)
                || string.IsNullOrEmpty(manicTimeUser.Token)
                || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("ResetPassword arguments are missing.");
            }

            var all = await _userDatabase
                .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
                .ConfigureAwait(false);

            // SingleOrDefault throws if more than one stored user matches the type and key.
            var user = all.SingleOrDefault();

            // Null is returned when no user exists, no reset secret is stored, or the decrypted
            // stored secret differs from the supplied one.
            if (user?.PasswordResetSecret is null ||
                !PasswordResetSecretsMatch(TripleDesCipher.Decrypt(user.PasswordResetSecret), manicTimeUser.PasswordResetSecret))
            {
                return null;
            }

            var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
            var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
            var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

            var serverUser = user.ResetPassword(passwordHash, token, cookieSecret);
            await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
            return serverUser;
        }

        /// <summary>
        /// Unlike ResetPasswordAsync, this variant needs no reset secret; the user only has to
        /// exist.
        /// </summary>
        public async Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(ResetPasswordHardAsync));

            if (string.IsNullOrEmpty(manicTimeUser.Password)
               || string.IsNullOrEmpty(manicTimeUser.Token)
               || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("ResetPasswordHard arguments are missing.");
            }

            var all = await _userDatabase
                .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
                .ConfigureAwait(false);

            var user = all.SingleOrDefault();
            if (user == null)
            {
                return null;
            }

            var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
            var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
            var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

            var serverUser = user.ResetPasswordHard(passwordHash, token, cookieSecret);
            await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
            return serverUser;
        }

        private static bool PasswordResetSecretsMatch(string stored, string supplied)
        {
            if (stored is null || supplied is null)
            {
                // When either value is null, this returns true only if both are null.
                return stored == supplied;
            }

            // FixedTimeEquals takes the same time wherever the UTF-8 bytes first differ, and
            // returns false for different lengths.
            return CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(stored),
                Encoding.UTF8.GetBytes(supplied));
        }

    }
}
