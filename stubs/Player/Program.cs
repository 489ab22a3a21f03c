// Stands in for the Unity player: lays out the first scene (a camera tagged MainCamera and a GameObject with the
// `Main` component, or the component named by --scene), runs the frames until Application.Quit or the script's end,
// and feeds the device's input from a script, one command a line:
//   wait N | click X Y | tap NAME | press X Y N | press NAME N | drag X1 Y1 X2 Y2 | key NAME [N] | type TEXT | dump | quit
// (press: the pointer held down on the point or the active object NAME for N frames, then released: a long press;
// key: the key held down N frames, one by default)
// --server [FOLDER] starts the content server stand-in (stubs/ContentServer) on 127.0.0.1:3000 serving FOLDER (default
// stubs/ContentServer/site) and sets the app's own server setting (PlayerPrefs "api-server") to Local before the scene;
// frames are then paced to real time, as on a device, since the app's network timeouts count frame time.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Cyvibex.Player
{
	public static class Program
	{
		static string s_scene = "Main";
		static System.Diagnostics.Stopwatch s_clock;

		public static int Main(string[] args)
		{
			string script = null;
			string server = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--scene" && i + 1 < args.Length)
				{
					s_scene = args[++i];
				}
				else if (args[i] == "--server")
				{
					server = i + 1 < args.Length && Directory.Exists(args[i + 1]) ? args[++i] : ContentServer.Server.DefaultRoot();
					if (server == null)
					{
						Console.Error.WriteLine("No content server folder: give one after --server.");
						return 1;
					}
				}
				else
				{
					script = args[i];
				}
			}
			if (FindComponent(s_scene) == null)
			{
				Console.Error.WriteLine("No component named " + s_scene + " in the build.");
				return 1;
			}
			if (server != null)
			{
				StartServer(server);
			}
			LayOutScene();
			if (script == null)
			{
				while (!FrameLoop.QuitRequested)
				{
					Step(1);
				}
			}
			else
			{
				foreach (string line in File.ReadAllLines(script))
				{
					if (FrameLoop.QuitRequested || !Run(line.Trim()))
					{
						break;
					}
				}
			}
			FrameLoop.SendApplicationMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			return 0;
		}

		static Type FindComponent(string name)
		{
			return System.Reflection.Assembly.Load("Assembly-CSharp").GetTypes()
				.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(MonoBehaviour).IsAssignableFrom(t));
		}

		// starts the content server on 127.0.0.1:3000 and points the app's own server setting at it; frames are then paced to real time
		public static ContentServer.Server StartServer(string folder)
		{
			var contentServer = new ContentServer.Server(folder, 3000);
			contentServer.Start();
			Console.WriteLine("[content server] serving " + contentServer.Root + " on http://127.0.0.1:3000/");
			Cyvibex.Common.Settings.ApiServer = Cyvibex.Common.Settings.ApiServerEnum.Local;
			s_clock = System.Diagnostics.Stopwatch.StartNew();
			return contentServer;
		}

		public static void StopServer(ContentServer.Server contentServer)
		{
			contentServer.Stop();
			s_clock = null;
		}

		public static void LayOutScene()
		{
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			Camera camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			// as the app's first scene has it: 1024 world units from the bottom of the screen to the top, in front of every layer (down to z -980)
			camera.orthographicSize = 512f;
			camera.farClipPlane = 2000f;
			cam.transform.position = new Vector3(0f, 0f, -1000f);
			new GameObject(s_scene).AddComponent(FindComponent(s_scene));
		}

		static void Step(int frames)
		{
			for (int i = 0; i < frames && !FrameLoop.QuitRequested; i++)
			{
				FrameLoop.Step();
				if (s_clock != null)
				{
					s_clock.Stop();
					int ahead = (int)(FrameLoop.DeltaTime * 1000f - s_clock.ElapsedMilliseconds);
					if (ahead > 0)
					{
						System.Threading.Thread.Sleep(ahead);
					}
					s_clock.Restart();
				}
				if (FrameLoop.LevelToLoad >= 0)
				{
					FrameLoop.LevelToLoad = -1;
					LayOutScene();
				}
			}
		}

		// runs one command; false on quit
		public static bool Run(string line)
		{
			if (line.Length == 0 || line.StartsWith("#"))
			{
				return true;
			}
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (w[0])
			{
				case "wait":
					Step(int.Parse(w[1]));
					break;
				case "click":
					Click(new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0f));
					break;
				case "press" when w.Length == 4 && float.TryParse(w[1], out float px) && float.TryParse(w[2], out float py):
					Click(new Vector3(px, py, 0f), int.Parse(w[3]));
					break;
				case "tap":
				case "press":
					string name = w[0] == "tap" ? line.Substring(4).Trim() : string.Join(" ", w.Skip(1).Take(w.Length - 2));
					GameObject go = ActiveObjects().FirstOrDefault(g => g.name == name);
					if (go == null)
					{
						Console.WriteLine(w[0] + ": no active object named " + name);
						break;
					}
					Click(ScreenPoint(go), w[0] == "tap" ? 0 : int.Parse(w[w.Length - 1]));
					break;
				case "drag":
					Vector3 from = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0f);
					Vector3 to = new Vector3(float.Parse(w[3]), float.Parse(w[4]), 0f);
					Input.SetMousePosition(from);
					Input.SetMouseButton(0, true);
					Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
					Step(1);
					for (int i = 1; i <= 10; i++)
					{
						Input.SetMousePosition(Vector3.Lerp(from, to, i / 10f));
						Input.SetTouches(new Touch { position = Vector3.Lerp(from, to, i / 10f), phase = TouchPhase.Moved });
						Step(1);
					}
					Input.SetMouseButton(0, false);
					Input.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
					Step(1);
					break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
					Input.SetKey(key, true);
					Step(w.Length > 2 ? int.Parse(w[2]) : 1);
					Input.SetKey(key, false);
					Step(1);
					break;
				case "type":
					Input.AddInputString(line.Substring(5).Replace("\\n", "\n").Replace("\\b", "\b"));
					Step(1);
					break;
				case "dump":
					Dump();
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command: " + line);
					break;
			}
			return true;
		}

		// a tap, or a press held for `hold` frames
		static void Click(Vector3 screenPoint, int hold = 0)
		{
			Input.SetMousePosition(screenPoint);
			Input.SetMouseButton(0, true);
			Step(hold);
			Input.SetMouseButton(0, false);
			Step(2);
		}

		// where an object is on the screen: as the camera drawn last that has it in view shows it (else the main camera)
		static Vector3 ScreenPoint(GameObject go)
		{
			foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).OrderByDescending(c => c.depth))
			{
				Vector3 p = c.WorldToScreenPoint(go.transform.position);
				if (p.x >= 0f && p.y >= 0f && p.x <= Screen.width && p.y <= Screen.height && p.z >= c.nearClipPlane && p.z <= c.farClipPlane)
				{
					return p;
				}
			}
			return Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : Vector3.zero;
		}

		static GameObject[] ActiveObjects()
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy).ToArray();
		}

		// each active object: path, screen position, and its text if it shows one
		static void Dump()
		{
			Console.WriteLine("== frame " + FrameLoop.FrameCount);
			foreach (GameObject go in ActiveObjects())
			{
				StringBuilder path = new StringBuilder(go.name);
				for (Transform p = go.transform.parent; p != null; p = p.parent)
				{
					path.Insert(0, p.name + "/");
				}
				Vector3 s = ScreenPoint(go);
				string text = null;
				foreach (Component c in go.GetComponents<Component>())
				{
					var p = c.GetType().GetProperty("text", typeof(string));
					object f = p != null ? p.GetValue(c) : c.GetType().GetField("text")?.GetValue(c);
					if (f is string t && t.Length > 0)
					{
						text = t;
						break;
					}
				}
				Console.WriteLine(path + " (" + Mathf.RoundToInt(s.x) + ", " + Mathf.RoundToInt(s.y) + ")" + (text != null ? " \"" + text.Replace("\n", "\\n") + "\"" : ""));
			}
		}
	}
}
