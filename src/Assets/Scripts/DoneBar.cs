/*
 * Provides a singleton bottom bar with a cancel button and a localized done button, built lazily
 * and sliding up from below the screen. Instance creates the object and its layout on first
 * access. Show waits an optional delay and tweens up, Hide tweens down, and each one kills the
 * running tween first. Update polls both buttons and reports true for done or false for cancel to
 * the one subscribed callback, then hides. _isShowing becomes true as soon as Show is called and
 * false only when a hide tween finishes, while _isShown tracks when the bar has fully arrived.
 */
using System;
using System.Collections;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

public class DoneBar : MonoBehaviour
{
    static DoneBar instance;

    ButtonS_UI doneButtonScrt;
    ButtonS_UI cancelButtonScrt;

    Vector3 hiddenPos, shownPos;

    bool _isShown;
    bool _isShowing;

    /// <summary>
    /// Subscribing replaces the previous callback, so only one of each kind is held.
    /// </summary>
    System.Action<bool> OnDoneEvent;
    System.Action OnShownEvent;

    public static DoneBar Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject temp = new GameObject("DoneBar");
                instance = temp.AddComponent<DoneBar>();
                instance.CreateObj();
            }

            return instance;
        }
    }

    public static bool IsInstance => instance != null;

    public bool isShown
    {
        get { return _isShown; }
    }

    public static bool isShowing
    {
        get
        {
            return instance != null && instance._isShowing;
        }
    }

    public void Show(float delay = 0f)
    {
        StartCoroutine(IeShow(delay));
    }

    IEnumerator IeShow(float delay)
    {
        // Set before the delay, so isShowing already reports true while waiting.
        _isShowing = true;
        yield return new WaitForSeconds(delay);
        // Kills any running move tween so an unfinished hide cannot complete later and reset the
        // flags.
        transform.DOKill();
        ShowPanel(true);
    }

    public void Hide()
    {
        transform.DOKill();
        ShowPanel(false);
    }

    void ShowPanel(bool value)
    {
        var hideTween = 0.6f;
        if (value)
        {
            transform.DOLocalMove(shownPos, hideTween).SetEase(Ease.OutBack).OnComplete(() =>
            {
                // Skips the flag update if DestroyGO cleared the static instance before the tween
                // completed.
                if (instance != null)
                {
                    _isShown = true;
                }
                OnShownEvent?.Invoke();
            });
        }
        else
        {
            transform.DOLocalMove(hiddenPos, hideTween).SetEase(Ease.InBack).OnComplete(() =>
            {
                if (instance != null)
                {
                    _isShown = false;
                    _isShowing = false;
                }
            });
        }
    }

    public static void DestroyGO()
    {
        if (instance != null && instance.gameObject != null)
        {
            // Clearing instance lets the next Instance access build a fresh bar.
            DestroyImmediate(instance.gameObject);
            instance = null;
        }
    }

    void CreateObj()
    {
        transform.SetParent(CyvibexController.objectsTrf);
        float padding = CyvibexController.padding;
        float screenWidth = CyvibexController.ScreenWidth;
        float screenHeight = CyvibexController.ScreenHeight;
        Vector3 naviBarPosition = CyvibexController._NavigationBar.transform.localPosition;
        Vector2 doneBarSize = new Vector2(screenWidth + padding, CyvibexController.GetNaviBarHeight() - padding / 10);
        // With screen height 1000, bar height 100, no unsafe area and padding 20, y = -500 - 50 -
        // 0 - 10 = -560, which puts the bar's top edge at -510, below the screen bottom.
        hiddenPos = new Vector3(0f, -screenHeight / 2 - doneBarSize.y / 2 - CyvibexController.unsafeAreaBotHeight - padding / 2, naviBarPosition.z - padding);
        // Centres the bar on the navigation bar's height band at the bottom edge, padding units
        // nearer than the navigation bar in z.
        shownPos = new Vector3(0f, -screenHeight / 2 + CyvibexController.GetNaviBarHeight() / 2, naviBarPosition.z - padding);
        transform.localPosition = hiddenPos;

        // Background
        Vector2 backgroundSize = doneBarSize;
        TaskUtils.CreateOverlay(
            transform,
            backgroundSize,
            new Color(0, 0, 0, .99f),
            "DoneBarOverlay"
        );
        // The collider matches the bar size so the whole bar catches touches.
        gameObject.AddComponent<BoxCollider>().size = doneBarSize;

        // Cancel Button
        var buttonSize = new Vector2(64, 64);
        // Cancel sits at the left edge and done at the right, each inset by padding plus half its
        // width.
        cancelButtonScrt = ButtonS_UI.CreateButtonS(
            transform,
            new Vector3(-screenWidth / 2 + padding + buttonSize.x / 2, 0, -padding / 10),
            CyvibexController.ButtonTypes.Close,
            buttonSize,
            CyvibexController.ButtonColors.Blue,
            "",
            0,
            45
        );

        // DONE Button
        buttonSize = new Vector2(300, 64);
        doneButtonScrt = ButtonS_UI.CreateButtonS(
           transform,
           new Vector3(screenWidth / 2 - padding - buttonSize.x / 2, 0, -padding / 10),
           CyvibexController.ButtonTypes.NoIcon,
           buttonSize,
           CyvibexController.ButtonColors.Blue,
           Localization.Translate("DoneQuestion"),
            0,
            45
        );
    }

    public void SubscribeToDoneEvent(Action<bool> callback)
    {
        OnDoneEvent = callback;
    }

    public void SubscribeToShownEvent(Action callback)
    {
        OnShownEvent = callback;
    }

    void Update()
    {
        // Done is checked first, so if both buttons report in the same frame only done is passed
        // on.
        if (doneButtonScrt != null && doneButtonScrt.IsUpCheckOnce)
        {
            OnDoneEvent?.Invoke(true);
            Hide();
        }
        else if (cancelButtonScrt != null && cancelButtonScrt.IsUpCheckOnce)
        {
            OnDoneEvent?.Invoke(false);
            Hide();
        }
    }
}
