// Stands in for DOTween (DG.Tweening): the DOTween class: creates tweens (To, ToAlpha, Sequence), keeps the active ones and
// advances them each frame from its hidden "[DOTween]" behaviour; Kill/Complete/IsTweening by target or id.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static partial class DOTween
	{
		internal const Ease defaultEaseType = Ease.OutQuad;

		// Top-level tweens in creation order (nested tweens belong to their sequence).
		static readonly List<Tween> activeTweens = new List<Tween>();
		static DOTweenComponent instance;

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return ApplyTo(getter, setter, endValue, duration, FloatPlugin.Instance);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return ApplyTo(getter, setter, endValue, duration, Vector2Plugin.Instance);
		}

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return ApplyTo(getter, setter, endValue, duration, ColorPlugin.Instance);
		}

		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			TweenerCore<Color, Color, ColorOptions> t = ApplyTo(getter, setter, new Color(0, 0, 0, endValue), duration, ColorPlugin.Instance);
			t.plugOptions.alphaOnly = true;
			return t;
		}

		public static Sequence Sequence()
		{
			EnsureInstance();
			Sequence s = new Sequence();
			activeTweens.Add(s);
			return s;
		}

		// Kills the tweens with this target (or id); with 'complete' they are sent to their end first. Returns how many.
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in Filtered(targetOrId))
			{
				if (complete)
				{
					Complete(t);
				}
				if (t.active)
				{
					Kill(t);
				}
				count++;
			}
			return count;
		}

		// Sends the tweens with this target (or id) to their end (OnComplete is called). Returns how many completed.
		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			// This stub ignores 'withCallbacks'; in DOTween it decides whether a sequence's
			// internal callbacks fire.
			int count = 0;
			foreach (Tween t in Filtered(targetOrId))
			{
				if (Complete(t))
				{
					count++;
				}
			}
			return count;
		}

		// Pauses the tweens with this target (or id). Returns how many were playing.
		public static int Pause(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in Filtered(targetOrId))
			{
				if (t.isPlaying)
				{
					t.isPlaying = false;
					count++;
				}
			}
			return count;
		}

		// Plays the paused, unfinished tweens with this target (or id). Returns how many.
		public static int Play(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in Filtered(targetOrId))
			{
				if (!t.isPlaying && !t.isComplete)
				{
					t.isPlaying = true;
					count++;
				}
			}
			return count;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			foreach (Tween t in Filtered(targetOrId))
			{
				if (!alsoCheckIfIsPlaying || t.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		internal static TweenerCore<T1, T2, TPlugOptions> ApplyTo<T1, T2, TPlugOptions>(DOGetter<T1> getter, DOSetter<T1> setter,
			T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin) where TPlugOptions : struct
		{
			EnsureInstance();
			TweenerCore<T1, T2, TPlugOptions> t = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, duration, plugin);
			activeTweens.Add(t);
			return t;
		}

		// Active top-level tweens whose target or id is 'targetOrId' (compared with Equals, as DOTween does).
		static List<Tween> Filtered(object targetOrId)
		{
			List<Tween> found = new List<Tween>();
			if (targetOrId == null)
			{
				return found;
			}
			foreach (Tween t in activeTweens)
			{
				if (t.active && targetOrId.Equals(t.target))
				{
					found.Add(t);
				}
			}
			return found;
		}

		// Creates the hidden behaviour that ticks the tweens, at first use (and again after the scene objects were cleared).
		static void EnsureInstance()
		{
			if (instance != null)
			{
				return;
			}
			// Tweens of a cleared world must not run in the new one.
			activeTweens.Clear();
			GameObject go = new GameObject("[DOTween]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<DOTweenComponent>();
		}

		internal static void OnComponentDestroyed(DOTweenComponent component)
		{
			if (instance == component)
			{
				instance = null;
				activeTweens.Clear();
			}
		}

		internal static void RemoveActive(Tween t)
		{
			activeTweens.Remove(t);
		}

		// Advances every playing tween by 'deltaTime' seconds: delays first, then position, loops and callbacks.
		internal static void Update(float deltaTime)
		{
			Tween[] tweens = activeTweens.ToArray();
			foreach (Tween t in tweens)
			{
				if (!t.active || !t.isPlaying)
				{
					continue;
				}
				if (t.TargetDestroyed())
				{
					Kill(t);
					continue;
				}
				float dt = deltaTime;
				if (t.elapsedDelay < t.delay)
				{
					t.elapsedDelay += dt;
					if (t.elapsedDelay < t.delay)
					{
						continue;
					}
					dt = t.elapsedDelay - t.delay;
					t.elapsedDelay = t.delay;
				}
				bool needsKilling = t.DoGoto(t.position + dt, t.completedLoops, UpdateMode.Update);
				if (needsKilling && t.active)
				{
					Kill(t);
				}
				else if (t.isComplete)
				{
					t.isPlaying = false;
				}
			}
		}

		// Sends a top-level tween to its end; infinite loops never complete. True if it was completed now.
		internal static bool Complete(Tween t)
		{
			if (!t.active || t.isSequenced || t.loops == -1 || t.isComplete)
			{
				return false;
			}
			t.elapsedDelay = t.delay;
			bool needsKilling = t.DoGoto(t.duration, t.loops, UpdateMode.Goto);
			t.isPlaying = false;
			if ((needsKilling || t.autoKill) && t.active)
			{
				Kill(t);
			}
			return true;
		}

		// Sends a top-level tween to a position (seconds, loops included) and plays or pauses it there.
		internal static void Goto(Tween t, float to, bool andPlay)
		{
			if (!t.active || t.isSequenced)
			{
				return;
			}
			t.elapsedDelay = t.delay;
			t.isPlaying = andPlay;
			if (t.DoGoto(to, 0, UpdateMode.Goto) && t.active)
			{
				Kill(t);
			}
			else if (t.isComplete)
			{
				t.isPlaying = false;
			}
		}

		// Stops a tween for good and calls its OnKill (a sequence's first, then its nested tweens').
		internal static void Kill(Tween t)
		{
			if (!t.active)
			{
				return;
			}
			t.active = false;
			t.isPlaying = false;
			activeTweens.Remove(t);
			if (t.onKill != null)
			{
				Fire(t.onKill);
			}
			Sequence s = t as Sequence;
			if (s != null)
			{
				foreach (Tween nested in s.sequencedTweens)
				{
					Kill(nested);
				}
			}
		}

		// Calls a tween callback; like DOTween's safe mode, an exception inside it is logged and does not stop the tweens.
		internal static void Fire(TweenCallback callback)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}

		internal static void LogSafeModeError(string what, Exception e)
		{
			Debug.LogWarning("DOTween: the tween was killed after an error " + what + ": " + e.Message);
		}
	}
}
