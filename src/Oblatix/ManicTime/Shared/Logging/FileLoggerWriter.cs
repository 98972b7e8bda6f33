using System;
using System.Globalization;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging
{
	/// <summary>
	/// Appends timestamped lines to the server's log file; also the logger provider of the web host.
	/// </summary>
	public class FileLoggerWriter : ILoggerProvider
	{
		/// <summary>
		/// Serializes appends from concurrent loggers of this instance so lines do not interleave.
		/// </summary>
		private readonly object _syncRoot = new object();

		public FileLoggerWriter(string logsDir)
		{
			Directory.CreateDirectory(logsDir);
			FilePath = Path.Combine(logsDir, "Server.log");
		}

		public string FilePath { get; }

		public void WriteLine(string level, string category, string text)
		{
			// Local time with millisecond precision in invariant culture. The text itself may span
			// several lines.
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + category + ": " + text;
			lock (_syncRoot)
			{
				// Opens and closes the file for each line, so no handle stays open between writes.
				File.AppendAllText(FilePath, line + Environment.NewLine);
			}
		}

		public ILogger CreateLogger(string categoryName)
		{
			return new FileLogger(this, categoryName);
		}

		/// <summary>
		/// Nothing to release, because no file handle is kept.
		/// </summary>
		public void Dispose()
		{
		}

		private class FileLogger : ILogger
		{
			private readonly FileLoggerWriter _writer;
			private readonly string _category;

			public FileLogger(FileLoggerWriter writer, string category)
			{
				_writer = writer;
				_category = category;
			}

			public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

			/// <summary>
			/// Trace and Debug are dropped; Information and above are written.
			/// </summary>
			public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

			public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
			{
				if (!IsEnabled(logLevel))
				{
					return;
				}

				string text = formatter(state, exception);
				// The exception's full text follows the message on new lines.
				_writer.WriteLine(logLevel.ToString(), _category, exception == null ? text : text + Environment.NewLine + exception);
			}
		}
	}
}
