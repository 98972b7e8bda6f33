namespace Oblatix.ManicTime.Shared.Multitenancy
{
	public interface IMultitenancySettings
	{
		bool Enabled { get; }

		/// <summary>
		/// The tenant of tenant-wide rows: the current user's id when multitenancy is on, else 0.
		/// </summary>
		int TenantId { get; }
	}
}
