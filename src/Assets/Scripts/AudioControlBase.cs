/*
 * Wraps one streaming audio source plus extra Unity AudioSource components and temporary one-shot
 * objects, choosing each sound's volume and whether it may play from its AudioKind and the global
 * sound and music settings. Playback calls store the kind, volume, loop and mute flags on the
 * shared source, then FixDuration records a duration that later drives progress tracking. Each
 * frame, Update turns the music source's position into a percentage through UpdateProgress, which
 * also advances the background playlist once a track has finished. When that percentage reaches
 * ListenedThreshold, the track's play count is incremented and story or music achievements are
 * unlocked or advanced. For voiceover, a finished clip fires the end-of-play callback once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

using Cyvibex;
using Cyvibex.IO;
using Cyvibex.Controllers;
using Cyvibex.Common;
using Cyvibex.TaskScripts;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using System.Linq;

public class AudioControlBase: MonoBehaviour {

    /// <summary>
    /// Per-kind volumes; GetVolume picks one of these whenever a caller passes -1 as the volume.
    /// </summary>
    public float musicVolume_ = 0.8f;
    public float soundVolume_ = 0.1f;
    public float bellVolume_ = 0.1f;
    public float voiceoverVolume_ = 1f;
    /// <summary>
    /// Shared by all instances; it is the volume used by the single-argument PlayNewAudioOnce
    /// overload.
    /// </summary>
    protected static float staticSoundVolume = 0.2f;

    /// <summary>
    /// Chooses how StopAudio ends playback: true destroys the streaming source and drops the
    /// reference, false only stops it and clears its clip.
    /// </summary>
    public bool streamMode = true;

    public enum AudioKind{
        Voiceover,
        Sound,
        Music,
        Bell, 
    }

    /// <summary>
    /// Index of the clip last chosen by PlayRandomAudio, kept so the next pick differs; it is
    /// shared by every clip array passed in.
    /// </summary>
    protected int audioIndex;

    private StreamingAudioSourceInterop _audioSource;
    private GameObject OneShotAudiosObj;

    /// <summary>
    /// Kind of the main source; it also decides volume and permission for one-shots and
    /// PlayNewAudio, not just for the main source.
    /// </summary>
    private AudioKind audioSourceKind;
    private bool _muteAll;

    /// <summary>
    /// Ids of streaming sources started through PlayNewAudioSourceOnce, kept without duplicates so
    /// they can be paused or resumed together.
    /// </summary>
    private List<int> audioSorceIdxs = new List<int>();

    /// <summary>
    /// When true, one-shot sources are routed to the voiceGroup2 mixer group of the sound control.
    /// </summary>
    public bool isSendForDuck = false;

    /// <summary>
    /// Last percentage computed by UpdateProgress; it wraps into 0..99.
    /// </summary>
    public int playProgress = 0;

    /// <summary>
    /// Percentage a track must reach to count as listened; loaded in Start with a default of 75.
    /// </summary>
    private static int listenedThreshold;

    //Audio control s
    public bool isMuteAll{
        get{
            return _muteAll;
        }
    }

    public AudioKind audioKind{
        get{
            return audioSourceKind;
        }
        set {
            audioSourceKind = value;
        }
    }

    public StreamingAudioSourceInterop audioSource{
        get { return _audioSource; }
        set { _audioSource = value; }
    }

    /// <summary>
    /// Wraps the single key in a list and uses the list overload with testMode off.
    /// </summary>
    public float PlayKeyAudio(storyFrame[] frames, string key){
        List<string> keys = new List<string>();
        keys.Add (key);
        return PlayKeyAudio(frames, keys);
    }

    /// <summary>
    /// Plays the segment of the first frame whose phraseText is one of the keys and returns its
    /// length in seconds: -1 when frames is null, 0 when no key matches or there is no source.
    /// testMode trims 0.1 s from each end, so a frame spanning 2.0 to 3.5 plays 2.1 to 3.4 and
    /// returns 1.3.
    /// </summary>
    public float PlayKeyAudio(storyFrame[] frames, List<string> keys, bool testMode = false){
        int foundKey = -1;
        if(frames == null) return -1;
        for(int i = 0; i < frames.Length; i++){
            if(keys.Contains(frames[i].phraseText)){
                if(testMode) Dbg.LogShowOnScreen("AudioKey " + frames[i].phraseText + " found - PLAY", Color.green);
                foundKey = i;
                break;
            }
        }
        if(foundKey >= 0 && _audioSource != null){
            float startFrom = frames[foundKey].start_timestamp + (testMode? 0.1f : 0);
            float endTo = frames[foundKey].end_timestamp - (testMode? 0.1f : 0);
            audioSource.Play(startFrom, endTo);
            return endTo - startFrom;
        }else{
            // Builds a "key1; key2; " list for the warning, which is logged only while the dev
            // panel is shown.
            string kk = "";
            for(int ij = 0; ij < keys.Count; ij++){
                kk += keys[ij] + "; ";
            }
            if(DevPanel.IsInstance && DevPanel.Instance.IsPanelShown) Dbg.LogDevWarning("AudioKey " + kk + "  not found!", "AudioKey not found!", "AudioKey", true);
            return 0;
        }
    }

    /// <summary>
    /// A null clip, no loaded clip or a different clip (compared by instance id) restarts from the
    /// start; the same clip only resumes if it is not already playing, so repeated calls don't
    /// restart it. A null clip replays whatever clip is loaded, and a volume of -1 means the kind's
    /// volume.
    /// </summary>
    public void PlayAudio(AudioClip audioClip, bool loop = false, AudioKind audioKind = AudioKind.Sound, float newVolume = -1){
        if(_audioSource == null) return;
        // The kind is stored, so the parameterless overloads and later one-shots reuse it.
        this.audioSourceKind = audioKind;
        this._audioSource.loop = loop;
        this._audioSource.volume = (newVolume == -1)? GetVolume(this.audioSourceKind) : newVolume;
        this._audioSource.mute = _muteAll;
		if(audioClip==null || 
		   (audioClip!=null && (_audioSource.clip == null || (audioClip!=null && _audioSource.clip.GetInstanceID() != audioClip.GetInstanceID()) ) ) )
		{
            if (audioClip != null) this._audioSource.clip = audioClip;
            if(IsMayPlay(audioSourceKind))this._audioSource.Play(-1,-1);
		}else{
            if(IsMayPlay(audioSourceKind) && (!_audioSource.isPlaying)) this._audioSource.Play(-1, -1);
        }
        // Runs even when IsMayPlay blocked playback, so FixedDur reflects the loaded clip either
        // way.
        FixDuration ();
    }

    /// <summary>
    /// Replays the current clip with the stored kind and its default volume.
    /// </summary>
    public void PlayAudio(bool loop = false){
        PlayAudio (null, loop, audioSourceKind, -1);
    }

    public void PlayAudio(bool loop, float newVolume){
        PlayAudio (null, loop, audioSourceKind, newVolume);
    }

    public bool IsPlaying(){
        if(_audioSource == null) return false;
        return _audioSource.isPlaying;
    }

    public bool IsPausing(){
        if(_audioSource == null) return false;
        return _audioSource.isPausing;
    }

    public void StopAudio(){
        if(_audioSource != null){
            if(streamMode){
                _audioSource.Destroy();
                _audioSource = null;
            }else{
                _audioSource.Stop();
                _audioSource.clip = null;
            }
        }
    }

    /// <summary>
    /// Only acts while playing. With a fade, the volume ramps to 0, then the source pauses and gets
    /// its old volume back so a later unpause isn't silent; the callback runs only in this fade
    /// path.
    /// </summary>
    public void PauseAudio(float fadeDur = 0, Action callback = null){
        if(_audioSource == null) return;
        if(this._audioSource.isPlaying){
            float oldVolume = this._audioSource.volume;
            if(fadeDur == 0){
                this._audioSource.Pause();
            }else{
                this._audioSource.DoFade(0, fadeDur, ()=>{
                    this._audioSource.Pause();
                    this._audioSource.volume = oldVolume;
                    if(callback != null) callback();
                });
            }
        }
    }

    public void UnPauseAudio(){
        // Resumes only a paused, not playing source whose kind is currently allowed by the
        // settings.
        if(audioSource != null && IsMayPlay(audioSourceKind) && (!audioSource.isPlaying) && audioSource.isPausing){
            audioSource.UnPause();
        }
    }

    /// <summary>
    /// The flag applies to every later play call; the current source is muted here only if it is
    /// playing.
    /// </summary>
    public void MuteAll(bool mute){
        _muteAll = mute;
        if(audioSource != null && audioSource.isPlaying){
            audioSource.mute = mute;
        }
    }

    /// <summary>
    /// Adds a new AudioSource component to parenObj (this object by default) and returns it; it is
    /// added even when the clip is null or the kind is not allowed, and is then left silent.
    /// Playing sources loop, and autoDestruct removes the component after one clip length.
    /// </summary>
    public AudioSource PlayNewAudio(AudioClip audioClip, float volume = -1, bool autoDestruct = false, GameObject parenObj  = null)
    {
        if(parenObj == null) parenObj = this.gameObject;
        AudioSource audioSourse = parenObj.AddComponent<AudioSource>();
        if (audioClip != null && IsMayPlay(audioSourceKind))
        {
            audioSourse.clip = audioClip;
            audioSourse.mute = _muteAll;
            audioSourse.Play();
            audioSourse.volume = (volume == -1)? GetVolume(this.audioSourceKind) : volume;
            audioSourse.loop = true;
			if (autoDestruct) UnityEngine.Object.Destroy (audioSourse, audioSourse.clip.length);
        }
        return audioSourse;
    }

    /// <summary>
    /// Uses the sound volume instead of the kind's volume.
    /// </summary>
    public AudioSource PlayNewAudio(AudioClip audioClip,bool autoDestruct)
    {
        return PlayNewAudio (audioClip,soundVolume_,autoDestruct);
    }

    /// <summary>
    /// Passes autoDestruct true, so the looping component is removed after one clip length.
    /// </summary>
    public AudioSource PlayNewAudioLoop(AudioClip audioClip)
    {
        return PlayNewAudio (audioClip,soundVolume_,true);
    }

     /// <summary>
     /// Plays the clip as a one-shot positioned at the world origin.
     /// </summary>
     public void PlayNewAudioOnce(AudioClip audioClip, float newVolume = -1){
        PlayClipAt (audioClip, newVolume, Vector3.zero);
     }

     /// <summary>
     /// C# prefers this overload for a one-argument call, so such calls play at staticSoundVolume
     /// rather than the kind's volume.
     /// </summary>
     public void PlayNewAudioOnce(AudioClip audioClip){
        PlayNewAudioOnce (audioClip,staticSoundVolume);
     }

	/// <summary>
	/// Creates a shared parent object on first use, then a child object per sound that plays the
	/// clip once and is destroyed after the clip's length.
	/// </summary>
	public void PlayClipAt(AudioClip clip, float newVolume, Vector3 pos){
        if (clip != null && IsMayPlay(audioSourceKind))
        {
            if(OneShotAudiosObj == null) OneShotAudiosObj = new GameObject("OneShotAudiosObj");
            GameObject tempGO = new GameObject("One Shot Audio");
            tempGO.transform.SetParent (OneShotAudiosObj.transform);
            tempGO.transform.position = pos;
            AudioSource audioSource = tempGO.AddComponent<AudioSource>();
            if(isSendForDuck) audioSource.outputAudioMixerGroup = CyvibexController.soundControl.voiceGroup2;
            audioSource.clip = clip;
            audioSource.volume = (newVolume == -1)? GetVolume(this.audioSourceKind) : newVolume;
            audioSource.mute = _muteAll;
            audioSource.loop = false;
            audioSource.PlayOneShot(clip);
            UnityEngine.Object.Destroy(tempGO, clip.length);
        }
	}

     /// <summary>
     /// Fills the array from Resources if its first slot is empty, then draws random indices until
     /// one differs from the last pick; a one-clip array skips the retry. Random.Range excludes its
     /// upper bound, so any index is valid.
     /// </summary>
     public void PlayRandomAudio(AudioClip[] audioClips, string name, float newVolume = -1)
    {
        audioClips = LoadAudioArray(audioClips, name);
        int randomIndex = UnityEngine.Random.Range(0, audioClips.Length);
        while (randomIndex == audioIndex && audioClips.Length > 1)
        {
            randomIndex = UnityEngine.Random.Range(0, audioClips.Length);
        }
        PlayNewAudioOnce(audioClips[randomIndex], newVolume);
        audioIndex = randomIndex;
    }

     public void PlayRandomAudio(AudioClip[] audioClips, string name)
    {
        // Uses the bell volume when no volume is given.
        PlayRandomAudio (audioClips, name, bellVolume_);
    }

    //-----------------------------------------
    public int PlayNewAudioSourceOnce(StreamingAudioSourceInterop audioSorceI, float newVolume = -1){
        audioSorceI.volume = (newVolume == -1)? GetVolume(this.audioSourceKind) : newVolume;
        audioSorceI.mute = _muteAll;
        audioSorceI.Play(-1, -1);
        int newIdx = audioSorceI.Id;
        if(!audioSorceIdxs.Contains(newIdx)) audioSorceIdxs.Add(newIdx);
        return newIdx;
    }

    /// <summary>
    /// The this != null check uses Unity's destroyed-object comparison; only coroutines and the
    /// stored ids are cleared here.
    /// </summary>
    public void DestroyAllAudioSrsOncePlay(){
        if(this != null){
            StopAllCoroutines();
            audioSorceIdxs.Clear();
        }
    }

    /// <summary>
    /// true pauses and false resumes every streaming source recorded by PlayNewAudioSourceOnce.
    /// </summary>
    public void PauseAllAudioSrsOncePlay(bool value){
        for(int i = 0; i < audioSorceIdxs.Count; i++){
            if(value){
                StreamingAudioSourceInterop.PauseById(audioSorceIdxs[i]);
            }else{
                StreamingAudioSourceInterop.UnPauseById(audioSorceIdxs[i]);
            }
        }
    }

    //-----------------------------------------

    private AudioClip[] LoadAudioArray(AudioClip[] clipArray, string name)
    {
        if (clipArray[0] == null)
        {
            int pointsLen = clipArray.Length;
            for (int i = 0; i < pointsLen; i++)
            {
                string tempName = "Sounds/" + name + i;
                AudioClip tempClip = Resources.Load<AudioClip>(tempName);
                if (tempClip != null)
                {
                    clipArray[i] = tempClip;
                }
                else
                {
                    Debug.Log("AudioClip: " + tempName + " not found!");
                }
            }
        }
        return clipArray;
    }

    /// <summary>
    /// Any kind not listed here gets a volume of 1.
    /// </summary>
    private float GetVolume(AudioKind audioKind){
        float vol = 1;
        switch(audioKind){
            case AudioKind.Voiceover:
                vol = voiceoverVolume_;
                break;
            case AudioKind.Sound:
                vol = soundVolume_;
                break;
            case AudioKind.Music:
                vol = musicVolume_;
                break;
            case AudioKind.Bell:
                vol = bellVolume_;
                break;
        }
        return vol;
    }

    /// <summary>
    /// Voiceover may play whatever the settings are; Sound and Bell follow SoundOn and Music
    /// follows MusicOn.
    /// </summary>
    private bool IsMayPlay(AudioKind audioKind){
        bool mayPlay = false;
        switch(audioKind){
            case AudioKind.Voiceover:
                mayPlay = true;
                break;
            case AudioKind.Sound:
                mayPlay = Settings.SoundOn;
                break;
            case AudioKind.Music:
                mayPlay = Settings.MusicOn;
                break;
            case AudioKind.Bell:
                mayPlay = Settings.SoundOn;
                break;
        }
        return mayPlay;
    }

    /// <summary>
    /// Stays -1 until the first PlayAudio, which keeps UpdateProgress from treating a track as
    /// ended before then.
    /// </summary>
    private float fixedDur = -1;
    public float FixedDur { get { return fixedDur; } }
    private void FixDuration(){
        // The divisor is 2 for clips at 22050 Hz, otherwise 1; a 120 s duration at 22050 Hz gives
        // a fixedDur of 60.
        float divi = (_audioSource.clip != null)? ( ((_audioSource.clip.frequency == 22050)? 2 : 1) ) : 1;
        fixedDur = audioSource.duration / divi;
    }

    /// <summary>
    /// Starts true, so a track is only counted after progress has passed through the window just
    /// below the threshold.
    /// </summary>
    private bool counted = true;
    public static int ListenedThreshold {
        get { return listenedThreshold; } }
    private void Start(){
        listenedThreshold = Features.GetInt("audioContentListenedThreshold", 75);
    }
    /// <summary>
    /// While playing, this returns the position as a percentage; once stopped near the end, it
    /// advances or replays the background track.
    /// </summary>
    public int UpdateProgress(){
        if(audioSource.isPlaying){
            // Position 30 of a fixedDur of 60 gives CeilToInt(50 + 1) = 51; position 0 gives 1.
            playProgress = Mathf.CeilToInt(((audioSource.time / fixedDur) * 100)+1) ;

            // Takes the value modulo 100: 101 becomes 1 and 51 stays 51.
            playProgress -= (int)(100f * Mathf.FloorToInt(playProgress / 100f));
        }else{
            // Looping non-stream sources never end, so they never trigger the advance below.
            bool loopFlag = audioSource.loop && (!audioSource.IsStream);
            // Advances only if the source is not paused, the background controller has no stream
            // coroutine running, and a duration is known.
            if(audioSource != null && !loopFlag && !audioSource.isPausing && CyvibexController.backgrdMusicController.PlayStreamAudioCo == null && fixedDur > 0){
                if(audioSource.clip != null){
                    // A stopped source counts as finished when its position is back at 0 or past
                    // 90% of fixedDur.
                    if(audioSource.time == 0f || (audioSource.time / fixedDur) > 0.9f){
                        BackgrdMusicController bgMCtr = CyvibexController.backgrdMusicController;
                        if(bgMCtr != null && (!string.IsNullOrEmpty(bgMCtr.backgrdAudioPath))){
                            bool oneMode = bgMCtr.PlayingListMode == BackgrdMusicController.PlayMode.One;
                            // In list mode the next playlist path is selected; in One mode the
                            // same path is kept.
                            if(!oneMode){
                                string pth = bgMCtr.backgrdAudioPath;
                                pth = bgMCtr.GetNextFromPlayList(pth);
                                bgMCtr.SetBackgroundMusicForPlay(pth, false);
                            }
                            // The subscriber receives the newly selected path, and only in list
                            // mode.
                            if(OnEndPlay != null && !oneMode) OnEndPlay(bgMCtr.backgrdAudioPath);
                            if(!bgMCtr.IsAudioStory){
                                if(!oneMode) CyvibexController.backgroundAudio.StopAudio();
                                string pthPlay = bgMCtr.backgrdAudioPath;
                                // In One mode the path comes from the current URL: a local file
                                // URL loses its storage directory prefix, an API URL is converted
                                // by Storage.GetPathFromUrl, and anything else falls back to the
                                // stored path.
                                if(oneMode){
                                    string fileProto = (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor && UnityEngine.Application.platform != RuntimePlatform.WindowsPlayer)? "file:///" : "file://";
                                    string directoryRepl = fileProto + Storage.directory;
                                    string urlProto = Storage.ApiProto + "://";
                                    pthPlay = (audioSource != null && audioSource.Url.IndexOf(fileProto) == 0)? audioSource.Url.Replace(directoryRepl, "") : ((audioSource != null && audioSource.Url.IndexOf(urlProto) == 0)? Storage.GetPathFromUrl(audioSource.Url) : bgMCtr.backgrdAudioPath);
                                }
                                bgMCtr.PlayStreamAudio(pthPlay, false, true, false, true, oneMode);
                            }
                        }
                    }


                }
            }
        }
        return playProgress;
    }

    /// <summary>
    /// Holds a single subscriber: subscribing replaces any earlier one.
    /// </summary>
    private Action<string> OnEndPlay;
    public void SubscribeOnEndPlay(Action<string> OnEndPlayCallback){
        OnEndPlay = OnEndPlayCallback;
    }
    public void UnsubscribeOnEndPlay(){
        OnEndPlay = null;
    }

    //=====================================================

    void Update(){
        //contet audio watching
        if(audioSource != null && audioKind == AudioKind.Music){
            // For music, progress is recomputed every frame; this call can also start the next
            // background track.
            int playProgress = UpdateProgress();
            if(!string.IsNullOrEmpty(audioSource.Url)){
                // The track name is the last URL segment without its query, so ".../song.mp3?x=1"
                // becomes "song.mp3"; a '?' at index 0 is kept.
                string nameTemp = audioSource.Url.Substring(audioSource.Url.LastIndexOf("/") + 1);

                    int paramNoIndx = nameTemp.IndexOf("?");
                    if(paramNoIndx > 0){
                        nameTemp = nameTemp.Substring(0, paramNoIndx);
                    }
            	// Counts the track once when progress reaches the threshold; counted is re-armed
            	// only while progress sits just below it (71 to 74 for a threshold of 75).
            	if(playProgress >= listenedThreshold && !counted){
                		// A count stored in PlayerPrefs under the name is read and removed; if it
                		// is 0 or missing, the MediaIcon count is used instead, and the new total
                		// is written there.
                		int cntPrev = PlayerPrefs.GetInt(nameTemp, 0);
                		PlayerPrefs.DeleteKey(nameTemp);
                        if(cntPrev <= 0) cntPrev = MediaIcon.GetPlayCount(nameTemp);
                		cntPrev++;
                        MediaIcon.SetPlayCount(nameTemp, cntPrev);
	            		Debug.Log("------ AudioSource: " + nameTemp + " listened at " + playProgress.ToString() + "% " + cntPrev.ToString() + " times");
	            		counted = true;

	            		//achievement
	            		bool storyListGot = true;
	            		int gotCount = 0;
                        // Uses the story list if it contains the track, otherwise the music list.
                        List<string> storyMusics = ShopScene.StoryListCurrent;
                        if(!storyMusics.Contains(nameTemp)){
                            storyMusics = ShopScene.MusicListCurrent;
                            storyListGot = false;
                        }
                        int totalStoryCount = storyMusics.Count;
	            		// gotCount is the number of tracks in the chosen list played at least
	            		// once.
	            		for(int i = 0; i < totalStoryCount; i++){
	            			if(MediaIcon.GetPlayCount(storyMusics[i]) > 0){
	            				gotCount++;
	            			}
	            		}
	            		Debug.Log("------" + ((storyListGot)? "Stories" : "Musics") + " count: " + totalStoryCount.ToString()
	            				 +  " Total number of " + ((storyListGot)? "stories" : "Musics") + " listened: " + gotCount.ToString());
	            		// The checks form an else-if chain, so with a 5-track list reaching
	            		// gotCount 5 takes the second branch and skips the full-collection one.
	            		// The full-collection branch only calls PlayGamesScript when signed in.
	            		if(gotCount == 1){
	            			if(storyListGot){
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_ANOTHER_STORY");
                                CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.AnotherStory, PlayGamesScript.signedIn);
                            }else{
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_ANOTHER_SONG");
                                CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.AnotherSong, PlayGamesScript.signedIn);
                            }
	            		}else if(gotCount == 5){
	            			if(storyListGot){
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_GOOD_LISTENER");
                                CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.GoodListener, PlayGamesScript.signedIn);
                            }else{
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_GOOD_MUSIC_LIST");
                                CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.GoodMusicList, PlayGamesScript.signedIn);
                            }
	            		}else if((gotCount == totalStoryCount) && totalStoryCount > 0){
	            			if(storyListGot){
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_STORY_COLLECTION");
                            }else{
                                if(PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("PLAY_GAMES_ACHIEVEMENT_MUSIC_LOVER");
                            }
	            		}
	            		if(gotCount > 0 && totalStoryCount > 0){
	            			// The division is integer before conversion: 2 of 3 tracks gives
	            			// 100*2/3 = 66, not 66.67.
	            			float gotPerc = 100 * gotCount / totalStoryCount;
	            			if(storyListGot){
	            				CyvibexController.achievementHandler.SetAchievementProgress(CyvibexController.AchievementsIds.StoryCollection, gotPerc, false);
	            			}else{
	            				CyvibexController.achievementHandler.SetAchievementProgress(CyvibexController.AchievementsIds.MusicLover, gotPerc, false);
	            			}
	            		}
            	}else if(playProgress < listenedThreshold && (playProgress > (listenedThreshold - 5))) counted = false;
        	}
        }
        // For voiceover, a source that has a position but is neither playing nor paused has ended;
        // the callback fires once with its URL and is then cleared.
        if(audioKind == AudioKind.Voiceover){
            if(OnEndPlay != null && audioSource != null && audioSource.time > 0 && !audioSource.isPlaying && !audioSource.isPausing){
                OnEndPlay(audioSource.Url);
                OnEndPlay = null;
            }
        }
    }
}
