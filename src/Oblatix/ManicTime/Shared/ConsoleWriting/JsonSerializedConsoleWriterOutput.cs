using System;
using System.Text;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
	public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
	{
		private readonly object _syncRoot = new object();
		private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

		public void Write(
			ConsoleWriterEntryType entryType,
			string entry,
			ConsoleLineEnding lineEnding)
		{
			lock (_syncRoot)
			{
				// Only Out and Info entries reach the console; every other entry type is dropped
				// before the buffer is touched.
				if (entryType != ConsoleWriterEntryType.Out && entryType != ConsoleWriterEntryType.Info)
				{
					return;
				}

				// Continue fragments collect here until a LineEnd arrives. For example, "ab"
				// (Continue) then "c" (LineEnd) prints one object whose content is "abc".
				_continueOutputBuffer.Append(entry);

				switch (lineEnding)
				{
					case ConsoleLineEnding.LineEnd:
						// Each finished line is written as one JSON object holding the type name
						// and the buffered text.
						Console.WriteLine(JsonConvert.SerializeObject(new
						{
							type = entryType.ToString(),
							content = _continueOutputBuffer.ToString()
						}));
						_continueOutputBuffer.Clear();
						return;
					case ConsoleLineEnding.Continue:
						return;
					default:
						// The buffer already holds this entry when the exception is thrown, so it
						// is emitted with the next finished line.
						throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
				}
			}
		}
	}
}
