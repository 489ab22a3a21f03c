using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Cyvibex.Common;
using Cyvibex.IO;
using Dbg = Cyvibex.Utils.Dbg;

namespace Cyvibex.Controllers
{
  /// <summary>
  /// The background music: which track plays (the user's choice, a lesson's, or the default music), its play list
  /// and play mode, music on/off; the track streams into CyvibexController.backgroundAudio.
  /// </summary>
  public class BackgrdMusicController : MonoBehaviour
  {
    public enum PlayMode { One, All, Shuffle }

    /// <summary>Stands for the default music (the audio of the DefaultMusic system lesson)</summary>
    public const string DEFAULT_MUSIC_PATH = "default_music";
    const char playListSeparator = '|';
    const float previewDuration = 30f;   // a track not purchased plays that long

    public string backgrdAudioPath = DEFAULT_MUSIC_PATH;
    public string backgrdAudioPathPrev = string.Empty;
    public float playTime = -1f;

    public bool IsAudioStory { get; set; }
    public Coroutine PlayStreamAudioCo { get; private set; }

    List<string> playList = new List<string>();
    string lessonMusicPath = string.Empty;
    bool isPreview;

    Action<bool> onPlay;
    Action onPause;
    Action onIconPlayState;
    Action onIconPlayButtonEnable;
    Action<float> onProgress;
    Action<bool> onPlayProgress;
    Action<bool> onLoadMedia;
    Action<bool> onStop;

    public void Init(bool isFreshAppUpdate, bool isDataReady)
    {
      string saved = Settings.BackgroundAudioPath;
      backgrdAudioPath = string.IsNullOrEmpty(saved) ? DEFAULT_MUSIC_PATH : saved;
      // After an app update a saved track may be gone from the device. The default music is used
      // instead, and the saved choice is cleared so later starts use it too.
      if (isFreshAppUpdate && backgrdAudioPath != DEFAULT_MUSIC_PATH && !Storage.FileExists(backgrdAudioPath)) {
        backgrdAudioPath = DEFAULT_MUSIC_PATH;
        Settings.BackgroundAudioPath = string.Empty;
      }
      playTime = Settings.BackgroundAudioTime;
      // Entries are joined with '|', so a path holding that character would split in two. An empty
      // setting gives an empty list.
      playList = new List<string>(Settings.BackgroundAudioPlayList.Split(new char[] { playListSeparator }, StringSplitOptions.RemoveEmptyEntries));
      if (isDataReady && Settings.MusicOn && CyvibexController.backgroundAudio != null && !CyvibexController.backgroundAudio.IsPlaying()) {
        PlayBackgrdMusic();
      }
    }

    #region play list

    public PlayMode PlayingListMode
    {
      // Stored as an int in the settings: 0 One, 1 All, 2 Shuffle.
      get { return (PlayMode)Settings.BackgroundAudioListMode; }
      set { Settings.BackgroundAudioListMode = (int)value; }
    }

    public int PlayListLength
    {
      get { return playList.Count; }
    }

    public void SaveToPlayList(string[] paths)
    {
      playList = new List<string>(paths ?? new string[0]);
      if (PlayingListMode == PlayMode.Shuffle) {
        ShufflePlayList();
      }
      SavePlayList();
    }

    /// <summary>
    /// Fisher–Yates shuffle. Random.Range with ints excludes the maximum, so i + 1 lets an element
    /// stay in place. The new order is saved at once.
    /// </summary>
    public void ShufflePlayList()
    {
      for (int i = playList.Count - 1; i > 0; i--) {
        int j = UnityEngine.Random.Range(0, i + 1);
        string tmp = playList[i];
        playList[i] = playList[j];
        playList[j] = tmp;
      }
      SavePlayList();
    }

    public void ResetPlayList()
    {
      playList.Clear();
      SavePlayList();
    }

    void SavePlayList()
    {
      Settings.BackgroundAudioPlayList = string.Join(playListSeparator.ToString(), playList.ToArray());
    }

