/*
 * Builds a modal bug-report menu for the current lesson, with one button per preset problem, a
 * "something else" button, a corner close button and a cancel button. CreateObj pauses the running
 * task, lays the buttons out on a panel that scales in over a fading overlay, and attaches the
 * BugSelectDialog component. Callers reach that component through Instance to register close and
 * report-sent callbacks. The panel, overlay, instance and last sent key are static, so only one
 * dialog exists at a time and duplicate detection carries over between dialogs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.Utils
{
    public class BugSelectDialog : CyvibexController
    {
        /// <summary>
        /// Holds the last preset key joined with its task id, so the same preset report for the
        /// same task is not sent twice in a row.
        /// </summary>
        private static string _prevButtonKey = string.Empty;
        private static readonly List<string> BugReportKeys = new List<string>
        {
            "bug_text_incorrect",
            "bug_audio_not_correct",
            "bug_audio_missing",
            "bug_hints_wrong",
            "bug_bad_image",
            "bug_impossible_complete"
        };
        private static readonly string SomethingElseKey = "bug_something_else";

        private static SunSprite _bugReportPanel;
        private static SunSprite _overlay;
        private static BugSelectDialog _instance = null;
        public static BugSelectDialog Instance => _instance;
        private Action onClose;
        private Action onReportSent;

        /// <summary>
        /// Returns false and does nothing while a panel still exists; otherwise pauses the lesson's
        /// current task, if there is one, and builds the dialog. Callbacks are subscribed on
        /// Instance after this returns.
        /// </summary>
        public static bool CreateObj(Lesson l)
        {
            // A destroyed Unity object compares equal to null, so once DestroyInstance has
            // destroyed the panel this guard lets a new dialog be built.
            if (_bugReportPanel != null) { return false; }
            TaskScript t = l?.CurrentTaskScript;
            if (t != null) { t.SetPause(true); }

            // Rows step down by buttonDown, which is one button height plus 0.8 padding; width is
            // capped at 430, so a 400-wide screen gives 332.
            float shiftY, buttonWidth = Mathf.Min(0.83f * ScreenWidth, 430f), buttonHeight = 45f, buttonDown = buttonHeight + 0.8f * padding;
            // Height reserves BugReportKeys.Count + 2 rows, the extra two for "something else" and
            // cancel, plus 3.6 padding of margin.
            _bugReportPanel = SunSprite.CreateSpriteFromCollection("BugRepPanel", null,
                new Vector2(buttonWidth + 3 * padding, (BugReportKeys.Count + 2) * buttonDown + 3.6f * padding),
                "ButtonIconCollection", "panelCircle",
                false, false, 0.5f, 1f);
            _bugReportPanel.transform.position = new Vector3(0, 0, inputDialogPosZ);
            _instance = _bugReportPanel.gameObject.AddComponent<BugSelectDialog>();

            // The first row sits half a button and 2.8 padding below the panel's top edge.
            shiftY = _bugReportPanel.Size.y / 2f - buttonHeight / 2f - 2.8f * padding;

            List<ButtonS_UI> buttonsLocalized = new List<ButtonS_UI>();
            // Starts as a sentinel above any real font size, so the smallest auto-fitted size
            // among the text buttons is kept.
            int minTextSize = 1000;

            foreach (string bugReportKey in BugReportKeys)
            {
                var bugReportButton = ButtonS_UI.CreateButtonS(_bugReportPanel.transform, new Vector3(0, shiftY, -1),
                    ButtonTypes.NoIcon, new Vector2(buttonWidth, buttonHeight), ButtonColors.Blue, Localization.Translate(bugReportKey));
                bugReportButton.SetNotScaleOnClick = true;
                bugReportButton.name = bugReportKey;
                bugReportButton.SubscribeOnButtonClick(s =>
                {
                    // The callback and teardown run before sending; taskId falls back to -1 with
                    // no task, and the lesson number to -1 with no lesson.
                    _instance.onReportSent?.Invoke();
                    _instance.DestroyInstance();
                    int taskId = (t != null) ? t.CurrentTask.taskId : -1;
                    // For example, key "bug_audio_missing" on task 12 gives "bug_audio_missing12";
                    // a repeat of that click is skipped, but a different key or task is sent.
                    if ((s + taskId) != _prevButtonKey)
                    {
                        Feedback.Current.SendFeedback("BugReport\n" + s, l?.number ?? -1, taskId, "");
                        _prevButtonKey = s + taskId;
                    }
                });
                buttonsLocalized.Add(bugReportButton); if ((int)bugReportButton.ButtonTextObj.fontSize < minTextSize) { minTextSize = (int)bugReportButton.ButtonTextObj.fontSize; }
                shiftY -= buttonDown;
            }

            //create "something else" button
            var somethingElseButton = ButtonS_UI.CreateButtonS(_bugReportPanel.transform, new Vector3(0, shiftY, -1),
                ButtonTypes.NoIcon, new Vector2(buttonWidth, buttonHeight), ButtonColors.Blue, Localization.Translate(SomethingElseKey));
            somethingElseButton.SetNotScaleOnClick = true;
            somethingElseButton.name = SomethingElseKey;
            somethingElseButton.SubscribeOnButtonClick((string s) =>
            {
                // The free-text report dialog opens only when no input dialog is already showing;
                // the menu closes either way.
                if (!InputDialog.isInstance)
                {
                    // Copied into a local because DestroyInstance, just below, clears _instance
                    // before the report dialog's OK button can be pressed.
                    Action oReportSent = _instance.onReportSent;
                    var str = ReportDialog.Instance.CreateObj(null, new Vector2(ScreenWidth * 0.9f, ScreenHeight * 0.45f), new Vector3(0, 0, inputDialogPosZ), Localization.Translate("TaskBugTitle"), Localization.Translate("Send"), Localization.Translate("Cancel"), "BugReport");
                    str.InputDummyText = Localization.Translate("TaskBugDummyText");
                    str.SubscribeToOkButtonClick(() =>
                    {
                        oReportSent?.Invoke();
                    });
                }
                _instance.DestroyInstance();
            });
            buttonsLocalized.Add(somethingElseButton); if ((int)somethingElseButton.ButtonTextObj.fontSize < minTextSize) { minTextSize = (int)somethingElseButton.ButtonTextObj.fontSize; }
            shiftY -= buttonDown;

            //add close button
            var closeButton = ButtonS_UI.CreateButtonS(_bugReportPanel.transform, new Vector3(_bugReportPanel.Size.x / 2f - 2 * padding, _bugReportPanel.Size.y / 2f - padding / 2f, -1), 
                ButtonTypes.Close, ButtonColors.Red, "", 10);
            closeButton.BorderColor = ColorUtils.cyvibexColors[CyvibexColors.ShadeWhite];
            closeButton.SubscribeOnButtonClick((string n) =>
            {
                _instance.onClose?.Invoke();
                _instance.DestroyInstance();
            });

            //add cancel button
            var cancelButton = ButtonS_UI.CreateButtonS(_bugReportPanel.transform, new Vector3(0, shiftY, -1),
                ButtonTypes.NoIcon, new Vector2(buttonWidth, buttonHeight), ButtonColors.Red, Localization.Translate("Cancel"));
            cancelButton.SubscribeOnButtonClick((string n) =>
            {
                _instance.onClose?.Invoke();
                _instance.DestroyInstance();
            });
            buttonsLocalized.Add(cancelButton); if ((int)cancelButton.ButtonTextObj.fontSize < minTextSize) { minTextSize = (int)cancelButton.ButtonTextObj.fontSize; }

            // Gives every text button the smallest size so the labels match; the close button has
            // no text and is left out.
            foreach (ButtonS_UI b in buttonsLocalized) { b.ButtonTextObj.FontSize(minTextSize); }

            _bugReportPanel.transform.localScale = nearZeroVector;
            _bugReportPanel.transform.DOScale(1, 0.3f);
            _overlay = TaskUtils.OverlayFadeIn(_bugReportPanel.transform, 1f);
            return true;
        }
        /// <summary>
        /// Each call replaces the previous action rather than adding another.
        /// </summary>
        public void SubscribeOnClose(Action action) => onClose = action;
        public void SubscribeOnReportSent(Action action) => onReportSent = action;

        private void DestroyInstance()
        {
            TaskUtils.OverlayFadeOut(_overlay, 0.5f);
            Destroy(_bugReportPanel.gameObject);
            _instance = null;
        }

        
    }
}
