using System;
using System.IO;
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

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
		}
	}
}
