// Stand-in for the game's own server, which is not rebuilt here: it answers the tournament list from the plain file
// tournaments.txt beside it, and keeps the tournament matches the player started, with the state the game last sent
// and whether the prize was taken, in a file under Application.persistentDataPath, which it answers as the player's
// history: a match is pending until its tournament's time has run out since its start, then it has its place among
// the other players' scores of tournaments.txt and that place's prize.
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
		public List<int> Scores;
	}

	public class Match
	{
		public string ID, Type, Date;
		public long StartTime;
		public int EntryCost;
		// the state the game sent last
		public int Score, SpinLeft, WinSum, BonusIconType = -1, BonusSpinCount;
		public float TimeLeft;
		public bool IsBonusGameActive, IsPrizeTaken;
		// the answer: seconds until the result, then the place and prize (-1 while pending)
		public int PendingTime, Place = -1, Prize = -1;
	}

	public static class TournamentServer
	{
		static string MatchesPath { get { return Path.Combine(Application.persistentDataPath, "TournamentMatches.txt"); } }

		/// <summary>The rows of a plain data file beside the stand-in: columns split by '|', comments (#) and blank lines left out.</summary>
		public static List<string[]> Rows(string _File)
		{
			return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "GameServer", _File))
				.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|').Select(w => w.Trim()).ToArray()).ToList();
		}

		public static List<Tournament> GetTournaments()
		{
			return Rows("tournaments.txt").Select(w => new Tournament
				{
					Type = w[0], Name = w[1], Description = w[2], Players = int.Parse(w[3]),
					PrizePool = w[4].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(),
					EntryCost = int.Parse(w[5]), Bet = int.Parse(w[6]), Spins = int.Parse(w[7]), Time = int.Parse(w[8]),
					Scores = w[9].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()
				}).ToList();
		}

		public static void AddMatch(string _ID, string _Type, int _EntryCost)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllLines(MatchesPath, new[] { Line(new Match { ID = _ID, Type = _Type, StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds(), EntryCost = _EntryCost }) });
		}

		/// <summary>Keeps the state the game sends with the match of that ID (the newest of that ID).</summary>
		public static void SaveMatch(string _ID, int _Score, int _SpinLeft, float _TimeLeft, int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount)
		{
			Change(ms => ms.LastOrDefault(m => m.ID == _ID), m =>
			{
				m.Score = _Score; m.SpinLeft = _SpinLeft; m.TimeLeft = _TimeLeft; m.WinSum = _WinSum;
				m.IsBonusGameActive = _IsBonusGameActive; m.BonusIconType = _BonusIconType; m.BonusSpinCount = _BonusSpinCount;
			});
		}

		/// <summary>Marks the prize of the match a history row shows taken: the first of that ID with that prize not taken yet
		/// (the game's match IDs can repeat).</summary>
		public static void TakePrize(string _ID, int _Prize)
		{
			Change(ms => ms.FirstOrDefault(m => m.ID == _ID && !m.IsPrizeTaken && m.Prize == _Prize), m => m.IsPrizeTaken = true);
		}

		/// <summary>The player's match of that type that can go on: spins and time left, its tournament's time not run out.</summary>
		public static Match GetRunningMatch(string _Type)
		{
			return GetMatches().LastOrDefault(m => m.Type == _Type && m.SpinLeft > 0 && m.TimeLeft > 0 && m.PendingTime > 0);
		}

		public static List<Match> GetMatches()
		{
			if (!File.Exists(MatchesPath)) return new List<Match>();
			List<Tournament> tournaments = GetTournaments();
			long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			return File.ReadAllLines(MatchesPath).Select(l => l.Split('\t')).Select(w => Result(new Match
			{
				ID = w[0], Type = w[1], StartTime = long.Parse(w[2]), EntryCost = int.Parse(w[3]),
				Date = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(w[2])).LocalDateTime.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture),
				Score = int.Parse(w[4]), SpinLeft = int.Parse(w[5]), TimeLeft = float.Parse(w[6], CultureInfo.InvariantCulture), WinSum = int.Parse(w[7]),
				IsBonusGameActive = bool.Parse(w[8]), BonusIconType = int.Parse(w[9]), BonusSpinCount = int.Parse(w[10]), IsPrizeTaken = bool.Parse(w[11])
			}, tournaments.First(t => t.Type == w[1]), now)).ToList();
		}

		// Pending until the tournament's time has run out since the match's start; then the place of its score among the
		// other players' and that place's share of players x entry cost (0 past the last share).
		static Match Result(Match _Match, Tournament _Tournament, long _Now)
		{
			_Match.PendingTime = (int)Math.Ceiling(_Tournament.Time - (_Now - _Match.StartTime) / 1000.0);
			if (_Match.PendingTime > 0) return _Match;
			_Match.PendingTime = 0;
			_Match.Place = 1 + _Tournament.Scores.Count(s => s > _Match.Score);
			_Match.Prize = _Match.Place <= _Tournament.PrizePool.Count ? (int)Math.Ceiling(_Tournament.Players * _Match.EntryCost * _Tournament.PrizePool[_Match.Place - 1]) : 0;
			return _Match;
		}

		// Changes the match that _Pick picks from the kept ones.
		static void Change(Func<List<Match>, Match> _Pick, Action<Match> _Change)
		{
			List<Match> matches = GetMatches();
			Match match = _Pick(matches);
			if (match == null) return;
			_Change(match);
			File.WriteAllLines(MatchesPath, matches.Select(Line));
		}

		static string Line(Match _Match)
		{
			return string.Join("\t", _Match.ID, _Match.Type, _Match.StartTime, _Match.EntryCost, _Match.Score, _Match.SpinLeft,
				_Match.TimeLeft.ToString(CultureInfo.InvariantCulture), _Match.WinSum, _Match.IsBonusGameActive, _Match.BonusIconType, _Match.BonusSpinCount, _Match.IsPrizeTaken);
		}
	}
}