    /// <summary>The track after that one in the play list (the first after the last); that one when the list is empty</summary>
    public string GetNextFromPlayList(string path)
    {
      if (playList.Count == 0) {
        return path;
      }
      // A path not in the list gives -1, so the first entry is returned. Example with [a, b, c]: c
      // gives (2 + 1) % 3 = 0, that is a.
      int idx = playList.IndexOf(path);
      return playList[(idx + 1) % playList.Count];
    }

    #endregion

    #region tracks

    /// <summary>The track to play from now on; isSave: it is the user's choice, kept for the next start</summary>
    public void SetBackgroundMusicForPlay(string path, bool isSave)
    {
      if (string.IsNullOrEmpty(path)) {
        return;
      }
      backgrdAudioPath = path;
      if (isSave) {
        // The default music is saved as an empty string, which the readers of this setting turn
        // back into DEFAULT_MUSIC_PATH.
        Settings.BackgroundAudioPath = path == DEFAULT_MUSIC_PATH ? string.Empty : path;
      }
    }

    public void ResetBackgroundMusic()
    {
      StopPlayStreamAudioIe();
      if (CyvibexController.backgroundAudio != null) {
        CyvibexController.backgroundAudio.StopAudio();
      }
      backgrdAudioPath = DEFAULT_MUSIC_PATH;
      backgrdAudioPathPrev = string.Empty;
      playTime = -1f;
      Settings.BackgroundAudioPath = string.Empty;
      Settings.BackgroundAudioTime = 0f;
    }

    /// <summary>The default music is the audio of the DefaultMusic system lesson; isUpdate: that lesson was updated</summary>
    public void SetDefaultMusic(string path, ulong ts, bool isUpdate)
    {
      // ts is truncated to int the same way for the comparison and for the stored value, so the
      // check matches what was stored.
      bool changed = path != Settings.BackgroundDefAudioForUpdate || (int)ts != Settings.BackgroundAudioTs;
      Settings.BackgroundDefAudioForUpdate = path;
      Settings.BackgroundAudioTs = (int)ts;
      // Restarts only when the default music is the track playing now.
      if (changed && isUpdate && backgrdAudioPath == DEFAULT_MUSIC_PATH && CyvibexController.backgroundAudio != null && CyvibexController.backgroundAudio.IsPlaying()) {
        PlayStreamAudio(DEFAULT_MUSIC_PATH, false, true, false, true, PlayingListMode == PlayMode.One);
      }
    }

    string ResolvePath(string path)
    {
      // Empty until the default music path has been set; PlayStreamAudioIe may then fall back to
      // the main theme.
      if (path == DEFAULT_MUSIC_PATH) {
        return Settings.BackgroundDefAudioForUpdate;
      }
      return path;
    }

    /// <summary>Plays the user's music (the default one if none was chosen) when music is on</summary>
    public void PlayBackgrdMusic()
    {
      // Clearing the lesson's track makes FixMusicOnState and SwitchPlayback resume the user's
      // music.
      lessonMusicPath = string.Empty;
      if (!Settings.MusicOn || IsAudioStory) {
        return;
      }
      string path = string.IsNullOrEmpty(Settings.BackgroundAudioPath) ? DEFAULT_MUSIC_PATH : Settings.BackgroundAudioPath;
      // Skips the reload when the same track is already playing. The track loops only in
      // PlayMode.One.
      if (path == backgrdAudioPath && CyvibexController.backgroundAudio != null && CyvibexController.backgroundAudio.IsPlaying()) {
        return;
      }
      backgrdAudioPath = path;
      PlayStreamAudio(path, false, true, false, true, PlayingListMode == PlayMode.One);
    }

    /// <summary>Plays a lesson's music; the user's music when the lesson has none</summary>
    public void PlayBackgrdMusicByPath(string path)
    {
      if (string.IsNullOrEmpty(path)) {
        PlayBackgrdMusic();
        return;
      }
      // Recorded even while music is off, so turning music on later plays the lesson's track.
      lessonMusicPath = path;
      if (!Settings.MusicOn || IsAudioStory) {
        return;
      }
      if (path == backgrdAudioPath && CyvibexController.backgroundAudio != null && CyvibexController.backgroundAudio.IsPlaying()) {
        return;
      }
      PlayStreamAudio(path, false, true, false, true, true);
    }

