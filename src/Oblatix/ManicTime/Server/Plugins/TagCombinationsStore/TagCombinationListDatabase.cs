using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Multitenancy;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists, kept per tenant.
/// </summary>
public class TagCombinationListDatabase
{
    private readonly SqliteDatabase _database;
    private readonly IMultitenancySettings _multitenancySettings;

    public TagCombinationListDatabase(SqliteDatabase database, IMultitenancySettings multitenancySettings)
    {
        _database = database;
        _multitenancySettings = multitenancySettings;
    }

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
        => _database.ExecuteAsync("DELETE FROM tag_combination_lists WHERE tenant_id = $tenantId", cancellationToken, ("$tenantId", _multitenancySettings.TenantId));
}
