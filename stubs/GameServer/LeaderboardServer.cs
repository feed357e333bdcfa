// Stand-in for the game's own server's leaderboards, which are not rebuilt here: it answers a board by its name
// (TOTAL_SCORE, DAILY_SCORE, WEEKLY_SCORE, MONTHLY_SCORE) from the other players' rows of the plain file
// leaderboard.txt beside it, with the player placed among them by the score the player sends; places are computed.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public class LeaderboardRow
	{
		public string Id, Name, Country;
		public int Score, Place;
	}

	public static class LeaderboardServer
	{
		/// <summary>The boards of the file, in its order.</summary>
		public static List<string> GetBoards() { return TournamentServer.Rows("leaderboard.txt").Select(w => w[0]).Distinct().ToList(); }

		/// <summary>The board's rows, best score first and placed from 1, the player's row among them.</summary>
		public static List<LeaderboardRow> GetLeaderboard(string _Board, string _Id, string _Name, int _Score)
		{
			List<LeaderboardRow> rows = TournamentServer.Rows("leaderboard.txt").Where(w => w[0] == _Board)
				.Select(w => new LeaderboardRow { Id = w[1], Name = w[2], Country = w[3], Score = int.Parse(w[4]) }).ToList();
			rows.Add(new LeaderboardRow { Id = _Id, Name = _Name, Country = "", Score = _Score });
			rows = rows.OrderByDescending(r => r.Score).ToList();
			for (int i = 0; i < rows.Count; i++) rows[i].Place = i + 1;
			return rows;
		}
	}
}
