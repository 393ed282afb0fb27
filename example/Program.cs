using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// dotnet run --project example -- DATA_FOLDER [SECONDS]: plays SECONDS of game time (default 60) in
/// that persistent data folder. Input lines on a redirected stdin are played first, each followed by a
/// status line; then the rest of the time, with a status line whenever the message on screen changes,
/// and one at the end.
/// </summary>
static class Program {
	static void Main(string[] args) {
		if (args.Length < 1) {
			Console.Error.WriteLine("usage: DATA_FOLDER [SECONDS]");
			return;
		}
		float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 60;
		Game.Start(args[0], Environment.TickCount);
		if (Console.IsInputRedirected)
			for (string line; (line = Console.ReadLine()) != null;) {
				Game.Input(line);
				Console.WriteLine(Game.Status());
			}
		string shown = Game.message;
		while (Game.time < seconds) {
			Game.Run(EngineHost.step);
			if (Game.message == shown) continue;
			shown = Game.message;
			Console.WriteLine(Game.Status());
		}
		Console.WriteLine(Game.Status());
		// The engine writes PlayerPrefs on quit.
		PlayerPrefs.Save();
	}
}
