/*
 * Signals a missing user; Startup answers any NotFoundException with 404.
 */
namespace Oblatix.ManicTime.Shared.Users
{
	public class UserNotFoundException : NotFoundException
	{
		public UserNotFoundException() : base("User could not be found.")
		{
		}
	}
}
