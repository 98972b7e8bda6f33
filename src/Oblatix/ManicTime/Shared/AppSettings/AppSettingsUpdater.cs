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
		private readonly GlobalAppSettings? _settings;
		private SemaphoreSlim? _scopeLock;
		private AppSettingsUpdater? _globalScope;
		private bool _changed;

		public AppSettingsUpdater(JObject values, string baseDirectory, string file, SemaphoreSlim scopeLock, GlobalAppSettings? settings)
			: base(values, baseDirectory)
		{
			_file = file;
			_scopeLock = scopeLock;
			_settings = settings;
		}

		/// <summary>
		/// The global scope's updater: this one, or for another scope one opened on first use that is
		/// committed (when changed) and released with this one.
		/// </summary>
		public IGlobalAppSettingsUpdater GlobalScope => _settings == null
			? this
			: _globalScope ??= (AppSettingsUpdater)_settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None).GetAwaiter().GetResult();

		public void SetValue(string key, JToken? value)
		{
			Values[key] = value ?? JValue.CreateNull();
			_changed = true;
		}

		public void Delete(string key) => Values.Remove(key);

		public IEnumerable<string> GetAllRootKeys() => Values.Properties().Select(p => p.Name).ToArray();

		public async Task CommitAsync(CancellationToken cancellationToken)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
			await File.WriteAllTextAsync(_file, Values.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
			if (_globalScope is { _changed: true })
			{
				await _globalScope.CommitAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		public void Dispose()
		{
			Interlocked.Exchange(ref _scopeLock, null)?.Release();
			_globalScope?.Dispose();
		}
	}
}
