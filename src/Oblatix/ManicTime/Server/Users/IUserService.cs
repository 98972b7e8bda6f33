using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// The users of the server: creation, activation, passwords, deletion, permissions and the licence seat limit.
/// </summary>
public interface IUserService
{
    bool CanEditUsers { get; }

    IUserSource CreateUserSource(string username, string? displayName = null, string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null);

    Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken);

    Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken);

    Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken);

    Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default);

    Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken);

    Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken);

    Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken);

    Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken);

    Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken);

    Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);

    Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default);

    Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken);

    Task Delete(int userId, CancellationToken cancellationToken = default);

    Task<ServerUser?> DeleteUserAsync(ServerUser serverUser, CancellationToken cancellationToken);

    Task RemoveUserReferencesAsync(ServerUser user, CancellationToken cancellationToken);

    Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken);

    Task RenameDuplicateUsernames(CancellationToken cancellationToken);

    Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);

    Task UpdateNameFromActiveDirectory(ServerUser user, CancellationToken cancellationToken);

    Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken);

    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllUserPermissionsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default);

    Task<bool> IsUserAllowedToPerformOperation(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken);
}
