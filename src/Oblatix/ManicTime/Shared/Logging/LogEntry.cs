namespace Oblatix.ManicTime.Shared.Logging
{
	/// <summary>
	/// A message built by a subclass; ApplicationLog writes its Text at Information level.
	/// </summary>
	public abstract class LogEntry
	{
		public abstract string Text { get; }
	}
}
