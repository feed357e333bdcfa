using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	// The tournaments are the server stand-in's file (stubs/GameServer/tournaments.txt): first the Sprint Cup (10 players,
	// entry 100, bet 10, 5 spins), then the Daily Cup (50 players, entry 500).
	public class TournamentTests : GameTest
	{
		static string Scene { get { return SceneManager.GetActiveScene().name; } }

		static CSlotMachineLuckyCoin Slot { get { return UnityEngine.Object.FindObjectOfType<CSlotMachineLuckyCoin>(); } }

		// The menu, with the crypto key and credits the boot scene leaves.
		static void OpenMenu()
		{
			ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
			ObscuredPrefs.SetInt("Credits", 1000);
			Player.Start("TournamentsMenu");
			Player.Frames(1);
		}

		// The Sprint Cup's Info, then Play.
		static void PlaySprint()
		{
			OpenMenu();
			Press("InfoButton");
			Player.Frames(1);
			Press("PlayButton");
			Player.Wait(1f);
		}

		static void PlaySprintToTheEnd()
		{
			PlaySprint();
			Press("SpinButton");
			Press("AutoButton");
			Player.Wait(60f);
		}

		[Fact]
		public void TheTypeToggledOnShowsItsRow()
		{
			OpenMenu();
			Assert.Equal("Sprint Cup", Text("NameText"));

			Player.Execute("toggle Daily");

			Assert.Equal("Daily Cup", Text("NameText"));
			Assert.Equal("500", Text("EntryCostText"));
			Assert.Equal("25,000", Text("PrizePoolText"));
		}

		[Fact]
		public void PlayFromInfoTakesTheEntryCostAndStartsSlot1WithTheTournamentBet()
		{
			OpenMenu();
			Press("InfoButton");
			Player.Frames(1);
			Assert.Equal("TournamentInfo", Scene);
			Assert.Equal("500", Text("PrizePoolText"));

			Press("PlayButton");
			Player.Wait(1f);

			Assert.Equal("Slot1", Scene);
			Assert.Equal(900, ObscuredPrefs.GetInt("Credits"));
			Assert.Equal(10, Slot.GetBet());
			Assert.Equal("5", Text("SpinLeftText"));
		}

		[Fact]
		public void WhenTheSpinsRunOutTheScoreIsShownAndLeavingEndsTournamentMode()
		{
			PlaySprintToTheEnd();
			Assert.Equal("0", Text("SpinLeftText"));
			Assert.Equal(Text("ScoreText"), Text("TournamentScoreText"));

			Press("TournamentsButton");
			Player.Wait(1.5f);
			Assert.Equal("TournamentsMenu", Scene);

			SceneManager.LoadScene("Slot1");
			Player.Wait(1f);
			Assert.Equal(1, Slot.GetBet());
			Press("SpinButton");
			Assert.Equal(900 - 15, int.Parse(Text("CreditsText")));
		}

		[Fact]
		public void HistoryListsTheFinishedTournament()
		{
			PlaySprintToTheEnd();
			Press("TournamentsButton");
			Player.Wait(1.5f);

			Press("HistoryButton");
			Player.Frames(1);

			Assert.Equal("TournamentsHistory", Scene);
			Assert.Equal("Sprint", Text("NmeText"));
		}
	}
}
