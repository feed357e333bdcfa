// Stand-in for Unity's Resources and TextAsset: a text file under a Resources folder of src/ is copied to the
// Resources folder beside the program, and Resources.Load<TextAsset>(path) reads it back (null when missing).
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) != typeof(TextAsset)) return null;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
		}
	}
}
