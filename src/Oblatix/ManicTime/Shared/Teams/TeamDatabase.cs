/*
 * Reads and writes teams across the teams and team_members tables. Reading joins the two tables
 * and groups the rows per team. Saving creates the team row when needed, then rewrites its member
 * rows as a whole.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Shared.Teams
{
	/// <summary>
	/// The teams kept in the SQLite database.
	/// </summary>
	public class TeamDatabase
	{
		private readonly SqliteDatabase _database;

		public TeamDatabase(SqliteDatabase database)
		{
			_database = database;
		}

		public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
		{
			var rows = await _database.QueryAsync("SELECT t.team_id, m.user_id, m.is_manager FROM teams t LEFT JOIN team_members m ON m.team_id = t.team_id ORDER BY t.team_id",
				r => (TeamId: r.GetInt32(0), Member: r.IsDBNull(1) ? null : new TeamMember(r.GetInt32(1), r.GetBoolean(2))), cancellationToken).ConfigureAwait(false);
			// The LEFT JOIN keeps a team without members as one row with a NULL user, which
			// becomes a team with an empty member list; the ORDER BY yields the teams in id order.
			return rows.GroupBy(r => r.TeamId).Select(g => new Team(g.Key, g.Where(r => r.Member != null).Select(r => r.Member!).ToArray())).ToArray();
		}

		/// <summary>
		/// Inserts a new team, else replaces the stored team's members; returns the stored team.
		/// </summary>
		public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
		{
			// TeamId 0 means unsaved: an empty row is inserted and its generated id is used.
			int teamId = team.TeamId != 0
				? team.TeamId
				: Convert.ToInt32(await _database.ScalarAsync("INSERT INTO teams DEFAULT VALUES RETURNING team_id", cancellationToken).ConfigureAwait(false));
			// Members are replaced, not merged: all old rows go, then one row is added per element
			// of the JSON array of UserId/IsManager objects, so two members give two rows.
			await _database.ExecuteAsync("DELETE FROM team_members WHERE team_id = $id; INSERT INTO team_members (team_id, user_id, is_manager) "
				+ "SELECT $id, json_extract(value, '$.UserId'), json_extract(value, '$.IsManager') FROM json_each($members)",
				cancellationToken, ("$id", teamId), ("$members", JsonConvert.SerializeObject(team.Members))).ConfigureAwait(false);
			return team with { TeamId = teamId };
		}
	}
}
