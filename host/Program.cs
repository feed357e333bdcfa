// The start: builds the boot scene, runs frames and answers the typed commands with what the screen shows.
using System;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Player.Start();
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
