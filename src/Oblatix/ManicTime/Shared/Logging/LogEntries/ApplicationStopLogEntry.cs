namespace Oblatix.ManicTime.Shared.Logging.LogEntries
{
	public class ApplicationStopLogEntry : LogEntry
	{
		/// <summary>
		/// Fixed text that carries no data about the stop itself.
		/// </summary>
		public override string Text => "Application stopped.";
	}
}
