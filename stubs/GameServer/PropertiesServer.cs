// Stand-in for the game's own server's property set (the settings it sends the app at sign-in: versions, update
// dialog, ads and slot settings), which is not rebuilt here: it answers them from the plain file properties.txt beside it,
// and its asset store as the file:// URL of the folder AssetBundles beside it (a blank placeholder Android/Android).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
	public static class PropertiesServer
	{
		/// <summary>The server's properties by name, or null when they cannot be read.</summary>
		public static Dictionary<string, string> GetProperties()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "GameServer", "properties.txt");
			if (!File.Exists(path)) return null;
			Dictionary<string, string> properties = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
				.Select(l => l.Split(new[] { ' ', '\t' }, 2)).ToDictionary(w => w[0], w => w.Length > 1 ? w[1].Trim() : "");
			properties["AssetBundleStore"] = new Uri(Path.Combine(AppContext.BaseDirectory, "GameServer", "AssetBundles")).AbsoluteUri;
			return properties;
		}
	}
}
