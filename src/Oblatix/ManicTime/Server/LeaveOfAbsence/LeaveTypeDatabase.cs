using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Multitenancy;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The leave types, kept per tenant.
/// </summary>
public class LeaveTypeDatabase
{
    private readonly SqliteDatabase _database;
    private readonly IMultitenancySettings _multitenancySettings;

    public LeaveTypeDatabase(SqliteDatabase database, IMultitenancySettings multitenancySettings)
    {
        _database = database;
        _multitenancySettings = multitenancySettings;
    }

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM leave_types WHERE tenant_id = $tenantId", cancellationToken, ("$tenantId", _multitenancySettings.TenantId));
}
