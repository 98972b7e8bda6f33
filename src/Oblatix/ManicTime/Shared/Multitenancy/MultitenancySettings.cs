using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Multitenancy
{
	/// <summary>
	/// Reads MultitenancyEnabled from the settings of the current user context; with multitenancy
	/// every user is their own tenant.
	/// </summary>
	public class MultitenancySettings : IMultitenancySettings
	{
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly IUserAccessor _userAccessor;

		public MultitenancySettings(GlobalAppSettings globalAppSettings, IUserAccessor userAccessor)
		{
			_globalAppSettings = globalAppSettings;
			_userAccessor = userAccessor;
		}

		public bool Enabled => _globalAppSettings.GetSnapshot().MultitenancyEnabled();

		public int TenantId => Enabled ? _userAccessor.User.UserId : 0;
	}
}
