// Stands in for Unity (UnityEngine): the player loop. FrameLoop is the stand-in's own class (not Unity API): the player and the tests run frames with it.
using System;
namespace UnityEngine
{
	public static class FrameLoop
	{
		static float s_deltaTime = 1f / 60f;

		// the fixed time one frame lasts, in seconds (default 1/60)
		public static float DeltaTime
		{
			get { return s_deltaTime; }
			set { s_deltaTime = value > 0f ? value : 1f / 60f; }
		}

		// frames run so far
		public static int FrameCount { get; private set; }

		// set by Application.Quit; the player stops when it sees it
		public static bool QuitRequested { get; internal set; }

		// the level number Application.LoadLevel asked for, or -1; the player lays the scene out again and clears it
		public static int LevelToLoad { get; set; } = -1;

		// runs frames: input, Start, FixedUpdate, Update, coroutines and Invoke, Start of what they added (before its end-of-frame destroys, as Unity does), LateUpdate, OnGUI, end-of-frame coroutines, destroys
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				RunFrame();
			}
		}

		static void RunFrame()
		{
			FrameCount++;
			Time.BeginFrame(s_deltaTime);
			Input.BeginFrame();
			Engine.RunStarts();
			Engine.RunMessage("FixedUpdate");
			Coroutines.Run(Coroutines.Phase.FixedUpdate);
			Engine.RunMessage("Update");
			Engine.RunInvokes();
			Coroutines.Run(Coroutines.Phase.Update);
			Engine.RunStarts();
			Engine.RunMessage("LateUpdate");
			Engine.RunMessage("OnGUI");
			Coroutines.Run(Coroutines.Phase.EndOfFrame);
			Engine.RunDestroys();
			Engine.Compact();
			PlayerPrefs.Flush();
			Input.EndFrame();
		}

		// sends an application message (OnApplicationPause(bool), OnApplicationFocus(bool), OnApplicationQuit()) to every live behaviour
		public static void SendApplicationMessage(string methodName, bool? value = null)
		{
			if (value.HasValue)
			{
				Engine.Broadcast(methodName, value.Value, true);
			}
			else
			{
				Engine.Broadcast(methodName, null, false);
			}
		}

		// destroys every object and clears the engine state (for tests)
		public static void Reset()
		{
			Engine.Reset();
			Input.Reset();
			FrameCount = 0;
			QuitRequested = false;
			LevelToLoad = -1;
			Time.Reset();
			Resources.ClearCache();
			Prefabs.Clear();
			PlayerPrefs.Unload();
			Random.Reseed(0);
		}
	}
}
