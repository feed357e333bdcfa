using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	// The rules the slot games rest on, through LuckyCoin (a wild + scatter game with the wild x2 rule) and BookOfRa
	// (the book: wild and scatter, free games with an expanding symbol), and the extra bet through PharaohsRing and
	// BookOfMaya. Pay table: host/data/paytable.txt.
	public class SlotRulesTests : GameTest
	{
		static CSlotMachineBase Machine { get { return Object.FindObjectOfType<CSlotMachineBase>(); } }

		static int Number(string _Text) { return int.Parse(Text(_Text)); }

		static void StartGame(string _Game, int _Credits = 1000)
		{
			// The key is set before SetInt so the game reads back _Credits.
			ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
			ObscuredPrefs.SetInt("Credits", _Credits);
			Player.Start(_Game);
		}

		static void Spin(float _Seconds = 8f)
		{
			Press("SpinButton");
			Player.Wait(_Seconds);
		}

		// Even reels show ST_5, odd reels ST_6: no line and no scatter wins.
		static string Losing(int _Reel, int _Index) { return _Reel % 2 == 0 ? "ST_5" : "ST_6"; }

		[Fact]
		public void LinesPayAsThePayTableSaysAndTakeAddsTheWin()
		{
			StartGame("LuckyCoin");
			// The strips are forced after the scene starts and before the first spin.
			ForceReels((r, i) => r < 3 ? "ST_1" : Losing(r, i));
			Player.Wait(1f);

			Spin();

			// Three ST_1 pay 50 at line bet 1, on each of the 15 lines: 750.
			Assert.Equal(15 * 50, Number("WinText"));
			Press("TakeButton");
			Player.Wait(6f);
			// 1000 - 15 charged + 750 won = 1735, and the saved credits match it.
			Assert.Equal(1000 - 15 + 750, Number("CreditsText"));
			Assert.Equal(1735, ObscuredPrefs.GetInt("Credits"));
		}

		[Fact]
		public void AWildStandsForTheSymbolAndDoublesTheLine()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => r == 1 ? "ST_WILD" : r < 3 ? "ST_1" : Losing(r, i));
			Player.Wait(1f);

			Spin();

			// The wild on reel 1 doubles each line: 750 x 2 = 1500.
			Assert.Equal(15 * 50 * 2, Number("WinText"));
		}

		[Fact]
		public void ALineOfWildsIsPaid()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => "ST_WILD");
			Player.Wait(1f);

			Spin();

			// five wilds, doubled by the wild rule, on each of the 15 lines
			Assert.Equal(15 * 5000 * 2, Number("WinText"));
			// Nothing was logged as an error while paying a grid made only of wilds.
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ScattersPayTheWholeBetAndStartTheFreeGames()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => i % 3 == 0 ? "ST_SCATTER" : Losing(r, i));
			Player.Wait(1f);

			Spin(12f);

			// five scatters: 100 x the line bet x 15 lines
			Assert.Equal(1500, Number("WinText"));
			Assert.True(Machine.IsBonusGameActive());
			// the free games spin without charging, and pay (each spin here shows scatters again: 10 more games)
			Player.Wait(20f);
			// 985 = 1000 - 15: only the first spin was charged.
			Assert.Equal(985, Number("CreditsText"));
			Assert.True(Number("WinText") > 1500);
			Assert.True(((CSlotMachineLuckyCoin)Machine).GetBonusSpinCount() > 10);
		}

		[Fact]
		public void TheBookStartsTenFreeGamesWithAnExpandingSymbol()
		{
			StartGame("BookOfRa");
			ForceReels((r, i) => i % 3 == 0 ? "ST_WILD" : Losing(r, i));
			Player.Wait(1f);

			Spin(12f);
			Player.Wait(15f);

			CSlotMachineBookOfRa machine = (CSlotMachineBookOfRa)Machine;
			Assert.True(machine.IsBonusGameActive());
			Assert.NotEqual(ESymbolTypeBookOfRa.ST_INVALID, machine.GetBonusIconType());
			// Ten free games, some already played within the wait.
			Assert.InRange(int.Parse(Text("SpinCountText")), 1, 10);
		}

		[Theory]
		[InlineData(2, false)]
		[InlineData(3, true)]
		public void TheBookStartsFreeGamesFromThreeBooks(int _Books, bool _Starts)
		{
			StartGame("BookOfRa");
			// Books go only on the first _Books reels.
			ForceReels((r, i) => r < _Books && i % 3 == 0 ? "ST_WILD" : Losing(r, i));
			Player.Wait(1f);

			Spin(12f);
			Player.Wait(15f);

			Assert.Equal(_Starts, Machine.IsBonusGameActive());
		}

		[Fact]
		public void ARingIsWildWithTheExtraBetOnly()
		{
			StartGame("PharaohsRing");
			ForceReels((r, i) => r < 2 ? "ST_3" : r == 2 && i % 3 == 0 ? "ST_RINGOFF" : Losing(r, i));
			Player.Wait(1f);

			Spin();	// the extra bet is on from the start
			Assert.True(Number("WinText") > 0);
			Press("TakeButton");
			Player.Wait(6f);

			Press("DecLinesButton");	// the extra bet off
			Player.Wait(0.5f);
			Spin();
			Assert.Equal(0, Number("WinText"));
		}

		[Fact]
		public void ABetRaiseThatTheExtraBetTakesPastTheCreditsIsRefused()
		{
			StartGame("BookOfMaya");
			Player.Wait(1f);

			for (int i = 0; i < 6; i++) { Player.Execute("press IncBetLineButton"); Player.Wait(0.5f); }

			// the extra bet doubles 20 x 15 lines; 50 x 15 x 2 would pass the 1000 credits
			Assert.Equal(600, Number("BetText"));
			Assert.DoesNotContain("IncBetLineButton", Player.Screen());

			// with the extra bet off 50 x 15 fits, and the extra bet does not come back on past the credits
			Press("DecLinesButton");
			Player.Wait(0.5f);
			Press("IncBetLineButton");
			Player.Wait(0.5f);
			// 50 x 15 = 750.
			Assert.Equal(750, Number("BetText"));
			Assert.DoesNotContain("IncLinesButton", Player.Screen());
		}

		[Fact]
		public void LeadingWildsPayOnTheirOwnWhenThatPaysMore()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => r < 3 ? "ST_WILD" : r == 3 ? "ST_5" : "ST_6");
			Player.Wait(1f);

			Spin();

			// three wilds pay 100, more than four ST_5 with a wild (25 x 2)
			Assert.Equal(15 * 100, Number("WinText"));
		}

		[Fact]
		public void TheRiskGameDoublesOrLosesTheWinByTheCardDrawn()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => r < 3 ? "ST_1" : Losing(r, i));
			Player.Wait(1f);
			Spin();

			Press("RiskButton");
			Player.Wait(2f);
			// Click answers "nothing" when it hits no object.
			Assert.DoesNotContain("nothing", Player.Execute("click PlayerCards1"));
			Player.Wait(4f);

			CRiskGameLuckyCoin risk = Object.FindObjectOfType<CRiskGameLuckyCoin>();
			int dealer = (int)risk.DealerCard.GetCardType(), player = (int)risk.PlayerCards[1].GetCardType();
			// The card types are compared as numbers: higher doubles 750 to 1500, lower loses it,
			// and equal keeps 750.
			int expected = player > dealer ? 1500 : player < dealer ? 0 : 750;
			Assert.Equal(expected, Number("WinText"));

			// a restart before Take credits the win the risk game left, not the one before it
			Player.Start("LuckyCoin");
			Player.Wait(1f);
			// 985 is 1000 less the one charged spin, plus what the risk game left.
			Assert.Equal(985 + expected, Number("CreditsText"));
		}

		[Fact]
		public void TooFewCreditsLowerTheLinesThenEndTheGame()
		{
			// 16 credits at bet 1 on 15 lines leaves 1 after the first spin, so the lines drop to
			// 1 and the last credit goes on the next spin.
			StartGame("LuckyCoin", 16);
			ForceReels(Losing);
			Player.Wait(1f);

			Spin();
			Assert.Equal(1, Number("CreditsText"));
			Assert.Equal(1, Number("LinesText"));

			Spin();
			Assert.Equal(0, Number("CreditsText"));
			Assert.Contains("FreeCreditsButton", Player.Screen());
			Assert.DoesNotContain("SpinButton,", Player.Screen());
		}

		[Fact]
		public void TooFewCreditsForAnyBetAtTheLinesFallToTheLowestBet()
		{
			// Two raises take the line bet to 5, and 5 x 15 = 75 leaves 2 of the 77 credits.
			StartGame("LuckyCoin", 77);
			ForceReels(Losing);
			Player.Wait(1f);
			Press("IncBetLineButton");
			Player.Wait(0.5f);
			Press("IncBetLineButton");
			Player.Wait(0.5f);
			Assert.Equal(5, Number("BetLineText"));

			// 2 credits: no bet fits 15 lines, and bet 1 on 2 lines plays on
			Spin();
			Assert.Equal(2, Number("CreditsText"));
			Assert.Equal(1, Number("BetLineText"));
			Assert.Equal(2, Number("LinesText"));
		}

		[Fact]
		public void SimbaLowersItsLinesLevelToTheCreditsLeft()
		{
			StartGame("Simba", 30);
			ForceReels(Losing);
			Player.Wait(1f);

			// level 5 stakes 25; 5 credits left play level 2 (3), not a spin into negative credits
			Spin();
			Assert.Equal(5, Number("CreditsText"));
			Assert.Equal(3, Number("BetText"));

			Spin();
			Assert.Equal(2, Number("CreditsText"));
		}

		[Fact]
		public void LinesAndBetChangeWithinTheirLimits()
		{
			StartGame("LuckyCoin");
			Player.Wait(1f);

			// More presses than the limits need; Execute is used because the buttons hide at their
			// limit.
			for (int i = 0; i < 20; i++) { Player.Execute("press DecLinesButton"); Player.Wait(0.5f); }
			for (int i = 0; i < 10; i++) { Player.Execute("press IncBetLineButton"); Player.Wait(0.5f); }

			Assert.Equal(1, Number("LinesText"));
			Assert.Equal(100, Number("BetLineText"));
			// The bet is the line bet times the lines: 100 x 1.
			Assert.Equal(100, Number("BetText"));
			Assert.DoesNotContain("IncBetLineButton", Player.Screen());
		}

		[Fact]
		public void CreditsAndUnfinishedFreeGamesAreRestoredWhenTheGameIsLoadedAgain()
		{
			StartGame("LuckyCoin");
			ForceReels((r, i) => i % 3 == 0 ? "ST_SCATTER" : Losing(r, i));
			Player.Wait(1f);
			Spin(12f);
			Player.Wait(10f);
			int spinsLeft = ((CSlotMachineLuckyCoin)Machine).GetBonusSpinCount();

			SceneManager.LoadScene("LuckyCoin");
			Player.Frames(2);

			Assert.True(Machine.IsBonusGameActive());
			Assert.Equal(985, Number("CreditsText"));
			// A free game may play during the frames after the reload, so the count is spinsLeft
			// or one fewer.
			Assert.InRange(((CSlotMachineLuckyCoin)Machine).GetBonusSpinCount(), spinsLeft - 1, spinsLeft);
		}
	}
}
