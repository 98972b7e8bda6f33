using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// The server roles: each has a default flag, operations and users. The schema seeds "Administrators"
/// (every operation, the first user) and the default role "Users".
/// </summary>
public class ServerRoleDatabase
{
    private readonly SqliteDatabase _database;

    public ServerRoleDatabase(SqliteDatabase database)
    {
        _database = database;
    }

    public Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM server_role_users WHERE user_id = $userId", cancellationToken, ("$userId", userId));

    /// <summary>
    /// The operations of the user's own roles and of the default roles.
    /// </summary>
    public async Task<Operation[]> GetOperationsOfUserAsync(int userId, CancellationToken cancellationToken)
    {
        var operations = await _database.QueryAsync(
            "SELECT operations FROM server_roles WHERE is_default = 1 OR role_id IN (SELECT role_id FROM server_role_users WHERE user_id = $userId)",
            r => r.GetString(0), cancellationToken, ("$userId", userId)).ConfigureAwait(false);
        return operations.SelectMany(o => o.Split(',', StringSplitOptions.RemoveEmptyEntries)).Select(Enum.Parse<Operation>).Distinct().ToArray();
    }
}
