/*
 * Lists music tracks, or audio-story tracks, as media icons and plays them through the shared
 * background audio source. A click on an icon goes to OnIconBtnsClick, which pauses, resumes or
 * stops the current track and then calls PlayNewMusic. PlayNewMusic asks backgrdMusicController to
 * stream the path and registers this scene's callbacks (PlayMusic, PauseAudio, SetProgress,
 * OnLoadMedia and others), which the controller then calls as playback goes on. The methods share
 * playedMediaIdx, isPause, isSetStop and each icon's pausedAt. SaveSceneResult writes one
 * "Id:pausedAt;" entry per purchased icon, and LoadResult reads them back to mark those icons as
 * paid. When the scene is left, the callbacks are cleared and the track is either handed on as
 * background music or stopped.
 */
using System;
using UnityEngine;
using Cyvibex;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.Common;
using Cyvibex.Utils;
using Cyvibex.IO;


using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskScripts {
	public class MusicScene : MediaBaseScene 
	{
		[HideInInspector]
		public bool forceStreamingPlayback=false;
		/// <summary>
		/// When false, PlayNewMusic returns before starting playback on non-WebGL builds if the
		/// track's file is not in Storage.
		/// </summary>
		[HideInInspector]
		public bool mayDoStreamingPlayback=true;
		private bool isStory=false;
		[HideInInspector]
		public bool isMigration=false;
		/// <summary>
		/// Set by StopAudio and by the controller's SetStop callback; while it is true,
		/// UpdatePlayProgress does not restart a finished clip.
		/// </summary>
		private bool isSetStop=false;
		/// <summary>
		/// The scene's own pause state, checked first in OnIconBtnsClick; PauseAudio sets it, and
		/// UnPauseAudio, StopAudio and PlayNewMusic clear it.
		/// </summary>
		private bool isPause=false;

		/// <summary>
		/// Starts at -1. PlayNewMusic copies the icon's pausedAt into it, and OnBeforeLeavingTask
		/// stores it as BackgroundAudioTime when it is above 0 and nothing is playing.
		/// </summary>
		float musicTime = -1;
		/// <summary>
		/// Makes SetPlayList save the purchased paths only once, unless the call forces it.
		/// </summary>
		bool isPlayListSet = false;
		/// <summary>
		/// Non-null once PlayNewMusic has started a stream; _StopAudio and RewindAudio both check
		/// it.
		/// </summary>
		Coroutine PlayStreamAudioCo;
		/// <summary>
		/// Set by OnLoadMedia; SaveSceneResult reads the live audio time only while it is true.
		/// </summary>
		bool clipIsLoaded;
		AudioClip clip;
		/// <summary>
		/// Makes sure playback analytics are sent once per pass over ListenedThreshold.
		/// </summary>
		bool isAnalyticSend;

		protected override void OnStart() {
			// The AudioStory view turns the scene into story mode, which drops the play-mode and
			// music buttons and the playlist handling.
			isStory = task.view==TaskChooseAnswers.View.AudioStory;

			CyvibexController.backgrdMusicController.IsAudioStory = isStory;
			mediaType = isStory?"story":"music";
		}
		

		/// <summary>
		/// The five slots are spread evenly from leftPos to -leftPos. For example, with ScreenWidth
		/// 1000 and padding 20: the button is 100 wide, leftPos = -500+20+50 = -430, offset = 860/4
		/// = 215, and the slots are at -430, -215, 0, 215 and 430.
		/// </summary>
		protected override void InitScene() {
			int numOfAswOpts = 5;
			Vector2 btnSize = new Vector2(CyvibexController.padding * 5, CyvibexController.padding * 5);
			float leftPos = -CyvibexController.ScreenWidth / 2 + CyvibexController.padding + btnSize.x / 2;				
			float offset = Mathf.Abs(leftPos * 2) / (numOfAswOpts - 1);
			Vector3 position = new Vector3(0, -CyvibexController.GetNaviBarHeight() / 2 - CyvibexController.padding/6, -1);
				
			position.x = leftPos; 
			ButtonS_UI.CreateButtonS(naviArea.transform, position, CyvibexController.ButtonTypes.Backward, btnSize, CyvibexController.ButtonColors.Red, "", 0, 45)
			  .SubscribeOnButtonClick((string _) => {
					GoBack();
			  });	
			  
			position.x += offset;
			buttonHomeScrt = ButtonS_UI.CreateButtonS(naviArea.transform, position, CyvibexController.ButtonTypes.Home, btnSize, CyvibexController.ButtonColors.Red, "", 0,45);
			buttonHomeScrt.SubscribeOnButtonClick(OnButtonHomeScrt);
				
			if(numOfAswOpts==5 && !isStory)	{
				position.x += offset;
				// The starting icon mirrors the controller's current mode: One gives LoopOne, All
				// gives Loop, and anything else gives Shuffle. The button stays disabled until
				// PauseAudio or PlayNewMusic enables it.
				CyvibexController.ButtonTypes playModeInitState = CyvibexController.backgrdMusicController.PlayingListMode == BackgrdMusicController.PlayMode.One ? CyvibexController.ButtonTypes.LoopOne :
										CyvibexController.backgrdMusicController.PlayingListMode == BackgrdMusicController.PlayMode.All ? CyvibexController.ButtonTypes.Loop : CyvibexController.ButtonTypes.Shuffle;
				playModeBtn = ButtonS_UI.CreateButtonS(naviArea.transform, position, playModeInitState, btnSize, CyvibexController.ButtonColors.Red, "", 0, 45);
				playModeBtn.SubscribeOnButtonClick(OnSwitchPlayModeButton);
				playModeBtn.EnableButtonUI(false);	
				playModeBtn.IconSprite.scale = Vector3.one;
				playModeBtn.IconSprite.transform.localPosition = new Vector3(0, 0, -1);
			}
				
			if(!isStory) {
                position.x += offset;
				musicBtnCtrl = MusicButtonController.CreateInstance( naviArea.transform, btnSize, position );
				musicBtnCtrl.SubscribeOnSwitchState(OnSwitchMusicButton);
			}

			// A story has no play-mode or music button, so Info skips three offsets into the last
			// slot (slot 1+3 = 4); for music it simply takes the next slot, 4.
			position.x += !isStory?offset:offset * (numOfAswOpts==4? 2 : 3);
            buttonInfoScrt = ButtonS_UI.CreateButtonS(naviArea.transform, position, CyvibexController.ButtonTypes.Info, btnSize, CyvibexController.ButtonColors.Red, "", 0, 45);
            buttonInfoScrt.SubscribeOnButtonClick(OnButtonInfoScrt);



            // Keeps the background music position from before this scene plays anything.
            if (CyvibexController.backgroundAudio.audioSource != null) {
                Cyvibex.Common.Settings.BackgroundAudioTime = CyvibexController.backgroundAudio.audioSource.time;
            }

			if(!isStory) {
                // When a track ends, the path the audio reports is looked up among the purchased
                // icons and played as a new clip.
                CyvibexController.backgroundAudio.SubscribeOnEndPlay((audioPath) => {
					PlayAndSelectIconByPath(audioPath, false,true,false);
				});
				if(Features.HasFlag("enableBgMusicCheckBox")) {
					CreateBgMusicCheckBox();
				}
			}
		}
	
		protected override void OnBeforeLeavingTask () {
			if(DEBUG) Dbg.Log("BeforeLeavingTask()  audioSource =  "+(CyvibexController.backgroundAudio.audioSource?.ToString()), Color.magenta);
				
			
			// With no audio source there is nothing to hand over or stop, so the story/music flags
			// are left as they are too.
			if(CyvibexController.backgroundAudio.audioSource == null) {
				return;
			}

			// The callbacks are cleared first, so the controller no longer calls into this scene
			// once it is gone.
			CyvibexController.backgroundAudio.SubscribeOnEndPlay(null);
			CyvibexController.backgrdMusicController.SubscribeOnPlayStreamEvents(null, null, null, null, null, null, null, null);

			if(isStory) {
				Cyvibex.Common.Settings.MusicOn = musicBtnOnLastState;
				_StopAudio();
			}
			else {
				bool forceStopAudio = false;
				// A purchased track keeps playing after the scene as background music, with the
				// playlist saved if the mode is not One.
				if(playedMediaIdx>-1 && IsTrackIdxValid(playedMediaIdx) && mediaList[playedMediaIdx].isPurchased) {
					CyvibexController.backgrdMusicController.SetBackgroundMusicForPlay(mediaList[playedMediaIdx].mediaPath, true);
						SetPlayList(false);
				}
				else if(playedMediaIdx>-1) {
					// music is playing, but scene leaved => continue continous playback with old path!
					forceStopAudio = true;
					// An unpurchased preview must not become background music, so the previous
					// background path is put back and the audio is stopped.
					CyvibexController.backgrdMusicController.backgrdAudioPath = CyvibexController.backgrdMusicController.backgrdAudioPathPrev;
				}
					
				// If nothing is playing, the last start position is kept for the background music
				// and the source is stopped.
				if(!CyvibexController.backgroundAudio.audioSource.isPlaying) {
						if(musicTime>0) {
							Cyvibex.Common.Settings.BackgroundAudioTime = musicTime;
						}
					forceStopAudio = true; 
				} else if(playedMediaIdx>-1 && !mediaList[playedMediaIdx].isPurchased) {
					// restore <MusicOn> state
					Cyvibex.Common.Settings.MusicOn = musicBtnOnLastState;
				}
				if(forceStopAudio) {
					_StopAudio();
				}
			}
			CyvibexController.backgrdMusicController.IsAudioStory = false;
		}

		/// <summary>
		/// While paused, a click on the same purchased track resumes it and any other track with a
		/// path restarts playback. Otherwise, a click on the playing track pauses it, a click on
		/// the same paused source resumes it, and any other click stops the current track and
		/// starts the clicked one.
		/// </summary>
		protected override void OnIconBtnsClick (int btnIdx) {
			int idx = btnIdx;
			MediaIcon btnScrt = mediaList[idx];
			
			if(btnScrt!=null) {
			
				if(isPause) {
					if(playedMediaIdx == idx && mediaList[idx].isPurchased) {
						UnPauseAudio();
					}
					else {
						if(!string.IsNullOrEmpty(mediaList[idx].mediaPath)) { 
							StopAudio();
							playedMediaIdx = idx;
							PlayNewMusic(mediaList[idx].mediaPath, btnScrt);
						}
					}
				}
				else {
					if( playedMediaIdx==idx && CyvibexController.backgroundAudio.audioSource!=null && CyvibexController.backgroundAudio.audioSource.isPlaying) {
						PauseAudio();
					}
					else if(CyvibexController.backgroundAudio.audioSource!=null && CyvibexController.backgroundAudio.audioSource.isPausing && playedMediaIdx==idx) {
						UnPauseAudio();
					}
					else {
						if(!string.IsNullOrEmpty(mediaList[idx].mediaPath)) { 
							StopAudio();
							// The source is paused before the new stream starts; WebGL goes
							// through backgroundAudio.PauseAudio instead of the AudioSource.
							if(CyvibexController.backgroundAudio.audioSource!=null) {
								if(CyvibexController.isWebGl)
									CyvibexController.backgroundAudio.PauseAudio(0);
								else																
									CyvibexController.backgroundAudio.audioSource.Pause();
							}
							playedMediaIdx = idx;
							PlayNewMusic(mediaList[idx].mediaPath, btnScrt);
						}
					}
				}
			}
		}
		protected override void OnSceneUpdate() {
			if(CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.audioSource.isPlaying) {
				// CONTROL PLAYBACK>20 in case of  !mediaList[playedMediaIdx].isPurchased!!!!
				float playbackTime = CyvibexController.backgroundAudio.audioSource.time;
				// An unpurchased track is a preview: once past 21 seconds it is paused.
				if(playbackTime > 21 && IsTrackIdxValid(playedMediaIdx) && !mediaList[playedMediaIdx].isPurchased) {
					PauseAudio();
				}
				
				// Treats the last 0.1 s before FixedDur as the end. For example, with FixedDur
				// 180, any time from 179.9 up to but not including 180 resets the progress and,
				// when the source does not loop, marks the icon as stopped.
				if (playbackTime >= CyvibexController.backgroundAudio.FixedDur - 0.1f 
					&& playbackTime < CyvibexController.backgroundAudio.FixedDur) {
					ResetPlayProgress();
					if(!CyvibexController.backgroundAudio.audioSource.loop && IsTrackIdxValid(playedMediaIdx))
						mediaList[playedMediaIdx].Status = MediaIcon.StatusA.Stop;
				}
			}
			UpdatePlayProgress();
		}



		/// <summary>
		/// After payment the track's downloaded bytes are written to a file, a paused track
		/// resumes, and the playlist is rebuilt by force so that it includes the newly bought
		/// track.
		/// </summary>
		protected override void OnMediaAlreadyBeenPaid() {
			CyvibexController.backgrdMusicController.SetMusicOpen();
			CyvibexController.backgrdMusicController.StoreWWWBytesIntoFile();
			if(isPause)
				UnPauseAudio();
			if(!isStory) {
				SetPlayList(true);
			}
			Main.userListeningMusic = true;
		}

		/// <summary>
		/// Setting pausedAt to 0 makes the next PlayNewMusic start from the beginning; the track is
		/// restarted only if it was playing, otherwise it is left stopped.
		/// </summary>
		protected override void OnClickReplayButton(int iconIdx) {
			playedMediaIdx = iconIdx;
			if(CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.audioSource.IsValid) {
				bool prevIsPlaying = CyvibexController.backgroundAudio.audioSource.isPlaying;
				StopAudio();
					mediaList[playedMediaIdx].pausedAt = 0;
				if(prevIsPlaying) {
					PlayNewMusic(mediaList[playedMediaIdx].mediaPath, mediaList[playedMediaIdx]);
				}
			}
		}
		protected override void OnClickRewindDownButton(int iconIdx) {
			playedMediaIdx = iconIdx;
			RewindAudio(-5);
		}
		
		protected override void OnClickRewindUpButton(int iconIdx) {
			playedMediaIdx = iconIdx;
			RewindAudio(5);
		}

		/// <summary>
		/// Cycles LoopOne → Loop → Shuffle → LoopOne. Loop and Shuffle need more than one purchased
		/// track: with one or none, LoopOne stays put and Loop falls back to LoopOne. The source
		/// loops only in the One mode.
		/// </summary>
		void OnSwitchPlayModeButton(int idx) {
			
			if(playModeBtn.ButtonType==CyvibexController.ButtonTypes.LoopOne) {
				CyvibexController.backgrdMusicController.SaveToPlayList(CreatePurchasedMediaPaths()); 

				if(CyvibexController.backgrdMusicController.PlayListLength > 1) {
					playModeBtn.ButtonType = CyvibexController.ButtonTypes.Loop;
					CyvibexController.backgrdMusicController.PlayingListMode = BackgrdMusicController.PlayMode.All;
					if(CyvibexController.backgroundAudio.audioSource != null) CyvibexController.backgroundAudio.audioSource.loop = false;
				}
			}
			else if(playModeBtn.ButtonType==CyvibexController.ButtonTypes.Loop) {
				CyvibexController.backgrdMusicController.SaveToPlayList(CreatePurchasedMediaPaths()); 
				if(CyvibexController.backgrdMusicController.PlayListLength > 1) {
					playModeBtn.ButtonType = CyvibexController.ButtonTypes.Shuffle;
					CyvibexController.backgrdMusicController.PlayingListMode = BackgrdMusicController.PlayMode.Shuffle;
					if(CyvibexController.backgroundAudio.audioSource != null) CyvibexController.backgroundAudio.audioSource.loop = false;
					CyvibexController.backgrdMusicController.ShufflePlayList();
				}
				else {
					playModeBtn.ButtonType = CyvibexController.ButtonTypes.LoopOne;
					CyvibexController.backgrdMusicController.PlayingListMode = BackgrdMusicController.PlayMode.One;
					CyvibexController.backgrdMusicController.ResetPlayList();
					if(CyvibexController.backgroundAudio.audioSource != null) CyvibexController.backgroundAudio.audioSource.loop = true;
				}
			}
			else if(playModeBtn.ButtonType==CyvibexController.ButtonTypes.Shuffle) {
				playModeBtn.ButtonType = CyvibexController.ButtonTypes.LoopOne;
				CyvibexController.backgrdMusicController.PlayingListMode = BackgrdMusicController.PlayMode.One;
				CyvibexController.backgrdMusicController.ResetPlayList();
				if(CyvibexController.backgroundAudio.audioSource != null) CyvibexController.backgroundAudio.audioSource.loop = true;
			}
		}


		/// <summary>
		/// With a valid current track, the button pauses a track that is playing, whatever isSwOn
		/// is, and resumes a paused one only when switched on.
		/// </summary>
		void OnSwitchMusicButton(bool isSwOn) {
			if(IsTrackIdxValid(playedMediaIdx)) {
				if(!isPause && CyvibexController.backgroundAudio.audioSource!=null && CyvibexController.backgroundAudio.audioSource.isPlaying) {	
					_PauseAudio();
				}
				else if(isSwOn && isPause) {
					UnPauseAudio();
				}
			}
			else { // turn Music On/Off - if no music is played yet, this controls the future playback ...
					// With no track chosen yet, the switch only changes whether music plays from
					// now on.
					CyvibexController.SwitchMusicPlayback(isSwOn, false);
			}
		}

		/// <summary>
		/// In One mode the playlist is cleared. In the other modes the purchased paths are saved
		/// the first time, or whenever forceSet is true.
		/// </summary>
		private void SetPlayList(bool forceSet) {
				if(CyvibexController.backgrdMusicController.PlayingListMode != BackgrdMusicController.PlayMode.One) {
					if(!isPlayListSet || forceSet) {
						CyvibexController.backgrdMusicController.SaveToPlayList(CreatePurchasedMediaPaths()); 
						isPlayListSet = true;
					}
				}
				else {
					CyvibexController.backgrdMusicController.ResetPlayList(); 
				}
		}
		/// <summary>
		/// Called back by the controller once playback starts. It marks only the current icon as
		/// playing, and for a purchased track it seeks to that icon's pausedAt.
		/// </summary>
		private void PlayMusic(bool isLoop = true) {
				for(int i=0; i < mediaList.Count; i++)  {
					if(i == playedMediaIdx) {
						mediaList[playedMediaIdx].Status = MediaIcon.StatusA.Play;
					}
					else {
						mediaList[i].Status = MediaIcon.StatusA.Stop;
					}
				}
				isPause = false;
				if(musicBtnCtrl!=null) musicBtnCtrl.SetState(true);

				if(IsTrackIdxValid(playedMediaIdx)) {
					if(CyvibexController.backgroundAudio.audioSource != null && mediaList[playedMediaIdx].isPurchased) {
						CyvibexController.backgroundAudio.audioSource.time = mediaList[playedMediaIdx].pausedAt;
					}
				}
		}




		private void PauseAudio()
		{
			_PauseAudio();
			
				if(musicBtnCtrl!=null) {
					musicBtnCtrl.SetState(false);
					if(playModeBtn!=null) playModeBtn.EnableButtonUI(true);
				}
		}
		/// <summary>
		/// Pauses without touching the UI buttons and reads audioSource.time, so
		/// backgroundAudio.audioSource must be set. The position is stored by icon Id through
		/// UpdatePausedAt, so a later play resumes there and SaveSceneResult writes it.
		/// </summary>
		private void _PauseAudio()
		{	
			if(CyvibexController.isWebGl)
				CyvibexController.backgroundAudio.PauseAudio(0);
			else																
				CyvibexController.backgroundAudio.audioSource.Pause();
			if(IsTrackIdxValid(playedMediaIdx)) {	
				mediaList[playedMediaIdx].Status = MediaIcon.StatusA.Pause;			
				UpdatePausedAt(mediaList[playedMediaIdx].Id, CyvibexController.backgroundAudio.audioSource.time);
			}

			isPause = true;
		}



		private void UnPauseAudio() {
			if(CyvibexController.backgroundAudio.audioSource != null) {
				CyvibexController.backgroundAudio.audioSource.UnPause();
			}

			isPause = false;
			if(IsTrackIdxValid(playedMediaIdx)) 
				mediaList[playedMediaIdx].Status = MediaIcon.StatusA.Play;
			if(musicBtnCtrl!=null) musicBtnCtrl.SetState(true);
		}



		/// <summary>
		/// StopAudio adds the UI and state resets on top of _StopAudio, which OnBeforeLeavingTask
		/// calls on its own.
		/// </summary>
		private void StopAudio() {
			_StopAudio();
			ResetPlayProgress();
			isSetStop = true;
			isPause = false;

			if(musicBtnCtrl!=null) musicBtnCtrl.SetState(false);
		}
		private void _StopAudio() {
			if(CyvibexController.backgroundAudio.audioSource != null) {
				if(IsTrackIdxValid(playedMediaIdx)) {
					// The position is saved before the stream is stopped, while the time can still
					// be read.
					UpdatePausedAt(mediaList[playedMediaIdx].Id, CyvibexController.backgroundAudio.audioSource.time);
				}
				if(PlayStreamAudioCo!=null) CyvibexController.backgrdMusicController.StopPlayStreamAudioIe();
				CyvibexController.backgroundAudio.StopAudio();

				// Nulling the source makes every later audioSource check treat the scene as having
				// nothing loaded.
				CyvibexController.backgroundAudio.audioSource = null;
				SetProgress(-1f);
			}
		}
		/// <summary>
		/// Works only on a started stream whose track is downloaded, and clamps the new time to
		/// [0.01, dur-0.05]. For example, 3 s rewound by 5 gives 0.01, and 118 s forwarded by 5 on
		/// a 120 s track gives 119.95.
		/// </summary>
		private void RewindAudio(float sec) {
			if(PlayStreamAudioCo!=null && CyvibexController.backgroundAudio.audioSource != null && mediaList[playedMediaIdx].IsDownloaded) {
				float dur = CyvibexController.backgroundAudio.audioSource.duration;
				float time = CyvibexController.backgroundAudio.audioSource.time += sec;
				if(time < 0.01f) {
					time = 0.01f;
				}
				else if(time > dur-0.05f) time = dur-0.05f;
					
				CyvibexController.backgroundAudio.audioSource.time = time;
				UpdatePlayProgress(true);
			}
		}


		/// <summary>
		/// Does nothing without a valid playedMediaIdx, so callers set playedMediaIdx before
		/// calling. The current background path is kept as backgrdAudioPathPrev, which
		/// OnBeforeLeavingTask restores for unpurchased tracks.
		/// </summary>
		public void PlayNewMusic(string audioPath, MediaIcon icon, bool isSetPause=false, bool isNewClip = true) {
			if(!string.IsNullOrEmpty(audioPath)) {
				if(!IsTrackIdxValid(playedMediaIdx)) return;
				else if(!string.IsNullOrEmpty(CyvibexController.backgrdMusicController.backgrdAudioPath))
					CyvibexController.backgrdMusicController.backgrdAudioPathPrev = CyvibexController.backgrdMusicController.backgrdAudioPath;

				if(!mediaList[playedMediaIdx].isPurchased) {
					string price = icon.GetScore();

					int value = 0;
					// If the icon's score text does not parse, value stays 0 and the hint shows 0.
					Int32.TryParse(price, out value);

					ShowHintDescription(value, "PlayMusic", "", CyvibexController.padding);
				}
				else if(!isStory) {
					SetPlayList(false);
					if(playModeBtn!=null) playModeBtn.EnableButtonUI(true);
				}

				if(!CyvibexController.isWebGl && !Storage.FileExists(audioPath) && !mayDoStreamingPlayback) 
					return;

				// pausedAt is also handed to the controller as the start time; a value of -1 falls
				// back to the source's current time.
				musicTime = CyvibexController.backgrdMusicController.playTime = mediaList[playedMediaIdx].pausedAt;
				if(musicTime == -1 && CyvibexController.backgroundAudio.audioSource != null) {
					musicTime = CyvibexController.backgroundAudio.audioSource.time;
				}



				// A new stream starts only for a different path or when nothing is playing;
				// otherwise the same track keeps playing and only the icon changes.
				if(audioPath != CyvibexController.backgrdMusicController.backgrdAudioPath 
					|| CyvibexController.backgroundAudio.audioSource == null || !CyvibexController.backgroundAudio.audioSource.isPlaying) {

						PlayStreamAudioCo = CyvibexController.backgrdMusicController.PlayStreamAudio(audioPath, isSetPause, isNewClip,
																						 		isStory, mediaList[playedMediaIdx].isPurchased);
				}
				else {
					SetIconPlayState();
				}


				// The callbacks are registered on every call and replace any registered before.
				CyvibexController.backgrdMusicController.SubscribeOnPlayStreamEvents(PlayMusic, 
														PauseAudio, SetIconPlayState, IconPlayButtonSetEnable,
														SetProgress, SetPlayProgress, 
														OnLoadMedia, SetStop);
				isPause = false;
			}

		}

		private void SetPlayProgress(bool isInit) {
			if(isInit) {
				InitPlayProgress();
			} else {
				UpdatePlayProgress(true);
			}
		}

		/// <summary>
		/// The controller reports the loaded state here. A loaded track is flagged as downloaded,
		/// may be shared if purchased, and shows its play controls if it is playing.
		/// </summary>
		private void OnLoadMedia(bool value) {
			clipIsLoaded = value;
			if(value && playedMediaIdx>-1 && mediaList[playedMediaIdx].iconButton!=null) {
				mediaList[playedMediaIdx].isDownloded = true;
				if(mediaList[playedMediaIdx].isPurchased) {
					if(task.allowSharingAndSaving) {
						mediaList[playedMediaIdx].CanBeShared();
					}
				}
				if(mediaList[playedMediaIdx].Status == MediaIcon.StatusA.Play) {
					mediaList[playedMediaIdx].UnfoldPlayControl(mediaList[playedMediaIdx].isPurchased);
				}
			}
		}
		private void SetStop(bool value) {
			isSetStop = value;
		}
		private void SetProgress(float p) {
			if(IsTrackIdxValid(playedMediaIdx) && mediaList[playedMediaIdx].iconButton!=null) {
				mediaList[playedMediaIdx].iconButton.GetComponent<MediaIcon>()?.UpdateProgress(p);
			}
		}
		private void InitPlayProgress() {
			if(DEBUG) Dbg.Log("------ InitPlayProgresss! ", Color.magenta);
			ResetPlayProgress();
		}
		private void ResetPlayProgress() {
			if(IsTrackIdxValid(playedMediaIdx)) 
				mediaList[playedMediaIdx].UpdatePlayProgress(-1);
		}

		/// <summary>
		/// When playback progress falls to between 10 and 20, isAnalyticSend is cleared, so a
		/// replay that passes ListenedThreshold again sends analytics again.
		/// </summary>
		private void UpdatePlayProgress(bool isForce=false) {
			if(CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.audioSource.IsValid && IsTrackIdxValid(playedMediaIdx)) {
				if(CyvibexController.backgroundAudio.audioSource.isPlaying)  {
					if(CyvibexController.backgroundAudio.playProgress >= 10 && CyvibexController.backgroundAudio.playProgress < 20) {
						isAnalyticSend = false;
					}
					if(!isAnalyticSend 
						&& CyvibexController.backgroundAudio.playProgress >= AudioControlBase.ListenedThreshold 
					) {
							SendPlaybackAnalytics();
							isAnalyticSend = true;
					}

					mediaList[playedMediaIdx].UpdatePlayProgress(CyvibexController.backgroundAudio.playProgress);
				}
				else {
					// When a music track is neither paused nor stopped on purpose, does not loop,
					// and a clip is held, that clip is put back on the source as a loop and
					// played.
					if(!isStory && !CyvibexController.backgroundAudio.audioSource.isPausing && !isSetStop 
						&& !CyvibexController.backgroundAudio.audioSource.loop && clip != null) {
							CyvibexController.backgroundAudio.audioSource.clip = clip;
							CyvibexController.backgroundAudio.audioSource.loop = true;
							clip = null;
							CyvibexController.backgroundAudio.audioSource.Play();
					}
				}
			}
		}

		/// <summary>
		/// Only a purchased icon with exactly this path is selected. Otherwise, outside result
		/// loading, the path is streamed directly, looping when the mode is One.
		/// </summary>
		private void PlayAndSelectIconByPath(string audioPath, bool isPausing=false, bool isNewClip=true, bool isLoadResult=false) {
			if(string.IsNullOrEmpty(audioPath)) {
				return;
			}
			int idx = mediaList.FindIndex( (m) => m.mediaPath==audioPath && m.isPurchased );
			if(idx>=0) {
				playedMediaIdx = idx;
				PlayNewMusic(mediaList[idx].mediaPath, mediaList[idx], isPausing, isNewClip);
				UpdateScrollPosition(mediaList[idx]);
			} else {
				if(!isLoadResult) 
					CyvibexController.backgrdMusicController.PlayStreamAudio(audioPath, false, true, false, true,
						CyvibexController.backgrdMusicController.PlayingListMode == BackgrdMusicController.PlayMode.One);
			}
		}

		/// <summary>
		/// Saves nothing until at least one icon is purchased. For example, A paused at 12.5 and B
		/// never played give "A:12.50;B:0;".
		/// </summary>
		protected override void SaveSceneResult () {
			if(PreviewMode) return;
			if(task==null) {
				Debug.LogWarning("no task init, can't save result!");
				return;
			}
			if(mediaList.FindIndex((m) => m.isPurchased) == -1 ) {
				return;
			}
			string answersIdxsStr = string.Empty;
			TaskChooseAnswersResult tsr;

			foreach(var m in mediaList) {
				if(m.isPurchased) {
					answersIdxsStr += m.Id+":"+(m.pausedAt>0? m.pausedAt.ToString("N2") : "0")+";";
				}
			}

			// The first save turns OpenedNeverPlayed into FullyViewed and shows the star score on
			// exit.
			if(currStatus == TaskResult.Status.OpenedNeverPlayed) {
				bShowStarScoreOnExit = true;
				currStatus =  TaskResult.Status.FullyViewed;
			} 
			tsr = new TaskChooseAnswersResult(task.taskId);

			if(!string.IsNullOrEmpty(answersIdxsStr)) {

				// The live source time is used only when the clip has loaded; otherwise the
				// controller's last playTime is kept.
				CyvibexController.backgrdMusicController.playTime = CyvibexController.backgroundAudio != null 
																				&& clipIsLoaded
																				&& CyvibexController.backgroundAudio.audioSource != null ? CyvibexController.backgroundAudio.audioSource.time : 
																				CyvibexController.backgrdMusicController.playTime;
				if(DEBUG) Dbg.Log("*** SaveResult !!! taskId = "+tsr.taskId+" result.answersStr = "+result.answersStr+" answersIdxsStr = "+answersIdxsStr, Color.magenta);
				tsr.answersStr = answersIdxsStr;
				if(CyvibexController.backgrdMusicController.playTime > 0 && IsTrackIdxValid(playedMediaIdx) && mediaList[playedMediaIdx].isPurchased) {
					tsr.playTime = CyvibexController.backgrdMusicController.playTime;
					tsr.playAudioPath = mediaList[playedMediaIdx].mediaPath;
				}
				
			} 
			else {
				tsr.answerIds = null; 
				answersIdxsStr = string.Empty;
			}
			SaveCurrentResult(tsr);
		}

		/// <summary>
		/// Any icon whose file is already downloaded counts as purchased, even without a saved
		/// entry.
		/// </summary>
		protected override void LoadResult () {
			foreach(MediaIcon icon in mediaList) {
				if(icon!=null && icon.IsDownloaded) {
					icon.isDownloded = true;
					icon.isPurchased = true;
					icon.Paid();
					if(task.allowSharingAndSaving) {
						icon.CanBeShared();
					}
					if(icon.Status == MediaIcon.StatusA.Play) {
						icon.UnfoldPlayControl(icon.isPurchased);
					}
				}
			}

			string audioPath = isStory ? "" : CyvibexController.backgrdMusicController.backgrdAudioPath;

			bool forceMusicOn = false;
			bool forcePlay = false;
			if(result != null && !string.IsNullOrEmpty(result.answersStr)) {
				string[] savedIdxs = result.answersStr.Split(new char[]{';'},  StringSplitOptions.RemoveEmptyEntries);
				
				foreach(string id in savedIdxs) {
					string[] parts = new string[]{ id, null } ;
					// An entry without ':' leaves parts[1] null, so the icon is marked paid but
					// its pausedAt is left alone. For example, "A:12.50" gives Id "A" and pausedAt
					// 12.5.
					if(id.IndexOf(':')>-1)
						parts = id.Split(':');


					int i = mediaList.FindIndex((a) => a.Id == parts[0]);
					if(i>-1) {
						
						mediaList[i].isPurchased = true;
						mediaList[i].Paid();
						float val;
						if(!string.IsNullOrEmpty(parts[1]) && float.TryParse(parts[1], out val)) {
							mediaList[i].pausedAt = val;
						}
					}
				}
				
				// With global music off, both flags are passed on to PlayAndSelectIconByPath as
				// its isPausing and isNewClip arguments.
				if(!Cyvibex.Common.Settings.MusicOn) {
					forceMusicOn = true;
					forcePlay = true;
				}

				if(DEBUG) Dbg.Log("LOAD "+(isStory?"STORY":"MUSIC")+" SCENE ************* ----->   playTime =  "+CyvibexController.backgrdMusicController.playTime, Color.magenta);
			} else {
				Dbg.Log(" LoadResult = NULL", Color.green);
			}

			// For a story audioPath is empty, so nothing is resumed.
			PlayAndSelectIconByPath(audioPath, forceMusicOn, forcePlay, true);

			return;
		}
	}
}