    /// <summary>Makes the playback agree with the music on/off setting</summary>
    public void FixMusicOnState()
    {
      AudioControlBase bg = CyvibexController.backgroundAudio;
      if (bg == null || IsAudioStory) {
        return;
      }
      if (!Settings.MusicOn && bg.IsPlaying()) {
        bg.PauseAudio();
      }
      else if (Settings.MusicOn && !bg.IsPlaying()) {
        if (bg.IsPausing()) {
          bg.UnPauseAudio();
        }
        else if (PlayStreamAudioCo == null) {
          PlayBackgrdMusicByPath(lessonMusicPath);
        }
      }
    }

    public void SwitchPlayback(bool isSwOn, bool fromLesson)
    {
      Settings.MusicOn = isSwOn;
      AudioControlBase bg = CyvibexController.backgroundAudio;
      if (bg == null) {
        return;
      }
      if (!isSwOn) {
        if (bg.audioSource != null) {
          // The position is saved for the next start, where Init reads it into playTime.
          Settings.BackgroundAudioTime = bg.audioSource.time;
        }
        bg.PauseAudio();
        return;
      }
      if (bg.IsPausing()) {
        bg.UnPauseAudio();
      }
      else if (fromLesson) {
        PlayBackgrdMusicByPath(lessonMusicPath);
      }
      else {
        PlayBackgrdMusic();
      }
    }

    /// <summary>The track playing was purchased: it plays to its end from now on</summary>
    public void SetMusicOpen()
    {
      isPreview = false;
    }

    /// <summary>Keeps the track playing on the device, when it was streamed from the server</summary>
    public void StoreWWWBytesIntoFile()
    {
      string path = ResolvePath(backgrdAudioPath);
      if (string.IsNullOrEmpty(path) || Storage.FileExists(path)) {
        return;
      }
      Storage.GetBytes(path, (byte[] bytes) => {
        if (bytes != null && bytes.Length > 0) {
          Storage.WriteBytes(path, bytes);
        }
      });
    }

    #endregion

    #region streaming

    public void SubscribeOnPlayStreamEvents(Action<bool> onPlay, Action onPause, Action onIconPlayState, Action onIconPlayButtonEnable,
                                            Action<float> onProgress, Action<bool> onPlayProgress, Action<bool> onLoadMedia, Action<bool> onStop)
    {
      this.onPlay = onPlay;
      this.onPause = onPause;
      this.onIconPlayState = onIconPlayState;
      this.onIconPlayButtonEnable = onIconPlayButtonEnable;
      this.onProgress = onProgress;
      this.onPlayProgress = onPlayProgress;
      this.onLoadMedia = onLoadMedia;
      this.onStop = onStop;
    }

    /// <summary>
    /// Loads the track (from the device or streamed) into the background audio and plays it (or leaves it paused);
    /// a track not purchased plays as a preview.
    /// </summary>
    public Coroutine PlayStreamAudio(string path, bool isSetPause, bool isNewClip, bool isStory, bool isPurchased, bool isLoop = false)
    {
      // Only one stream coroutine runs at a time; a new call ends the previous one.
      StopPlayStreamAudioIe();
      PlayStreamAudioCo = StartCoroutine(PlayStreamAudioIe(path, isSetPause, isNewClip, isStory, isPurchased, isLoop));
      return PlayStreamAudioCo;
    }

    public void StopPlayStreamAudioIe()
    {
      if (PlayStreamAudioCo != null) {
        StopCoroutine(PlayStreamAudioCo);
        PlayStreamAudioCo = null;
      }
    }

