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

			Assert.Equal("Leaderboard", SceneManager.GetActiveScene().name);
			Assert.Equal("1000", Text("UserCreditsText"));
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
