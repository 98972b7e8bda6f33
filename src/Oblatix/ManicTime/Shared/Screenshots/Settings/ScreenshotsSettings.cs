using System;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings
{
	/// <summary>
	/// The settings' Screenshots section.
	/// </summary>
	public class ScreenshotsSettings
	{
		public ScreenshotsSettings(bool enabled, string? dir, TimeSpan? weekDaysMinTimeSpan, int? keepDays, bool replaceExistingValues)
		{
			Enabled = enabled;
			Dir = dir;
			WeekDaysMinTimeSpan = weekDaysMinTimeSpan;
			KeepDays = keepDays;
			ReplaceExistingValues = replaceExistingValues;
		}

		public bool Enabled { get; }
		public string? Dir { get; }
		public TimeSpan? WeekDaysMinTimeSpan { get; }
		public int? KeepDays { get; }

		/// <summary>
		/// When saved: true replaces every stored value, false keeps stored values where this one is null.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool ReplaceExistingValues { get; }
	}
}
