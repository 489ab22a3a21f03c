/*
 * Builds and drives one lesson tile in a grid: a GameObject with a BoxCollider gets this
 * component, which instantiates an icon prefab (with or without a title), picks a Status from the
 * lesson's published flag, scores, download state and grouping, and sets the status sprite, score
 * text, label and new badge to match. Clicks are polled through UpdateClickIcon and routed to
 * IconClicked, which plays a downloaded lesson, starts or cancels a download, opens a group, shows
 * a not-yet-translated dialog or shakes the padlock. The icon image loads asynchronously from
 * disk, then from the network when it is missing or stale, and the updating flag blocks
 * overlapping reloads. Static helpers size the grid from the screen and choose icon resolutions.
 * CreateInstance is meant to be followed by SetPrefab and TryToRenderLessonIcon, because SetStatus
 * changes no visuals until InitObjs has created the prefab instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Models;
using Cyvibex.Scenes;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;
using DG.Tweening;

namespace Cyvibex.Controllers
{
public class LessonIconController : CyvibexController
{
	/// <summary>
	/// Logical state of the lesson. SetStatus maps each value to a TypeStatus sprite and decides
	/// whether the download overlay and the status collider are shown.
	/// </summary>
	public enum Status : int
	{
		Done,
		Available,
		Locked,
		Soon,
		NeedDownload,
		BeingDownloaded,
		Grouped,
		Bell
	}

	/// <summary>
	/// Which sprite the status badge shows. SetStatusSprite turns each value into a sprite name,
	/// and Available becomes a gold or gray star depending on completion.
	/// </summary>
	enum TypeStatus : int
	{
		GoldStar,
		GrayStar,
		Lock,
		Soon,
		Download,
		StopDownload,
		Grouped,
		Bell
	}

	/// <summary>
	/// Ascending texture resolutions. GetOptimalPreloadedIconIdx stores an index into this array
	/// and its search depends on this order.
	/// </summary>
	public static readonly int[] availableIconResolutions = { 64, 128, 256, 512 };

	public string currentTag = string.Empty;
	/// <summary>
	/// The default value is Done. SetStatus stores this field before its prefab check, so IsLocked
	/// and SetScore see the status even on an icon that has no prefab yet.
	/// </summary>
	private Status status;
	private GameObject newBadgeObj = null;
	private GameObject downloadObj = null;
	
	public GameObject lessonIconObj = null;
	public bool loadingStarted = false;
	private Lesson lesson = null;
	
	/// <summary>
	/// Starts at 170x170 and is replaced by the dimensions of the prefab's "fon" sliced sprite in
	/// InitObjs. It sizes the icon quad and the lesson name text.
	/// </summary>
	Vector2 spriteSize = new Vector2(170, 170);

	private Transform statusTextTrf;

	public Transform label;
	public ISunText labelText;

	private Transform frameTr;
	private Transform statusTrf;
	private ButtonS buttonScrt = null;
	private ButtonS dwnlButtonScrt = null;
	private Transform IconTr;
	private BoxCollider statusCollider;
	private ISunText lessonNameText = null;
	public int visualIdx = -1;
	public bool isDonePrev = false;
	public bool isDone = false;
	public string tagNamePrev = string.Empty;
	public string tagName = string.Empty;
	public bool showLabel = true;
	private Transform prefInsTrf;
	/// <summary>
	/// Shared by every instance. It is reloaded only when this instance's showTitle differs from
	/// the static lessonIconTitle, and that reload also flips the flag for all icons.
	/// </summary>
	private static GameObject iconPrefab;
	public float scaleFactor;

	/// <summary>
	/// Static record of which prefab variant iconPrefab holds. SetText, label placement and
	/// ApplyTexture read it, so it reflects the last icon initialized rather than necessarily this
	/// one.
	/// </summary>
	public static bool lessonIconTitle = true;
	public bool showTitle = false;
	private bool isGroupedPanel = false;
	public bool longLabel;

	public void HideStatusObj()
	{
		statusTrf.localScale = nearZeroVector;
	}
	public Transform DownloadTrf {
		get {
			return downloadObj != null ? downloadObj.transform : null;
		} 
	}
	/// <summary>
	/// -2 means not computed yet, -1 means computed with no preloaded archive found, and 0 or more
	/// is an index into availableIconResolutions.
	/// </summary>
	static int optimalPreloadedIconsIdx = -2;

	/// <summary>
	/// Set at the end of SetStatusForThisLesson, so status setup runs once per instance and later
	/// calls return immediately.
	/// </summary>
	bool isStatusSetted;
	public Cyvibex.Handlers.ButtonS ButtonScrt {
		get {
			return buttonScrt;
		}
	}
	public Cyvibex.Handlers.ButtonS DwnlButtonScrt {
		get {
			return dwnlButtonScrt;
		}
	}
	public Lesson Lesson {
		get {
			return lesson;
		}
		set {
			lesson = value;
		}
	}
	public ISunText StatusText {
		get {
			return statusText;
		}
	}
	public RadialProgress RadialProgress {
		get {
			return radialProgress;
		}
	}
	private ISunText statusText;
	private DG.Tweening.Tweener shakeTw;
	public bool updating;
	private RadialProgress radialProgress;
	private Vector3 statusTextDefScale = Vector3.zero;
	/// <summary>
	/// Runs its body only while prefInsTrf is null, so calls after a successful instantiate do
	/// nothing. Child parts are found by name, and any part missing from the prefab stays null.
	/// </summary>
	void InitObjs()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// destroyed icon returns here.
		if (this != null && gameObject != null && prefInsTrf == null) {
			if (iconPrefab == null || showTitle != lessonIconTitle) {
				lessonIconTitle = showTitle;
				iconPrefab = (GameObject)Resources.Load("Prefabs/Common/" + (lessonIconTitle ? "LessonIconWithTitle" : "LessonIcon"));
			}
			if (iconPrefab != null) {
				prefInsTrf = Instantiate(iconPrefab, transform).transform;
				prefInsTrf.localPosition = Vector3.zero;
				prefInsTrf.name = "prefIns";
			}
			if (prefInsTrf == null) {
				return;
			}

			if (newBadgeObj == null) {
				Transform newBadgeTrf = prefInsTrf.Find("NewBadge");
				if (newBadgeTrf != null) {
					newBadgeObj = newBadgeTrf.gameObject;
				}
			}

			if (statusTrf == null) {
				statusTrf = prefInsTrf.Find("Status");
			}
			if (statusTrf != null) {
				// The badge gets its own ButtonS, separate from the root button, so
				// UpdateClickIcon can tell a badge tap (download or cancel) from a tile tap.
				dwnlButtonScrt = statusTrf.gameObject.AddComponent<ButtonS>();
				statusCollider = statusTrf.GetComponent<BoxCollider>();
			}
			
			Transform fonTr = prefInsTrf.Find("fon");
			if (fonTr != null) {
				tk2dSlicedSprite tk2dSSfon = fonTr.GetComponent<tk2dSlicedSprite>();
				if (tk2dSSfon != null) {
					// The icon quad and the name text are sized from this value, so the prefab's
					// background sprite controls the icon size.
					spriteSize = tk2dSSfon.dimensions;
				}
			}
			if (downloadObj == null && fonTr != null) {
				downloadObj = fonTr.Find("Download").gameObject;
			}
			if (downloadObj != null) {
				radialProgress = downloadObj.GetComponent<RadialProgress>();
			}

			frameTr = prefInsTrf.Find("FrameNew");
			buttonScrt = gameObject.AddComponent<ButtonS>();
			buttonScrt.OnClickScaleValue = 1.06f;
			label = prefInsTrf.Find("Label");
		}
	}

	/// <summary>
	/// Creates a root object named Icon_&lt;visualIdx&gt; with a 200x230 collider, copies the
	/// options, then scales and positions it. With lazyLoad or a null lesson, the caller must call
	/// SetPrefab and TryToRenderLessonIcon later.
	/// </summary>
	public static LessonIconController CreateInstance(Transform parentTrf, Lesson lesson, int visualIdx, Vector3 lpos, bool lazyLoad = false, bool isGroupedPanel = false, bool showTitle = false, bool showLabel = true, bool longLabel = false)
	{
		GameObject gm = new GameObject("Icon_" + visualIdx, typeof(BoxCollider));
		LessonIconController lessonIconController = gm.AddComponent<LessonIconController>();
		lessonIconController.transform.SetParent(parentTrf);
		lessonIconController.Lesson = lesson;
		lessonIconController.showTitle = showTitle;
		lessonIconController.isGroupedPanel = isGroupedPanel;
		lessonIconController.showLabel = showLabel;
		lessonIconController.longLabel = longLabel;
		var bx = lessonIconController.GetComponent<BoxCollider>();
		bx.size = new Vector2(200, 230);

		// Example: if LessonIconSize is 100, the scale is 100 / 200 = 0.5, so the 200-wide
		// collider spans 100 units. An lpos exactly at Vector3.zero keeps the scale at 1.
		var scaleFactor = ((lpos == Vector3.zero) ? 1 : (LessonIconSize / bx.size.x));
		lessonIconController.transform.localScale *= scaleFactor;
		lessonIconController.transform.localPosition = lpos;
		
		if (!lazyLoad && lesson != null) {
			lessonIconController.SetPrefab();
			lessonIconController.TryToRenderLessonIcon();
		}
		return lessonIconController;
	}

	public void SetPrefab()
	{
		InitObjs();
		SetStatusForThisLesson(isGroupedPanel, showLabel, longLabel);
	}
		
	public Color IconFrameColor {
		get {
			if (frameTr != null) {
				return frameTr.GetComponent<tk2dSlicedSprite>().color;
			}
			return Color.white;
		}
		set {
			if (frameTr != null) {
				frameTr.GetComponent<tk2dSlicedSprite>().color = value;
				label.GetComponent<tk2dSlicedSprite>().color = value;
			}
		}
	}
	/// <summary>
	/// Locks only in adventure mode without UnlockAllLessons, with a zero score, when the previous
	/// icon is not done and has the same tag. The caller must set isDonePrev, tagNamePrev and
	/// tagName first. Example: score 0, isDonePrev false, both tags "a" gives Locked, while
	/// different tags give Available.
	/// </summary>
	public Status TrySetAvailable(int lessonScore)
	{
		if (AppConfig.isAdvetureMode && !Settings.HasFlag(Settings.UnlockAllLessons) && lessonScore == 0 
		    && !isDonePrev && tagNamePrev == tagName) {
			return Status.Locked;
		}	
		return Status.Available;
	}

	public void SetStatusForThisLesson(bool isGroupedPanel = false, bool showLabel = true, bool longLabel = false)
	{
		if (this == null || gameObject == null || isStatusSetted || lesson == null) {
			return;
		}
		if (lesson.groupedLessons == null || isGroupedPanel) { // no grouped
			bool lessonNowDownloads = false;

			// A running download controller for this lesson gets this icon added to its list, and
			// the lesson is treated as downloading below.
			DownloadLessonAssetsController dlc = DownloadLessonAssetsController.GetForLessonNumber(lesson);
			if (dlc != null) {
				dlc.AddNewIconController(this);
				lessonNowDownloads = true;
			}

			bool isLessonDone = false;
			int lessonScore = 0;
			if (Scores.currLangScores != null) {
				Scores.ScoreAndIsDone scoreAndIsDone = Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel(lesson.number);
				isLessonDone = scoreAndIsDone.isDone;
				lessonScore = scoreAndIsDone.score;
			}
			// Runs before SetStatus, while status still holds the earlier value. On a fresh
			// instance that value is the default Done, so the score text is written and then
			// cleared by SetStatus for Locked, Bell and the download states. It also hides the new
			// badge, which SetNewBadge(true) below may show again.
			SetScore(lessonScore);

			if (lesson.published) {
				if (isLessonDone) {
					SetStatus(Status.Done);
				} else {
					// A nonzero score or finished download makes the lesson playable, although
					// TrySetAvailable may still lock it. Otherwise its download state decides the
					// status.
					if (lessonScore != 0 || lesson.WasDownloaded) {
						SetStatus(TrySetAvailable(lessonScore));
					} else {
						if (lessonNowDownloads) {
							SetStatus(Status.BeingDownloaded);
						} else {
							SetStatus(Status.NeedDownload);
						}
					}

					if (Features.highlightedLessons != null) {
						for (int i = 0; i < Features.highlightedLessons.Length; i++) {
							if (Features.highlightedLessons[i] == lesson.number) { // color frame of lesson with red as highlighted
								IconFrameColor = ColorUtils.HexToColor(Features.highlightedLessonsColor);
								break;
							}
						}
					}
					if (lesson.IsNew || lesson.IsNewlyPublished) {
						SetNewBadge(true);
					}
				}
			} else { // not published
				// Unpublished lessons are playable only in developer mode and after download.
				// Otherwise they show the bell, or BeingDownloaded while a download runs.
				if (Settings.DeveloperMode && lesson.WasDownloaded) {
					if (isLessonDone) {
						SetStatus(Status.Done);
					} else {
						SetStatus(TrySetAvailable(lessonScore));
					}
				} else {
					if (lessonNowDownloads) {
						SetStatus(Status.BeingDownloaded);
					} else {
						SetStatus(Status.Bell);
					}
				}
			}

			// Example: btCourse "A" and btLesson "3" with longLabel give "A", then the hyphen,
			// then "3". Without longLabel the label is just "A".
			string bt = lesson.btCourse;
			if (longLabel && !string.IsNullOrEmpty(lesson.btLesson)) {
				bt += TextUtils.hyphen + lesson.btLesson;
			}

			// At difficulty above 3, "\nL" is appended followed by the 1-based numbers of the
			// levels the lesson is tagged with. For example, tags "level-0" and "level-2" give
			// "\nL13". With no matching tag nothing is appended.
			if (Settings.LevelOfDifficulty > 3 && lesson.levelTags != null) { 
				string levelTagsStr = string.Empty;
				for (int levelNum = 0; levelNum < Features.difficultyLevelsWithUniversal; levelNum++) {
					if (lesson.levelTags.Contains("level-" + levelNum)) {
						levelTagsStr += (levelNum + 1);
					}
				}
				bt +=  string.IsNullOrEmpty(levelTagsStr) ? "" : ("\nL" + levelTagsStr) ;
			}
			bool showStaff = !string.IsNullOrEmpty(bt) && showLabel;
			
			if (label != null && label.gameObject.activeSelf != showStaff) {
				label.gameObject.SetActive(showStaff);
			}

			if (showStaff) {
				// Created once. It is placed above or below the centre depending on the static
				// lessonIconTitle, and sized to 90% of the label sprite.
				if (label != null && labelText == null) {
					labelText = UTextCreate.CreateUiTextGO(label.gameObject);
					labelText.transf.localPosition = new Vector3(0, lessonIconTitle ? 2.8f : -2.8f, -.1f);
					labelText.lineSpacing = defaultFontLineSpacing * 0.7f;
					var tk2dSS = label.GetComponent<tk2dSlicedSprite>();
					labelText.TextContainerSize = tk2dSS != null ? tk2dSS.dimensions * 0.9f : Vector2.one;
					labelText.FontSize(12);
					labelText.color = ColorUtils.cyvibexColors[CyvibexColors.WarmGray] * new Vector4(0.8f, 0.8f, 0.8f, 1f);
				}
				labelText.text = bt;
			}
		} else { // grouped
			// Lessons that carry groupedLessons only show the grouped badge here. They skip score,
			// download registration and the label.
			SetStatus(Status.Grouped);
		}
		isStatusSetted = true;
	}

	/// <summary>
	/// Polled from outside. When the badge was tapped, CancelDownloadDialogue_Show decides whether
	/// a cancel dialog takes over, and if it does, OnClickIcon skips IconClicked.
	/// </summary>
	public void UpdateClickIcon()
	{
		bool isDonwloadClick = (DwnlButtonScrt != null ? DwnlButtonScrt.IsUpCheckOnce : false);
		if (ButtonScrt != null && (ButtonScrt.IsUpCheckOnce | isDonwloadClick)) {
			bool willShowCancelDownloadDialogue = false;
			if (isDonwloadClick) {
				willShowCancelDownloadDialogue = GenericScene.CancelDownloadDialogue_Show(this);
			}
			
			OnClickIcon(isDonwloadClick, willShowCancelDownloadDialogue);
		}
	}

	/// <summary>
	/// A long press forces a refresh. It clears Unity's cache, asks for a lessons JSON update,
	/// marks the lesson not downloaded and stores version 0.0.0 for it. A very long press also
	/// flags the asset types for update. The normal click handling still follows unless a cancel
	/// dialog is showing.
	/// </summary>
	public void OnClickIcon(bool isDownloadClick, bool willBeShowingCancelDownloadDialogue)
	{
		if (ButtonScrt.isLongPress) { // forced manual update lesson
			if (!Caching.ClearCache()) {
				Debug.LogWarning("Was unable to clean cache.");
			}
			mainScript.TryToUpdateLessonsJson(false, true);
			if (lesson != null) {
				var l = lesson;
				l.WasDownloaded = false;
				string updateType = "update";
				if (ButtonScrt.isVeryLongPress) {
					l.AssetTypeSetNeedsUpdate(Lesson.AssetType.assetsAmount, true, false);
					updateType = "FULL update";
				}
				Debug.Log("Lesson " + updateType + " started manually");
				Settings.SaveVersionForLesson(l.number, l.language, "0.0.0");
				if (l.NeedsAlphabet) {
					Alphabet.GetByLanguage(l.language).NeedAssetsUpdate = true;
				}
			}
		}
		if (!willBeShowingCancelDownloadDialogue) {
			IconClicked(isDownloadClick);			
		}
	}

	/// <summary>
	/// Looks only at the published flag. Unlike IconClicked, it ignores developer mode.
	/// </summary>
	public bool IsEnabled {
		get {
			if (lesson == null) {
				Debug.LogWarning("LessonIconController.IsEnabled: lesson is null.");
				return false;
			}
			return lesson.published;
		}
	}
	public bool IsBeingDownloaded()
	{		
		return status == Status.BeingDownloaded;
	}
	public bool IsLocked()
	{
		return status == Status.Locked;
	}
	/// <summary>
	/// The gold star name is the fallback for any unlisted value. SetSprite is called only when the
	/// current sprite name differs, so repeated calls cost nothing.
	/// </summary>
	void SetStatusSprite(TypeStatus typeStatus)
	{
		tk2dBaseSprite tk2dSS = statusTrf.GetComponent<tk2dSlicedSprite>();

		string tag = "icon-star-gold";
		switch (typeStatus) {
		case TypeStatus.GoldStar:
			tag = "icon-star-gold";
			break;
		case TypeStatus.GrayStar:
			tag = "icon-star-gray";
			break;
		case TypeStatus.Lock:
			tag = "padlock";
			break;
		case TypeStatus.Soon:
			tag = "icon-soon";
			break;
		case TypeStatus.Bell:
			tag = "icon-bell";
			break;
		case TypeStatus.Download:
			tag = "icon-down";
			break;
		case TypeStatus.StopDownload:
			tag = "icon-close";
			break;
		case TypeStatus.Grouped:
			tag = "icon-grouped";
			break;
		}
		if (tk2dSS.CurrentSprite.name != tag) {
			tk2dSS.SetSprite(tag);
		}
	}

	/// <summary>
	/// Returns after storing the status if the prefab is not built yet. The status collider is off
	/// by default and is turned on only for BeingDownloaded, so the badge is tappable only during a
	/// download. The download overlay is hidden for Done, Available, Locked, Soon and Bell, and
	/// left unchanged for the other states.
	/// </summary>
	public void SetStatus(Status status_)
	{
		status = status_;
		if (prefInsTrf == null) {
			return;
		}
		TypeStatus typeStatus = TypeStatus.Bell;
		statusCollider.enabled = false;

		switch (status) {
		case Status.Done:
		case Status.Available:
			downloadObj.SetActive(false);
			if (status == Status.Available) {
				// An Available lesson gets the gold star if the current level's scores already
				// mark it done, and the gray star otherwise.
				typeStatus = (Scores.currLangScores != null && Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel(lesson.number).isDone) ? TypeStatus.GoldStar : TypeStatus.GrayStar;
			} else {
				typeStatus = TypeStatus.GoldStar;
			}
			break;
		case Status.Locked:
			if (downloadObj.activeSelf) {
				downloadObj.SetActive(false);
			}
			typeStatus = TypeStatus.Lock;
			SetText(string.Empty);
			break;
		case Status.Soon:
			if (downloadObj.activeSelf) {
				downloadObj.SetActive(false);
			}
			typeStatus = TypeStatus.Soon;
			SetText(soonStr);
			break;
		case Status.Bell:
			if (downloadObj.activeSelf) {
				downloadObj.SetActive(false);
			}
			typeStatus = TypeStatus.Bell;
			SetText(string.Empty);
			break;
		case Status.NeedDownload:
			typeStatus = TypeStatus.Download;
			SetText(string.Empty);
			break;
		case Status.BeingDownloaded:
			typeStatus = TypeStatus.StopDownload;
			SetText(string.Empty);
			statusCollider.enabled = true;
			break;
		case Status.Grouped:
			typeStatus = TypeStatus.Grouped;
			SetText(string.Empty);
			statusCollider.enabled = false;
			break;
		default: 
			// For a value outside the enum, the Bell sprite set above is used after the warning.
			Debug.LogWarning("Some unknown status passed: “" + Convert.ToString(status_) + "”.");
			break;
		}
		SetStatusSprite(typeStatus);
	}
	/// <summary>
	/// Creates the text object only for non-empty text. Empty text clears any existing text and
	/// returns before the styling below. Soon text is white, raised and stretched 1.5 times
	/// vertically, and other text is black and lowered.
	/// </summary>
	private void SetText(string text)
	{
		if (statusTrf == null) {
			return;
		}
		
		
		if (!string.IsNullOrEmpty(text)) {
			if (statusText == null) {
				statusText = UTextCreate.CreateUiTextGO(statusTrf.gameObject);
				statusTextTrf = statusText.transf;
				statusText.lineSpacing = defaultFontLineSpacing * 0.7f;
				statusText.TextContainerSize = statusTrf.GetComponent<tk2dSlicedSprite>().dimensions *
					(lessonIconTitle ? 0.4f : 0.52f); // less for icon with  title, more for icons with stars
				statusText.FontSize((lessonIconTitle ? 16 : 24), 8);
			}
			statusText.text = text;
		} else {
			if (statusText != null) statusText.text = text;
			return;
		}

		bool soon = (status == Status.Soon);

		if (soon) {
			// The default scale is captured once, so repeated Soon calls keep stretching from the
			// original and do not compound the 1.5 factor.
			if (statusTextDefScale == Vector3.zero) {
				statusTextDefScale = statusText.transf.localScale;
			}
			statusText.transf.localPosition = new Vector3(0, padding * (UTextCreate.isSTM ? -0.02f : 0.14f), 0);
			statusText.transf.localScale = new Vector3(statusTextDefScale.x, statusTextDefScale.y * 1.5f, statusTextDefScale.z);
			statusText.color = ColorUtils.cyvibexColors[CyvibexColors.White];
		} else {
			statusText.transf.localPosition = new Vector3(0, padding * (UTextCreate.isSTM ? -0.15f : -0.1f), 0);
			statusText.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
		}
	}
	/// <summary>
	/// Always hides the new badge, and writes the score only in the Available or Done state.
	/// </summary>
	public void SetScore(int score)
	{		
		SetNewBadge(false);
		if (status == Status.Available || status == Status.Done) {
			SetText(score.ToString());
		}
	}
	public void SetNewBadge(bool isNew)
	{
		if (newBadgeObj != null && newBadgeObj.activeSelf != isNew) {
			newBadgeObj.SetActive(isNew);
		}
	}
	public void IconClicked(bool isButtonDownload = false)
	{
		soundControl.PlayNewAudioOnce(soundControl.buttonClickUp);
		// The lesson is playable if it is published or developer mode is on. Locking is waived
		// only when both UnlockAllLessons and DeveloperMode are set.
		bool playable = lesson != null && (lesson.published || Settings.DeveloperMode);
		bool isLocked = (!Settings.HasFlag(Settings.UnlockAllLessons) || !Settings.DeveloperMode) && status == Status.Locked;
		if (lesson == null) {
			Debug.LogWarning("lesson is null.");
			return;
		}

		if (playable && !isLocked) {
			if (lesson.AppVersionSuitable) {
				if (lesson.groupedLessons != null && !LessonsGroup.IsInstance) {
					// Example: lesson 10 with groupedLessons {11, 12} gives numbers {10, 11, 12}.
					// This runs only when no group panel exists, so an icon inside a panel opens
					// its lesson instead.
					int[] numbers = new int[lesson.groupedLessons.Length + 1];
					for (int i = 0; i < numbers.Length; i++) {
						numbers[i] = (i == 0 ? lesson.number : lesson.groupedLessons[i - 1]);
					}
					LessonsGroup.Instance.CreateIconsList(transform, numbers);
				} else {
					if (lesson.IsDownloaded && !lesson.IsNeedDownloadForY7) {
						mainScript.ResetLastLessonId();
						soundControl.StopAudio();
						lesson.SetCurrent(currentTag);
                        lesson.groupNameWhenLessonFoundAsNext = currentTag;
						LoadLesson();
						Debug.Log("Loading lesson #" + lesson.number);

						lesson.PredownloadNextLesson();
					} else {	
						// A badge tap during a download cancels it. Any other tap on a lesson that
						// is not downloaded starts a download and switches to BeingDownloaded
						// first.
						if (status == Status.BeingDownloaded && isButtonDownload) {
							DownloadLessonAssetsController.CancelDownload(lesson);
						} else {
							SetStatus(Status.BeingDownloaded);
							DownloadLessonAssetsController.InitializeDownload(lesson);
						}
					}
				}
			} else {
				Debug.Log("Lesson #" + lesson.number + " requires min app version `" + lesson.minAppVersion + "` while current app version is `" + Settings.APP_VERSION + "`.");
				HomeScene.TestForAppUpdate(lesson.minAppVersion);
			}
		} else { // !playable
			
			// Button indices are YES = 0, NO = 1, and MoreDetails = 2 when the lab scene is
			// downloaded. OnFutureLessonDialogClick relies on this order.
			if (status == Status.Bell) {
				List<string> btns = new List<string>();
				btns.Add(Localization.Translate("YES"));
				btns.Add(Localization.Translate("NO"));
				string title = Localization.Translate("NotYetTranslated");
				if (Lesson.IsSystemSceneDownloaded(SystemLesson.LabScene)) {
					btns.Add(Localization.Translate("MoreDetails"));
				}

				// If the icon quad exists, the dialog shows the lesson's own texture.
				if (IconTr != null && IconTr.GetComponent<MeshRenderer>() != null) { // show dialog with icon
					Texture2D tex2d = (Texture2D)(IconTr.GetComponent<MeshRenderer>().material.mainTexture);
					DialogM.Show(tex2d, "", title, btns.ToArray());
				} else { // show dialog without icon
					DialogM.Show("info", "", title, btns.ToArray(), true, true);
				}
				DialogM.SubscribeToButtonClick(OnFutureLessonDialogClick);
				dialogAskState = true;
			} else if (isLocked) {
				// Completing the previous shake first restores its rotation, so rapid taps do not
				// pile up offsets.
				if (shakeTw != null) shakeTw.Complete();
				shakeTw = statusTrf.DOShakeRotation(duration: 0.5f, strength: 90, vibrato: 10, randomness: 90f);
			}
		}
	}
	/// <summary>
	/// In the ask state, YES (0) switches the dialog to a confirmation with OK and an optional
	/// MoreDetails, and sends an engagement event. In the confirmation state MoreDetails is index
	/// 1, and in the ask state it is index 2. Either of these loads the lab scene, and any other
	/// button only closes the dialog.
	/// </summary>
	void OnFutureLessonDialogClick(int btnId)
	{
		if (btnId == 0 && dialogAskState) {
			dialogAskState = false;
			List<string> btns = new List<string>();
			btns.Add("OK");
			if (Lesson.IsSystemSceneDownloaded(SystemLesson.LabScene)) {
				btns.Add(Localization.Translate("MoreDetails"));
			}

			DialogM.UpdateContent(string.Empty, Localization.Translate("WeWillNotify"), btns.ToArray(), true);
			Main.SendEngagementResponceEvent("futureLesson", "accepted", lesson.number.ToString());
		} else {
			LabScene.DonationMode = false;
			if ((btnId == 1 && !dialogAskState) || btnId == 2) { // YES is #1, more_details = #2, NO = #1 with "dialogAskState == false"
				LoadLabScene();
			}
			DialogM.Destroy();
		}
	}
	/// <summary>
	/// True on each new instance. It is cleared after YES, which shifts the button indices in the
	/// second dialog.
	/// </summary>
	bool dialogAskState = true;

	public static float IconMargin
	{
		get {
			if (!AppConfig.isAdvetureMode) {
				// Outside adventure mode the margin is 3.5% of half the screen height, so 1000
				// gives 17.5. In adventure mode it is four paddings.
				return ScreenHeight / 2f * 0.035f;
			}
			return padding * 4;
		}
	}

	public static int IconsColumnCount {
		get {
			return (Screen.width > 320 && (Camera.main.aspect > 0.6686667f) ? 3 : 2);
		}
	}
	/// <summary>
	/// Example: ScreenWidth 600, margin 15 and 3 columns give (600 - 15 * 4) / 3 = 180.
	/// </summary>
	public static float LessonIconSize {
		get {
			return (ScreenWidth - IconMargin * (IconsColumnCount + 1)) / (float)(IconsColumnCount);
		}
	}
	public static int LessonIconOptimalResolution {
		get {
			return (Screen.width < 800 ? 256 : 512); // the icon texture resolution is depended on the screen width below 800 pixels
		}
	}

	public static string GetIconPathForLesson(Lesson lesson_)
	{
		return GetIconPathForLesson(lesson_, LessonIconOptimalResolution);
	}
	/// <summary>
	/// Example: level 2, lesson 15, resolution 256 give "/lessons/icons/level2/raster/256/15.png".
	/// Synthetic lessons use their own iconPath and ignore the resolution.
	/// </summary>
	public static string GetIconPathForLesson(Lesson lesson_, int resolution)
	{
		return (!lesson_.isSynthetic) ? "/lessons/icons/level" + lesson_.level  + "/raster/" + resolution + "/" + lesson_.number + ".png" : lesson_.iconPath;
	}
	public string IconPath {
		get {
			return GetIconPathForLesson(lesson);
		}
	}
	/// <summary>
	/// Computed once and cached in the static field, using Settings.Level at the first call.
	/// Scanning from largest to smallest, it takes the optimal resolution if its archive exists,
	/// otherwise the smallest available above it, otherwise the largest below it. Example: optimal
	/// 256 with archives at 128 and 512 only picks 512.
	/// </summary>
	static int GetOptimalPreloadedIconIdx()
	{
		if (optimalPreloadedIconsIdx < -1) {
			int maxPreloadedIdx = -1;
			int curIconResolution = LessonIconOptimalResolution;
			for (int i = availableIconResolutions.Length - 1; i >= 0 ; i--) {
				if (Resources.Load<TextAsset>("Preloaded/lesson-icons-level" + Settings.Level + "-" + availableIconResolutions[i]) != null) {
					maxPreloadedIdx = i;
				}
				if (maxPreloadedIdx >= 0 && curIconResolution >= availableIconResolutions[i]) {
					optimalPreloadedIconsIdx = maxPreloadedIdx;
					break;
				}
			}
			Debug.Log("For opt icons res=" + curIconResolution + " preloaded res is " + (optimalPreloadedIconsIdx >= 0 ? availableIconResolutions[optimalPreloadedIconsIdx] : 0));
			
			if (optimalPreloadedIconsIdx < -1) {
				optimalPreloadedIconsIdx = -1;
			}
		}

		return optimalPreloadedIconsIdx;
	}
	public static TextAsset GetPreloadedIconArchive()
	{
		TextAsset ta = null;
		int optimalIconsIdx = GetOptimalPreloadedIconIdx();
		if (optimalIconsIdx >= 0) {
			ta = Resources.Load<TextAsset>("Preloaded/lesson-icons-level" + Settings.Level + "-" + availableIconResolutions[optimalIconsIdx]);
		}
		return ta;
	}

	public void TryToLoadAndRenderOptimalLessonIcon(string path, string preloadedPath = null)
	{
		// A reload requested while one is in flight is dropped, not queued.
		if (updating) {
			Dbg.Log("trying to reload icon while previous reload in progress, path=" + path, Color.red);
			return;
		}
		updating = true;
		Storage.GetTextureFromDiskAsync(preloadedPath ?? path, (tex) => {
			if (tex != null) {
				// A 1x1 texture is treated as missing, so the network fetch below runs.
				if (tex.width > 1 || tex.height > 1) {
					ApplyTexture(tex, status == Status.Bell);
				} else {
					tex = null;
				}
			}

			// Fetches from the network when the lesson is flagged for an icon update, when a
			// preloaded path was used after the lessons JSON updated, or when nothing usable came
			// from disk. The network path always uses the optimal resolution.
			if (lesson.NeedIconUpdate || (preloadedPath != null && mainScript.isLessonsJsonUpdated) || tex == null) {
				int version = (lesson.LocalIconVersion < 1) ? -1 : 0;
				Storage.GetTextureFromNetwork(path, lesson.RemoteIconVersion, (tex2) => {
					if (tex2 != null) {
						if (tex2.width > 1 || tex2.height > 1) {
							ApplyTexture(tex2, status == Status.Bell);
							lesson.NeedIconUpdate = false;
						}
					}
					// Cleared in every branch once loading ends, which lets the next reload run.
					updating = false;
				}, version);
			} else {
				updating = false;
			}
		});			
	}

	/// <summary>
	/// Runs once until RemoveTexture resets loadingStarted. If the optimal icon file is not on
	/// disk, the disk read uses the preloaded resolution's path while the network fetch keeps the
	/// optimal path.
	/// </summary>
	public void TryToRenderLessonIcon()
	{
		if (loadingStarted) {
			return;
		}
		loadingStarted = true;

		string path = IconPath;
		string preloadedPath = null;
		if (!Storage.FileExists(path)) {
			int optimalPreloadIdx = GetOptimalPreloadedIconIdx();
			preloadedPath = (optimalPreloadIdx >= 0 ? GetIconPathForLesson(lesson, availableIconResolutions[optimalPreloadIdx]) : preloadedPath);
		}

		TryToLoadAndRenderOptimalLessonIcon(path, preloadedPath);
	}

	/// <summary>
	/// Reuses the existing quad if there is one. Otherwise it creates a quad, using a grayscale
	/// shader for bell icons.
	/// </summary>
	void ApplyTexture(Texture2D tex, bool grayscale = false)
	{
		if (this == null || transform == null) { // maybe icon no longer needed?
			return;
		}
		if (IconTr != null) {
			IconTr.GetComponent<Renderer>().material.mainTexture = tex;
		} else {
			var q = TaskUtils.CreateSpriteQuad(tex, spriteSize, null, grayscale ? "Sprites/GrayScale" : string.Empty);
			// Checked again after creation; if the icon is gone, the new quad is destroyed rather
			// than left without a parent.
			if (this == null || this.transform == null) { // oops! nope...
				Destroy(q);
				Dbg.LogWarning("!!! ---ICON DESTROYED ---> destroy created sprite --- !!!", Color.yellow);
				return;
			}
			IconTr = q.transform;
			IconTr.SetParent(transform);
			IconTr.localScale = Vector3.one;
		}
		IconTr.localPosition = new Vector3(0, 0, 1);
		if (lessonIconTitle) {
			ApplyLessonName();
		}
		if (OnGetIconTexture != null) {
			OnGetIconTexture(tex);
		}
	}
	/// <summary>
	/// Holds a single subscriber, so each SubscribeOnIconTexture call replaces the previous one.
	/// </summary>
	Action<Texture2D> OnGetIconTexture;
	public void SubscribeOnIconTexture(Action<Texture2D> callback)
	{
		if (callback != null) {
			OnGetIconTexture = callback;
			// If an up-to-date texture is already shown, the new callback fires at once instead of
			// waiting for the next load.
			if (Lesson != null && !Lesson.NeedIconUpdate && IconTr != null) {
				OnGetIconTexture(IconTr.GetComponent<Renderer>().material.mainTexture as Texture2D);
			}
		}
	}

	/// <summary>
	/// Skipped while a load is in flight. Resetting loadingStarted lets TryToRenderLessonIcon load
	/// the icon again later.
	/// </summary>
	public void RemoveTexture()
	{
		RemoveLessonName();
		if (this == null || transform == null || updating) { // destroyed or reloading
			return;
		}

		loadingStarted = false;
		if (IconTr != null) {
			TaskUtils.RemoveTexture(IconTr.gameObject);
		}
	}
	/// <summary>
	/// Created once, centred under the icon. Later calls only re-show it.
	/// </summary>
	public void ApplyLessonName()
	{
		if (lessonNameText == null) {
			lessonNameText = UTextCreate.CreateUiTextGO(gameObject, "LessonName");
			lessonNameText.transf.SetParent(transform);

			Vector2 nameContainerSize = new Vector2(spriteSize.x - padding * 0.5f, 40);
			
			lessonNameText.TextContainerSize = nameContainerSize;
			lessonNameText.lineSpacing *= 0.79f;
			lessonNameText.alignment = TextAnchor.MiddleCenter;
			lessonNameText.transf.localPosition = new Vector3(0, - spriteSize.y / 2 - nameContainerSize.y / 2 + 1.5f, -1); 
			lessonNameText.FontSize(16);
			lessonNameText.color = ColorUtils.cyvibexColors[CyvibexColors.WarmGray] * new Vector4(0.8f, 0.8f, 0.8f, 1f);
			// A literal "null" title is treated as no title.
			lessonNameText.text = !string.IsNullOrEmpty(lesson.iconTitle) && lesson.iconTitle != "null" ? lesson.iconTitle : string.Empty;
			lessonNameText.text = lessonNameText.text.Replace(TextUtils.spaceNewLine.ToString(), " " + TextUtils.dashEn + " ");
			// Each pass drops two characters and adds an ellipsis, a net loss of one, until the
			// text fits. Example: "Planets" becomes "Plane…", then "Plan…".
			while (lessonNameText.preferredHeight > nameContainerSize.y) {
				lessonNameText.text = lessonNameText.text.Substring(0, lessonNameText.text.Length - 2) + TextUtils.ellipsisHorizontal;
			}
		} else {
			lessonNameText.gameObj.SetActive(true);
		}

	}
	public void RemoveLessonName()
	{
		// Uses the same destroyed-or-reloading guard as RemoveTexture, and also returns when no
		// name text has been created yet.
		if (this == null || transform == null || updating || lessonNameText == null) { // destroyed or reloading
			return;
		}

		lessonNameText.gameObj.SetActive(false);
	}
}
}
