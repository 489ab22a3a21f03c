/*
 * Defines the navigation bar's surface for lesson code: visibility, showing and hiding, mode
 * switches, button enabling and a single button subscription. The gameObject and transform members
 * match the properties of Unity's Component, so a MonoBehaviour implementing this interface
 * already provides them.
 */
using System;
using UnityEngine;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// The navigation bar at the bottom of the lesson screens, as the lesson, its tasks and its dialogs use it.
    /// </summary>
    public interface INaviBar
    {
        GameObject gameObject { get; }
        Transform transform { get; }

        /// <summary>
        /// The lesson is write-only here; callers can set it but cannot read it back through this
        /// interface.
        /// </summary>
        Lesson lesson { set; }
        bool IsVisible { get; }
        bool IsDoneMode { get; }
        Vector3 FwdButtonDefPos { get; }
        Vector3 HomeButtonDefPos { get; }
        Vector3 HintButtonPos { get; }
        ButtonS_UI FwdButtonScrt { get; }
        ButtonS_UI HintButtonScrt { get; }

        void SetVisible(bool value);
        void ShowPanel(float duration = 0.5f);
        void HidePanel(float duration = 0.5f);
        void SetPause(bool enable);
        void SetMode(CyvibexController.NaviMode mode);
        void SetTaskMode();
        void SetLessonInfoMode();
        void SetResultMode();
        void SetCheckMarkMode();
        void SetOnErrorMode();
        void SetModeOnHideDonePanel();
        void ResetButtonsMode();
        void HighlightDoneQ();
        void ExtraAnimDoneQ();
        void SetFwdButtonPingPong();
        bool IsFwdButtonEnabled();
        /// <summary>
        /// Buttons are picked by an index, which is not tied to any named button in this interface.
        /// </summary>
        void EnableButton(int num, bool value);
        void EnableFwdButton(bool value = true);
        void EnableHomeButton();
        void DisableAllButtons();
        void DisableFwdButtonTimer();
        void SubscribeOnNaviButtons(Action<CyvibexController.ButtonTypes> callback, bool isInsteadDefNavi = false);
        void UnsubscribeOnNaviButtons();
    }
}
