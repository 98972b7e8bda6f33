using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Timelines
{
	public interface ITimelineService
	{
		Task<Timeline?> GetTimelineAsync(string timelineKey);

		Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Deletes the timeline and its tags, logging the reason.
		/// </summary>
		Task DeleteTimelineAsync(string timelineKey, string reason, int? byUserId, CancellationToken cancellationToken);
	}
}
