// Stands in for Unity (UnityEngine): Input, the mouse, keys, typed text and touches of the device, fed from outside
// (the player's script, tests) with SetMousePosition / SetMouseButton / SetKey / AddInputString / SetTouches. The frame
// loop calls BeginFrame first in each frame: the fed changes are applied in order (one press or release of a button or
// key per frame, so that each lasts exactly one frame), then the physics step (trigger events) and the mouse events
// (OnMouseDown, OnMouseUp, OnMouseUpAsButton, OnMouseOver, OnMouseExit sent to the object of the topmost collider under
// the pointer seen from Camera.main), and the open TouchScreenKeyboard takes the typed text. EndFrame ends the frame's transitions.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public static partial class Input
	{
		enum FeedKind { Position, Button, Key, Text, Touches }

		struct Feed
		{
			public FeedKind kind;
			public Vector3 position;
			public int button;
			public KeyCode key;
			public bool down;
			public string text;
			public Touch[] touches;
		}

		static readonly Queue<Feed> s_Pending = new Queue<Feed>();
		static Vector3 s_MousePosition;
		static readonly bool[] s_Button = new bool[3];
		static readonly bool[] s_ButtonDown = new bool[3];
		static readonly bool[] s_ButtonUp = new bool[3];
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		static string s_InputString = "";
		static Touch[] s_Touches = new Touch[0];

		// ---- feeding (the stand-in's own API, not Unity's) ----

		public static void SetMousePosition(Vector3 position)
		{
			s_Pending.Enqueue(new Feed { kind = FeedKind.Position, position = position });
		}

		public static void SetMouseButton(int button, bool down)
		{
			if (button < 0 || button >= s_Button.Length)
				throw new ArgumentException("Invalid mouse button index.");
			s_Pending.Enqueue(new Feed { kind = FeedKind.Button, button = button, down = down });
		}

		public static void SetKey(KeyCode key, bool down)
		{
			s_Pending.Enqueue(new Feed { kind = FeedKind.Key, key = key, down = down });
		}

		// Text typed on the keyboard ("\b" deletes, "\n" ends a line), reported by inputString in the next frame.
		public static void AddInputString(string text)
		{
			if (!string.IsNullOrEmpty(text))
				s_Pending.Enqueue(new Feed { kind = FeedKind.Text, text = text });
		}

		// The fingers on the screen from the next frame on; a frame with nothing new keeps them, as Stationary
		// (Ended and Canceled ones are lifted).
		public static void SetTouches(params Touch[] touches)
		{
			s_Pending.Enqueue(new Feed { kind = FeedKind.Touches, touches = (Touch[])(touches ?? new Touch[0]).Clone() });
		}

		// ---- frame (called by FrameLoop) ----

		public static void BeginFrame()
		{
			ApplyFeeds();
			Physics.UpdateTriggers();
			Physics2D.UpdateTriggers();
			MouseEvents.Send();
			TouchScreenKeyboard.TakeTyping(s_InputString);
		}

		public static void EndFrame()
		{
			Array.Clear(s_ButtonDown, 0, s_ButtonDown.Length);
			Array.Clear(s_ButtonUp, 0, s_ButtonUp.Length);
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_InputString = "";
		}

		// Forgets all input and fed changes (for tests).
		public static void Reset()
		{
			s_Pending.Clear();
			s_MousePosition = Vector3.zero;
			Array.Clear(s_Button, 0, s_Button.Length);
			s_Keys.Clear();
			s_Touches = new Touch[0];
			EndFrame();
			MouseEvents.Reset();
			Physics.ResetState();
			Physics2D.ResetState();
			TouchScreenKeyboard.ResetState();
		}

		static void ApplyFeeds()
		{
			List<Touch> carried = new List<Touch>();
			foreach (Touch t in s_Touches)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					continue;
				Touch k = t;
				k.phase = TouchPhase.Stationary;
				carried.Add(k);
			}
			s_Touches = carried.ToArray();

			bool transitioned = false;
			bool touched = false;
			while (s_Pending.Count > 0)
			{
				Feed f = s_Pending.Peek();
				switch (f.kind)
				{
					case FeedKind.Position:
						if (transitioned)
							return;
						s_MousePosition = f.position;
						break;
					case FeedKind.Button:
						if (s_Button[f.button] != f.down)
						{
							if (transitioned)
								return;
							transitioned = true;
							s_Button[f.button] = f.down;
							if (f.down)
								s_ButtonDown[f.button] = true;
							else
								s_ButtonUp[f.button] = true;
						}
						break;
					case FeedKind.Key:
						if (s_Keys.Contains(f.key) != f.down)
						{
							if (transitioned)
								return;
							transitioned = true;
							if (f.down)
							{
								s_Keys.Add(f.key);
								s_KeysDown.Add(f.key);
							}
							else
							{
								s_Keys.Remove(f.key);
								s_KeysUp.Add(f.key);
							}
						}
						break;
					case FeedKind.Text:
						s_InputString += f.text;
						break;
					case FeedKind.Touches:
						if (touched)
							return;
						touched = true;
						s_Touches = f.touches;
						break;
				}
				s_Pending.Dequeue();
			}
		}

		// ---- Unity's API ----

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static bool GetMouseButton(int button)
		{
			return s_Button[CheckButton(button)];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_ButtonDown[CheckButton(button)];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_ButtonUp[CheckButton(button)];
		}

		static int CheckButton(int button)
		{
			if (button < 0 || button >= s_Button.Length)
				throw new ArgumentException("Invalid mouse button index.");
			return button;
		}

		public static bool GetKey(KeyCode key)
		{
			return s_Keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		// Any key or mouse button held.
		public static bool anyKey
		{
			get { return s_Keys.Count > 0 || s_Button[0] || s_Button[1] || s_Button[2]; }
		}

		// The text typed in this frame.
		public static string inputString
		{
			get { return s_InputString; }
		}

		// "Vertical" and "Horizontal" from the arrow and W/S/A/D keys, without smoothing; the device has no scroll wheel.
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Vertical":
					return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				case "Horizontal":
					return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Mouse ScrollWheel":
					return 0f;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
				throw new ArgumentException("Index out of bounds.");
			return s_Touches[index];
		}

		// The device lies still: no acceleration is measured, its orientation is not known.
		public static Vector3 acceleration
		{
			get { return Vector3.zero; }
		}

		public static DeviceOrientation deviceOrientation
		{
			get { return DeviceOrientation.Unknown; }
		}
	}
}
