/*
 * A user's membership in a team, with whether they manage it.
 */
namespace Oblatix.ManicTime.Shared.Teams
{
	public record TeamMember(int UserId, bool IsManager);
}
