/*
 * Keeps the player's achievement state, saves it in PlayerPrefs, and draws it as an unlock popup,
 * a scrollable table and a per-achievement detail dialog. InitAchievements must run first. It
 * builds the shared static Achievement list from the id table and the saved progress and dates,
 * and it creates the panel template that the table and dialog are cloned from. Unlock, progress
 * and task-completion calls change that list and write PlayerPrefs at once. Unlocks that are not
 * quiet go into a queue that Update drains one popup at a time, paying each reward when its popup
 * leaves. Update also routes taps and drags on the open table: tapping a line opens its dialog,
 * dragging the header or dialog down far enough closes it, and the overlays or the close button
 * dismiss.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;
using Cyvibex.Models.Tasks;
using System;
using Vector4 = UnityEngine.Vector4;

namespace Cyvibex.Handlers {
	/// <summary>
	/// Created by InitAchievements, which adds it as a component to a new "Achievements"
	/// GameObject. Its state is split between static data shared by all instances and per-instance
	/// UI and input flags.
	/// </summary>
	public class AchievementsHandler : CyvibexController {

		/// <summary>
		/// Each entry holds three strings. Index 0 is the local key used for PlayerPrefs, icon
		/// sprite names and the "achevements_" localization key. Index 1 is the Play Games id.
		/// Index 2 is the reward, parsed with int.Parse in InitAchievements. The Lock, Progress and
		/// Back entries have no platform id and a zero reward, and they are absent from ids, so
		/// they never become Achievement items. Progress supplies the sprite name for partly done
		/// icons.
		/// </summary>
		public static Dictionary<AchievementsIds, List<string>> AchievementsNames = new Dictionary<AchievementsIds, List<string>> {
			{ AchievementsIds.FirstHintUsed       , new List<string> { "pieceOfCake", "GPGS_ACHIEVEMENT_ID_01", "5"  } },
			{ AchievementsIds.PieceOfCake         , new List<string> { "rookie"     ,"GPGS_ACHIEVEMENT_ID_02", "10" } },
			{ AchievementsIds.Rookie              , new List<string> {"professional", "GPGS_ACHIEVEMENT_ID_03", "15" } },
			{ AchievementsIds.Pro                 , new List<string> {"expert"      ,"GPGS_ACHIEVEMENT_ID_04", "20" } },
			{ AchievementsIds.Expert              , new List<string> {"hintUsed"    ,"GPGS_ACHIEVEMENT_ID_05", "5"  } },
			{ AchievementsIds.AlarmClock          , new List<string> {"alarmClock"  ,"GPGS_ACHIEVEMENT_ID_06", "5"  } },
			{ AchievementsIds.TwoInRow            , new List<string> {"twoInRow"    ,"GPGS_ACHIEVEMENT_ID_07", "5"  } },
			{ AchievementsIds.ThreeInRow          , new List<string> {"threeInRow"  ,"GPGS_ACHIEVEMENT_ID_08", "10" } },
			{ AchievementsIds.WeekInRow           , new List<string> {"weekInRow"   ,"GPGS_ACHIEVEMENT_ID_09", "40" } },
			{ AchievementsIds.Painter             , new List<string> {"painter"     ,"GPGS_ACHIEVEMENT_ID_10", "10" } },
			{ AchievementsIds.Diamonds3000        , new List<string> {"3000diamonds","GPGS_ACHIEVEMENT_ID_11", "10" } },
			{ AchievementsIds.Stars500            , new List<string> {"500stars"    ,"GPGS_ACHIEVEMENT_ID_12", "10" } },
			{ AchievementsIds.ReadBible           , new List<string> {"readBible"   ,"GPGS_ACHIEVEMENT_ID_31", "20" } },
			{ AchievementsIds.View3AnimCams       , new List<string> {"viewer"      ,"GPGS_ACHIEVEMENT_ID_13", "5"  } },
			{ AchievementsIds.View10AnimCams      , new List<string> {"seriesViewer","GPGS_ACHIEVEMENT_ID_14", "10" } },
			{ AchievementsIds.SectionIntro        , new List<string> {"sectionIntro","GPGS_ACHIEVEMENT_ID_15", "30" } },
			{ AchievementsIds.SectionEaster       , new List<string> {"sectionEaster","GPGS_ACHIEVEMENT_ID_16", "30" } },
			{ AchievementsIds.SectionChristmas    , new List<string> {"sectionChristmas","GPGS_ACHIEVEMENT_ID_17", "30" } },
			{ AchievementsIds.CrosswordMaster     , new List<string> {"crosswordMaster","GPGS_ACHIEVEMENT_ID_18", "20" } },
			{ AchievementsIds.RepeatLesson        , new List<string> {"replayLesson","GPGS_ACHIEVEMENT_ID_19", "20" } },
			{ AchievementsIds.ShareApp            , new List<string> {"goodFriend"  ,"GPGS_ACHIEVEMENT_ID_20", "20" } },
			{ AchievementsIds.AnotherSong         , new List<string> {"anotherSong" ,"GPGS_ACHIEVEMENT_ID_21", "10" } },
			{ AchievementsIds.GoodMusicList       , new List<string> {"goodMusicList","GPGS_ACHIEVEMENT_ID_22", "15" } },
			{ AchievementsIds.MusicLover          , new List<string> {"musicLover"  ,"GPGS_ACHIEVEMENT_ID_23", "20" } },
			{ AchievementsIds.AnotherStory        , new List<string> {"audioStory"  ,"GPGS_ACHIEVEMENT_ID_24", "10" } },
			{ AchievementsIds.GoodListener        , new List<string> {"goodListener","GPGS_ACHIEVEMENT_ID_25", "20" } },
			{ AchievementsIds.StoryCollection     , new List<string> {"storyCollection","GPGS_ACHIEVEMENT_ID_26", "50" } },
			{ AchievementsIds.Level1Done          , new List<string> {"completeLevel1","GPGS_ACHIEVEMENT_ID_27", "40" } },
			{ AchievementsIds.Level2Done          , new List<string> {"completeLevel2","GPGS_ACHIEVEMENT_ID_28", "45" } },
			{ AchievementsIds.Level3Done          , new List<string> {"completeLevel3","GPGS_ACHIEVEMENT_ID_29", "50" } },
			{ AchievementsIds.Level4Done          , new List<string> {"completeLevel4","GPGS_ACHIEVEMENT_ID_30", "60" } },
			{ AchievementsIds.Lock                , new List<string> {"lock"         ,""                    , "0"  } },
			{ AchievementsIds.Progress            , new List<string> {"progress"     ,""                    , "0"  } },
			{ AchievementsIds.Back                , new List<string> {"back"         ,""                    , "0"  } },
		};

		/// <summary>
		/// The 31 tracked achievements. InitAchievements walks this array, so an entry not listed
		/// here gets no saved state and no table line. Its length is also the total printed in the
		/// counter and the multiplier for the scroll content height.
		/// </summary>
		private static readonly List<string>[] ids = new[] {
			AchievementsNames[AchievementsIds.FirstHintUsed]       ,
			AchievementsNames[AchievementsIds.PieceOfCake]         ,
			AchievementsNames[AchievementsIds.Rookie]              ,
			AchievementsNames[AchievementsIds.Pro]                 ,
			AchievementsNames[AchievementsIds.Expert]              ,
			AchievementsNames[AchievementsIds.AlarmClock]          ,
			AchievementsNames[AchievementsIds.Stars500]            ,
			AchievementsNames[AchievementsIds.Diamonds3000]        ,
			AchievementsNames[AchievementsIds.ReadBible]           ,
			AchievementsNames[AchievementsIds.Painter]             ,
			AchievementsNames[AchievementsIds.SectionIntro]        ,
			AchievementsNames[AchievementsIds.SectionEaster]       ,
			AchievementsNames[AchievementsIds.SectionChristmas]    ,
			AchievementsNames[AchievementsIds.ShareApp]            ,
			AchievementsNames[AchievementsIds.View3AnimCams]       ,
			AchievementsNames[AchievementsIds.View10AnimCams]      ,
			AchievementsNames[AchievementsIds.CrosswordMaster]     ,
			AchievementsNames[AchievementsIds.AnotherSong]         ,
			AchievementsNames[AchievementsIds.GoodMusicList]       ,
			AchievementsNames[AchievementsIds.MusicLover]          ,
			AchievementsNames[AchievementsIds.AnotherStory]        ,
			AchievementsNames[AchievementsIds.GoodListener]        ,
			AchievementsNames[AchievementsIds.StoryCollection]     ,
			AchievementsNames[AchievementsIds.TwoInRow]            ,
			AchievementsNames[AchievementsIds.ThreeInRow]          ,
			AchievementsNames[AchievementsIds.WeekInRow]           ,
			AchievementsNames[AchievementsIds.RepeatLesson]        ,
			AchievementsNames[AchievementsIds.Level1Done]          ,
			AchievementsNames[AchievementsIds.Level2Done]          ,
			AchievementsNames[AchievementsIds.Level3Done]          ,
			AchievementsNames[AchievementsIds.Level4Done]
		};
		/// <summary>
		/// Shared by every instance. InitAchievements fills it, SortList replaces it with a sorted
		/// copy, and every unlock and progress call searches it linearly.
		/// </summary>
		private static List<Achievement> achievemetsList = new List<Achievement>();
		private SunSprite _sr;
		private SunSprite _srInfo;
		private ButtonS_UI buttonBack;
		private ButtonS_UI buttonSignIn;

		/// <summary>
		/// True from the start of ShowAchievementPopup until its exit tween completes, so Update
		/// shows queued popups strictly one after another.
		/// </summary>
		private bool popupIsShown = false;
		/// <summary>
		/// Set only when the table's slide-in tween completes, and cleared when its hide tween
		/// completes. Update ignores table input while it is false.
		/// </summary>
		private bool panelIsShown = false;
		private GameObject popupPanelObj = null;
		/// <summary>
		/// Achievements unlocked without quiet wait here. Their reward is added only when their
		/// popup slides away.
		/// </summary>
		readonly Queue<Achievement> popupQueue = new Queue<Achievement>();

		public bool IsShown => panelIsShown;

		/// <summary>
		/// Panel template built by InitAchievements and cloned for both the table and the info
		/// dialog. ShowInfo returns early while it is null.
		/// </summary>
		static GameObject panelPref = null;
		/// <summary>
		/// Flat list of triples per task type: completed-task count, Play Games id, enum id.
		/// TaskDone steps through it three at a time, so each entry must keep all three parts in
		/// this order and with these types. Otherwise the casts there throw and the whole call is
		/// dropped by its catch.
		/// </summary>
		private readonly Dictionary<string, List<object>> typeToIdsMap = new Dictionary<string, List<object>> {
			{ "animated_story",
				new List<object> {
					/* Achiviemnets IDs = { task_count, GPGSid(android), id in enum AchievementsIds} */
					5, "GPGS_ACHIEVEMENT_ID_13", AchievementsIds.View3AnimCams,
					20, "GPGS_ACHIEVEMENT_ID_14", AchievementsIds.View10AnimCams
				}
			},
			{ "crossword",
				new List<object> {
					/* Achiviemnets IDs = { task_count, GPGSid(android), id in enum AchievementsIds} */
					20, "GPGS_ACHIEVEMENT_ID_18", AchievementsIds.CrosswordMaster
				}
			}
		};

		private Sequence popupAnimSeq;
		/// <summary>
		/// Seconds the popup stays on screen between its 0.3 s entry and its 0.25 s exit. Update
		/// adds 0.3 to this value to jump straight to the exit.
		/// </summary>
		private float popupShownigTime = 3f;
		private GameObject panelObj;
		private ScrollingHelper   scrollingHelper;
		/// <summary>
		/// Resting position of the table after it slides in. Releases compare against its y to
		/// decide whether to snap the panel back.
		/// </summary>
		private readonly Vector3 panelObjViewPos = new Vector3(0f, -0.15f * ScreenHeight / 2 - 40f, -410f);

		private GameObject infoObj;
		/// <summary>
		/// Resting position of the info dialog. The last term picks -20 when ScreenWidth /
		/// ScreenHeight is at least 0.5, and 15 otherwise.
		/// </summary>
		private readonly Vector3 infoObjViewPos = new Vector3(0f, -0.3f * ScreenHeight / 2 + (ScreenWidth / ScreenHeight >= 0.5f ? -20 : 15), -110f);

		/// <summary>
		/// Press state shared between frames of Update. It is set on mouse down and read on drag
		/// and on mouse up, so a gesture can start on one frame and finish on another.
		/// </summary>
		private bool hitToAchievementLine;
		private bool scrolling = false;
		private bool hitToInfo;
		/// <summary>
		/// goingDestroy blocks reopening the table, opening a dialog and all table input while the
		/// hide tween runs. goingDestroyInfo blocks a new dialog until the old one is destroyed.
		/// </summary>
		private bool goingDestroy = false;
		private bool goingDestroyInfo = false;
		private bool hitToTableHeader;

		/// <summary>
		/// Target of a pending tap on a line. It is recorded on mouse down and passed to ShowInfo
		/// on mouse up.
		/// </summary>
		Transform icon = null, date = null;
		string id = null;
		Vector2 firstPressPos;
		Vector2 secondPressPos;
		/// <summary>
		/// Screen-space offsets between the dragged object's pivot and the pointer at press time.
		/// They let the object keep the grab point while it follows the finger.
		/// </summary>
		float diffBetweenMouseAndInfo, diffBetweenMouseAndTblHead;

		/// <summary>
		/// Builds one Achievement per ids entry from PlayerPrefs. Progress is read from the local
		/// key itself, and the unlock date from key + "UnlockDate". The date is parsed with the
		/// invariant culture and falls back to default(DateTime) when it is missing or unparsable.
		/// This must run before the other members, because unlock calls search the list it fills
		/// and the table clones the panel it creates.
		/// </summary>
		public static AchievementsHandler InitAchievements() {
			foreach(var achievementNameInfo in ids) {
				string id = achievementNameInfo.First();
				float progress = PlayerPrefs.GetFloat(id, 0f);
				if( !DateTime.TryParse(PlayerPrefs.GetString(id + "UnlockDate", ""), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime unlockDate) ) {
					unlockDate = default(DateTime);
				}
				// The reward string at index 2 goes through int.Parse, so a non-numeric entry
				// throws here.
				int reward = int.Parse(achievementNameInfo.ElementAt(2));
				Achievement item = new Achievement(id, achievementNameInfo.ElementAt(1), progress, reward, unlockDate);

				// Progress of 100 or more counts as already unlocked. Its reward is added straight
				// to RewardScores, and the score text is refreshed once after the loop, without
				// animation.
				if(progress >= 100) {
					item.Unlock();
					Scores.RewardScores += item.Reward;
				}
				achievemetsList.Add(item);
				// Stores the item's current progress and date, so missing or unparsable keys are
				// rewritten with whatever the Achievement now holds.
				PlayerPrefs.SetFloat(id, item.Progress);
				PlayerPrefs.SetString(id + "UnlockDate", item.UnlockDate.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}

			StarScorePanel.Instance.SetScoreText(Scores.TotalScores, false);

			GameObject achievementsPanObj = new GameObject("Achievements");
			// The template starts one screen height below the origin. ShowAchievements and
			// ShowInfo clone it and move the clones themselves.
			panelPref = TaskUtils.CreateCustomPanel(achievementsPanObj.transform, new Vector3(0, -ScreenHeight, 0), new Vector2(80, 80), "panelCircle");

			return achievementsPanObj.AddComponent<AchievementsHandler>();
		}

		#region Achievements logic System

		/// <summary>
		/// Matches either the local key or the Play Games id, and skips achievements whose State is
		/// already set. The date defaults to new DateTime(), which is 0001-01-01. CreateAchieveLine
		/// does not print a date left at that value, because it prints only dates after 1970. With
		/// quiet false the reward waits for the popup; with quiet true it is added immediately and
		/// no popup appears.
		/// </summary>
		public void UnlockAchievement(string GPGSid, bool quiet = false, DateTime unlockDate = new DateTime()) {
			if(!AppConfig.EnableAchievements) {
				return;
			}
			achievemetsList.ForEach(obj => {
				if( (obj.Id == GPGSid || obj.GoogleId == GPGSid) && !obj.State) {
					obj.UnlockDate = unlockDate;
					obj.Unlock();
					// Saved progress is forced to 100, so InitAchievements restores the
					// achievement as unlocked on the next launch.
					PlayerPrefs.SetFloat(obj.Id, 100);
					PlayerPrefs.SetString(obj.Id + "UnlockDate", obj.UnlockDate.ToString(System.Globalization.CultureInfo.InvariantCulture));
					if(quiet == false) {
						popupQueue.Enqueue(obj);
					} else {
						AddReward(obj.Reward);
					}
				}
			});
		}
		/// <summary>
		/// The enum overload resolves the local key at index 0 and passes no date, so it always
		/// uses the default date.
		/// </summary>
		public void UnlockAchievement(AchievementsIds achievementId, bool quiet = false) {
			string GPGSid = AchievementsHandler.AchievementsNames[achievementId].First();
			UnlockAchievement(GPGSid, quiet);
		}

		/// <summary>
		/// Progress only moves forward: a value not above the stored progress is ignored, and so is
		/// an achievement that is already unlocked. At 100 or more the value is clamped to 100 and
		/// the achievement unlocks with the same quiet rules as UnlockAchievement. Example: with 40
		/// stored, a call with 30 does nothing, while a call with 120 stores 100 and unlocks. No
		/// date is assigned here, so the saved date is whatever the Achievement holds after Unlock.
		/// </summary>
		public void SetAchievementProgress(string GPGSid, float progress, bool quiet = false) {
			if(!AppConfig.EnableAchievements) {
				return;
			}
			achievemetsList.ForEach(obj => {
				if( (obj.Id == GPGSid || obj.GoogleId == GPGSid) && !obj.State && obj.Progress < progress) {
					// progress is captured by the lambda, so the clamp also applies to any later
					// item in the same pass that matches the id.
					if(progress >= 100) {
						progress = 100;
						obj.Unlock();
						PlayerPrefs.SetString(obj.Id + "UnlockDate", obj.UnlockDate.ToString(System.Globalization.CultureInfo.InvariantCulture));
						if(quiet == false) {
							popupQueue.Enqueue(obj);
						} else {
							AddReward(obj.Reward);
						}
					}
					obj.Progress = progress;
					PlayerPrefs.SetFloat(obj.Id, obj.Progress);
				}
			});
		}
		public void SetAchievementProgress(AchievementsIds achievementId, float progress, bool quiet = false) {
			string GPGSid = AchievementsHandler.AchievementsNames[achievementId].First();
			SetAchievementProgress(GPGSid, progress, quiet);
		}

		/// <summary>
		/// Not gated by EnableAchievements, and applied whether or not the achievement is unlocked.
		/// The table shows a positive value as value × 100 XP beside the star reward.
		/// </summary>
		public void SetGoogleReward(string GPGSid, int reward) {
			achievemetsList.ForEach(obj => {
				if(obj.Id == GPGSid || obj.GoogleId == GPGSid) obj.GoogleReward = reward;
			});
		}

		/// <summary>
		/// Shared by both reward paths: quiet unlocks call it at once, and popups call it as they
		/// leave. The score text is updated with animation.
		/// </summary>
		static private void AddReward(int increment) {
			Scores.RewardScores += increment;
			StarScorePanel.Instance.SetScoreText(Scores.TotalScores, true);
		}

		/// <summary>
		/// Finds the task's type in typeToIdsMap and checks each threshold triple, unlocking when
		/// Main.totalTaskTypeDone holds exactly that count. Because the test is equality, the
		/// unlock fires on the call where the count equals the threshold; for example, the
		/// crossword entry fires when the stored crossword count is 20. Signed-in players are
		/// reported to Play Games and unlocked locally in quiet mode, so they get the reward now
		/// with no popup. Other players get a queued popup.
		/// </summary>
		public void TaskDone(Task task) {
			// Any exception from the lookups or casts is caught and discarded, so the caller never
			// sees a failure from here.
			try {
				foreach(var taskType in typeToIdsMap) {
					if(taskType.Key == task.type) {
						for(int i = 0, len = taskType.Value.Count; i < len; i += 3) {
							if(Main.totalTaskTypeDone.Contains(task.type) && (int)Main.totalTaskTypeDone[task.type] == (int)taskType.Value[i]) {
								Dbg.Log(string.Format("Achievement unlock for taskType={0} cnt={1}", task.type, ((int)taskType.Value[i]).ToString()), Color.green);
								if(PlayGamesScript.signedIn) {
									PlayGamesScript.UnlockAchievement((string)taskType.Value[i + 1]);
								}
								// The unlock goes through CyvibexController.achievementHandler
								// rather than this instance, so a queued popup lands in that
								// instance's popupQueue.
								CyvibexController.achievementHandler.UnlockAchievement((AchievementsIds)taskType.Value[i + 2], PlayGamesScript.signedIn);
							}
						}
						// Dictionary keys are unique, so the search stops after the first match.
						break;
					}
				}
			} catch(Exception) {
			}
		}

		#endregion

		#region Achievements drawing

		/// <summary>
		/// Dequeues one achievement and slides a popup in from above the top edge. It starts at
		/// ScreenHeight/2 + 75, moves to ScreenHeight/2 - 75 + 40 over 0.3 s, waits
		/// popupShownigTime, then moves back over 0.25 s. Example with a screen height of 1920: it
		/// starts at y 1035 and is shown at 925. If the queue is empty, a placeholder with zero
		/// reward is shown instead.
		/// </summary>
		private void ShowAchievementPopup() {
			popupIsShown = true;
			Vector2 panelSize = new Vector2(0.7f * ScreenWidth, 150);
			Achievement achievement = null;
			if(popupQueue != null && popupQueue.Count > 0) {
				achievement = popupQueue.Dequeue();
			} else {
				achievement = new Achievement("pieceOfCake", "GPGS_ACHIEVEMENT_ID_01", 0, 0, new DateTime());
			}
			// Built only when no popup object exists. The exit callback destroys and nulls it, so
			// each dequeued achievement gets fresh content.
			if(popupPanelObj == null) {
				popupPanelObj = SunSprite.CreateSpriteFromCollection("AchievementPopup",
					transform,
					panelSize,
					"ButtonIconCollection",
					"circleR40",
					true,
					false,
					0.5f,
					1f,
					TaskUtils.Anchor.MiddleCenter,
					false).gameObject;
				// Placed just above the top edge, off screen, as the start of the slide-in.
				popupPanelObj.transform.localPosition = new Vector3(0f, ScreenHeight / 2 + panelSize.y / 2, CyvibexController.messagePosZ);

				Vector2 iconSize = new Vector2(panelSize.y, panelSize.y) / 3f;
				var icon = SunSprite.CreateSpriteFromCollection("Icon",
					popupPanelObj.transform,
					iconSize,
					"AchievementsIcon",
					achievement.Id,
					anchor: TaskUtils.Anchor.MiddleCenter);
				// The icon sits at the panel's left edge plus padding.
				icon.transform.localPosition = new Vector3(( -panelSize.x + iconSize.x ) / 2 + padding, -20f, -1f);

				ISunText popupCaption = UTextCreate.CreateUiTextGO(popupPanelObj, "Caption", false);
				popupCaption.TextContainerSize = new Vector2(0.75f * panelSize.x, panelSize.y - 40);
				popupCaption.EnableCanvas = true;
				popupCaption.canvasOverrideSorting = true;
				popupCaption.FontSize(25f, 10f);
				popupCaption.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
				popupCaption.transf.localPosition = new Vector3(0.1f * panelSize.x, -20f, -1f);
				popupCaption.alignment = TextAnchor.MiddleLeft;

				// Localized strings have the form "title|description". Only the title is used
				// here, with the English text as fallback when the current language has no title.
				string[] title_desc = Localization.Translate("achevements_" + achievement.Id).Split(new char[] { '|' }, System.StringSplitOptions.None);
				if(string.IsNullOrEmpty(title_desc[0])) title_desc = Localization.Translate("achevements_" + achievement.Id,"en").Split(new char[] { '|' }, System.StringSplitOptions.None);
				if(!string.IsNullOrEmpty(title_desc[0])) {
					popupCaption.text = $"{Localization.Translate("achevements_unlocked")}: {title_desc[0]}";
				} else {
					popupCaption.text = $"{Localization.Translate("achevements_unlocked")}";
				}
			}
			popupAnimSeq = DOTween.Sequence();
			popupAnimSeq.Append(popupPanelObj.transform.DOLocalMoveY(ScreenHeight / 2 - panelSize.y / 2 + 40f, 0.3f).SetEase(Ease.OutSine));
			popupAnimSeq.AppendInterval(popupShownigTime);
			// On completion the popup is destroyed, the slot is freed for the next queued item,
			// and then the deferred reward is paid.
			popupAnimSeq.Append(popupPanelObj.transform.DOLocalMoveY(ScreenHeight / 2 + panelSize.y / 2f, 0.25f).OnComplete(() => {
				Destroy(popupPanelObj);
				popupPanelObj = null;
				popupIsShown = false;
				AddReward(achievement.Reward);
			}));
		}
		/// <summary>
		/// LINQ sorts are stable, and a second OrderByDescending replaces the first as the main
		/// key. Lines therefore end up ordered by unlock date, newest first, and achievements with
		/// equal dates, such as several left at the default date, stay in descending progress
		/// order.
		/// </summary>
		private void SortList() {
			achievemetsList = achievemetsList.OrderByDescending(x => x.Progress).OrderByDescending(x => x.UnlockDate).ToList();
		}
		/// <summary>
		/// Each pass drops the last two characters, including any ellipsis added by an earlier
		/// pass, and appends TextUtils.ellipsisHorizontal. It repeats until the rendered width fits
		/// the limit.
		/// </summary>
		private void TruncateText(ISunText text, float preferredWidth) {
			while(text.preferredWidth > preferredWidth) {
				text.text = text.text.Substring(0, text.text.Length - 2) + TextUtils.ellipsisHorizontal;
			}
		}
		/// <summary>
		/// Clones the line prefab under the scroll content, sizes its sliced sprite and collider to
		/// dim, and fills the title, description, reward and date texts. Update matches the name
		/// "Achievement_" + Id and cuts it at index 12 to recover the Id, so the prefix and that
		/// index must change together. Returns the icon sprite inside the "back" child so
		/// ShowAchievements can set it.
		/// </summary>
		private tk2dSprite CreateAchieveLine(GameObject prefab, Transform pTrfm, float yPos, Vector2 dim, Achievement obj) {
			var achLinePrefInst = UnityEngine.Object.Instantiate(prefab);
			achLinePrefInst.name = "Achievement_" + obj.Id;
			achLinePrefInst.transform.SetParent(pTrfm);

			// The pivot is on the left edge. The line is therefore moved half its width left, and
			// the collider centre half its width right, so the collider covers the whole row.
			achLinePrefInst.transform.localPosition = new Vector3(-dim.x / 2, yPos, -1f);
			achLinePrefInst.GetComponent<tk2dSlicedSprite>().dimensions = dim;
			achLinePrefInst.GetComponent<BoxCollider>().size = new Vector3(dim.x, dim.y, 0.1f);
			achLinePrefInst.GetComponent<BoxCollider>().center = new Vector3(dim.x / 2, 0f, 0f);

			var achievementIconTrfm = achLinePrefInst.transform.Find("back");
			var achievementIconSpr = achievementIconTrfm.Find("icon").GetComponent<tk2dSprite>();

			float descMaxWidth = 0.6f * dim.x;
			string[] title_desc = Localization.Translate("achevements_" + obj.Id).Split(new char[] { '|' }, System.StringSplitOptions.None);
			if(string.IsNullOrEmpty(title_desc[0])) title_desc = Localization.Translate("achevements_" + obj.Id, "en").Split(new char[] { '|' }, System.StringSplitOptions.None);
			ISunText achievementTitle = UTextCreate.CreateUiTextGO(achLinePrefInst, "AchievementTitle", true);
			achievementTitle.TextContainerSize = new Vector2(descMaxWidth, 60);
			achievementTitle.FontSize(30);
			achievementTitle.transf.localPosition = new Vector3(0.35f * dim.x + descMaxWidth / 2, 25, -1f);
			if(!String.IsNullOrEmpty(title_desc[0])) achievementTitle.text = title_desc[0].Trim(); else achievementTitle.text = "Achievement title";
			// Unlocked lines reserve 120 units for the date shown at the right.
			TruncateText(achievementTitle, obj.State ? descMaxWidth - 120 : descMaxWidth);

			ISunText achievementDesc = UTextCreate.CreateUiTextGO(achLinePrefInst, "AchievementDesc", true);
			achievementDesc.TextContainerSize = new Vector2(descMaxWidth, 60);
			achievementTitle.canvasOverrideSorting = achievementDesc.canvasOverrideSorting = true;
			achievementTitle.horizontalOverflow = achievementDesc.horizontalOverflow = HorizontalWrapMode.Overflow;
			achievementDesc.FontSize(20);
			achievementDesc.transf.localPosition = new Vector3(0.35f * dim.x + descMaxWidth / 2, -20, -1f);
			achievementTitle.alignment = achievementDesc.alignment = TextAnchor.UpperLeft;
			if(title_desc.Length > 1 && !String.IsNullOrEmpty(title_desc[1])) achievementDesc.text = title_desc[1].Trim(); else achievementDesc.text = "Achievement description";
			TruncateText(achievementDesc, descMaxWidth);

			ISunText rewardText = UTextCreate.CreateUiTextGO(achLinePrefInst, "RewardText", true);
			rewardText.TextContainerSize = new Vector2(descMaxWidth, 40);
			rewardText.FontSize(20);
			rewardText.transf.localPosition = new Vector3(0.35f * dim.x + descMaxWidth / 2, -45f, -1f);
			rewardText.alignment = achievementDesc.alignment = TextAnchor.UpperLeft;
			// Example: Reward 10 with GoogleReward 5 shows "500XP · 10", with the dot from
			// TextUtils.dotMiddle. With GoogleReward 0 it shows just "10".
			rewardText.text = obj.GoogleReward <= 0 ? $"{obj.Reward}" : $"{obj.GoogleReward * 100}XP {TextUtils.dotMiddle} {obj.Reward}";
			var rewardIcon = achLinePrefInst.transform.Find("reward_icon");
			// The star is placed after the reward text's rendered width.
			rewardIcon.localPosition = new Vector3(0.35f * dim.x + rewardText.preferredWidth + 1.2f * padding, -39f, -1f);

			Color color_back = ColorUtils.cyvibexColors[CyvibexColors.AchievementIconBack];
			Color color_reward = color_back;

			// Unlocked lines get the default text colours and a gold star. Locked lines get text
			// at 80% alpha, an icon back at 30% alpha and a star at 65% alpha.
			if(obj.State) {
				achievementDesc.color = rewardText.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
				achievementTitle.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
				rewardIcon.GetComponent<tk2dSprite>().SetSprite("result-star-gold");
			} else {
				achievementDesc.color = rewardText.color = ColorUtils.cyvibexColors[CyvibexColors.TextAlternative] * (new Vector4(1, 1, 1, 0.8f));
				achievementTitle.color = ColorUtils.cyvibexColors[CyvibexColors.TextAlternative] * (new Vector4(1, 1, 1, 0.8f));
				color_back.a = 0.3f;
				color_reward.a = 0.65f;
			}
			achievementIconTrfm.GetComponent<tk2dSprite>().color = color_back;
			rewardIcon.GetComponent<tk2dSprite>().color = color_reward;

			ISunText unlockDateText = UTextCreate.CreateUiTextGO(achLinePrefInst, "date", true);
			unlockDateText.TextContainerSize = new Vector2(100, 60);
			unlockDateText.canvasOverrideSorting = true;
			unlockDateText.horizontalOverflow = HorizontalWrapMode.Overflow;
			unlockDateText.color = ColorUtils.cyvibexColors[CyvibexColors.TextAlternative];
			unlockDateText.FontSize(16);
			unlockDateText.alignment = TextAnchor.UpperLeft;
			// Same-year dates use the "M" month-day pattern, and other dates use the "d" short
			// date, both in the current localization culture. The date is written only when it is
			// later than 1970-01-01, so default dates leave the text empty.
			string dateFormat = obj.UnlockDate.Year == DateTime.Now.Year ? "M" : "d";
			if(obj.UnlockDate > (new DateTime(1970, 1, 1))) unlockDateText.text = obj.UnlockDate.ToString(dateFormat, Localization.currentCultureInfo);

			// A date wider than 100 units is wrapped onto two rows and lifted from 15 to 20.
			bool isRowReverse = unlockDateText.preferredWidth > 100;
			if(isRowReverse) unlockDateText.horizontalOverflow = HorizontalWrapMode.Wrap;
			unlockDateText.transf.localPosition = new Vector3(dim.x - 64, isRowReverse ? 20 : 15, -1f);

			achievementIconTrfm.localPosition = new Vector3(0.35f * dim.x / 2, 0f, -1.8f);
			return achievementIconSpr;
		}
		/// <summary>
		/// Returns while a table exists or is closing. After Destroy, Unity's overloaded null test
		/// makes panelObj compare equal to null, which allows the table to reopen. Builds the panel
		/// below the screen with its header, separator, overlay, close button, scroll table and
		/// counter, then slides it to panelObjViewPos. panelIsShown becomes true only when that
		/// slide finishes.
		/// </summary>
		public void ShowAchievements() {
			if(panelObj != null || goingDestroy) return;
			var masterTrfm = CyvibexController.objectsTrf;

			Vector2 panelSize = new Vector2(ScreenWidth, 0.85f * ScreenHeight);
			panelObj = UnityEngine.Object.Instantiate(panelPref);
			panelObj.name = "AchievementTable";
			panelObj.transform.SetParent(masterTrfm);
			panelObj.transform.localPosition = new Vector3(0f, -ScreenHeight / 2 - panelSize.y / 2, CyvibexController.topBarPosZ - 20);
			panelObj.GetComponent<tk2dSlicedSprite>().dimensions = panelSize;

			var sepLineSpr = UnityEngine.Object.Instantiate(panelPref.GetComponent<tk2dSlicedSprite>());
			sepLineSpr.name = "Line";
			sepLineSpr.dimensions = new Vector2(panelSize.x, 1);
			sepLineSpr.SetSprite("square16x16");
			sepLineSpr.SetBorder(0, 0, 0, 0);
			sepLineSpr.color = ColorUtils.cyvibexColors[CyvibexColors.Brown] * (new Vector4(1f, 1f, 1f, 0.5f));
			sepLineSpr.transform.SetParent(panelObj.transform);
			// The separator sits 205 below the top, matching the 205-high ClickProtect collider
			// that marks the draggable header band.
			sepLineSpr.transform.localPosition = new Vector3(0, panelSize.y / 2 - 205, -15);

			// The overlay is named "TableOverlay", and Update closes the table when it is tapped.
			_sr = TaskUtils.OverlayFadeIn(CyvibexController.objectsTrf, panelObj.transform.position.z + 1, 0.4f, 0.3f);
			_sr.name = "TableOverlay";

			buttonBack = ButtonS_UI.CreateButtonS(panelObj.transform, new Vector3(panelSize.x / 2 - 40f, panelSize.y / 2 - 40, -padding * 2),
				ButtonTypes.Close,
				ButtonColors.Blue);
			buttonBack.gameObject.name = "buttonBack";

			ISunText achHeaderText = UTextCreate.CreateUiTextGO(panelObj, "Header", true);
			achHeaderText.TextContainerSize = new Vector2(0.9f * panelSize.x, 60);
			achHeaderText.canvasOverrideSorting = true;
			achHeaderText.FontSize(30, 15);
			achHeaderText.color = ColorUtils.cyvibexColors[CyvibexColors.DarkBrown];
			achHeaderText.transf.localPosition = new Vector3(0f, panelSize.y / 2 - 40f, -1f);
			achHeaderText.alignment = TextAnchor.MiddleCenter;
			achHeaderText.text = Localization.Translate("achevements_header");

			GameObject table = new GameObject("Table");
			table.transform.SetParent(panelObj.transform);
			table.transform.localPosition = new Vector3(0, -40f, -5);
			scrollingHelper = table.AddComponent<ScrollingHelper>();
			scrollingHelper.SetScrollController(DirectionMode.Vertical,
				new Vector2(ScreenWidth, 0.82f * ScreenHeight - 300f),
				true,
				false);

			// Collider covering the header band. Update starts a panel drag when it is hit.
			GameObject clickProtectWall = new GameObject("ClickProtect");
			clickProtectWall.transform.SetParent(panelObj.transform);
			BoxCollider collider = clickProtectWall.AddComponent<BoxCollider>();
			collider.size = new Vector3(panelSize.x, 205f, 0.1f);
			collider.center = new Vector3(0, panelSize.y / 2 - collider.size.y / 2);
			clickProtectWall.transform.localPosition = new Vector3(0, 0, -12f);

			// achievements
			int cnt = 0;
			int index = 0;
			float step = 150;

			var contentTrfm = table.transform.Find(scrollingHelper.ContentTrfName);
			// Lines are laid out in sorted order, which also reorders the shared list.
			SortList();
			// A temporary clone of the prefab serves as the template for every line and is
			// destroyed at the end.
			var achievementLinePref = UnityEngine.Object.Instantiate((GameObject)Resources.Load($"Prefabs/Common/AchievementLine"));
			achievemetsList.ForEach(obj => {
				// index is pre-incremented, so the first line sits one step down. Example with a
				// panel height of 1632: 80 + 816 - 165 - 150 = 581, then 431, then 281.
				float yPos = 80 + panelSize.y / 2 - 165 - step * ++index;
				var iconSprite = CreateAchieveLine(achievementLinePref, contentTrfm, yPos, new Vector2(panelSize.x, step), obj);
				iconSprite.color = Color.white;
				// Unlocked: the icon shows the achievement's own sprite and counts toward the
				// unlocked total.
				if(obj.State) {
					iconSprite.SetSprite(obj.Id);
					++cnt;
					return;
				}
				// Partly done: the icon shows the shared "progress" sprite with a percentage and a
				// circle. For example, Progress 40.7 shows "40%", because the cast truncates.
				if(obj.Progress > 0) {
					iconSprite.SetSprite(AchievementsNames[AchievementsIds.Progress].First());

					ISunText progressText = UTextCreate.CreateUiTextGO(iconSprite.gameObject, "Progress", true);
					progressText.TextContainerSize = new Vector2(60, 60);
					progressText.FontSize(22);
					progressText.transf.localPosition = new Vector3(0, 0, -1f);
					progressText.color = ColorUtils.cyvibexColors[CyvibexColors.TextAlternative];
					progressText.text = $"{(int)obj.Progress}%";

					GameObject circleObj = new GameObject("ProgressCircle");
					circleObj.transform.SetParent(iconSprite.gameObject.transform);
					circleObj.transform.localPosition = new Vector3(0, 0, -2f);
					iconSprite.gameObject.AddComponent<BoxCollider>();
					var circle = circleObj.AddComponent<CircleTimerScript>();
					circle.SetShowMode(false, false, parentScale: 1f, _radiusMaxShift: 21f, color: ColorUtils.cyvibexColors[CyvibexColors.TextAlternative], _radiusMinShift: 35);
					circle.SetCircleTimer(100, false);
					circle.timStop();
					circle.SetStartTime(100 - (int)obj.Progress, 0, "");
					circle.UpdateProgress((int)obj.Progress, false);
					UnityEngine.Object.Destroy(iconSprite.GetComponent<BoxCollider>());
					return;
				}
				// Never progressed: the icon uses the back colour at 68% alpha.
				iconSprite.color = ColorUtils.cyvibexColors[CyvibexColors.AchievementIconBack] * new Color(1, 1, 1, 0.68f);
			});
			{
				GameObject counterObj = new GameObject("CounterObject");
				counterObj.transform.SetParent(panelObj.transform);
				counterObj.transform.localPosition = new Vector3(0f, panelSize.y / 2f - 130, -1f);
				var cupImage = Resources.Load($"Textures/achievements_cup") as Texture2D;
				GameObject go = new GameObject("CupImage");
				float scaleCup = 0.8f;
				TaskUtils.CreateSpriteQuad(cupImage, new Vector2(cupImage.width * scaleCup, cupImage.height * scaleCup), go, "");
				go.transform.SetParent(counterObj.transform);
				go.transform.localPosition = new Vector3(cupImage.width * scaleCup / 2 - padding, 0f, -1f);

				ISunText achCountText = UTextCreate.CreateUiTextGO(counterObj, "Count", true);
				achCountText.TextContainerSize = new Vector2(0.6f * panelSize.x, 80);
				achCountText.canvasOverrideSorting = true;
				achCountText.FontSize(50, 20);
				achCountText.color = ColorUtils.cyvibexColors[CyvibexColors.DarkBrown];
				achCountText.transf.localPosition = new Vector3(cupImage.width * scaleCup + padding + 0.6f * panelSize.x / 2, 0f, -1f);
				achCountText.alignment = TextAnchor.MiddleLeft;
				// The counter text uses "99" and "5" as placeholders. "99" is replaced first with
				// the tracked total (31), then "5" with the unlocked count.
				achCountText.text = Localization.Translate("achevements_counter").Replace("99", ids.Length.ToString()).Replace("5", cnt.ToString());

				float counterWidth = cupImage.width * scaleCup + achCountText.preferredWidth + padding;
				// A zero-duration tween shifts the cup and text left by half their combined width,
				// centring them.
				counterObj.transform.DOLocalMoveX(-counterWidth / 2, 0f);
			}
			// Content height is one step per tracked achievement: 150 × 31 = 4650.
			scrollingHelper.UpdateContentSize(new Vector2(ScreenWidth, step * ids.Length), true);
			panelObj.transform.DOLocalMoveY(panelObjViewPos.y, 0.4f).SetEase(Ease.OutSine).OnComplete(() => {
				panelIsShown = true;
			});
			UnityEngine.Object.Destroy(achievementLinePref);
		}
		/// <summary>
		/// Opens a detail dialog for one table line. The dialog is parented to the open table, so
		/// closing the table removes it too. Returns early when the template or either source
		/// transform is missing, or when the table is closing. The icon and date are cloned from
		/// the tapped line, so the dialog shows the same sprite, progress circle and localized
		/// date. The progress circle, if present, is scaled up by 1.3.
		/// </summary>
		private void ShowInfo(Transform achievementIconTrfm, string achievemntId, Transform unlockDateTrfm) {
			if(panelPref == null || achievementIconTrfm == null || unlockDateTrfm == null || goingDestroy) {
				Dbg.Log("ShowInfo condition return goingDestroy=" + goingDestroy, Color.cyan * 0.5f);
				return;
			}
			var parentTrfm = panelObj.transform;

			Vector2 panelSize = new Vector2(ScreenWidth, 0.65f * ScreenHeight);
			infoObj = UnityEngine.Object.Instantiate(panelPref);
			infoObj.name = "InfoDlg";
			infoObj.transform.SetParent(parentTrfm);
			infoObj.transform.localPosition = new Vector3(0f, -ScreenHeight / 2 - panelSize.y / 2, -50f);
			infoObj.GetComponent<tk2dSlicedSprite>().dimensions = panelSize;
			infoObj.GetComponent<BoxCollider>().size = new Vector3(panelSize.x, panelSize.y, 0.1f);

			// Overlay named "InfoOverlay", placed just behind the dialog. Tapping it closes only
			// the dialog.
			_srInfo = TaskUtils.OverlayFadeIn(CyvibexController.objectsTrf, infoObj.transform.position.z + 1, 0.4f, 0.5f);
			_srInfo.name = "InfoOverlay";

			Transform achieveIconTrfm = UnityEngine.Object.Instantiate(achievementIconTrfm);
			achieveIconTrfm.SetParent(infoObj.transform);
			achieveIconTrfm.localPosition = new Vector3(0f, panelSize.y / 2 - 128, -1f);
			achieveIconTrfm.GetComponent<tk2dSprite>().scale = Vector3.one;
			var achieveIconSpr = achieveIconTrfm.Find("icon").GetComponent<tk2dSprite>();
			achieveIconSpr.scale = Vector3.one;
			achieveIconSpr.transform.localPosition = new Vector3(0, 0, -1);
			var circleGO = achieveIconSpr.gameObject.GetChildByName("ProgressCircle");
			if(circleGO != null) circleGO.transform.localScale *= 1.3f;

			float descMaxWidth = 0.75f * panelSize.x;
			string[] title_desc = Localization.Translate("achevements_" + achievemntId).Split(new char[] { '|' }, System.StringSplitOptions.None);
			if(string.IsNullOrEmpty(title_desc[0])) title_desc = Localization.Translate("achevements_" + achievemntId, "en").Split(new char[] { '|' }, System.StringSplitOptions.None);

			ISunText achievementTitle = UTextCreate.CreateUiTextGO(infoObj, "AchievementTitle", true);
			achievementTitle.TextContainerSize = new Vector2(descMaxWidth, 60);
			achievementTitle.FontSize(35);
			achievementTitle.transf.localPosition = new Vector3(0f, 30, -1f);
			if(!String.IsNullOrEmpty(title_desc[0])) achievementTitle.text = title_desc[0].Trim(); else achievementTitle.text = "Achievement title";

			ISunText achievementDesc = UTextCreate.CreateUiTextGO(infoObj, "AchievementDesc", true);
			achievementDesc.TextContainerSize = new Vector2(descMaxWidth, 60);
			achievementTitle.canvasOverrideSorting = achievementDesc.canvasOverrideSorting = true;

			achievementDesc.FontSize(24);
			// The description is stacked under the title using the title's rendered height, and
			// the date is stacked under the description the same way.
			achievementDesc.transf.localPosition = new Vector3(0f, achievementTitle.transf.localPosition.y - achievementTitle.preferredHeight - 1.3f * padding, -1f);
			achievementTitle.alignment = achievementDesc.alignment = TextAnchor.UpperCenter;
			if(title_desc.Length > 1 && !String.IsNullOrEmpty(title_desc[1])) achievementDesc.text = title_desc[1].Trim(); else achievementDesc.text = "Achievement description";

			achievementTitle.color = achievementDesc.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];

			Transform unlockDateNewTrfm = UnityEngine.Object.Instantiate(unlockDateTrfm);
			unlockDateNewTrfm.SetParent(infoObj.transform);
			ISunText unlockDateText = unlockDateNewTrfm.GetComponent<ISunText>();
			unlockDateText.horizontalOverflow = HorizontalWrapMode.Overflow;
			unlockDateText.alignment = TextAnchor.MiddleCenter;
			unlockDateText.FontSize(24);
			// An empty date, from a locked or default-dated achievement, gets no received prefix.
			if(!String.IsNullOrEmpty(unlockDateText.text)) unlockDateText.text = Localization.Translate("achievements_received") + " " + unlockDateText.text;
			unlockDateNewTrfm.localPosition = new Vector3(0f, achievementDesc.transf.localPosition.y - achievementDesc.preferredHeight - 0.95f * padding, -1f);

			infoObj.transform.DOLocalMoveY(infoObjViewPos.y, 0.4f).SetEase(Ease.OutSine);
		}
		/// <summary>
		/// goingDestroy makes this run once per close and blocks new input until the panel is
		/// destroyed after a 0.3 s slide below the screen. Any info dialog goes with the panel as
		/// its child.
		/// </summary>
		public void HideAndDestroyAchievementsTable() {
			if(goingDestroy) return;
			goingDestroy = true;

			TaskUtils.OverlayFadeOut(_srInfo, 0.29f);
			TaskUtils.OverlayFadeOut(_sr, 0.29f);
			panelObj.transform.DOLocalMoveY(-1.85f * ScreenHeight / 2, 0.3f).SetEase(Ease.OutSine).OnComplete(() => {
				Destroy(panelObj);
				goingDestroy = false;
				panelIsShown = false;
			});
		}
		/// <summary>
		/// Slides only the dialog down and destroys it after 0.3 s. goingDestroyInfo keeps Update
		/// from opening another dialog until this finishes.
		/// </summary>
		private void HideAndDestroyAchievementInfo() {
			if(goingDestroyInfo) return;
			goingDestroyInfo = true;

			TaskUtils.OverlayFadeOut(_srInfo, 0.29f);
			if(infoObj != null) infoObj.transform.DOLocalMoveY(-1.65f * ScreenHeight / 2, 0.3f).SetEase(Ease.OutSine).OnComplete(() => {
				Destroy(infoObj);
				goingDestroyInfo = false;
			});
		}
		#endregion

		/// <summary>
		/// Runs every frame in this order. First it drains the popup queue and handles taps on the
		/// popup. Then, only while the table is fully shown and not closing, it updates scrolling
		/// and classifies a new press by the collider hit. Finally it follows header or dialog
		/// drags, resolves the release and checks the close button.
		/// </summary>
		void Update() {

			// Popups wait while IsMovieMode is set.
			if(popupQueue.Count > 0 && !popupIsShown && !IsMovieMode) ShowAchievementPopup();
			if(popupIsShown && popupAnimSeq != null && popupAnimSeq.IsPlaying()) {
				if(InputS.GetMouseButtonDown(0)) { // hide popup with animation
					RaycastHit hit;
					Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
					if(hit.collider != null && hit.collider.name.Contains("AchievementPopup") && popupPanelObj != null) {
						// Jumps the sequence to the start of its exit slide (0.3 s entry plus
						// display time), hiding the popup early. Its completion callback still
						// pays the reward.
						popupAnimSeq.Goto(0.3f + popupShownigTime, true);
					}
				}
			}
			if(!panelIsShown || goingDestroy) return;
			if(scrollingHelper != null)
				scrolling = scrollingHelper.UpdateScrolling();

			if(InputS.GetMouseButtonDown(0) && !goingDestroy) {
				RaycastHit hit;
				Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
				// The press position is kept for both drag offsets and for the tap test on
				// release.
				firstPressPos = new Vector2(InputS.mousePosition.x, InputS.mousePosition.y);
				if(hit.collider != null) {
					if(hit.collider.gameObject.name == "TableOverlay") {
						HideAndDestroyAchievementsTable();
					} else if(hit.collider.gameObject.name == "InfoOverlay") {
						HideAndDestroyAchievementInfo();
					} else if(hit.collider.gameObject.name.Contains("Achievement_") && !scrolling) {
						// A line opens only while its world y is below 0.2 × ScreenHeight. A tap
						// on a line above that, under the header band, closes the table instead.
						if(hit.collider.gameObject.transform.position.y < 0.2f * ScreenHeight) {
							// 12 is the length of "Achievement_", so the rest of the name is the
							// local key.
							id = hit.collider.gameObject.name.Substring(12);
							icon = hit.collider.gameObject.transform.Find("back");
							date = hit.collider.gameObject.transform.Find("date");
							hitToAchievementLine = true;
						} else HideAndDestroyAchievementsTable();
					} else if(hit.collider.gameObject.name == "InfoDlg") {
						hitToInfo = true;
						// Offset between the dialog pivot's screen y and the pointer, kept while
						// dragging.
						diffBetweenMouseAndInfo = mainCamera.WorldToScreenPoint(infoObj.transform.localPosition).y - firstPressPos.y;
					} else if(hit.collider.gameObject.name == "ClickProtect") {
						hitToTableHeader = true;
						diffBetweenMouseAndTblHead = mainCamera.WorldToScreenPoint(panelObj.transform.localPosition).y - firstPressPos.y;
					}
				}
			}

			if(infoObj != null && InputS.GetMouseButton(0) && hitToInfo) {
				float scroll = Input.mousePosition.y - firstPressPos.y;
				Vector3 objPivotPos = mainCamera.WorldToScreenPoint(infoObj.transform.localPosition);
				// Only downward drags move the dialog. Dragging it below -0.42 × ScreenHeight
				// dismisses it.
				if(scroll < 0) {
					infoObj.transform.localPosition = mainCamera.ScreenToWorldPoint(new Vector3(objPivotPos.x, InputS.mousePosition.y + diffBetweenMouseAndInfo, objPivotPos.z));
				}

				if(infoObj.transform.localPosition.y < -0.42f * ScreenHeight) {
					hitToInfo = false;
					HideAndDestroyAchievementInfo();
				}
			} else if(panelObj != null && InputS.GetMouseButton(0) && hitToTableHeader) {
				float scroll = Input.mousePosition.y - firstPressPos.y;
				Vector3 objPivotPos = mainCamera.WorldToScreenPoint(panelObj.transform.localPosition);
				// Same rule for the table header: it moves only downward, and dragging past -0.42
				// × ScreenHeight closes the table.
				if(scroll < 0) {
					panelObj.transform.localPosition = mainCamera.ScreenToWorldPoint(new Vector3(objPivotPos.x, InputS.mousePosition.y + diffBetweenMouseAndTblHead, objPivotPos.z));
				}

				if(panelObj.transform.localPosition.y < -0.42f * ScreenHeight) {
					hitToTableHeader = false;
					HideAndDestroyAchievementsTable();
				}
			}

			if(InputS.GetMouseButtonUp(0) && panelIsShown) {
				// After a header or dialog drag that stopped short, the release tweens the object
				// back to its resting y, unless a tween is already moving it.
				if(panelObj != null && panelObj.transform.localPosition.y != panelObjViewPos.y && hitToTableHeader) {
					hitToTableHeader = false;
					if(!DOTween.IsTweening(panelObj.transform)) panelObj.transform.DOLocalMoveY(panelObjViewPos.y, 0.3f).SetEase(Ease.OutSine); //tween achievements panel object in normal position
				} else if(infoObj != null && infoObj.transform.localPosition.y != infoObjViewPos.y && hitToInfo) {
					hitToInfo = false;
					if(!DOTween.IsTweening(infoObj.transform)) infoObj.transform.DOLocalMoveY(infoObjViewPos.y, 0.3f).SetEase(Ease.OutSine); //tween info object in normal position
				} else {
					secondPressPos = new Vector2(InputS.mousePosition.x, InputS.mousePosition.y);
					Vector2 curentVector = new Vector2(Mathf.Abs(secondPressPos.x - firstPressPos.x), Mathf.Abs(secondPressPos.y - firstPressPos.y));

					// Any other release counts as a tap on the pressed line when vertical travel
					// is under 20 pixels. Pressed at y 500 and released at 512, the dialog opens;
					// released at 530, the gesture is treated as a scroll.
					if(curentVector.y < 20
						&& hitToAchievementLine && !goingDestroyInfo) {
						ShowInfo(icon, id, date);
						hitToAchievementLine = false;
					}
				}
				// The header drag flag is cleared on every release, whichever branch ran.
				hitToTableHeader = false;
			}

			// Releasing the close button hides the table the same way as tapping its overlay.
			if(buttonBack != null && buttonBack.IsUpCheckOnce) {
				HideAndDestroyAchievementsTable();
			}
		}
	}

}
