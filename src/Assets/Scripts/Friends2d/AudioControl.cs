namespace Friends2d {
	using UnityEngine;
	using Cyvibex.Common;

	// The sounds and the music of the mini game: the sound clips (audioClips) and the music of the menu and of the level.
	// Clips come from Resources (Sounds/Friends2d/<name>); a level may bring its own: AudioSources named as the clips
	// (clip_Jump, ..., Music) under the level.
	public class AudioControl : MCtrl {
		const string soundsPath = "Sounds/Friends2d/";

		public AudioClip defaultMusicClip;
		public float musicVolume = 0.5f;
		public float soundVolume = 1f;

		AudioSource musicSource;
		AudioClip gameMusicClip;
		float gameMusicVolume = -1f;

		/// <summary>
		/// Registers itself as audCrl and adds two sources: soundControl for effects and a looping
		/// one for music. A defaultMusicClip set in the inspector wins over Resources.
		/// </summary>
		public void Init () {
			audCrl = this;
			soundControl = gameObject.AddComponent<AudioSource> ();
			soundControl.playOnAwake = false;
			soundControl.volume = soundVolume;
			musicSource = gameObject.AddComponent<AudioSource> ();
			musicSource.playOnAwake = false;
			musicSource.loop = true;

			audioClips.clip_Jump = Resources.Load<AudioClip> (soundsPath + "clip_Jump");
			audioClips.clip_Water = Resources.Load<AudioClip> (soundsPath + "clip_Water");
			audioClips.clip_Ouch = Resources.Load<AudioClip> (soundsPath + "clip_Ouch");
			audioClips.clip_Select = Resources.Load<AudioClip> (soundsPath + "clip_Select");
			audioClips.clip_Bonus = Resources.Load<AudioClip> (soundsPath + "clip_Bonus");
			audioClips.clip_Nyam = Resources.Load<AudioClip> (soundsPath + "clip_Nyam");
			if (defaultMusicClip == null)
				defaultMusicClip = Resources.Load<AudioClip> (soundsPath + "Music");
		}

		// takes the clips the level brings, and silences its own sources: the music is played from here
		public void InitObjectAfterSetAssetBundle () {
			if (FriendsTrf == null)
				return;
			// Inactive children are searched too. Only sources with a known name and a clip are
			// stopped; others keep playing.
			foreach (var src in FriendsTrf.parent.GetComponentsInChildren<AudioSource> (true)) {
				if (src.clip == null)
					continue;
				switch (src.name) {
				case "clip_Jump": audioClips.clip_Jump = src.clip; break;
				case "clip_Water": audioClips.clip_Water = src.clip; break;
				case "clip_Ouch": audioClips.clip_Ouch = src.clip; break;
				case "clip_Select": audioClips.clip_Select = src.clip; break;
				case "clip_Bonus": audioClips.clip_Bonus = src.clip; break;
				case "clip_Nyam": audioClips.clip_Nyam = src.clip; break;
				case "Music": defaultMusicClip = src.clip; break;
				default: continue;
				}
				src.Stop ();
			}
		}

		/// <summary>
		/// Clip and volume are kept so PlayDefMusic can return to them after the menu.
		/// </summary>
		public void PlayGameMusic (AudioClip clip, bool isLoop, float volume = -1f) {
			gameMusicClip = clip;
			gameMusicVolume = volume;
			Play (clip, isLoop, volume);
		}

		// back to the music of the level after the menu
		public void PlayDefMusic () {
			Play (gameMusicClip != null ? gameMusicClip : defaultMusicClip, true, gameMusicVolume);
		}

		public void PlayMenuMusic () {
			var menuClip = mainMenu != null ? mainMenu.music_Menu : null;
			// Menu music always uses musicVolume and falls back to the default clip.
			Play (menuClip != null ? menuClip : defaultMusicClip, true, -1f);
		}

		void Play (AudioClip clip, bool isLoop, float volume) {
			if (musicSource == null)
				return;
			// A negative volume means musicVolume. Volume and loop apply even when the same clip
			// keeps playing.
			musicSource.volume = volume < 0f ? musicVolume : volume;
			musicSource.loop = isLoop;
			// The same clip already playing is not restarted.
			if (musicSource.clip == clip && musicSource.isPlaying)
				return;
			musicSource.Stop ();
			musicSource.clip = clip;
			// The clip is set even with music off, so it stays stopped.
			if (clip != null && Settings.MusicOn)
				musicSource.Play ();
		}

		void OnDestroy () {
			// audCrl is cleared only if it is this one, while soundControl is always cleared.
			if (audCrl == this)
				audCrl = null;
			soundControl = null;
		}
	}
}
