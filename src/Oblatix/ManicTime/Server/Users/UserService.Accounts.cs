/*
 * Account operations for server users: creating ManicTime-type users, changing a user's email,
 * checking whether an operation is permitted, and deleting users by deactivating them. Each reads
 * or writes records through the shared user database. Creation and the permission check both
 * consult the license-limit check. When the limit is reached, new users are stored archived
 * instead of being refused.
 */
using Oblatix.ManicTime.Server.Licensing;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AppSettings.Model;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;
using NotFoundException = Oblatix.ManicTime.Shared.NotFoundException;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.CreateUserAsync", null);

        // The cast throws InvalidCastException for any other IUserSource implementation.
        var user = (ManicTimeUser)manicTimeUser;

        if (string.IsNullOrEmpty(user.LockSecret) || string.IsNullOrEmpty(user.Username) ||
            !user.ValidateEmail())
        {
            throw new ArgumentException("CreateUser arguments are invalid or missing.");
        }

        // Only the encrypted lock secret is stored on the new record.
        string lockSecretEncrypted = TripleDesCipher.Encrypt(user.LockSecret);

        var newUser = ServerUser.CreateNew(
            userType: "ManicTime",
            userKey: user.UserKey,
            username: user.Username,
            displayName: user.DisplayName,
            email: null,
            password: null,
            firstname: null,
            surname: null,
            lockSecret: lockSecretEncrypted,
            isActive: 1);

        bool licensed = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        // The user is still saved when unlicensed, just in archived form.
        if (!licensed)
            newUser = newUser.Archive();

        return await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.ChangeUserEmailAsync", null);

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds([userId]), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if more than one user matches the id.
        var user = users.SingleOrDefault();
        if (user == null) throw new NotFoundException($"User with id {userId} could not be found.");

        user = user.UserType switch
        {
            "ManicTime" => user.Update(
                email, user.Name, email.ToLowerInvariant(), null),
            "Windows" => user.Update(
                user.Username, user.DisplayName, user.UserKey, email),
            _ => throw new UserNotFoundException()
        };

        // Users with a password get two freshly generated, encrypted tokens along with their
        // existing password.
        if (user.Password != null)
        {
            user = user.ResetPasswordHard(
                user.Password,
                TripleDesCipher.Encrypt(_tokenGenerator.Generate()),
                TripleDesCipher.Encrypt(_tokenGenerator.Generate()));
        }

        // Saves with CancellationToken.None, so cancelling after the lookup cannot stop the change
        // from being saved.
        await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
        _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
    }

    public async Task<bool> IsUserAllowedToPerformOperation(int currentUserId, ServerUser user,
        ServerUserOperation serverUserOperation, CancellationToken cancellationToken)
    {
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();

        bool isPaidUser = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

        var builder = new UsersAllowedOperationsBuilder(
            new UserAllowedOperationsBuilder(
                authenticationType,
                currentUserId,
                isPaidUser)
        );

        var userAllowedOperations = builder.GetAllowedOperations(user);

        // Returns true only if the builder's allowed set for this user contains the requested
        // operation.
        return userAllowedOperations.Contains(serverUserOperation);
    }

    public async Task<ServerUser?> DeleteUserAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All
            .WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
        // Returns null when no user matches the type and key. More than one match throws.
        var user = users.SingleOrDefault();

        if (user == null)
        {
            return null;
        }

        // Deletion only deactivates the record, and the saved, deactivated user is returned.
        var deletedUser = user.Deactivate();

        var saved = await _userDatabase.SaveAsync(deletedUser, cancellationToken).ConfigureAwait(false);

        return saved;
    }
}
