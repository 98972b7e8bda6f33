/*
 * A stored user, together with whether it already existed.
 */
namespace Oblatix.ManicTime.Shared.Users
{
	public record GetOrCreateUserResult(ServerUser ServerUser, bool Existing);
}
