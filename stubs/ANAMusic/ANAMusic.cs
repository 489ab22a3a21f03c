// Stands in for the Android Native Audio plug-in (ANAMusic): music by id with play/pause/loop/seek state; the position
// runs with the frame loop's time while playing; no sound.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ANAMusic
{
	class Music
	{
		public string path;
		public bool playing;
		public bool looping;
		public int positionMs;
		public float playedSince;
	}

	static readonly Dictionary<int, Music> s_music = new Dictionary<int, Music>();
	static int s_nextId = 1;

	// loads the file and calls back with its id
	public static int load(string audioFile, bool usePersistentDataPath, bool loadAsync, Action<int> loadedCallback)
	{
		int id = s_nextId++;
		s_music[id] = new Music { path = audioFile };
		if (loadedCallback != null)
		{
			loadedCallback(id);
		}
		return id;
	}

	public static void play(int musicID)
	{
		Music m;
		if (s_music.TryGetValue(musicID, out m) && !m.playing)
		{
			m.playing = true;
			m.playedSince = Time.unscaledTime;
		}
	}

	public static void pause(int musicID)
	{
		Music m;
		if (s_music.TryGetValue(musicID, out m) && m.playing)
		{
			m.positionMs = getCurrentPosition(musicID);
			m.playing = false;
		}
	}

	public static void setLooping(int musicID, bool looping)
	{
		Music m;
		if (s_music.TryGetValue(musicID, out m))
		{
			m.looping = looping;
		}
	}

	public static void seekTo(int musicID, int milliseconds)
	{
		Music m;
		if (s_music.TryGetValue(musicID, out m))
		{
			m.positionMs = milliseconds;
			m.playedSince = Time.unscaledTime;
		}
	}

	public static bool isPlaying(int musicID)
	{
		Music m;
		return s_music.TryGetValue(musicID, out m) && m.playing;
	}

	public static int getCurrentPosition(int musicID)
	{
		Music m;
		if (!s_music.TryGetValue(musicID, out m))
		{
			return 0;
		}
		return m.playing ? m.positionMs + (int)((Time.unscaledTime - m.playedSince) * 1000f) : m.positionMs;
	}

	public static void release(int musicID)
	{
		s_music.Remove(musicID);
	}
}
