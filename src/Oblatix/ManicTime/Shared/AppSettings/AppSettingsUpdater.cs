using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// Edits the root keys of one scope file; holds the scope's lock until disposed.
	/// </summary>
	internal class AppSettingsUpdater : AppSettingsSnapshot, IGlobalAppSettingsUpdater
	{
		private readonly string _file;
		private SemaphoreSlim? _scopeLock;

		public AppSettingsUpdater(JObject values, string baseDirectory, string file, SemaphoreSlim scopeLock)
			: base(values, baseDirectory)
		{
			_file = file;
			_scopeLock = scopeLock;
		}

		public void SetValue(string key, JToken? value) => Values[key] = value ?? JValue.CreateNull();

		public void Delete(string key) => Values.Remove(key);

		public IEnumerable<string> GetAllRootKeys() => Values.Properties().Select(p => p.Name).ToArray();

		public async Task CommitAsync(CancellationToken cancellationToken)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
			await File.WriteAllTextAsync(_file, Values.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
		}

		public void Dispose()
		{
			Interlocked.Exchange(ref _scopeLock, null)?.Release();
		}
	}
}
