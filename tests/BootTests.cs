/*
 * Boot tests that drive the game through Player and check the active scene and ObscuredPrefs
 * afterwards. A first start must store 1000 credits and reach Lobby, and credits saved earlier
 * must survive boot. When a local HTTP listener acting as proxy answers the internet check, a
 * guest sign-in must store the server's properties, write a file and show the update message for
 * an old app version.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine;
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
			// Writes with the game's crypto key; the test expects 250 to survive boot rather than
			// be replaced by the default.
			ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
			ObscuredPrefs.SetInt("Credits", 250);

			Player.Start();
			Player.Frames(2);

			Assert.Equal(250, ObscuredPrefs.GetInt("Credits"));
		}

		[Fact]
		public void StartWithTheInternetCheckPassingSignsInAsGuestTakesTheServersPropertiesAndShowsTheUpdateDialog()
		{
			// the internet check's request goes to a local proxy that answers it with the start of a web page
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			Task answer = Task.Run(() =>
			{
				using TcpClient client = proxy.AcceptTcpClient();
				NetworkStream stream = client.GetStream();
				StreamReader request = new StreamReader(stream);
				// Skips the request headers, which end at the first empty line.
				while (request.ReadLine().Length > 0) { }
				string page = "<!doctype html><html itemscope=\"\" itemtype=\"http://schema.org/WebPage\" lang=\"en\"></html>";
				// Content-Length can use page.Length because ASCII encodes one byte per character.
				byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
				stream.Write(reply, 0, reply.Length);
			});
			IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
			string version = Application.version;
			// Set below the "1.0" RequiredMinVersion asserted later, so the update message is
			// expected.
			Application.version = "0.9.1";
			try
			{
				Player.Start();
				Player.Frames(1);
				// The proxy is restored straight after the first frame, and the finally block
				// repeats this in case an assertion throws first.
				WebRequest.DefaultWebProxy = defaultProxy;
				proxy.Stop();
				// The task finishes only once a request has arrived and been answered, so the
				// check had already run in that first frame.
				Assert.True(answer.IsCompletedSuccessfully);
				Assert.True(UserManager.Instance.InternetExists);

				Player.Wait(19);
				Assert.Equal(Player.BootScene, SceneManager.GetActiveScene().name);

				// after the delays the guest sign-in signs in: the server's properties are stored, the asset store's file is downloaded
				Player.Wait(2);
				Assert.True(UserManager.Instance.IsGSLoggedIn());
				Assert.Equal("1.0", ObscuredPrefs.GetString("RequiredMinVersion"));
				Assert.Equal(15, ObscuredPrefs.GetInt("SpinRandMax"));
				Assert.True(File.Exists(Application.persistentDataPath + "/Android"));
				Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
				Assert.Equal("This version of the game is too old: update it to go on playing.", Text("MessageText"));
				Assert.DoesNotContain("SlotsButton", Player.Screen());
			}
			finally
			{
				WebRequest.DefaultWebProxy = defaultProxy;
				proxy.Stop();
				Application.version = version;
			}
		}
	}
}
