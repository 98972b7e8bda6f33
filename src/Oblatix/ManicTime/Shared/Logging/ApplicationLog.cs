using System;
using System.Globalization;

namespace Oblatix.ManicTime.Shared.Logging
{
	public static class ApplicationLog
	{
		/// <summary>
		/// Null until Initialize runs; every write before that is dropped without error.
		/// </summary>
		private static FileLoggerWriter? _writer;

		public static FileLoggerWriter? Writer => _writer;

		public static void Initialize(FileLoggerWriter writer)
		{
			_writer = writer;
		}

		public static void WriteInfo(string text)
		{
			_writer?.WriteLine("Information", "Application", text);
		}

		public static void WriteInfo(string format, params object[] args)
		{
			// Invariant culture, so numbers and dates read the same on every machine.
			WriteInfo(string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void WriteInfo(LogEntry entry)
		{
			WriteInfo(entry.Text);
		}

		public static void WriteError(Exception exception)
		{
			_writer?.WriteLine("Error", "Application", exception.ToString());
		}
	}
}
