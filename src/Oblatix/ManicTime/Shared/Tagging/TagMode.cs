namespace Oblatix.ManicTime.Shared.Tagging
{
	/// <summary>
	/// How imported tags go into the target timeline.
	/// </summary>
	public enum TagMode
	{
		/// <summary>
		/// An imported tag replaces the target's tags that overlap its time range.
		/// </summary>
		Replace
	}
}
