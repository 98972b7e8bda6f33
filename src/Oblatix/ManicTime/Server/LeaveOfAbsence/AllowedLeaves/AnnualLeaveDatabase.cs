using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// The annual leaves allowed to users.
/// </summary>
public class AnnualLeaveDatabase
{
    private readonly SqliteDatabase _database;

    public AnnualLeaveDatabase(SqliteDatabase database)
    {
        _database = database;
    }

    public async Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken)
        => (await _database.QueryAsync("SELECT annual_leave_id, user_id FROM annual_leaves", r => new AnnualLeave(r.GetInt32(0), r.GetInt32(1)), cancellationToken).ConfigureAwait(false)).ToArray();

    public Task DeleteAsync(int id, CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM annual_leaves WHERE annual_leave_id = $id", cancellationToken, ("$id", id));
}
