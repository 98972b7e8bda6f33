using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// The server's settings: the global scope is the JSON object in the settings file, the other
	/// scopes live in &lt;DataDir&gt;/settings/&lt;type&gt;-&lt;key&gt;.json.
	/// </summary>
	public class GlobalAppSettings
	{
		/// <summary>
		/// The scopes of the current user context, set while a user context scope is open.
		/// </summary>
		internal static readonly AsyncLocal<IReadOnlyList<SettingsScope>?> ContextScopes = new AsyncLocal<IReadOnlyList<SettingsScope>?>();

		private readonly ConcurrentDictionary<string, SemaphoreSlim> _scopeLocks = new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);

		public GlobalAppSettings(string settingsFile)
		{
			SettingsFile = Path.GetFullPath(settingsFile);
			BaseDirectory = Path.GetDirectoryName(SettingsFile)!;
		}

		public string SettingsFile { get; }

		public string BaseDirectory { get; }

		/// <summary>
		/// The global scope, then the scopes of the current user context; a later scope's root key wins.
		/// </summary>
		public IGlobalAppSettingsSnapshot GetSnapshot()
		{
			JObject merged = Read(SettingsFile);
			foreach (SettingsScope scope in ContextScopes.Value ?? Array.Empty<SettingsScope>())
			{
				if (scope == SettingsScopes.Global)
				{
					continue;
				}

				foreach (JProperty property in Read(GetScopeFile(scope)).Properties())
				{
					merged[property.Name] = property.Value;
				}
			}

			return new AppSettingsSnapshot(merged, BaseDirectory);
		}

		public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => new AppSettingsSnapshot(Read(SettingsFile), BaseDirectory);

		public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken)
			=> GetUpdaterAsync(new[] { SettingsScopes.Global }, cancellationToken);

		/// <summary>
		/// An updater of the current context's own scope (the global one outside a user context).
		/// </summary>
		public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken)
			=> GetUpdaterAsync(new[] { ContextScopes.Value?.LastOrDefault() ?? SettingsScopes.Global }, cancellationToken);

		/// <summary>
		/// An updater of the last of the given scopes.
		/// </summary>
		public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(IReadOnlyList<SettingsScope> scopes, CancellationToken ct = default)
		{
			string file = GetScopeFile(scopes.Last());
			SemaphoreSlim scopeLock = _scopeLocks.GetOrAdd(file, _ => new SemaphoreSlim(1, 1));
			await scopeLock.WaitAsync(ct).ConfigureAwait(false);
			return new AppSettingsUpdater(Read(file), BaseDirectory, file, scopeLock, file == SettingsFile ? null : this);
		}

		private string GetScopeFile(SettingsScope scope)
		{
			if (scope == SettingsScopes.Global)
			{
				return SettingsFile;
			}

			return Path.Combine(GetSnapshotForGlobalScope().DataDir(), "settings", scope.Type + "-" + scope.Key + ".json");
		}

		private static JObject Read(string file)
		{
			return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
		}
	}
}
