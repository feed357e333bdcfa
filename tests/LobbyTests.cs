using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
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
			Assert.NotEqual("1000", credits);

			Press("InfoButton");
			Press("LobbyButton");
			Player.Wait(2f);

			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
			Assert.Equal(credits, Text("CreditsText"));
		}

		[Fact]
		public void FreeCreditsWheelAddsItsRewardAndSavesIt()
		{
			StartInLobby();
			Press("FreeCreditsButton");
			Player.Wait(1f);

			Press("SpinButton");
			Player.Wait(12f);

			Assert.Equal("1100", Text("CreditsText"));
			Assert.Equal(1100, ObscuredPrefs.GetInt("Credits"));
			Press("ExitButton");
			Player.Wait(2f);
			Assert.Equal("1100", Text("CreditsText"));
		}

		[Fact]
		public void DebugPanelAddsAMillionCredits()
		{
			StartInLobby();

			Press("Add1MCreditsButton");

			Assert.Equal("1001000", Text("CreditsText"));
			Assert.Equal(1001000, ObscuredPrefs.GetInt("Credits"));
		}

		// Daily shows the daily rows of the server stand-in's file (stubs/GameServer/leaderboard.txt) best first, with the
		// player placed among them by the first start's 1000 credits.
		[Fact]
		public void LeaderboardOpensAndLeadsBack()
		{
			StartInLobby();

			Press("LeaderboardButton");
			Player.Wait(1f);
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
			Player.Wait(10f);

			string log = Text("DebugText");
			foreach (string format in new[] { "BANNER", "INTERSTITIAL", "REWARDED_VIDEO", "OFFER_WALL" })
				Assert.Contains("OnAdNotAvailable: " + format, log);
			Assert.Contains("AdsRewards: OnSuccess: Coins=0", log);
		}
	}
}
