using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Each test starts as a fresh player: an empty world, its own PlayerPrefs folder and a seeded Random.
	public abstract class GameTest : IDisposable
	{
		readonly string m_DataPath = Path.Combine(Path.GetTempPath(), "slots-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Debug.Quiet = true;
			Application.persistentDataPath = m_DataPath;
			Engine.Reset();
			UnityEngine.Random.InitState(1);
		}

		/// <summary>The text an active object of that name shows, as the host's screen reads it.</summary>
		protected static string Text(string _Name)
		{
			string line = Player.Screen().Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(_Name + ": "));
			return line?.Substring(_Name.Length + 2);
		}

		protected static void Press(string _Button)
		{
			string answer = Player.Execute("press " + _Button);
			Assert.DoesNotContain("no button", answer);
		}

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
		}
	}
}
