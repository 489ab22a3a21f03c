/*
 * A single bottom panel that slides up when a task is done ("Done") or failed ("Oops"). Awake and
 * Instance keep one copy: Instance makes a bare object when none exists. InitPanelObj must run
 * before ShowReward. On its first call it builds the background and the title, and on every call
 * it resets the texts and the shown and hidden positions. Drag-state changes go first to the
 * static listener, then to the navi bar, then to the shown/hidden callbacks. Update passes the
 * pointer's world position to the drag handling every frame.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

/// <summary>
/// Панель снизу, которая выезжает когда задание выполнено (или не выполнено)
/// </summary>
public class DonePanel : DraggablePanel
{
    static DonePanel instance;

    TaskScript taskScript;
    tk2dSlicedSprite bkgrdSpr;
    ISunText titleText;
    GameObject rewardObj;
    bool isFail;

    /// <summary>
    /// Each callback holds one subscriber, and subscribing again replaces the previous one.
    /// </summary>
    System.Action OnShownPanel;
    System.Action OnHiddenPanel;
    /// <summary>
    /// Static, so a listener set once stays set through DestroyInstance and any later panel.
    /// </summary>
    static System.Action<DraggingHandler.StateOfShow> OnChangeStatePanelEvent;

    void Awake()
    {
        // A second panel removes its own object in the same frame, so the first one keeps the
        // role.
        if (instance)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Tests for a panel without creating one, unlike Instance.
    /// </summary>
    public static bool IsInstance => (instance != null);

    public static DonePanel Instance
    {
        get
        {
            if (instance == null)
            {
                // The new object has no visuals and sits at the origin until InitPanelObj builds
                // them.
                GameObject obj = new GameObject("DonePanelObj");
                instance = obj.AddComponent<DonePanel>();
                instance.transform.localPosition = Vector3.zero;
            }
            return instance;
        }
    }

    public static void DestroyInstance()
    {
        if (instance != null)
        {
            instance.UnSubscribeOnChangeStatePanelEvent();
            // Tweens on the transform are stopped before the object goes, and instance is cleared
            // so the next Instance call makes a fresh panel.
            instance.transform.DOKill();
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    public void InitPanelObj(Transform parentTrf, TaskScript taskScript, Vector2 overlaySize = new Vector2(), Color overlayColor = new Color(), bool isFail = false)
    {
        this.taskScript = taskScript;
        this.isFail = isFail;

        // The default (zero) size gives a panel as wide as the screen and panelHeight tall.
        Vector2 objSize = overlaySize == Vector2.zero ? new Vector2(CyvibexController.ScreenWidth, panelHeight) : overlaySize;
        Color color = overlayColor == new Color() ? Color.white : overlayColor;
        // An invisible colour, either the default all-zero one or any colour with alpha 0, becomes
        // white.
        if (color.a == 0f)
        {
            color = Color.white;
        }

        // The visuals are built only once, and _size keeps that first size. Later calls only
        // reparent, yet the positions below still use the new objSize.
        if (bkgrdSpr == null)
        {
            bkgrdSpr = CreateBaseTk2dObj("128xPanel", objSize, color, parentTrf, "DonePanelBkgrd", true, true, tk2dBaseSprite.Anchor.MiddleCenter, objSize.y * 0.2f);
            _size = objSize;

            titleText = UTextCreate.CreateUiTextGO(bkgrdSpr.gameObject, "Text");
            titleText.alignment = TextAnchor.MiddleCenter;
            // The title box is the screen width minus padding on both sides and 40% of the panel
            // tall. It is raised 20% of the height, which leaves the lower part for the reward
            // star.
            titleText.TextContainerSize = new Vector2(objSize.x - CyvibexController.padding * 2f, objSize.y * 0.4f);
            titleText.transf.localPosition = new Vector3(0f, objSize.y * 0.2f, -1f);
            titleText.FontSize(45f, 20f);
        }
        else if (parentTrf != null)
        {
            transform.SetParent(parentTrf);
        }

        // These are reset on every call, so a reused panel can switch between Done and Oops.
        titleText.color = ColorUtils.cyvibexColors[isFail ? CyvibexController.CyvibexColors.Red : CyvibexController.CyvibexColors.TextDefault];
        titleText.text = Localization.Translate(isFail ? "Oops" : "Done");
        DestroyReward();

        // The hidden top edge is padding below the screen. With ScreenHeight 10, height 2 and
        // padding 0.2, hidden y = -5 - 1 - 0.2 = -6.2 (top at -5.2), and shown y = -5 + 1 + navi
        // bar height, so the bottom edge sits on the navi bar.
        hiddenPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f - objSize.y / 2f - CyvibexController.padding, CyvibexController.donePanelPosZ);
        shownPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f + objSize.y / 2f + CyvibexController.GetNaviBarHeight(), CyvibexController.donePanelPosZ);
        SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Vertical, 0f, 0.5f * CyvibexController.padding, new Vector4(0f, 0.4f * objSize.y, 0f, 0f));
        SetAnimProp(0.5f, Ease.OutQuart);
        SetDragTransfNames(bkgrdSpr.name);

        // Only a hidden panel is snapped into place, so re-initialising a shown one does not make
        // it jump.
        if (IsPanelHidden)
        {
            transform.localPosition = hiddenPos;
        }

        SubscribeOnChangeStatePanelEvent(OnChangeStatePanel);
    }

    /// <summary>
    /// Shows the reward of the task on the panel: a gold star when it is done, a gray one when it failed
    /// </summary>
    public void ShowReward(bool isSuccess)
    {
        // Any earlier star is removed first, so repeated calls leave one. The method returns
        // quietly when the panel is not built or the prefab is missing.
        DestroyReward();
        if (bkgrdSpr == null)
        {
            return;
        }

        GameObject pref = Resources.Load("Prefabs/Tasks/Common/prefStar") as GameObject;
        if (pref == null)
        {
            return;
        }
        rewardObj = Instantiate(pref);
        rewardObj.name = "RewardStar";
        rewardObj.transform.SetParent(bkgrdSpr.transform);
        // The star sits 15% of the height below the centre, under the title.
        rewardObj.transform.localPosition = new Vector3(0f, -_size.y * 0.15f, -2f);
        tk2dSlicedSprite starSpr = rewardObj.GetComponent<tk2dSlicedSprite>();
        if (starSpr != null)
        {
            starSpr.color = isSuccess ? Color.white : Color.gray;
        }
        if (taskScript != null && isSuccess)
        {
            ISunText pointsText = UTextCreate.CreateUiTextGO(rewardObj, "text");
            pointsText.transf.localPosition = new Vector3(0f, 0f, -1f);
            pointsText.FontSize(30f);
            // The points show only on success; with no current task the text is empty.
            pointsText.text = taskScript.CurrentTask != null ? taskScript.CurrentTask.points.ToString() : "";
        }
        // The star grows from nothing to full size with an overshoot, starting 0.3 s after the
        // call.
        rewardObj.transform.localScale = Vector3.zero;
        rewardObj.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetDelay(0.3f);
    }

    void DestroyReward()
    {
        if (rewardObj != null)
        {
            Destroy(rewardObj);
            rewardObj = null;
        }
    }

    public void SubscribeOnShownPanelEvent(System.Action callback)
    {
        OnShownPanel = callback;
    }

    public void SubscribeOnHiddenPanelEvent(System.Action callback)
    {
        OnHiddenPanel = callback;
    }

    public static void SubscribeOnChangeStateEvent(System.Action<DraggingHandler.StateOfShow> callback)
    {
        OnChangeStatePanelEvent = callback;
    }

    void OnChangeStatePanel(DraggingHandler.StateOfShow state)
    {
        if (OnChangeStatePanelEvent != null)
        {
            OnChangeStatePanelEvent(state);
        }

        // This reacts to Showing, the move up, not to Shown, and is skipped for a failed task.
        if (state == DraggingHandler.StateOfShow.Showing && NaviBar.IsInstance && !isFail)
        {
            NaviBar.Instance.SetDonePanelMode(); // the bar's done buttons (a painted picture's share) as a done task's panel comes
        }
        if (state == DraggingHandler.StateOfShow.Shown)
        {
            if (OnShownPanel != null)
            {
                OnShownPanel();
            }
        }
        else if (state == DraggingHandler.StateOfShow.Hidden)
        {
            if (OnHiddenPanel != null)
            {
                OnHiddenPanel();
            }
        }
    }

    void Update()
    {
        // Nothing is dragged until the background exists and a main camera is set.
        if (bkgrdSpr == null || CyvibexController.mainCamera == null)
        {
            return;
        }
        DragController(CyvibexController.mainCamera.ScreenToWorldPoint(InputS.mousePosition));
    }
}
