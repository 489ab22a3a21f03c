/*
 * Shows a reading task's text, images and optional Spine animations in a scrolling TextViewer,
 * highlights words in step with a voiceover, and saves the reader's own word selections and scroll
 * position. Start builds the timestamp table and asks for the layout areas. SetAreas,
 * TexturesLoaded and CreateTextViewer then run as a chain of callbacks, each loading one kind of
 * content before the viewer is built from all of them. Update tracks playback each frame and feeds
 * the audio time to HighlightTimestampWord, which walks pWords forward using the shared cursors
 * wIdx and prevPIdx. SaveResult and ApplyResult write and read selections as text strings;
 * playback clears the selections while it runs and restores them when it pauses or ends.
 */
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyvibex.TaskScripts {

	public class TaskTextReaderScript : TaskScript {

		/// <summary>
		/// One voiceover word with the audio interval, in seconds, in which it is spoken;
		/// HighlightTimestampWord tests the audio time against startTime..endTime inclusive.
		/// </summary>
		public struct VOTimeStamp {
			public string word;
			public float startTime;
			public float endTime;
		}

		/// <summary>
		/// Lowercased text of one word in a text paragraph, with its paragraph index and its index
		/// inside that paragraph; CreateTextViewer fills these once, in reading order.
		/// </summary>
		public struct ParagraphWords {
			public int pIdx;
			public string word;
			public int wIdx;
		}

		private List<ParagraphWords> pWords = new List<ParagraphWords>();
		private TaskFillBlanks task;
		private List<GameObject> textViewerItems = new List<GameObject>();
		private TextViewer textViewer;
		private string additionalData = string.Empty;
		/// <summary>
		/// Width available to content; TexturesLoaded scales down any image wider than this to fit
		/// it.
		/// </summary>
		private static readonly float contentWidth = CyvibexController.ScreenWidth - 16 * CyvibexController.padding * Mathf.Pow(CyvibexController.safeAspect,2.2f);
		private float contentBottomExtend;
		private Color timestampsHighlightColor;
		private Color bgColor, fontColor, markerColor;
		private bool hasVoiceover;
		private bool isBtnTimerSetted;
		private VOTimeStamp[] timeStamps;
		/// <summary>
		/// Seconds a highlighted word stays in the trailing highlight span before it drops out.
		/// </summary>
		private static readonly float timestampsHighlightDelay = 0.55f;
		/// <summary>
		/// Index of a highlighted word within the current paragraph and the Time.time when it was
		/// highlighted; entries are added in time order, so the oldest is first.
		/// </summary>
		private struct HightLightStamp { public float time; public int idx; }
		private List<HightLightStamp> highlightStamps = new List<HightLightStamp>();
		private ButtonS_UI voBtn;
		/// <summary>
		/// Timestamp most recently highlighted; its endTime tells whether a later frame still falls
		/// inside the same word.
		/// </summary>
		private VOTimeStamp ts;
		/// <summary>
		/// wIdx is the position in pWords where the next match search starts, and prevPIdx is the
		/// paragraph whose marks are cleared when highlighting moves on; OnVOBtnClick resets both
		/// to 0 for a new playback.
		/// </summary>
		private int wIdx, prevPIdx;
		private ParagraphWords highlightStampPw;
		/// <summary>
		/// Playback state seen in earlier frames, so Update acts only on changes between playing,
		/// paused and ended.
		/// </summary>
		private bool voIsPlaying, voIsPausing;

		void Start() {
			task = InitCurrentTask() as TaskFillBlanks;

			if (task == null) {
				return;
			}

			//init voiceovers data
			if (task.voiceoverTsDatas != null) {
				int len = task.voiceoverTsDatas.Length;
				timeStamps = new VOTimeStamp[len];
				for (int i = 0; i < len; i++) {
					// Each word is passed through TextViewer.TypographTextProc before it is
					// stored, so later matching compares processed words.
					timeStamps[i].word = TextViewer.TypographTextProc(task.voiceoverTsDatas[i].word);
					timeStamps[i].startTime = task.voiceoverTsDatas[i].startTime;
					timeStamps[i].endTime = task.voiceoverTsDatas[i].endTime;
				}
			} else {
				// With no timestamp data the array is empty, so HighlightTimestampWord never finds
				// a word to highlight.
				timeStamps = new VOTimeStamp[0];
			}

			// Default highlight color; SetAreas replaces it when the work area sets
			// selectedItemsBgColor.
			timestampsHighlightColor = ColorUtils.HexToColor("FFFF86");

			//clears this task markers and score to beUsed as standart markers
			task.hintsProp.Clear();
			task.isAnswersItemAlwaysCorrect = true;
			task.AnswerStarsCount = 0;
			task.autoHandHintOffForLevel = 0;

			//check this task have voiceover
			if (!string.IsNullOrEmpty(task.voiceoverAudioPath)) {
				hasVoiceover = true;
			}

			//prepare
			LoadTaskAreas(new TaskAreas(SetAreas));
			// SetAreas is passed as the area callback and starts the loading chain that ends in
			// CreateTextViewer.
			SetTask();
		}

		/// <summary>
		/// Turns off the done panel and the star score, and always calls the base with true,
		/// whatever argument is passed.
		/// </summary>
		public override void RunTask(bool isRunPlayVoiceover = true) {
			isShowDonePanelOnDone = false;
			bShowStarScoreOnExit = false;
			forceHideDonePanelForOldNav = true;
			base.RunTask(true);
		}

		/// <summary>
		/// Only areas named "work" are read. A font, marker or highlight color equal to
		/// default(Color) keeps the current value, and a copied one gets alpha 1. bgColor is always
		/// copied.
		/// </summary>
		void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider) {
			for (int i = 0; i < areasData.Length; i++) {
				if (areasData[i].name == "work") {
					if (areasData[i].fontColor != default(Color)) { fontColor = areasData[i].fontColor; fontColor.a = 1f; }
					bgColor = areasData[i].bgColor;
					if (areasData[i].itemsBgColor != default(Color)) { markerColor = areasData[i].itemsBgColor; markerColor.a = 1f; }
					if (areasData[i].selectedItemsBgColor != default(Color)) { timestampsHighlightColor = areasData[i].selectedItemsBgColor; timestampsHighlightColor.a = 1f; }
				}
			}

			//load images
			string[] sprPaths = new string[task.fbImages.Length];
			for (int i = 0; i < task.fbImages.Length; i++) {
				sprPaths[i] = task.fbImages[i].imagePath;
			}
			// The paths keep the order of task.fbImages, so TexturesLoaded can pair texture i with
			// fbImages[i].key.
			Storage.GetTextures(sprPaths, TexturesLoaded);
		}

		void TexturesLoaded(Texture2D[] textures) {
			int len = textures.Length;
			for (int i = 0; i < len; i++) {
				// Example: with contentWidth 1000, a 1250×500 texture gets scale 0.8 and becomes a
				// 1000×400 sprite; narrower textures keep their size.
				float scale = textures[i].width > contentWidth ? contentWidth / textures[i].width : 1;
				textViewerItems.Add(SunSprite.CreateSpriteFromTexture(task.fbImages[i].key, transform, new Vector2(textures[i].width, textures[i].height) * scale, textures[i], false, true, anchor: TaskUtils.Anchor.MiddleCenter).gameObject);
			}
			//load spine
			if (task.prSpines != null && task.prSpines.Length > 0) {
				// additionalData becomes "spine" followed by one line per skeleton in the form
				// key;idle animation;tap animation, and is handed to TextViewer.Create.
				StringBuilder sb = new StringBuilder("spine", 100);
				foreach (prSpine spine in task.prSpines) {
					sb.Append("\n" + spine.key + ";" + spine.animationOnIdle + ";" + spine.animationOnTap);
				}
				additionalData = sb.ToString();
				// CreateTextViewer is the callback once the skeletons are loaded; without spines
				// it is called directly with nulls.
				gameObject.AddComponent<SpineTask>().LoadSpineSkeletons(task.prSpines, null, null, Vector2.one, CreateTextViewer);
			} else {
				CreateTextViewer(null, null);
			}
		}

		void CreateTextViewer(GameObject[] skeletons, SpineLoader.cSkeleton[] sks) {
			if (skeletons != null && skeletons.Length > 0) {
				textViewerItems.AddRange(skeletons);
			}
			Vector2 vSize = new Vector2(50, 50); //create custom button size for voiceover button app
			//apply bottom padding
			contentBottomExtend = 4 * CyvibexController.padding + CyvibexController.GetNaviBarHeight();
			// With a voiceover, the bottom margin grows by one padding plus half the button height
			// to leave room for the play button.
			if (hasVoiceover) { contentBottomExtend = 5 * CyvibexController.padding + CyvibexController.GetNaviBarHeight() + vSize.y / 2; }
			Vector2 size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
			TextViewer.Flag flags = TextViewer.Flag.ConvertToSuperscript | TextViewer.Flag.SelectVerses;
			// Word-separating spaces are used for every language except Chinese.
			if (Settings.Language != "zh") { flags |= TextViewer.Flag.WithSpaces; }
			textViewer = TextViewer.Create(transform, new Vector3(0, 0, 0), size, task.text, contentWidth, textViewerItems.ToArray(), new Vector2(0, contentBottomExtend), flags, task.fontSizeMultiplyer, bgColor, fontColor, true, additionalData);
			textViewer.SliderConstraints = new Vector2(-size.y + CyvibexController.GetNaviBarHeight() + CyvibexController.padding, -CyvibexController.padding);
			textViewer.MarkColor = markerColor;

			//save words data for voiceover highlight
			for (int p = 0; p < textViewer.ParagraphsList.Count; p++) {
				TextViewer.Paragraph paragraph = textViewer.ParagraphsList[p];
				// Only text paragraphs go into pWords, but pIdx stays the index in ParagraphsList,
				// so it can address the paragraph directly.
				if (paragraph.type != TextViewer.ParagraphType.Text) { continue; }
				ISunText iText = paragraph.obj.GetComponent<ISunText>();
				List<TextViewer.ParagraphWord> words = paragraph.words;
				ParagraphWords pWord = new ParagraphWords();
				for (int i = 0; i < words.Count; i++) {
					int sIdx = words[i].startIdx;
					// endIdx is inclusive: startIdx 4 and endIdx 8 give a 5-character word.
					int count = words[i].endIdx - words[i].startIdx + 1;
					pWord.word = iText.text.Substring(sIdx, count).ToLowerInvariant();
					pWord.wIdx = i;
					pWord.pIdx = p;
					pWords.Add(pWord);
				}
			}

			//apply results
			TaskFillBlanksResult res = LoadResult();
			// True when there is no saved result or its status is not Done. In that case, with a
			// voiceover, selection is disabled, saved selections are not applied, and the button
			// starts with the Sound icon instead of SmallStop.
			bool isDone = res == null || res.status != TaskResult.Status.Done;
			if (hasVoiceover && isDone) {
				textViewer.Flags |= TextViewer.Flag.DisableSelection;
				CyvibexController.voiceOverAudio.SubscribeOnEndPlay((string s) => {
					voBtn.ButtonType = CyvibexController.ButtonTypes.Play;
				});
			} else {
				ApplyResult(res);
			}

			//create voiceover plya/pause button
			if (hasVoiceover) {
				voBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(0, -CyvibexController.ScreenHeight / 2 + contentBottomExtend - vSize.y, -100), isDone ? CyvibexController.ButtonTypes.Sound : CyvibexController.ButtonTypes.SmallStop, vSize, CyvibexController.ButtonColors.Red);
				voBtn.SubscribeOnButtonClick(OnVOBtnClick);
			}
		}

		void HighlightTimestampWord(float time) {
			bool needToRemove = false;
			string wordMatch;
			for (int i = 0; i < timeStamps.Length; i++) {
				// Takes the first timestamp whose interval contains the time; the outer break then
				// ends the scan.
				if (timeStamps[i].startTime <= time && timeStamps[i].endTime >= time) {
					// A timestamp with the same endTime as the last one is skipped, so a word is
					// handled once however many frames fall inside its interval.
					if (ts.endTime == timeStamps[i].endTime) { continue; }//does not need highlight yet
					// A repeated word, such as "the" said twice in a row, moves the search start
					// past the previous match, so the next occurrence is found instead of the same
					// one again.
					if (ts.word == timeStamps[i].word) { wIdx++; }
					ts = timeStamps[i];
					//find and highlight paragraph
					for (int j = wIdx; j < pWords.Count; j++) {
						highlightStampPw = pWords[j];
						bool isMatching = false;
						wordMatch = ts.word.Trim().Replace(' ', TextUtils.spaceNoBreake).ToLowerInvariant();
						//does this paragraph have match timestamp word?
						if (new Regex(@"(\W|^)" + Regex.Escape(wordMatch) + "(\\W|$)").IsMatch(highlightStampPw.word)) { isMatching = true; }
						if (isMatching) {
							//clear prev paragraph highlight
							if (highlightStampPw.pIdx != prevPIdx) {
								highlightStamps.Clear();
								textViewer.ClearParapgraphMarks(textViewer.ParagraphsList[prevPIdx]);
								prevPIdx = highlightStampPw.pIdx;
							}
							wIdx = j;
							//hightlight this word and add it to highlighted list
							textViewer.SelectWords(textViewer.ParagraphsList[highlightStampPw.pIdx], (highlightStamps.Count > 0 ? highlightStamps[0].idx : highlightStampPw.wIdx), highlightStampPw.wIdx, true, timestampsHighlightColor);
							HightLightStamp hlst;
							hlst.idx = highlightStampPw.wIdx;
							hlst.time = Time.time;
							highlightStamps.Add(hlst);
							// Scrolls only when the content is taller than 90% of the view,
							// centering the word's first bounds within the clamped range.
							if (textViewer.ContenSize.y > 0.9f * textViewer.ViewSize.y) {
								float viewPos = Mathf.Clamp(-(textViewer.ParagraphsList[highlightStampPw.pIdx].words[highlightStampPw.wIdx].boundsList[0].center.y),
								                            0f, textViewer.ContenSize.y - CyvibexController.ScreenHeight + textViewer.ViewSize.y / 2);		//make zero anchor to center
								textViewer.ScrollPosition = viewPos - textViewer.ViewSize.y / 2;	//make center to top anchor
							}
							break;
						}
					}
					break;
				}
			}
			//remove older highlighted words
			for (int i = 0; i < highlightStamps.Count; i++) {
				// Example: words highlighted at 0.0, 0.3 and 0.6 s; at 0.6 the first is more than
				// 0.55 s old and is removed, so the span is redrawn from the second word.
				if (Time.time - highlightStamps[i].time > timestampsHighlightDelay) {
					highlightStamps.RemoveAt(i);//the list already is positioned by time, so remove only one
					i--;
					needToRemove = true;
				}
			}
			if (needToRemove) {
				// Redraws the span after expiry, using the last matched paragraph and word.
				textViewer.SelectWords(textViewer.ParagraphsList[highlightStampPw.pIdx], (highlightStamps.Count > 0 ? highlightStamps[0].idx : highlightStampPw.wIdx), highlightStampPw.wIdx, true, timestampsHighlightColor);
			}
		}

		/// <summary>
		/// While audio plays, a click pauses it and shows Play. Otherwise it saves the selections,
		/// resets the highlight cursors, clears all selections and starts playback with matching
		/// from the first word.
		/// </summary>
		void OnVOBtnClick(int num) {
			if (CyvibexController.voiceOverAudio != null) {
				if (CyvibexController.voiceOverAudio.IsPlaying()) {
					CyvibexController.voiceOverAudio.PauseAudio();
					CyvibexController.voiceOverAudio.SubscribeOnEndPlay(null);
					voBtn.ButtonType = CyvibexController.ButtonTypes.Play;
				} else {
					// Saved before the selections are cleared, so they can be restored when
					// playback pauses or ends.
					SaveResult();
					hasVoiceover = true;
					wIdx = 0;
					prevPIdx = 0;
					for (int i = 0; i < textViewer.ParagraphsList.Count; i++) {
						textViewer.ClearParapgraphSelection(textViewer.ParagraphsList[i], false);
					}
					textViewer.Flags |= TextViewer.Flag.DisableSelection;
					CyvibexController.voiceOverAudio.PlayAudio(false);
					CyvibexController.voiceOverAudio.SubscribeOnEndPlay((string s) => {
						voBtn.ButtonType = CyvibexController.ButtonTypes.Play;
					});
					voBtn.ButtonType = CyvibexController.ButtonTypes.Pause;
				}
			}
		}

		void Update() {
			if (!InitBaseTaskUpdate()) { return; }
			if (textViewer == null) {
				return;
			}

			if (hasVoiceover && CyvibexController.voiceOverAudio.audioSource != null) {
				if (CyvibexController.voiceOverAudio.audioSource.isPlaying) {
					if (!voIsPlaying) {
						voIsPlaying = true;
						// Selection is disabled on the first playing frame only.
						textViewer.Flags |= TextViewer.Flag.DisableSelection;
					}
					// On resuming after a pause, selections made during the pause are saved and
					// then cleared for highlighting.
					if (voIsPausing) {
						voIsPausing = false;
						SaveResult(); //save continue result if we have
						for (int i = 0; i < textViewer.ParagraphsList.Count; i++) {
							textViewer.ClearParapgraphSelection(textViewer.ParagraphsList[i], false);
						}
					}
					if (!float.IsNaN(CyvibexController.voiceOverAudio.audioSource.time)) {
						// The audio time is advanced by 0.1 s, so the highlight runs slightly
						// ahead of the sound.
						HighlightTimestampWord(CyvibexController.voiceOverAudio.audioSource.time + 0.1f);
					}
					// voiceover duration disable
					if (AppConfig.DisableFwdBtnUntilDoneSlideShow && !float.IsNaN(CyvibexController.voiceOverAudio.audioSource.duration) && !isBtnTimerSetted) {
						// The forward-button timer is set once, with the duration cut to whole
						// seconds (42.7 s gives 42).
						frwButtonTScript.SetCircleTimer((int)CyvibexController.voiceOverAudio.audioSource.duration, false, CyvibexController.ButtonTypes.NoIcon);
						isBtnTimerSetted = true;
					}
				} else if (CyvibexController.voiceOverAudio.audioSource.isPausing || CyvibexController.voiceOverAudio.audioSource.time >= CyvibexController.voiceOverAudio.audioSource.duration) {
					//remove all marks and restore results
					if (voIsPlaying) {
						// Runs only on the first frame after playing stops: highlight marks are
						// cleared in every paragraph and the saved selections are restored.
						voIsPlaying = false;
						for (int i = 0; i < textViewer.ParagraphsList.Count; i++) {
							textViewer.ClearParapgraphMarks(textViewer.ParagraphsList[i]);
						}
						ApplyResult(LoadResult());
					}
					
					//set Result status
					if (CyvibexController.voiceOverAudio.audioSource.isPausing) {
						// A pause counts as FullyViewed and marks a pending resume. Reaching the
						// end counts as Done and clears hasVoiceover, so this block no longer
						// runs.
						currStatus = TaskResult.Status.FullyViewed;
						voIsPausing = true;
					} else {
						currStatus = TaskResult.Status.Done;
						hasVoiceover = false;
					}
					// The reader can select words again whenever playback is paused or finished.
					textViewer.Flags &= ~TextViewer.Flag.DisableSelection;
				}
			}
			// Scrolling to the bottom, minus the bottom margin, also completes the task.
			if (currStatus != TaskResult.Status.Done && textViewer.ScrollPosition >= (textViewer.ContenSize.y - CyvibexController.ScreenHeight - contentBottomExtend)) {
				currStatus = TaskResult.Status.Done;
			}

			textViewer.UpdateTextViewer();
		}

		public override void SaveResult() {
			// Nothing is saved during playback, in preview, before loading is done or without a
			// viewer.
			if (PreviewMode || !_loaded || textViewer == null || voIsPlaying) { return; }
			if (task == null) {
				Debug.LogWarning("no current task init, can't save result!");
				return;
			}
			TaskFillBlanksResult result = new TaskFillBlanksResult(task.taskId);
			result.scrollPos = textViewer.ScrollPosition;
			//save selected words
			result.fills = new List<string>();
			int idx = 0;
			foreach (TextViewer.Paragraph paragraph in textViewer.ParagraphsList) {
				if (paragraph.markSelections.Count > 0) {
					// Each paragraph with marks becomes "index:(start-end)(start-end)", for
					// example "2:(0-4)(10-12)"; the index counts every paragraph in
					// ParagraphsList, not only text ones.
					string str = idx.ToString() + ":";
					foreach (TextViewer.Mark m in paragraph.markSelections) {
						str += "(" + m.startIdx + "-" + m.endIdx + ")";
					}
					result.fills.Add(str);
				}
				idx++;
			}
			SaveCurrentResult(result);
		}

		private TaskFillBlanksResult LoadResult() {
			return LessonResult.GetTaskResult(task) as TaskFillBlanksResult;
		}

		/// <summary>
		/// Restores the scroll position and re-parses each string written by SaveResult. A
		/// paragraph index that fails to parse or lies outside ParagraphsList skips that string,
		/// and a range bound that fails to parse becomes 0.
		/// </summary>
		private void ApplyResult(TaskFillBlanksResult result) {
			if (result == null) { return; }
			textViewer.ScrollPosition = result.scrollPos;
			if (result.fills != null && result.fills.Count > 0) {
				foreach (string fill in result.fills) {
					//paragraph index : (from-to) ranges
					string str = fill.Split(':')[0];
					int pIdx = int.MaxValue;
					if (int.TryParse(str, out pIdx) && pIdx < textViewer.ParagraphsList.Count) {
						string[] coords = fill.Split(':')[1].Split(new[] { '(', ')' }, System.StringSplitOptions.RemoveEmptyEntries);
						foreach (string coord in coords) {
							string[] fromto = coord.Split('-');
							// Pieces that do not split into exactly two parts on '-' are ignored.
							if (fromto.Length == 2) {
								int from, to;
								int.TryParse(fromto[0], out from);
								int.TryParse(fromto[1], out to);
								textViewer.SelectWords(textViewer.ParagraphsList[pIdx], from, to);
							}
						}
					}
				}
			}
		}
	}
}
