using System;
using System.IO;
using Cyvibex.Player;
using UnityEngine;

namespace Cyvibex.Tests
{
	// The app as the player runs it, shared by the tests: a new device (data folder), the content server where the test
	// asks for it (as the player's --server), the player's commands, and the first run's language and age up to Home.
	public static class App
	{
		public static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		// runs frames until the condition holds or `tries` waits of 10 frames have passed (about a minute with the server)
		public static bool WaitFor(Func<bool> condition, int tries = 400)
		{
			// With the default of 400 tries, that is at most 4000 frames. The condition is checked
			// once more after the last wait.
			for (int i = 0; i < tries && !condition(); i++)
			{
				Run("wait 10");
			}
			return condition();
		}

		// a new device; with the content server, frames are paced to real time. The caller stops the server it gets.
		public static ContentServer.Server Boot(string name, bool server)
		{
			// Each Boot gets a new data folder, so every test starts on a new device.
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-" + name + "-" + Guid.NewGuid().ToString("N")));
			// The frame loop is reset before the server starts and the scene is laid out.
			FrameLoop.Reset();
			ContentServer.Server contentServer = server ? Program.StartServer(ContentServer.Server.DefaultRoot()) : null;
			Program.LayOutScene();
			return contentServer;
		}

		// the first run: the language (ru, or the star panel's ru flag: either shipped language may follow), the age, Home
		public static void FirstRun()
		{
			Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
		}

		// from Home, the app's own gesture for developer mode: the menu, the gear, three taps on the Music label, and the
		// Home button held over two seconds; Settings stays open (Home at 277 54, the console at 492 54)
		public static void DeveloperMode()
		{
			Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200",
				"tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "press 277 54 150", "wait 60");
		}
	}
}
