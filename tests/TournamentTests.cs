using System.IO;
using System.Linq;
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
			// The key is set before the credits are written so that the game reads them back with
			// the same key; starting straight at the menu skips the boot scene that would set it.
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

		// The Sprint Cup's Info, then Play, with the first three reels all ST_1 and the others a round of ST_2 .. ST_9 (as
		// the host's strips, a round that a spin of always the same length shows again); then a spin, whose win is taken:
		// 15 lines of three ST_1 at bet 10 score 7500.
		static void PlaySprintForcedSpin()
		{
			OpenMenu();
			Press("InfoButton");
			Player.Frames(1);
			Press("PlayButton");
			ForceReels((r, i) => r < 3 ? "ST_1" : "ST_" + (2 + i % 8));
			Player.Wait(1f);
			Press("SpinButton");
			Player.Wait(8f);
			Press("TakeButton");
			Player.Wait(1f);
		}

		/// <summary>
		/// This reads "m:ss" as seconds, for example "1:45" gives 105.
		/// </summary>
		static int Seconds(string _Time) { return int.Parse(_Time.Split(':')[0]) * 60 + int.Parse(_Time.Split(':')[1]); }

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
			// The prize pool is 50 players × 500 entry.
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
			// The 1000 starting credits minus the Sprint's entry of 100 leaves 900.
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
			// At bet 1 over 15 lines a spin costs 15, and tournament spins left the 900 untouched.
			Assert.Equal(900 - 15, int.Parse(Text("CreditsText")));
		}

		[Fact]
		public void Slot1ShowsOtherSymbolsEachSpinAndScoresAForcedWin()
		{
			PlaySprintForcedSpin();
			Assert.Equal("7500", Text("ScoreText"));
			string[][] first = Player.SymbolGrid();

			Press("SpinButton");
			Player.Wait(8f);

			// Only the fifth reel is compared because the first three are forced to ST_1 and would
			// match anyway.
			Assert.NotEqual(first.Select(r => r[4]), Player.SymbolGrid().Select(r => r[4]));
		}

		[Fact]
		public void AMatchLeftPartWayShowsRePlayAndGoesOnWithoutASecondEntryCost()
		{
			PlaySprintForcedSpin();
			int time = Seconds(Text("TimeLeftText"));
			Press("InfoButton");
			Press("TournamentsButton");
			Player.Wait(1.5f);
			// The leading space and comma keep "RePlayButton" from matching, so only a separate
			// Play button fails this check.
			Assert.DoesNotContain(" PlayButton,", Player.Screen());

			Press("RePlayButton");
			Player.Wait(1f);

			Assert.Equal("Slot1", Scene);
			Assert.Equal(900, ObscuredPrefs.GetInt("Credits"));
			Assert.Equal("7500", Text("ScoreText"));
			Assert.Equal("4", Text("SpinLeftText"));
			// This allows up to 4 seconds of clock to pass while moving between scenes.
			Assert.InRange(Seconds(Text("TimeLeftText")), time - 4, time);
		}

		[Fact]
		public void AFinishedMatchShowsItsPlaceAndPrizeAfterItsTimeAndTakeAddsItOnce()
		{
			// a score of 7500 is second after the other players' 9000
			PlaySprintForcedSpin();
			Press("InfoButton");
			Press("TournamentsButton");
			Player.Wait(1.5f);
			Press("HistoryButton");
			Player.Frames(1);
			Assert.Equal("Pending", Text("PlaceText"));

			// the Sprint's 120 s since the match's start run out: the stand-in's match starts 120 s earlier; a later match of
			// the same ID (the game names a match by its game time) scored 9500, first
			string matches = Path.Combine(UnityEngine.Application.persistentDataPath, "TournamentMatches.txt");
			string[] match = File.ReadAllText(matches).Split('\t');
			// Match times are in milliseconds, so 120000 moves the start back by the Sprint's 120
			// s.
			match[2] = (long.Parse(match[2]) - 120000).ToString();
			string second = string.Join("\t", match);
			// One millisecond later gives the copy its own ID, since a match is named by its game
			// time.
			match[2] = (long.Parse(match[2]) + 1).ToString();
			match[4] = "9500";
			File.WriteAllText(matches, second + string.Join("\t", match));
			Press("ExitButton");
			Player.Wait(1.5f);
			Press("HistoryButton");
			Player.Frames(1);
			Assert.Equal("1", Text("PlaceText"));

			// each row's Take adds its own prize
			Press("TakeButton");
			Player.Wait(1f);
			Assert.Equal("500", Text("PrizeText"));
			Press("TakeButton");
			Player.Wait(1f);
			// Both rows' prizes are added to the 900 left after entry, 800 in all.
			Assert.Equal("1700", Text("UserCreditsText"));
			Press("ExitButton");
			Player.Wait(1.5f);
			Press("HistoryButton");
			Player.Frames(1);
			Assert.DoesNotContain("TakeButton", Player.Screen());
			Assert.Equal(1700, ObscuredPrefs.GetInt("Credits"));
		}

		[Fact]
		public void PlayWithTooFewCreditsShowsThePanelAndKeepsTheCredits()
		{
			OpenMenu();
			Player.Execute("toggle Royal");
			Press("InfoButton");
			Player.Frames(1);
			Assert.Null(Text("NotEnoughCreditText"));

			Press("PlayButton");
			Player.Wait(1f);

			Assert.Equal("TournamentInfo", Scene);
			Assert.Equal("Not enough credits", Text("NotEnoughCreditText"));
			Assert.Equal(1000, ObscuredPrefs.GetInt("Credits"));
			Assert.Empty(GameServer.TournamentServer.GetMatches());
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
