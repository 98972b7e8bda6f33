using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The users' leaves.
/// </summary>
public class LeaveService
{
    private readonly SqliteDatabase _database;

    public LeaveService(SqliteDatabase database)
    {
        _database = database;
    }

    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM leaves WHERE user_id = $userId", cancellationToken, ("$userId", userId));
}
