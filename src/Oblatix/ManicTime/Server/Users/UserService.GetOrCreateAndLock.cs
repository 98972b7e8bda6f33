/*
 * Resolves incoming user identities to stored server users, creating them on first sight and
 * locking them on request. GetOrCreateUserAsync takes a per-identity async lock, looks the user up
 * by type and key, and then either creates a new record or refreshes the stored username. New
 * users are archived when the count of active users has already reached the licensed seat count,
 * which IsUserCountBelowLicenseLimitAsync works out. GetOrCreateUsersAsync runs the single-user
 * path in sequence, and LockUserAsync stores an encrypted lock secret on an existing user.
 */
using Oblatix.ManicTime.Server.Licensing;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetOrCreateUserAsync));
            // The lock key is the formatted type and key, so concurrent calls for one identity run
            // one at a time and cannot both miss the lookup and each save a new record; calls for
            // different identities do not block each other.
            using (await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
            {
                var existingUser = (await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey),
                    cancellationToken).ConfigureAwait(false))
                    .SingleOrDefault();

                if (existingUser == null)
                {
                    // The exact type is compared, so subclasses of ManicTimeUser still reach the
                    // create path.
                    if (userSource.GetType() == typeof(ManicTimeUser))
                    {
                        throw new UserNotFoundException();
                    }

                    using var __ = Profiler.Task("CreateUser");

                    // Details may come back null, which leaves the name empty and the email null.
                    var userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);

                    var user = ServerUser.CreateNew(
                        userSource.UserType,
                        userSource.UserKey,
                        userSource.Username ?? "",
                        userDetails?.Name ?? "",
                        userDetails?.Email,
                        null,
                        null,
                        null,
                        null,
                        0,
                        null);

                    // The seat check runs before the save, so the new user is not yet counted
                    // among active users.
                    var archive = !(await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false));
                    if (archive)
                    {
                        user = user.Archive();
                    }

                    var createdUser = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
                    return new GetOrCreateUserResult(createdUser, false);
                }
                else
                {
                    // A null incoming username counts as empty, so a stored empty name matched
                    // against null causes no save.
                    if (existingUser.Username != (userSource.Username ?? ""))
                    {
                        var updatedUser = await _userDatabase.SaveAsync(
                            existingUser.Update(
                                username: userSource.Username ?? "",
                                name: existingUser.Name,
                                userKey: existingUser.UserKey,
                                email: null),
                            cancellationToken).ConfigureAwait(false);

                        existingUser = updatedUser;
                    }

                    // The true flag marks a user that already existed, whether or not its username
                    // was just updated.
                    return new GetOrCreateUserResult(existingUser, true);
                }
            }
        }

        public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetOrCreateUsersAsync));
            var result = new List<ServerUser>();
            // Sources are handled one after another, and the output keeps the input order.
            foreach (var userSource in userSources)
            {
                var user = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
                result.Add(user.ServerUser);
            }

            return result.ToArray();
        }

        public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
        {
            var licenseInfo = _licenseReader.ResolveLicense();

            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
            // Only active users count. With no license the limit is 1. For example, with 5 seats
            // and 4 active users, 4 < 5 gives true, and with 5 active users it gives false.
            return serverUsers.Length < (licenseInfo?.Entitlements.SeatCount ?? 1);
        }

        public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(LockUserAsync));
            // A source that is not a ManicTimeUser makes this cast throw InvalidCastException.
            var manicTimeUser = (ManicTimeUser)user;
            if (string.IsNullOrEmpty(manicTimeUser.LockSecret))
            {
                throw new ArgumentException("LockUser arguments are missing.");
            }

            var usersResult = await _userDatabase.GetAsync(
                UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                cancellationToken).ConfigureAwait(false);

            var serverUser = usersResult.SingleOrDefault();
            if (serverUser == null)
            {
                // An unknown user is reported as null rather than as an exception.
                return null;
            }

            var lockedServerUser = serverUser.Lock(TripleDesCipher.Encrypt(manicTimeUser.LockSecret));

            var updatedServerUser = await _userDatabase.SaveAsync(lockedServerUser, cancellationToken).ConfigureAwait(false);
            return updatedServerUser;
        }
    }
}
