/*
 * Reads and writes rows of the users table through SqliteDatabase, with every statement built from
 * the one Columns list. GetAsync reads through the Read mapper. SaveAsync inserts when UserId is 0
 * and updates otherwise. The Columns order, the values order in SaveAsync and the ordinals in Read
 * must stay in step.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Shared.Users
{
	/// <summary>
	/// The users kept in the SQLite database.
	/// </summary>
	public class UserDatabase : IUserDatabase
	{
		/// <summary>
		/// Order matters: Read expects Columns[i] at reader ordinal i + 1, after user_id, so email,
		/// which is Columns[4], is read at ordinal 5.
		/// </summary>
		private static readonly string[] Columns =
		{
			"user_type", "user_key", "username", "display_name", "email", "password", "token", "cookie_secret", "lock_secret",
			"password_reset_secret", "password_reset_date", "mail_error", "primary_team_id", "archived", "deleted"
		};

		/// <summary>
		/// Each null parameter turns its filter off. When $archived or $deleted is true all rows
		/// pass that test; when false, only rows whose flag is 0 pass.
		/// </summary>
		private static readonly string SelectSql = "SELECT user_id, " + string.Join(", ", Columns) + " FROM users"
			+ " WHERE ($ids IS NULL OR user_id IN (SELECT value FROM json_each($ids))) AND ($type IS NULL OR user_type = $type)"
			+ " AND ($key IS NULL OR user_key = $key) AND ($archived OR archived = 0) AND ($deleted OR deleted = 0) ORDER BY user_id";

		/// <summary>
		/// RETURNING user_id hands the new row's id back to ScalarAsync.
		/// </summary>
		private static readonly string InsertSql = "INSERT INTO users (" + string.Join(", ", Columns) + ") VALUES ("
			+ string.Join(", ", Columns.Select(c => "$" + c)) + ") RETURNING user_id";

		private static readonly string UpdateSql = "UPDATE users SET " + string.Join(", ", Columns.Select(c => c + " = $" + c)) + " WHERE user_id = $user_id";

		private readonly SqliteDatabase _database;

		public UserDatabase(SqliteDatabase database)
		{
			_database = database;
		}

		public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
		{
			// A null list means no id filter, but an empty array becomes "[]", json_each yields no
			// rows, and no users match.
			string? ids = query.UserIds == null ? null : JsonConvert.SerializeObject(query.UserIds);
			return (await _database.QueryAsync(SelectSql, Read, cancellationToken, ("$ids", ids), ("$type", query.UserType), ("$key", query.UserKey),
				("$archived", query.IncludeArchived), ("$deleted", query.IncludeMarkedAsDeleted)).ConfigureAwait(false)).ToArray();
		}

		public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
		{
			// Kept in the same order as Columns; the Select below pairs each column with values[i]
			// by index.
			object?[] values =
			{
				user.UserType, user.UserKey, user.Username, user.DisplayName, user.Email, user.Password, user.Token, user.CookieSecret, user.LockSecret,
				user.PasswordResetSecret, user.PasswordResetDate, user.MailError, user.PrimaryTeamId, user.Archived, user.Deleted
			};
			(string, object?)[] parameters = Columns.Select((c, i) => ("$" + c, values[i])).Append(("$user_id", user.UserId)).ToArray();
			// UserId 0 marks an unsaved user; any other id is written over in place.
			if (user.UserId != 0)
			{
				await _database.ExecuteAsync(UpdateSql, cancellationToken, parameters).ConfigureAwait(false);
				return user;
			}

			object? id = await _database.ScalarAsync(InsertSql, cancellationToken, parameters).ConfigureAwait(false);
			// Returns a copy carrying the generated id; the record passed in still has UserId 0.
			return user with { UserId = System.Convert.ToInt32(id) };
		}

		/// <summary>
		/// Removes the row outright, unlike setting Deleted and saving through SaveAsync.
		/// </summary>
		public Task DeleteAsync(int userId, CancellationToken cancellationToken)
			=> _database.ExecuteAsync("DELETE FROM users WHERE user_id = $id", cancellationToken, ("$id", userId));

		public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

		public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds)
			=> GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

		/// <summary>
		/// Columns 1 to 4 are read without a null check; the remaining text, date and team columns
		/// map database NULL to null.
		/// </summary>
		private static ServerUser Read(SqliteDataReader r)
		{
			string? Text(int i) => r.IsDBNull(i) ? null : r.GetString(i);
			return new ServerUser
			{
				UserId = r.GetInt32(0), UserType = r.GetString(1), UserKey = r.GetString(2), Username = r.GetString(3), DisplayName = r.GetString(4),
				Email = Text(5), Password = Text(6), Token = Text(7), CookieSecret = Text(8), LockSecret = Text(9), PasswordResetSecret = Text(10),
				PasswordResetDate = r.IsDBNull(11) ? null : r.GetDateTime(11), MailError = Text(12), PrimaryTeamId = r.IsDBNull(13) ? null : r.GetInt32(13),
				Archived = r.GetBoolean(14), Deleted = r.GetBoolean(15)
			};
		}
	}
}
