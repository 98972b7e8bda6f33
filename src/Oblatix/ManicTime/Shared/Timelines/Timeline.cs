/*
 * Timeline data with init-only properties; UserId is another name for OwnerId.
 */
using System;

namespace Oblatix.ManicTime.Shared.Timelines
{
	public class Timeline
	{
		/// <summary>
		/// This is empty, not null, when not set.
		/// </summary>
		public string TimelineKey { get; init; } = "";
		public int OwnerId { get; init; }
		public int UserId => OwnerId;
		public string SchemaName { get; init; } = "";
		public string? DisplayName { get; init; }
		public DateTime UpdatedUtcTime { get; init; }
		public int CurrentChangeId { get; init; }
		public string? Version { get; init; }
		public string? DeviceDisplayName { get; init; }
	}
}
