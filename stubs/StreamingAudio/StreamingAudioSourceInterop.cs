// Stands in for the StreamingAudioSourceInterop native audio plug-in: a registry of the sources opened (by id), each keeping its clip, volume, loop, mute and play state; time runs over the frames while it plays, fades change the volume; no sound.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public partial class StreamingAudioSourceInterop
{
	static readonly Dictionary<int, StreamingAudioSourceInterop> sources = new Dictionary<int, StreamingAudioSourceInterop>();
	static int nextId = 1;

	readonly GameObject owner;
	bool destroyed;
	bool playing;
	bool pausing;
	float playhead;
	float endAt = -1;
	float fadeFrom, fadeTo, fadeDuration, fadeTime;
	Action fadeDone;
	bool fading;

	/// <summary>Opens a source for url (null: a clip is set later), ticked by a hidden component on gameObject.</summary>
	public StreamingAudioSourceInterop(string url, GameObject gameObject, bool isStream)
	{
		Url = url;
		IsStream = isStream;
		owner = gameObject;
		volume = 1;
		Id = nextId++;
		sources[Id] = this;
		StreamingAudioSourceTicker.Attach(gameObject);
	}

	public int Id { get; private set; }
	public string Url { get; private set; }
	public bool IsStream { get; private set; }
	public bool IsValid { get { return !destroyed; } }
	/// <summary>Ready to play: nothing is buffered, so at once while it is open.</summary>
	public bool isCanPlay { get { return !destroyed; } }
	public AudioClip clip { get; set; }
	public AudioMixerGroup outputGroup { get; set; }
	public bool loop { get; set; }
	public bool mute { get; set; }
	public float volume { get; set; }

	/// <summary>The clip's length in seconds; NaN while there is no clip.</summary>
	public float duration
	{
		get { return clip != null ? clip.length : float.NaN; }
	}

	public float time
	{
		get { return playhead; }
		set { playhead = Math.Max(0, value); }
	}

	public bool isPlaying { get { return playing && !destroyed; } }
	public bool isPausing { get { return pausing && !destroyed; } }

	/// <summary>Plays from startFrom (or, when negative, on from a pause, else from the start) up to endTo (or, when negative, the end).</summary>
	public void Play(float startFrom = -1, float endTo = -1)
	{
		if (destroyed)
		{
			return;
		}
		if (startFrom >= 0)
		{
			playhead = startFrom;
		}
		else if (!pausing)
		{
			playhead = 0;
		}
		endAt = endTo;
		pausing = false;
		playing = clip != null;
	}

	public void Pause()
	{
		if (playing)
		{
			playing = false;
			pausing = true;
		}
	}

	public void UnPause()
	{
		if (pausing && !destroyed)
		{
			pausing = false;
			playing = clip != null;
		}
	}

	public void Stop()
	{
		playing = false;
		pausing = false;
		playhead = 0;
	}

	/// <summary>Changes the volume to endVolume over fadeDuration seconds, then calls onComplete.</summary>
	public void DoFade(float endVolume, float fadeDuration, Action onComplete = null)
	{
		fadeFrom = volume;
		fadeTo = endVolume;
		this.fadeDuration = Math.Max(0, fadeDuration);
		fadeTime = 0;
		fadeDone = onComplete;
		fading = true;
		if (this.fadeDuration == 0)
		{
			Advance(0);
		}
	}

	public void Destroy()
	{
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		playing = false;
		pausing = false;
		fading = false;
		sources.Remove(Id);
	}

	/// <summary>The open source of that id, or null.</summary>
	public static StreamingAudioSourceInterop GetById(int id)
	{
		StreamingAudioSourceInterop source;
		sources.TryGetValue(id, out source);
		return source;
	}

	public static void DestroyById(int id)
	{
		GetById(id)?.Destroy();
	}

	public static void PauseById(int id)
	{
		GetById(id)?.Pause();
	}

	public static void UnPauseById(int id)
	{
		GetById(id)?.UnPause();
	}

	/// <summary>Moves every open source of that owner (null: those without one) on by delta seconds.</summary>
	internal static void AdvanceAll(GameObject owner, float delta)
	{
		foreach (StreamingAudioSourceInterop source in new List<StreamingAudioSourceInterop>(sources.Values))
		{
			if (source.owner == owner || (owner == null && source.owner == null))
			{
				source.Advance(delta);
			}
		}
	}

	void Advance(float delta)
	{
		if (destroyed)
		{
			return;
		}
		if (playing)
		{
			playhead += delta;
			float length = duration;
			float end = endAt >= 0 && (float.IsNaN(length) || endAt < length) ? endAt : length;
			if (!float.IsNaN(end) && playhead >= end)
			{
				if (loop && endAt < 0)
				{
					// a looping source plays on until stopped (a blank clip, zero seconds long, stays at its start)
					playhead = end > 0 ? playhead % end : 0;
				}
				else
				{
					// a clip played to its end goes back to its start (as Unity's AudioSource does); a part played up to endTo stays there
					playhead = end == length ? 0 : end;
					playing = false;
				}
			}
		}
		if (fading)
		{
			fadeTime += delta;
			float t = fadeDuration <= 0 ? 1 : Math.Min(1, fadeTime / fadeDuration);
			volume = fadeFrom + (fadeTo - fadeFrom) * t;
			if (t >= 1)
			{
				fading = false;
				Action done = fadeDone;
				fadeDone = null;
				done?.Invoke();
			}
		}
	}
}

/// <summary>Runs the plug-in's sources over the frames: one on each GameObject that owns sources (or a hidden one for sources without an owner).</summary>
internal sealed class StreamingAudioSourceTicker : MonoBehaviour
{
	static GameObject hiddenOwner;
	GameObject owner;

	internal static void Attach(GameObject gameObject)
	{
		if (gameObject == null)
		{
			if (hiddenOwner == null)
			{
				hiddenOwner = new GameObject("StreamingAudioSourceInterop");
				DontDestroyOnLoad(hiddenOwner);
				hiddenOwner.AddComponent<StreamingAudioSourceTicker>().owner = null;
			}
			return;
		}
		if (gameObject.GetComponent<StreamingAudioSourceTicker>() == null)
		{
			gameObject.AddComponent<StreamingAudioSourceTicker>().owner = gameObject;
		}
	}

	void Update()
	{
		StreamingAudioSourceInterop.AdvanceAll(owner, Time.deltaTime);
	}
}
