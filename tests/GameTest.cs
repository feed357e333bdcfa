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
		/// <summary>
		/// A unique folder for each test, so saved prefs and match files never carry over; Dispose
		/// deletes it.
		/// </summary>
		readonly string m_DataPath = Path.Combine(Path.GetTempPath(), "slots-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Debug.Quiet = true;
			Application.persistentDataPath = m_DataPath;
			Engine.Reset();
			// Seed 1 makes each test's random draws repeat from run to run.
			UnityEngine.Random.InitState(1);
		}

		/// <summary>The text an active object of that name shows, as the host's screen reads it.</summary>
		protected static string Text(string _Name)
		{
			// Screen lines read "Name: text". This gives null when no active object has that name,
			// which tests use to assert that something is hidden.
			string line = Player.Screen().Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(_Name + ": "));
			// Skips the name plus the two characters of ": ".
			return line?.Substring(_Name.Length + 2);
		}

		protected static void Press(string _Button)
		{
			string answer = Player.Execute("press " + _Button);
			// Use Player.Execute directly where a missing button is allowed, as when a button
			// hides at its limit.
			Assert.DoesNotContain("no button", answer);
		}

		/// <summary>Puts on every reel (base and bonus) of the loaded slot, before it starts, a strip whose symbol at each
		/// index is _Type(reel, index), by type name: the stops then show what the test asks.</summary>
		protected static void ForceReels(Func<int, int, string> _Type)
		{
			CSlotMachineBase machine = UnityEngine.Object.FindObjectOfType<CSlotMachineBase>();
			// Every public array field whose element type name starts with CReel, so both the base
			// and the bonus reel arrays are forced.
			foreach (var field in machine.GetType().GetFields().Where(f => f.FieldType.IsArray && f.FieldType.GetElementType().Name.StartsWith("CReel")))
			{
				Array reels = (Array)field.GetValue(machine);
				for (int reel = 0; reel < reels.Length; reel++)
				{
					Component component = (Component)reels.GetValue(reel);
					var strip = component.GetType().GetField("BaseSymbols");
					Array symbols = (Array)strip.GetValue(component);
					// _Type must name a symbol already on the strip; otherwise First throws.
					Component[] kinds = symbols.Cast<Component>().Distinct().ToArray();
					// Built with the strip's own element type and length so SetValue fits the
					// field.
					Array forced = Array.CreateInstance(symbols.GetType().GetElementType(), symbols.Length);
					for (int i = 0; i < forced.Length; i++) forced.SetValue(kinds.First(k => k.name == _Type(reel, i)), i);
					strip.SetValue(component, forced);
				}
			}
		}

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
		}
	}
}
