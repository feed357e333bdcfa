// Stand-in for the game's own server, which is not rebuilt here, for the free-credits wheel: it answers the wheel's
// sectors and the most reward days from the plain file fortunewheel.txt beside it, and keeps the times of the player's
// spins in a file under Application.persistentDataPath, from which it answers the last spin's time and the reward day.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GameServer
{
	public class WheelSector
	{
		public int Reward, Percent;
	}

	public static class FortuneWheelServer
	{
		static string SpinsPath { get { return Path.Combine(Application.persistentDataPath, "FortuneWheelSpins.txt"); } }

		/// <summary>The sectors in the order the wheel tries them, sector 0 first.</summary>
		public static List<WheelSector> GetSectors()
		{
			return TournamentServer.Rows("fortunewheel.txt").Where(w => w[0] != "RewardDays").Select(w => new WheelSector { Reward = int.Parse(w[0]), Percent = int.Parse(w[1]) }).ToList();
		}

		public static void AddSpin()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllLines(SpinsPath, new[] { DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() });
		}

		static List<long> Spins()
		{
			return File.Exists(SpinsPath) ? File.ReadAllLines(SpinsPath).Select(long.Parse).ToList() : new List<long>();
		}

		/// <summary>The time of the player's last spin in Unix milliseconds, 0 before the first.</summary>
		public static long GetLastSpinTime()
		{
			return Spins().DefaultIfEmpty(0).Max();
		}

		/// <summary>The days in a row with a spin, today's coming spin counted: 1 + the days before today, back from
		/// yesterday, each with a spin; at most the file's RewardDays.</summary>
		public static int GetRewardDay()
		{
			HashSet<DateTime> days = new HashSet<DateTime>(Spins().Select(t => DateTimeOffset.FromUnixTimeMilliseconds(t).LocalDateTime.Date));
			int max = int.Parse(TournamentServer.Rows("fortunewheel.txt").First(w => w[0] == "RewardDays")[1]);
			int day = 1;
			while (day < max && days.Contains(DateTime.Today.AddDays(-day))) day++;
			return day;
		}
	}
}
