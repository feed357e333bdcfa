using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void FirstStartSeedsDefaultCreditsAndGoesToLobby()
		{
			Player.Start();
			Assert.Equal(Player.BootScene, SceneManager.GetActiveScene().name);

			Player.Frames(2);

			Assert.Equal(1000, ObscuredPrefs.GetInt("Credits"));
			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LaterStartKeepsSavedCredits()
		{
			ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
			ObscuredPrefs.SetInt("Credits", 250);

			Player.Start();
			Player.Frames(2);

			Assert.Equal(250, ObscuredPrefs.GetInt("Credits"));
		}
	}
}
