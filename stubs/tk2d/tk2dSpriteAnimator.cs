// Stands in for 2D Toolkit (tk2d): tk2dSpriteAnimator, tk2dSpriteAnimation and its clips: plays a clip's frames on the sprite over the frames.
using System;
using UnityEngine;

[Serializable]
public partial class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

[Serializable]
public partial class tk2dSpriteAnimationClip
{
	public enum WrapMode
	{
		Loop,
		LoopSection,
		Once,
		PingPong,
		RandomFrame,
		RandomLoop,
		Single,
	}

	public string name = "Default";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
	public int loopStart;
	public WrapMode wrapMode = WrapMode.Loop;
}

public partial class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		foreach (tk2dSpriteAnimationClip clip in clips)
		{
			if (clip != null && clip.name == name)
			{
				return clip;
			}
		}
		return null;
	}
}

public partial class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField]
	tk2dSpriteAnimation library;
	[SerializeField]
	int defaultClipId;
	public bool playAutomatically;

	tk2dSpriteAnimationClip currentClip;
	float clipTime;
	float clipFps = -1;
	bool playing;
	int shownFrame = -1;

	public tk2dSpriteAnimation Library
	{
		get { return library; }
		set { library = value; }
	}

	public tk2dBaseSprite Sprite
	{
		get { return GetComponent<tk2dBaseSprite>(); }
	}

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return currentClip; }
	}

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return library != null && defaultClipId >= 0 && defaultClipId < library.clips.Length ? library.clips[defaultClipId] : null; }
	}

	/// <summary>Frames per second of the current clip; setting it overrides the clip's rate until another clip plays.</summary>
	public float ClipFps
	{
		get { return clipFps > 0 ? clipFps : (currentClip != null ? currentClip.fps : 0); }
		set { clipFps = value; }
	}

	public bool Playing
	{
		get { return playing; }
	}

	public bool IsPlaying(string name)
	{
		return playing && currentClip != null && currentClip.name == name;
	}

	/// <summary>Plays (on) the current clip, or the default one; no clip leaves it stopped.</summary>
	public void Play()
	{
		if (currentClip == null)
		{
			currentClip = DefaultClip;
		}
		if (currentClip == null)
		{
			return;
		}
		if (!playing)
		{
			Play(currentClip, clipTime);
		}
	}

	public void Play(string name)
	{
		tk2dSpriteAnimationClip clip = library == null ? null : library.GetClipByName(name);
		if (clip == null)
		{
			Debug.LogError("Unable to find clip named '" + name + "' in library");
			return;
		}
		if (clip != currentClip)
		{
			clipFps = -1;
		}
		Play(clip, 0);
	}

	void Play(tk2dSpriteAnimationClip clip, float time)
	{
		currentClip = clip;
		clipTime = time;
		playing = true;
		shownFrame = -1;
		ShowFrame();
	}

	public void Stop()
	{
		playing = false;
	}

	void Start()
	{
		if (playAutomatically && !playing)
		{
			Play();
		}
	}

	void Update()
	{
		if (!playing || currentClip == null || currentClip.frames.Length == 0)
		{
			return;
		}
		clipTime += Time.deltaTime * ClipFps;
		ShowFrame();
	}

	/// <summary>Shows the frame the clip time points at, as the clip's wrap mode says; a clip played once stops at its last frame.</summary>
	void ShowFrame()
	{
		int count = currentClip.frames.Length;
		if (count == 0)
		{
			return;
		}
		int frame = (int)clipTime;
		switch (currentClip.wrapMode)
		{
			case tk2dSpriteAnimationClip.WrapMode.Once:
				if (frame >= count)
				{
					frame = count - 1;
					playing = false;
				}
				break;
			case tk2dSpriteAnimationClip.WrapMode.Single:
				frame = 0;
				playing = false;
				break;
			case tk2dSpriteAnimationClip.WrapMode.PingPong:
				int period = Math.Max(1, count * 2 - 2);
				frame %= period;
				if (frame >= count)
				{
					frame = period - frame;
				}
				break;
			case tk2dSpriteAnimationClip.WrapMode.LoopSection:
				int loopStart = Math.Min(Math.Max(0, currentClip.loopStart), count - 1);
				if (frame >= count)
				{
					frame = loopStart + (frame - loopStart) % (count - loopStart);
				}
				break;
			// RandomFrame and RandomLoop fall through to a plain loop in this stub, unlike tk2d,
			// which picks frames at random for those modes.
			default:
				frame %= count;
				break;
		}
		if (frame == shownFrame)
		{
			return;
		}
		shownFrame = frame;
		tk2dSpriteAnimationFrame shown = currentClip.frames[frame];
		tk2dBaseSprite sprite = Sprite;
		if (shown == null || sprite == null)
		{
			return;
		}
		if (shown.spriteCollection != null && sprite.Collection != shown.spriteCollection)
		{
			sprite.Collection = shown.spriteCollection;
		}
		sprite.spriteId = shown.spriteId;
	}
}
