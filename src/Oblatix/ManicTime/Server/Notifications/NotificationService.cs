using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// The users' notifications.
/// </summary>
public class NotificationService
{
    private readonly SqliteDatabase _database;

    public NotificationService(SqliteDatabase database)
    {
        _database = database;
    }

    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM notifications WHERE user_id = $userId", cancellationToken, ("$userId", userId));
}
