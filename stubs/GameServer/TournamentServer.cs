// Stand-in for the game's own server, which is not rebuilt here: it answers the tournament list from the plain file
// tournaments.txt beside it, and keeps the tournament matches the player started in a file under
// Application.persistentDataPath, which it answers as the player's history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GameServer
{
	public class Tournament
	{
		public string Type, Name, Description;
		public int Players, EntryCost, Bet, Spins, Time;
		public List<float> PrizePool;
	}

	public class Match
	{
		public string ID, Type, Date;
		public long StartTime;
		public int EntryCost;
	}

	public static class TournamentServer
	{
		static string MatchesPath { get { return Path.Combine(Application.persistentDataPath, "TournamentMatches.txt"); } }

		public static List<Tournament> GetTournaments()
		{
			return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "GameServer", "tournaments.txt"))
				.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|').Select(w => w.Trim()).ToArray())
				.Select(w => new Tournament
				{
					Type = w[0], Name = w[1], Description = w[2], Players = int.Parse(w[3]),
					PrizePool = w[4].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(),
					EntryCost = int.Parse(w[5]), Bet = int.Parse(w[6]), Spins = int.Parse(w[7]), Time = int.Parse(w[8])
				}).ToList();
		}

		public static void AddMatch(string _ID, string _Type, int _EntryCost)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllLines(MatchesPath, new[] { string.Join("\t", _ID, _Type, DateTimeOffset.Now.ToUnixTimeMilliseconds(), _EntryCost) });
		}

		public static List<Match> GetMatches()
		{
			if (!File.Exists(MatchesPath)) return new List<Match>();
			return File.ReadAllLines(MatchesPath).Select(l => l.Split('\t')).Select(w => new Match
			{
				ID = w[0], Type = w[1], StartTime = long.Parse(w[2]), EntryCost = int.Parse(w[3]),
				Date = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(w[2])).LocalDateTime.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)
			}).ToList();
		}
	}
}
