// Stand-in for UnityEngine.SceneManagement: LoadScene takes effect at the end of the frame (Engine.Frame); scenes are
// built by the host, which fills SceneBuilders (scene name -> builder).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene { public string name; }

	public static class SceneManager
	{
		public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
		internal static string s_ActiveScene = "";
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName); }
		public static Scene GetActiveScene() { return new Scene { name = s_ActiveScene }; }
	}
}
