using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GameServer;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class LobbyTests : GameTest
	{
		// A first start: the boot scene goes on to the lobby, whose Start has run.
		static void StartInLobby()
		{
			Player.Start();
			// Gives the lobby's Start time to run before anything is pressed.
			Player.Wait(1f);
			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LobbyShowsFirstCreditsAndAGameLeftCarriesItsCreditsBack()
		{
			StartInLobby();
			Assert.Equal("1000", Text("CreditsText"));

			Press("SlotsButton");
			Press("LuckyLadysCharm");
			Player.Wait(1f);
			Assert.Equal("LuckyLadysCharm", SceneManager.GetActiveScene().name);
			Assert.Equal(15, UserManager.Instance.SlotSpinRandMax);
			Press("SpinButton");
			Player.Wait(8f);
			string credits = Text("CreditsText");
			// The spin has charged the bet and maybe paid, so the credits differ from the starting
			// 1000.
			Assert.NotEqual("1000", credits);

			// The Lobby button is reached through the Info panel.
			Press("InfoButton");
			Press("LobbyButton");
			Player.Wait(2f);

			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
			Assert.Equal(credits, Text("CreditsText"));
		}

		// The sector the wheel shows (it turns clockwise from sector 0) and its reward in the server's data file.
		static int ShownSector() { return (int)((360f - GameObject.Find("Wheel").transform.localEulerAngles.z) % 360f / 22.5f); }

		static int ShownReward() { return FortuneWheelServer.GetSectors()[ShownSector()].Reward; }

		static void OpenFreeCredits()
		{
			Press("FreeCreditsButton");
			Player.Wait(1f);
		}

		[Fact]
		public void FreeCreditsWheelPaysTheSectorItStopsOnAndWaitsForItsTimer()
		{
			StartInLobby();
			OpenFreeCredits();
			// Stop before a spin does not use the spin up
			Player.Execute("press StopButton");
			Player.Wait(1f);
			Press("SpinButton");
			Player.Wait(14f);

			// A first start always begins with 1000 credits.
			int credits = 1000 + ShownReward();
			Assert.Equal(credits.ToString(), Text("CreditsText"));
			Assert.NotNull(Text("TimeText"));
			// While the timer runs, the spin button stays hidden.
			Assert.DoesNotContain("SpinButton", Player.Screen());

			Press("ExitButton");
			Player.Wait(2f);
			OpenFreeCredits();
			Assert.NotNull(Text("TimeText"));
			Assert.DoesNotContain("SpinButton", Player.Screen());
			Player.Wait(10f);
			// After the extra 10 seconds the timer has run out and the spin comes back.
			Assert.Null(Text("TimeText"));
			Press("SpinButton");
			Player.Wait(14f);

			credits += ShownReward();
			Assert.Equal(credits.ToString(), Text("CreditsText"));
			Assert.Equal(credits, ObscuredPrefs.GetInt("Credits"));
		}

		// The wheel stops on the first sector, in the data file's order, whose roll of 0..99 is at most its chance.
		[Fact]
		public void FreeCreditsWheelStopsOnTheFirstSectorWhoseRollIsWithinItsChance()
		{
			StartInLobby();
			OpenFreeCredits();
			// The same seed is set twice, so this replay draws the same rolls as the wheel. That
			// holds only if the wheel draws one Range(0, 100) per sector in file order with no
			// other draw in between. If no sector matches, FindIndex gives -1.
			UnityEngine.Random.InitState(3);
			int expected = FortuneWheelServer.GetSectors().FindIndex(s => UnityEngine.Random.Range(0, 100) <= s.Percent);
			UnityEngine.Random.InitState(3);
			Press("SpinButton");
			Player.Wait(14f);

			Assert.Equal(expected, ShownSector());
		}

		// The reward day (the marker shown, the reward's factor) counts the days in a row before today with a spin, at most 5.
		[Theory]
		[InlineData("1 2 4", 3)]
		[InlineData("1 2 3 4 5 6", 5)]
		public void FreeCreditsRewardDayCountsTheDaysInARowWithASpin(string _DaysAgo, int _Day)
		{
			// The fresh test folder does not exist yet. The file is written before the start so
			// the wheel reads it on opening.
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(Path.Combine(Application.persistentDataPath, "FortuneWheelSpins.txt"),
				_DaysAgo.Split(' ').Select(d => DateTimeOffset.Now.AddDays(-int.Parse(d)).ToUnixTimeMilliseconds().ToString()));
			StartInLobby();
			OpenFreeCredits();
			Assert.Equal("Day " + _Day, Text("RewardDay"));
			Press("SpinButton");
			Player.Wait(14f);

			// The sector's reward is multiplied by the day number.
			Assert.Equal((1000 + _Day * ShownReward()).ToString(), Text("CreditsText"));
		}

		[Fact]
		public void DebugPanelAddsAMillionCredits()
		{
			StartInLobby();

			Press("Add1MCreditsButton");

			// 1000 starting credits plus 1,000,000.
			Assert.Equal("1001000", Text("CreditsText"));
			Assert.Equal(1001000, ObscuredPrefs.GetInt("Credits"));
		}

		// Daily shows the daily rows of the server stand-in's file (stubs/GameServer/leaderboard.txt) best first, with the
		// player placed among them by the first start's 1000 credits.
		[Fact]
		public void DebugScreenPresetReloadsTheLobbyWithItsAngleAndCamera()
		{
			StartInLobby();

			Press("Screen3Button");
			Player.Wait(1f);

			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
			Assert.Equal(40, UnityEngine.Object.FindObjectOfType<CurvedUI.CurvedUISettings>().Angle);
			Assert.Equal(-2.46f, UnityEngine.GameObject.Find("MainCamera").transform.localPosition.z);
		}

		[Fact]
		public void LeaderboardOpensAndLeadsBack()
		{
			StartInLobby();

			Press("LeaderboardButton");
			Player.Wait(1f);
			// Four rows score above 1000 (15,000, 5,200, 2,300 and 1,200), so the player is fifth.
			// There are six scores but only five name lines.
			Press("DailyButton");

			Assert.Equal("Leaderboard", SceneManager.GetActiveScene().name);
			Assert.Equal("1000", Text("UserCreditsText"));
			Assert.Equal("5", Text("UserLeaderboardPlaceText"));
			string[] screen = Player.Screen().Split('\n').Select(l => l.Trim()).ToArray();
			Assert.Equal(new[] { "Anna Berg", "John Smith", "Marco Rossi", "Sofia Lopez", "Pierre Martin" }, screen.Where(l => l.StartsWith("NameText: ")).Select(l => l.Substring(10)));
			Assert.Equal(new[] { "15,000", "5,200", "2,300", "1,200", "1,000", "640" }, screen.Where(l => l.StartsWith("ScoreText: ")).Select(l => l.Substring(11)));
			Press("ExitButton");
			Player.Wait(2f);
			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void DebugAdButtonsReadTheStandInsNoAd()
		{
			StartInLobby();

			foreach (string button in new[] { "LinkButton", "BannerButton", "InterstitialButton", "VideoButton", "OfferWallButton", "RewardDetectionButton" })
				Press(button);
			// Waits for the ad answers to reach the debug log.
			Player.Wait(10f);

			string log = Text("DebugText");
			foreach (string format in new[] { "BANNER", "INTERSTITIAL", "REWARDED_VIDEO", "OFFER_WALL" })
				Assert.Contains("OnAdNotAvailable: " + format, log);
			// With no ad shown, the reward comes back as 0 coins.
			Assert.Contains("AdsRewards: OnSuccess: Coins=0", log);
		}
	}
}
