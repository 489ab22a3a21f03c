/*
 * Shows a modal panel for deleting downloaded lesson assets, and offers two static checks that
 * either clear old assets automatically or prompt the user to open that panel.
 * ShowClearCacheDialog lays the panel out from top to bottom and slides it in. A coroutine then
 * measures asset sizes, and only after that are the two clear buttons and the auto-clear toggle
 * revealed. The local totals and the running coroutine are captured by every callback and shared
 * between them. The PlayerPrefs key "ask_about_clear_assets" and the "clear_cache_auto" setting
 * link the static checks to the dialog.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.L10n;
using System;
using System.Globalization;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.Utils {
public class ClearAssets : CyvibexController {

    /// <summary>
    /// Creates a new GameObject under pTrfm and attaches this component to it; callers then call
    /// ShowClearCacheDialog on the returned instance.
    /// </summary>
    public static ClearAssets CreateInstance(Transform pTrfm) {
        var obj = new GameObject("ClearAssets");
        obj.transform.SetParent(pTrfm);
        return obj.AddComponent<ClearAssets>();
    }

    public void ShowClearCacheDialog() {

        // Setting the key whenever the dialog opens stops CheckIfNeedAskClearAssets from prompting
        // again, however the dialog was reached.
        PlayerPrefs.SetInt ("ask_about_clear_assets", 1);

        // Both sizes start at zero, so the first captions read 0.0 until the size scan reports;
        // the lambdas below capture and overwrite these locals.
        long total = 0;
        long completed = 0;
        // Holds whichever coroutine started last, the size scan or a clear, so the close button
        // can stop it.
        Coroutine progressCor = null;

        bool autoClear = Settings.HasFlag("clear_cache_auto");

        string offload = Localization.Translate("Clear") + " ";

        var panelSize = new Vector2(.9f * ScreenWidth, .8f * ScreenHeight);
        // The hidden position puts the panel's top edge half a panel height above the screen top;
        // the overlay is placed one unit behind it on z.
        var hiddenPos = new Vector3(0,  ScreenHeight + panelSize.y / 2, dialogPosZ + 10);

        Vector2 ButtonSize = new Vector2(panelSize.x * .65f, 48);

        ButtonS_UI btnAll = null;
        ButtonS_UI btnCompleted = null;

        var panel = TaskUtils.CreateCustomPanel(transform, hiddenPos, panelSize,
            "panelCircle", 1f).GetComponent<tk2dSlicedSprite>();
        panel.anchor = tk2dBaseSprite.Anchor.UpperCenter;

        var overlay = TaskUtils.OverlayFadeIn(transform, hiddenPos.z + 1, .4f, 0.5f);

        panel.gameObject.AddComponent<Canvas>().overrideSorting = true;

        // curY is a cursor moving down from the panel's top edge (the anchor is UpperCenter); each
        // block is placed below it and then moves it to the block's own bottom.
        var curY = - 2 * padding;

        // title
        var title = UTextCreate.CreateUiTextGO(panel.gameObject, "Title");
        title.TextContainerSize = new Vector2(panelSize.x * .8f, 60);
        title.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        title.FontSize(50, 35);
        title.text = Localization.Translate("ClearDiskTitle");
        title.transf.localPosition = new Vector3(0, curY - title.TextContainerSize.y / 2, -1);
        curY = title.transf.localPosition.y - title.preferredHeight / 2;

        // comment
        var note = UTextCreate.CreateUiTextGO(panel.gameObject, "commonNote");
        note.TextContainerSize = new Vector2(panelSize.x * .8f, 40);
        note.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        note.FontSize(24);
        note.text = Localization.Translate("ClearDiskNote");
        // The width is fixed first so that preferredHeight reflects wrapping at that width; the
        // container height is then set to fit the text.
        note.TextContainerSize = new Vector2(panelSize.x * .8f, note.preferredHeight);
        note.transf.localPosition = new Vector3(0, curY - note.preferredHeight / 2 - .5f * padding, -1);
        curY = note.transf.localPosition.y - note.preferredHeight / 2;

        // note 1
        var note1Text = UTextCreate.CreateUiTextGO(panel.gameObject, "note1");
        note1Text.TextContainerSize = new Vector2(panelSize.x * .8f, 40);
        note1Text.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        note1Text.FontSize(24);
        note1Text.text = Localization.Translate("ClearAllLessons");
        note1Text.TextContainerSize = new Vector2(panelSize.x * .8f, note1Text.preferredHeight);
        note1Text.transf.localPosition = new Vector3(0, curY - note1Text.preferredHeight / 2 - 4 * padding, -1);
        // Hidden until sizes are known, but it still takes its place in the layout so later
        // elements don't shift when it appears.
        note1Text.gameObj.SetActive(false);
        curY = note1Text.transf.localPosition.y - note1Text.preferredHeight / 2;

        btnAll = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(0, curY - ButtonSize.y / 2 - padding, -1), 
            ButtonTypes.NoIcon, ButtonSize, ButtonColors.Blue, offload + ConvertToMB(total), 0, 45);
        // Starts at nearZeroVector scale so the button is effectively invisible until the size
        // scan completes and scales it to one.
        btnAll.transform.localScale = nearZeroVector;
        btnAll.Id = 0;
        // Runs the clear coroutine with false, where the completed-lessons button passes true.
        // Both callbacks re-read both sizes and refresh both captions. btnCompleted is only
        // assigned further down, but the lambda reads the captured variable at click time.
        btnAll.SubscribeOnButtonClick((string n) => {
            progressCor = StartCoroutine(Lesson.ClearAllLessonsAssetsIE((p) => {
                total = Lesson.GetAllLessonsSizeFromDict(false);
                completed = Lesson.GetAllLessonsSizeFromDict(true);
                btnAll.ButtonCaptionText = offload + ConvertToMB(total);
                btnCompleted.ButtonCaptionText = offload + ConvertToMB(completed);
            }, (t) => {
                total = Lesson.GetAllLessonsSizeFromDict(false);
                completed = Lesson.GetAllLessonsSizeFromDict(true);
                btnAll.ButtonCaptionText = offload + ConvertToMB(total);
                btnCompleted.ButtonCaptionText = offload + ConvertToMB(completed);
            }, false, true).GetEnumerator());
        });

        curY = btnAll.transform.localPosition.y - ButtonSize.y / 2;

        // note 2
        var note2Text = UTextCreate.CreateUiTextGO(panel.gameObject, "note2");
        note2Text.TextContainerSize = new Vector2(panelSize.x * .8f, 40);
        note2Text.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        note2Text.FontSize(24);
        note2Text.text = Localization.Translate ("ClearCompletedLessons");
        note2Text.TextContainerSize = new Vector2(panelSize.x * .8f, note2Text.preferredHeight);
        note2Text.transf.localPosition = new Vector3(0, curY - note2Text.preferredHeight / 2 - 4 * padding, -1);
        note2Text.gameObj.SetActive(false);
        curY = note2Text.transf.localPosition.y - note2Text.preferredHeight / 2;

        btnCompleted  = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(0, curY - ButtonSize.y / 2 - padding, -1), 
            ButtonTypes.NoIcon, ButtonSize, ButtonColors.Blue, offload + ConvertToMB(completed), 0, 45);
        btnCompleted.transform.localScale = nearZeroVector;
        btnCompleted.Id = 1;
        // Same handler as the first button except for the true argument; the completed size comes
        // from GetAllLessonsSizeFromDict(true).
        btnCompleted.SubscribeOnButtonClick((string n) => {
            progressCor = StartCoroutine(Lesson.ClearAllLessonsAssetsIE((p) => {
                total = Lesson.GetAllLessonsSizeFromDict(false);
                completed = Lesson.GetAllLessonsSizeFromDict(true);
                btnAll.ButtonCaptionText = offload + ConvertToMB(total);
                btnCompleted.ButtonCaptionText = offload + ConvertToMB(completed);
            }, (t) => {
                total = Lesson.GetAllLessonsSizeFromDict(false);
                completed = Lesson.GetAllLessonsSizeFromDict(true);
                btnAll.ButtonCaptionText = offload + ConvertToMB(total);
                btnCompleted.ButtonCaptionText = offload + ConvertToMB(completed);
            }, true, true).GetEnumerator());
        });

        curY = btnCompleted.transform.localPosition.y - ButtonSize.y / 2;

        // note 3
        var note3Text = UTextCreate.CreateUiTextGO(panel.gameObject, "note3");
        note3Text.TextContainerSize = new Vector2(panelSize.x * .8f, 40);
        note3Text.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        note3Text.FontSize(27, 22);
        note3Text.text = Localization.Translate("WantToClearQuestion");
        note3Text.transf.localPosition = new Vector3(0, curY - note3Text.preferredHeight / 2 - 4 * padding, -1);
        note3Text.gameObj.SetActive(false);
        curY = note3Text.transf.localPosition.y - note3Text.preferredHeight / 2;

        // The toggle starts from the saved auto-clear flag and recolours note3Text whenever it is
        // switched.
        ToggleS tog = ToggleS.Create(panel.transform, new Vector3(0, curY - 40, -1), new Vector2(), autoClear ? ToggleS.States.On : ToggleS.States.Off);
        tog.DefineColors(ColorUtils.cyvibexColors[CyvibexColors.ColdBrown], ColorUtils.cyvibexColors[CyvibexColors.Blue]);
        tog.transform.localScale = nearZeroVector;
        tog.SubscribeOnToggling(() => {
            note3Text.color = ColorUtils.cyvibexColors[tog.State == ToggleS.States.On ? CyvibexColors.SunIconAttention : CyvibexColors.StrokeCold];
        });

        // The panel height is recomputed from the toggle's negative y plus five paddings, and the
        // sliced sprite is resized to match. The close button, progress bar and wait text below
        // are placed from this new height.
        panelSize.y = Mathf.Abs(tog.transform.localPosition.y - 5 * padding);
        tk2dSlicedSprite _srPanel = panel.GetComponent<tk2dSlicedSprite>();
        _srPanel.dimensions = new Vector2(_srPanel.dimensions.x, panelSize.y);

        // The close button sits at the top-right corner: half the width minus padding across, and
        // one padding down from the top edge.
        var closeBtn = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(panelSize.x / 2 - padding, 0 - padding, -1),
            ButtonTypes.Close, ButtonColors.Blue, "");
        closeBtn.transform.localScale = nearZeroVector;
        closeBtn.SubscribeOnButtonClick((string n) => {
            // Stopping the coroutine keeps its callbacks from updating captions on objects that
            // are destroyed after the slide-out.
            if (progressCor != null) StopCoroutine(progressCor);
            // The toggle state is saved only here, so closing the panel is the only way to change
            // the auto-clear setting.
            Settings.SetFlag("clear_cache_auto", tog.State == ToggleS.States.On);
            panel.transform.DOLocalMoveY(hiddenPos.y, .3f).OnComplete(() => Destroy(panel.gameObject));
            TaskUtils.OverlayFadeOut(overlay, .2f, null);
        });

        // With the top-centre anchor, y = -panelSize.y/2 places the progress bar at the panel's
        // vertical middle.
        var progress = ProgressIndicator.CreateNewObj(panel.transform,
            new Vector2(panelSize.x * 0.8f, 25),
            new Vector3(0, -panelSize.y / 2, -5),
            ColorUtils.cyvibexColors[CyvibexColors.ProgressIndicator], ColorUtils.cyvibexColors[CyvibexColors.ProgressBack]);

        // wait text 
        var waitText = UTextCreate.CreateUiTextGO(panel.gameObject, "waitText");
        waitText.TextContainerSize = new Vector2(panelSize.x * .8f, 40);
        waitText.alignment = TextAnchor.UpperCenter;
        waitText.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        waitText.FontSize(27, 22);
        waitText.text = Localization.Translate("CalcDataSize");
        // The wait text sits one text height plus padding above the progress bar.
        waitText.transf.localPosition = new Vector3(0, progress.transform.localPosition.y + waitText.preferredHeight +
            padding, -1);

        // The panel moves its top edge to panelSize.y/2, which centres it vertically on the
        // parent's origin. Only after it arrives does the close button scale in and the size scan
        // start.
        panel.transform.DOLocalMoveY(panelSize.y / 2, .3f).OnComplete(() => {
            closeBtn.transform.DOScale(Vector3.one, .3f);
            progressCor = StartCoroutine(Lesson.GetLessonsAssetsSizesIE((p) => {
                // The null check covers the progress object being destroyed along with the panel
                // while the scan is still reporting.
                if (progress != null)
                    progress.SetProgress(p * 100, true);
            }, (t, c) => {
                progress.transform.localScale = nearZeroVector;
                total = t;
                completed = c;
                waitText.gameObj.SetActive(false);
                note1Text.gameObj.SetActive(true);
                btnAll.ButtonCaptionText = offload + " " + ConvertToMB(total);
                btnAll.transform.localScale = Vector3.one;
                note2Text.gameObj.SetActive(true);
                btnCompleted.ButtonCaptionText = offload + " " + ConvertToMB(completed);
                btnCompleted.transform.localScale = Vector3.one;
                note3Text.gameObj.SetActive(true);
                tog.transform.localScale = Vector3.one;
         
            }).GetEnumerator());
        
        });
    }

    /// <summary>
    /// Converts bytes to units of 1024×1024 with one decimal, using the invariant culture so the
    /// separator is always a dot; for example, 5,242,880 gives "5.0" followed by a space and the
    /// translated unit.
    /// </summary>
    private static string ConvertToMB(float size) {
        return string.Format(CultureInfo.InvariantCulture, "{0:F1}", size / 1.048576e+6f) + " " +
               Localization.Translate("Megabyte");
    }

    /// <summary>
    /// Returns how many lessons were cleared. It returns 0 when auto-clear is off, when free space
    /// is unknown, or when free space (in units of 1024×1024 bytes) is at least freeSpaceTreshold.
    /// For example, 80 against 100 triggers clearing of whatever GetOldLessons returns for
    /// ageTreshold and the current lesson.
    /// </summary>
    public static int CheckIfNeedClearLessonAssets(float freeSpaceTreshold = 100, float ageTreshold = 24) {
        var free = Storage.FreeSpace;
        if (Settings.HasFlag("clear_cache_auto") && free != Storage.NO_INFORMATION_AVAILABLE &&
                free / (1024 * 1024) < freeSpaceTreshold) {

            var neededToRemove = Lesson.GetOldLessons(ageTreshold, Lesson.currentNumber, true);
            foreach (var les in neededToRemove) {
                Lesson.ClearLessonAssets(les);
            }

            return neededToRemove.Length;
        }

        return 0;
    }

    public static void CheckIfNeedAskClearAssets() {
        // Runs only while the ask key is still 0; this method or ShowClearCacheDialog sets it,
        // after which the prompt never reappears.
        if (Storage.FreeSpace != Storage.NO_INFORMATION_AVAILABLE && PlayerPrefs.GetInt("ask_about_clear_assets", 0) == 0) {
            var downloadedCount = Lesson.DownloadedCount;
            var freeInGB = Storage.FreeSpace / (1024.0f * 1024.0f * 1024.0f);
            // && binds tighter than ||, so each line is one complete condition. For example, 0.8
            // GB free with 25 lessons matches the first line, and any count above the feature
            // value (default 50) matches regardless of space.
            if (freeInGB < 1.0f && downloadedCount > 20 ||
                    freeInGB < 0.5f && downloadedCount > 10 ||
                    freeInGB < 0.12f && downloadedCount > 5 ||
                    downloadedCount > Cyvibex.Common.Features.GetInt("dwnldedLsnCntForAskClrAssets", 50) ||
                    Main.DaysSinceInstall() > 14 && downloadedCount > 5) {

                // In the translated message, "10" is replaced by the real download count and each
                // "~" by a blank line.
                DialogM.Show("info", Localization.Translate("ClearDiskTitle"),
                    Localization.Translate("DownloadedMoreThan").Replace("10", downloadedCount.ToString()).Replace("~", "\n\n"),
                    new[] { Localization.Translate("YES"), Localization.Translate("NO") }, true, false, false);
                // Button 0 (YES) opens the clear panel under objectsTrf; the handler unsubscribes
                // itself after any button.
                DialogM.SubscribeToButtonClick(n => {
                    if (n == 0) {
                        CreateInstance(objectsTrf).ShowClearCacheDialog();
                    }
                    DialogM.UnSubscribeToButtonClick();
                });
                // The key is set as soon as the prompt is shown, so a NO answer also stops future
                // prompts.
                PlayerPrefs.SetInt("ask_about_clear_assets", 1);
            }
        }
    }
}
}
