using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Database
{
	/// <summary>
	/// The server's SQLite database, &lt;DataDir&gt;/Server.db. Values go in as parameters.
	/// </summary>
	public class SqliteDatabase
	{
		private readonly GlobalAppSettings _globalAppSettings;

		public SqliteDatabase(GlobalAppSettings globalAppSettings)
		{
			_globalAppSettings = globalAppSettings;
		}

		public string DatabasePath => Path.Combine(_globalAppSettings.GetSnapshotForGlobalScope().DataDir(), "Server.db");

		/// <summary>
		/// The caller owns the returned connection and must dispose it. DefaultTimeout is the
		/// command timeout in seconds.
		/// </summary>
		public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
		{
			SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath, DefaultTimeout = 30 }.ToString());
			await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
			return connection;
		}

		/// <summary>
		/// Creates the database and its schema where missing.
		/// </summary>
		public async Task EnsureSchemaAsync(CancellationToken cancellationToken)
		{
			// The folder must exist beforehand, because SQLite creates only the database file.
			Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!);
			using Stream stream = typeof(SqliteDatabase).Assembly.GetManifestResourceStream("Schema.sql")!;
			using StreamReader reader = new StreamReader(stream);
			// The script runs on every call, so its statements must tolerate a schema that already
			// exists.
			await ExecuteAsync(await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Each call opens and closes its own connection, so separate calls never share a
		/// transaction.
		/// </summary>
		public async Task<int> ExecuteAsync(string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
		{
			await using SqliteConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
			using SqliteCommand command = CreateCommand(connection, sql, parameters);
			return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
		}

		public async Task<object?> ScalarAsync(string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
		{
			await using SqliteConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
			using SqliteCommand command = CreateCommand(connection, sql, parameters);
			return await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// All rows are read before the connection closes. map must copy values out rather than
		/// keep the reader.
		/// </summary>
		public async Task<List<T>> QueryAsync<T>(string sql, Func<SqliteDataReader, T> map, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
		{
			await using SqliteConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
			using SqliteCommand command = CreateCommand(connection, sql, parameters);
			using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
			List<T> result = new List<T>();
			while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
			{
				result.Add(map(reader));
			}

			return result;
		}

		public static SqliteCommand CreateCommand(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			foreach ((string name, object? value) in parameters)
			{
				// Null values are bound as SQL NULL through DBNull.Value.
				command.Parameters.AddWithValue(name, value ?? DBNull.Value);
			}

			return command;
		}
	}
}
