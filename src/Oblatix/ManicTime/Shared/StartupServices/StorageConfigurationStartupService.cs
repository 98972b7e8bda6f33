/*
 * Checks at startup that SQLite is the configured storage provider, then makes sure the database
 * schema exists and logs the database path. On stop, it empties the SQLite connection pools.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices
{
	/// <summary>
	/// Picks the storage provider, creates the SQLite database and its schema, and clears the
	/// connection pools at stop.
	/// </summary>
	public class StorageConfigurationStartupService : IStartupService
	{
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly SqliteDatabase _database;

		public StorageConfigurationStartupService(GlobalAppSettings globalAppSettings, SqliteDatabase database)
		{
			_globalAppSettings = globalAppSettings;
			_database = database;
		}

		public static string DefaultProviderName { get; set; } = "SQLite";

		public async Task StartAsync(CancellationToken cancellationToken)
		{
			// A null setting falls back to DefaultProviderName, which can itself be changed before
			// start.
			string provider = _globalAppSettings.GetSnapshotForGlobalScope().StorageProvider() ?? DefaultProviderName;
			// The comparison ignores case, so "sqlite" passes; any other provider throws before
			// the schema is touched.
			if (!string.Equals(provider, "SQLite", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotSupportedException($"Storage provider '{provider}' is not supported; only SQLite is.");
			}

			await _database.EnsureSchemaAsync(cancellationToken).ConfigureAwait(false);
			ApplicationLog.WriteInfo("Using SQLite database " + _database.DatabasePath);
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			// Pooled connections would otherwise stay open after stop; the token is not used.
			SqliteConnection.ClearAllPools();
			return Task.CompletedTask;
		}
	}
}
