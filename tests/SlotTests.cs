using System.Collections.Generic;
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
	public class SlotTests : GameTest
	{
		/// <summary>
		/// MemberData needs one object[] per case.
		/// </summary>
		public static IEnumerable<object[]> Games { get { return SlotScenes.Games.Select(g => new object[] { g }); } }

		// Each game, as a player plays it: a spin is charged bet x lines, the reels stop on the forced grid (ST_1 on the
		// first three reels), the winning lines are paid and Take adds the win to the credits.
		[Theory]
		[MemberData(nameof(Games))]
		public void ASpinIsChargedAndAWinningGridIsPaidAndTaken(string _Game)
		{
			Player.Start(_Game);
			// ST_1 fills the first three reels. The rest alternate ST_5 and ST_6, as in
			// SlotRulesTests' Losing.
			ForceReels((r, i) => r < 3 ? "ST_1" : (r % 2 == 0 ? "ST_5" : "ST_6"));
			Player.Wait(1f);
			int credits = int.Parse(Text("CreditsText")), bet = int.Parse(Text("BetText"));

			Press("SpinButton");
			Player.Wait(8f);

			// BetText is the whole stake of a spin, so exactly that is charged.
			Assert.Equal(credits - bet, int.Parse(Text("CreditsText")));
			// Each grid row holds one visible symbol per reel; its first three are ST_1.
			Assert.All(Player.SymbolGrid(), row => Assert.Equal(new[] { "ST_1", "ST_1", "ST_1" }, row.Take(3)));
			int win = int.Parse(Text("WinText"));
			Assert.True(win > 0);
			Press("TakeButton");
			Player.Wait(6f);
			Assert.Equal(credits - bet + win, int.Parse(Text("CreditsText")));
		}

		[Fact]
		public void TheReelsStopOnAnotherGridEachSpin()
		{
			Player.Start("LuckyCoin");
			Player.Wait(1f);
			Press("SpinButton");
			Player.Wait(8f);
			string first = string.Join(" ", Player.SymbolGrid().SelectMany(r => r));

			// Execute, because a losing first spin leaves no Take button.
			Player.Execute("press TakeButton");
			Player.Wait(6f);
			Press("SpinButton");
			Player.Wait(8f);

			// With seed 1 the two spins must land on different grids.
			Assert.NotEqual(first, string.Join(" ", Player.SymbolGrid().SelectMany(r => r)));

			// a spin stopped as soon as Stop shows still stops each reel on a random result
			string[][] before = Player.SymbolGrid();
			Player.Execute("press TakeButton");
			Player.Wait(6f);
			Press("SpinButton");
			// 1.65 seconds is when Stop shows.
			Player.Wait(1.65f);
			Press("StopSpinButton");
			Player.Wait(6f);
			// Each of the five reels must differ from the grid before, so none is left where it
			// was.
			for (int reel = 0; reel < 5; reel++)
				Assert.NotEqual(before.Select(r => r[reel]), Player.SymbolGrid().Select(r => r[reel]));
		}

		[Fact]
		public void InfoShowsThePayTableForTheBetAndCloses()
		{
			Player.Start("LuckyLadysCharm");
			Player.Wait(1f);
			Press("IncBetLineButton");
			Player.Wait(0.5f);

			Press("InfoButton");

			Assert.Equal("2", Text("BetLineText"));
			// The pay table shows pays for the current line bet of 2.
			Assert.Equal("10000", Text("Pay ST_WILD x5"));
			Press("CloseButton");
			// Closed, the pay line no longer shows, so Text gives null.
			Assert.Null(Text("Pay ST_WILD x5"));
			Assert.Contains("SpinButton", Player.Screen());
		}
	}
}
