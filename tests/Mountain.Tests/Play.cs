using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests' harness: a run in a fresh data folder, where nothing may be written to stderr.
public static class Play {
	// Plays body in a new game, started with seed 1.
	public static void Game(Action<string> body) {
		In(dir => { global::Game.Start(dir, 1); body(dir); });
	}

	// Plays body, which starts the game itself, in the folder.
	public static void In(Action<string> body) {
		string dir = Path.Combine(Path.GetTempPath(), "mountain-" + Guid.NewGuid());
		TextWriter stderr = Console.Error, errors = new StringWriter();
		Console.SetError(errors);
		try {
			body(dir);
			Assert.Equal("", errors.ToString());
		} finally {
			Console.SetError(stderr);
			Directory.Delete(dir, true);
		}
	}

	public static void Until(Func<bool> done, float seconds) {
		for (float end = global::Game.time + seconds; !done() && global::Game.time < end;) global::Game.Run(EngineHost.step);
		Assert.True(done(), "timed out");
	}
}
