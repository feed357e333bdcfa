using System.Collections.Generic;
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
	public class SlotTests : GameTest
	{
		public static IEnumerable<object[]> Games { get { return SlotScenes.Games.Select(g => new object[] { g }); } }

		[Theory]
		[MemberData(nameof(Games))]
		public void SpinIsChargedAndTheReelsStop(string _Game)
		{
			Player.Start(_Game);
			Player.Wait(1f);
			int credits = int.Parse(Text("CreditsText")), bet = int.Parse(Text("BetText"));

			Press("SpinButton");
			Player.Wait(8f);

			Assert.Equal(credits - bet, int.Parse(Text("CreditsText")));
			Assert.All(Player.SymbolGrid().SelectMany(r => r), s => Assert.StartsWith("ST_", s));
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
			Assert.Equal("10000", Text("Pay ST_WILD x5"));
			Press("CloseButton");
			Assert.Null(Text("Pay ST_WILD x5"));
			Assert.Contains("SpinButton", Player.Screen());
		}
	}
}
