using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Shared.Teams
{
	/// <summary>
	/// A team (TeamId 0: not stored yet) and its members.
	/// </summary>
	public record Team(int TeamId, IReadOnlyList<TeamMember> Members)
	{
		public Team RemoveMember(int userId) => this with { Members = Members.Where(m => m.UserId != userId).ToArray() };
	}
}
