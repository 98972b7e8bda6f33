namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
	public static class ConsoleWriter
	{
		/// <summary>
		/// A single output instance serves every caller for the life of the process.
		/// </summary>
		private static readonly IConsoleWriterOutput Output = new JsonSerializedConsoleWriterOutput();

		public static void Info(string text)
		{
			Output.Write(ConsoleWriterEntryType.Info, text, ConsoleLineEnding.LineEnd);
		}
	}
}
