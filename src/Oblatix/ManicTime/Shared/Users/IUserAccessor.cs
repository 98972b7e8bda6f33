namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// The user of the current user context.
	/// </summary>
	public interface IUserAccessor
	{
		ServerUser User { get; }
	}
}
