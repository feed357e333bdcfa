// The start: builds the boot scene (or the scene named by the first argument), runs frames and answers the typed commands with what the screen shows.
using System;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Player.Start(args.Length > 0 ? args[0] : Player.BootScene);
			Console.WriteLine(Player.Screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit") break;
				if (line.Trim().Length == 0) continue;
				Console.WriteLine(Player.Execute(line));
			}
			return 0;
		}
	}
}