    IEnumerator PlayStreamAudioIe(string path, bool isSetPause, bool isNewClip, bool isStory, bool isPurchased, bool isLoop)
    {
      AudioControlBase bg = CyvibexController.backgroundAudio;
      string filePath = ResolvePath(path);
      // When the default music has no file yet, the main theme from soundControl plays instead.
      bool isMainTheme = string.IsNullOrEmpty(filePath) && path == DEFAULT_MUSIC_PATH && CyvibexController.soundControl != null;
      if (bg == null || (string.IsNullOrEmpty(filePath) && !isMainTheme)) {
        PlayStreamAudioCo = null;
        yield break;
      }

      if (onStop != null) onStop(false);
      if (isNewClip || bg.audioSource == null) {
        if (bg.audioSource != null && !isStory && !IsAudioStory) {
          // The position of the outgoing track is kept, except for stories.
          Settings.BackgroundAudioTime = bg.audioSource.time;
        }

        bool isLoaded = false;
        StreamingAudioSourceInterop source = null;
        if (isMainTheme) {
          // the DefaultMusic system lesson is not on the device yet: the app's main theme (Resources) is the default music
          source = new StreamingAudioSourceInterop(null, CyvibexController.soundControl.gameObject, false);
          source.clip = CyvibexController.soundControl.mainThemeLoop;
          isLoaded = true;
        }
        else {
          Storage.GetAudioSource(filePath, (StreamingAudioSourceInterop s) => {
            source = s;
            isLoaded = true;
          });
        }
        float waited = 0f;
        // Waits up to 30 s of unscaled time, so a zero timeScale does not stall it. Progress is
        // waited / 30, e.g. 12 s gives 0.4. If no source has arrived by then, the failure branch
        // below ends the coroutine.
        while (!isLoaded && waited < 30f) {
          waited += Time.unscaledDeltaTime;
          if (onProgress != null) onProgress(Mathf.Clamp01(waited / 30f));
          yield return null;
        }
        bg.StopAudio(); // once loaded: AudioControlBase.Update reads the source on after it asked for the track again
        if (source == null) {
          Dbg.LogWarning("BackgrdMusicController: cannot load " + filePath);
          if (onLoadMedia != null) onLoadMedia(false);
          if (onStop != null) onStop(true);
          PlayStreamAudioCo = null;
          yield break;
        }
        if (CyvibexController.soundControl != null) {
          source.outputGroup = CyvibexController.soundControl.musicGroup;
        }
        bg.audioSource = source;
      }

      if (onProgress != null) onProgress(1f);
      if (onLoadMedia != null) onLoadMedia(true);

      isPreview = !isPurchased;
      if (!isStory && !IsAudioStory) {
        // Only a purchased track that is not the lesson's own is saved as the user's choice;
        // stories never change the saved track.
        SetBackgroundMusicForPlay(path, isPurchased && path != lessonMusicPath);
      }
      else {
        backgrdAudioPath = path;
      }

      StreamingAudioSourceInterop src = bg.audioSource;
      src.loop = isLoop;
      // The saved position is used once, and only when it falls inside the track. It is then reset
      // so later tracks start at 0.
      if (playTime > 0f && playTime < src.duration) {
        src.time = playTime;
      }
      playTime = -1f;
      if (onPlayProgress != null) onPlayProgress(true);

      // Started and paused at once: the track is in place but silent until it is unpaused.
      if (isSetPause) {
        bg.PlayAudio(isLoop);
        bg.PauseAudio();
        if (onPause != null) onPause();
      }
      else {
        bg.PlayAudio(isLoop);
        if (!src.isPlaying) src.Play(); // the asked track plays: the music scene turns the music off as it stops the last one (on again in onPlay)
        if (onPlay != null) onPlay(isLoop);
        if (onIconPlayState != null) onIconPlayState();
      }
      if (onIconPlayButtonEnable != null) onIconPlayButtonEnable();

      // Runs while this source is still the background audio and is playing or paused; a newer
      // track or a stop ends it. A preview past 30 s is paused and rewound.
      while (bg.audioSource == src && src.IsValid && (src.isPlaying || src.isPausing)) {
        if (isPreview && src.isPlaying && src.time > previewDuration) {
          bg.PauseAudio();
          src.time = 0f;
          if (onPause != null) onPause();
        }
        if (onPlayProgress != null) onPlayProgress(false);
        yield return null;
      }
      if (onStop != null) onStop(true);
      // Cleared so FixMusicOnState may start a stream again.
      PlayStreamAudioCo = null;
    }

    #endregion
  }
}
