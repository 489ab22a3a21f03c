/*
 * Slides a lesson navigation panel up from the bottom of the screen. The panel shows the task
 * thumbnails, a title and, for a finished task, a done stamp with replay and share buttons.
 * InitPanelObj builds the background, drag collider, swipe handler and thumbnail widget once. It
 * works out the hidden and shown positions and hooks OnChangeStatePanel to the base class's
 * show-state changes, which then switch colliders, input, background fades and analytics events.
 * ShowPanel first syncs the thumbnails to the lesson's current task. While input is enabled,
 * Update polls pointer dragging, button presses and the thumbnail strip's x position each frame.
 * One static instance is kept: Instance creates it lazily and DestroyInstance tears it down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine.Networking;
using DG.Tweening;

/// <summary>
/// Панель с заданиями лесона сверху и возможностью листать
/// </summary>

public class NaviPanel : DraggablePanel
{
    /// <summary>
    /// Singleton backing field; only Awake, Instance and DestroyInstance assign it.
    /// </summary>
    static NaviPanel instance;

    /// <summary>
    /// Passed to DragController in Update; InitPanelObj overwrites it with this GameObject's name
    /// after adding the collider, so drags are matched against the panel object itself.
    /// </summary>
    string nameForDrag = "NaviPanelOverlay";
    /// <summary>
    /// Given to the scrolling thumbnail widget as its drag area name and passed to DragController,
    /// so drags on the strip are told apart from drags on the panel.
    /// </summary>
    string thumbDragAreaName = "thumbDragArea";

    TaskScript taskScript;

    Lesson lesson;

    /// <summary>
    /// Update returns at once while this is false; only EnabledInputIe changes it.
    /// </summary>
    bool isEnabledInput = true;

	/// <summary>
	/// Starts at -1 so the first OnSelectThumbnailItem call always refreshes the background and
	/// title.
	/// </summary>
	int thumbIdxLast = -1;

	/// <summary>
	/// True means one background per thumbnail, moved along with the strip; false means a single
	/// background re-skinned for the selected thumbnail. It starts false.
	/// </summary>
	bool isBackGrdScroll = false;
	GameObject doneStamp;
	/// <summary>
	/// When true, SetDoneEffect shows the stamp and buttons, and CreatePrefWithThumbnails skips the
	/// background array setup; it starts false.
	/// </summary>
	bool isStampEffectMode;
	bool isOverlay;

	tk2dSlicedSprite bkgrdSpr;
	GameObject backGrdsGroupObj;
	Vector2 backGrdSize;
	/// <summary>
	/// Offset between the thumbnail drag area and the background group, measured once in
	/// SetBgByTmbIdx; -1 means not yet measured.
	/// </summary>
	float thumbBackGrdPosShift = -1;
	/// <summary>
	/// Background-group width divided by thumbnail-strip width, so a strip movement maps to a
	/// background movement: backgrounds spanning 2000 units over a 1000-unit strip give 2, and a
	/// 50-unit strip shift moves them 100.
	/// </summary>
	float thumbBackGrdCoef;
	int selectedIdx = -1;
	/// <summary>
	/// Compared in SetBgsFade to skip a repeated fade; -1 lets the first call through.
	/// </summary>
	int fadeValueLast = -1;

    /// <summary>
    /// GoToSelectedTask jumps to another task only while this is true; it starts false.
    /// </summary>
    bool gotoTaskFromThumb;

    /// <summary>
    /// One slot per thumbnail task plus a leading and a trailing slot.
    /// </summary>
    tk2dSlicedSprite[] backGrdSprObjs = null;
    tk2dSlicedSprite backGrdSprite = null;
    /// <summary>
    /// Parent of the thumbnail controllers; Update watches its local x to scroll the backgrounds.
    /// </summary>
    Transform thumbDragArea;

    ISunText titleTextMesh;

    /// <summary>
    /// Handle of the running EnabledInputIe, so a newer EnabledInput call can stop the older one
    /// before it applies a stale value.
    /// </summary>
    Coroutine EnabledInputCo;

    /// <summary>
    /// Real time when the panel last reached Shown; SendEventOnHidden measures open time from it
    /// and sends nothing while it is 0.
    /// </summary>
    float timeLoaded = 0;

    /// <summary>
    /// A second NaviPanel destroys its own GameObject and returns before touching instance; the
    /// truth test uses Unity's object check, so a destroyed earlier panel does not count.
    /// </summary>
    void Awake()
	{
		// Only allow one instance
		if(instance)
		{
			DestroyImmediate(gameObject);
			return;
		}
		instance = this;
	}

    /// <summary>
    /// Single callback run on reaching Hidden; SubscribeOnHiddenPanelEvent replaces it rather than
    /// adding to it.
    /// </summary>
    System.Action OnHiddenPanel;

    /// <summary>
    /// Unhooks the state handler and stops tweens before destroying the transform, then clears the
    /// field so the next Instance access builds a fresh panel.
    /// </summary>
    public static void DestroyInstance()
    {
        if (instance != null)
        {
            instance.BeforeDestroy();
            if (instance.gameObject != null)
            {
                TaskUtils.DestroyTrf(instance.transform);
            }
            instance = null;
        }
    }
    void BeforeDestroy()
    {
        UnSubscribeOnChangeStatePanelEvent();
        // Kills DOTween tweens targeting this transform so a running show or hide tween does not
        // keep moving an object being destroyed.
        transform.DOKill();
    }
    /// <summary>
    /// DraggablePanel is in the sence  
    /// </summary>
    public static bool IsInstance => (instance != null);

    /// <summary>
    /// Creates a bare object with a NaviPanel when none exists; AddComponent runs Awake at once,
    /// which finds instance null and keeps the new component. Visuals still need InitPanelObj.
    /// </summary>
    public static NaviPanel Instance
	{
		get
		{
			if (instance == null) 
			{
				GameObject obj = new GameObject("NaviPanelObj");
				instance = obj.AddComponent<NaviPanel>();

                // Esteblish the panel on the screen
                instance.transform.localPosition = Vector3.zero;
            }
			return instance;
		}
	}
	#region create	

	/// <summary>
	/// Always rebinds the task script, but builds the panel only once: when bkgrdSpr exists, it
	/// returns after InitTaskScript. A zero overlaySize means full screen width by half screen
	/// height, and a default overlayColor becomes black at 0.7 alpha because isOverlay is set true
	/// just before.
	/// </summary>
	public void InitPanelObj(Transform parentTrf, TaskScript taskScript, Vector2 overlaySize = new Vector2(), Color overlayColor = new Color())
	{
		InitTaskScript(taskScript);

		if(bkgrdSpr != null)
		{
			return;
		}

		// lesson stays null without a lesson scene; CreatePrefWithThumbnails and ShowPanel test
		// for that.
		lesson = CyvibexController._LessonScene != null ? CyvibexController._LessonScene.lesson : null;

		isOverlay = true;

		overlayColor = overlayColor == new Color() ? new Color(0f, 0f, 0f, isOverlay ? 0.7f : 0f) : overlayColor;

		// On a 1080x1920 screen the default size is 1080 by 960.
		Vector2 objSize = overlaySize == Vector2.zero ? new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight * 0.5f) : overlaySize;
		_size = objSize;

		// The sprite is anchored at its upper centre, so raising it by half its height centres it
		// on the panel.
		bkgrdSpr = CreateBaseTk2dObj("128xPanel", objSize, Color.white, parentTrf, nameForDrag, true, false, tk2dBaseSprite.Anchor.UpperCenter, objSize.y * 0.2f);
		bkgrdSpr.transform.localPosition = new Vector3(0, objSize.y * 0.5f, 0);

        Color gradStartColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.PanelGradientStart];
        Color gradEndColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.PanelGradientEnd];

        // bolder x2
        GameObject bolder = bkgrdSpr.gameObject;
        List<Vector3> positions = new List<Vector3>();
        positions.Add(new Vector3(0, -0.84f * objSize.y, -0.1f));
        positions.Add(new Vector3(0, -1.1f * objSize.y, -0.1f));
        List<Color> colors = new List<Color>();
        colors.Add(gradStartColor);
        colors.Add(gradEndColor);
		// Draws a gradient line, from the panel's start colour to its end colour, across the full
		// screen width; end caps are switched off so its ends stay square.
		DrawingUtils.DrawLine(bolder, positions, colors, CyvibexController.ScreenWidth).numCapVertices = 0;

		// to drag it
		BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
		// The collider matches the panel size so pointer hits anywhere on the panel can start a
		// drag.
		collider.size = objSize;
		nameForDrag = gameObject.name;

		// swipe down 
		TaskUtils.CreateSwipeHandlerObj(transform, new Vector3(0f, objSize.y * 0.5f - (AppConfig.flavor != AppConfig.Flavor.God4Kids ? CyvibexController.padding : 3f * CyvibexController.padding), -0.1f));


		// thumbnails
		CreatePrefWithThumbnails(transform, overlaySize, overlayColor);

		// Show animation
		hiddenPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f - objSize.y / 2f - CyvibexController.padding, CyvibexController.donePanelPosZ);
		shownPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f + objSize.y / 2f + CyvibexController.GetNaviBarHeight(), CyvibexController.donePanelPosZ);

        SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Vertical, objSize.y / 2f, 0.5f * CyvibexController.padding, new Vector4(0f, 0.45f * objSize.y, 0, 0));
        SetAnimProp(0.5f, Ease.OutQuart);

        // The panel starts hidden; nothing shows until ShowPanel.
        transform.localPosition = hiddenPos;

		SubscribeOnChangeStatePanelEvent(OnChangeStatePanel);
    }


    /// <summary>
    /// A Done task gets the done effect only when isEffect is set and the panel is already shown;
    /// any other status removes the stamp and its buttons. A null script leaves the current stamp
    /// as it is.
    /// </summary>
    void InitTaskScript(TaskScript taskScript, bool isSoundPlay = true, bool isEffect = true)
    {
        this.taskScript = taskScript;

        if (taskScript != null)
        {
            if (taskScript.CurrStatus == TaskResult.Status.Done)
            {
                if (isEffect && IsPanelShown)
                {
                    SetDoneEffect(isEffect);
                }
            }
            else
            {
                DestroyDoneStamp();
            }
        }
    }

    /// <summary>
    /// The widget lives on the lesson scene and is created only when a lesson exists and none is
    /// stored yet; IsThumbCarousel picks the wheel layout over the scrolling strip, placed 4 or 7
    /// paddings below centre.
    /// </summary>
    void CreatePrefWithThumbnails(Transform parentTrf, Vector2 overlaySize, Color overlayColor)
	{
		// thumbnails
		if (lesson != null && CyvibexController._LessonScene.thumbnailsWidget == null)
		{
			if (!CyvibexController.IsThumbCarousel)
			{
				CyvibexController._LessonScene.thumbnailsWidget = ThumbnailsScrollingWidget.CreateInstance(transform, lesson.GetCurrentTaskIndex(), false, 30f, true, thumbDragAreaName);
				CyvibexController._LessonScene.thumbnailsWidget.transform.localPosition = new Vector3(0, -CyvibexController.padding * 7f, -1);
			}
			else
			{
                CyvibexController._LessonScene.thumbnailsWidget = ThumbnailsWheelWidget.CreateInstance(transform, lesson.GetCurrentTaskIndex(), false);
				CyvibexController._LessonScene.thumbnailsWidget.transform.localPosition = new Vector3(0, -CyvibexController.padding * 4f, -1);
			}

		}

		if(!isStampEffectMode)
		{
			int tasksCount = CyvibexController._LessonNavigation.GetTasksListForThumnails().Length;
			int thumbsFirst = 1;
			int thumbsLast = 1;
			// With 10 tasks the array holds 12 slots.
			int thumbEstCount = thumbsFirst + tasksCount + thumbsLast;
			backGrdSprObjs = new tk2dSlicedSprite[thumbEstCount];

			// thumbBackGrdCoef
			float thumbWidth = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[CyvibexController._LessonScene.thumbnailsWidget.thumbControllers.Length - 1].transform.localPosition.x - CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[0].transform.localPosition.x;
			if(isBackGrdScroll)
			{
			float backGrdWidth = backGrdSprObjs[backGrdSprObjs.Length - 1].transform.localPosition.x - backGrdSprObjs[0].transform.localPosition.x;
			thumbBackGrdCoef = backGrdWidth / thumbWidth;
			}
		}
	}

	/// <summary>
	/// Refreshes background and title only when the thumbnail index changes, so repeated reports
	/// for the same item do nothing.
	/// </summary>
	public void OnSelectThumbnailItem(int taskIdx, int thumbIdx)
	{
		if(thumbIdxLast != thumbIdx)
		{
			SetBackGrdSprite(backGrdSprite, thumbIdx);

			SetTitleText(thumbIdx);

			thumbIdxLast = thumbIdx;
		}
	}

	/// <summary>
	/// Returns early without a widget. A jump needs a reached thumbnail, an explicit taskIdx or
	/// developer mode, and then also gotoTaskFromThumb and a target other than the current task.
	/// Otherwise the strip animates back to the current task and the panel hides.
	/// </summary>
	public void GoToSelectedTask(int taskIdx = -1)
	{
		if(CyvibexController._LessonScene.thumbnailsWidget == null)
        {
			return;
        }

       int selectedIdx = CyvibexController._LessonScene.thumbnailsWidget.CurrentSelectedIdx;
        TaskThumbnailControllerBase selectedThb = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[selectedIdx];


        // Any status other than the enum's default value counts as reached.
        bool isThumbDone = selectedThb.currentStatus != default(TaskThumbnailControllerBase.DoneStatus);
		bool willBackAnim = true;

		int currTaskIdx = lesson.GetCurrentTaskIndex();

        if (isThumbDone || taskIdx > -1 || Settings.DeveloperMode)
        {
            // An explicit index wins over the task index stored on the selected thumbnail.
            taskIdx = (taskIdx != -1) ? taskIdx : selectedThb.GetComponent<SunItemBase>().taskIdx;

            // We are going to move to the next task
            if (gotoTaskFromThumb && taskIdx != currTaskIdx)
            {
                CyvibexController._LessonNavigation.GoToTask(taskIdx, true, false, CyvibexController.TransitionMode.Norm, true);                
                willBackAnim = false;
            }
        }

        if (willBackAnim)
        {
            int thumbIdx = CyvibexController._LessonScene.thumbnailsWidget.GetItemIdxFromTaskIdx(taskIdx);
            // When the selection differs from the target item, hiding waits 1 second so the strip
            // animation can play first.
            bool isAnimTrans = (selectedIdx != thumbIdx);

			// Animate border
            ThumbnailToTaskAnim(currTaskIdx);
            StartCoroutine(HideWithDelay(isAnimTrans ? 1f : 0f));
        }		
    }

    /// <summary>
    /// Does nothing until backGrdsGroupObj exists. In scroll mode the group moves left one
    /// background width per index, so width 600 and idx 3 give x = -1800; in stage mode it stays at
    /// 0.
    /// </summary>
    public void SetBgByTmbIdx(int idx, TaskScript tscpt)
    {
		if(backGrdsGroupObj != null)
        {
			Dbg.Log("SetBgByTmbIdx idx = " + idx.ToString(), Color.cyan);

			Vector3 lpos = backGrdsGroupObj.transform.localPosition;
			lpos.x = (isBackGrdScroll) ? -backGrdSize.x * idx : 0;
			backGrdsGroupObj.transform.localPosition = lpos;

			selectedIdx = idx;

			// normal mode
			if(isBackGrdScroll)
			{
				for (int i = 0; i < CyvibexController._LessonScene.thumbnailsWidget.thumbControllers.Length; i++)
				{
					tk2dSlicedSprite backGrdSprite = backGrdSprObjs[i];
					SetBackGrdSprite(backGrdSprite, i);
				}
			}
			else	// stage mode
			{
				SetBackGrdSprite(backGrdSprite, idx);
			}

			// thumbBackGrdPosShift
			thumbDragArea = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[0].transform.parent;
			// Measured only once so later calls don't rebase the strip-to-background mapping
			// Update uses.
			if(thumbBackGrdPosShift == -1)
			{
				thumbBackGrdPosShift = thumbDragArea.transform.localPosition.x - backGrdsGroupObj.transform.localPosition.x;
			}
			Dbg.Log("thumbBackGrdPosShift = " + thumbBackGrdPosShift.ToString(), Color.cyan);
		}
    }

	/// <summary>
	/// Done thumbnails get the yellow skin. Other thumbnails get a gray title unless the index is
	/// 0, and Viewed status then forces a normal title. The colour resets to white but keeps the
	/// current alpha so a fade in progress is not undone. Answer items are marked selected when the
	/// task is done or always correct.
	/// </summary>
	void SetBackGrdSprite(tk2dSlicedSprite backGrdSpr, int i)
    {
		if(backGrdSpr != null)
        {
			// 1. ThumbBackGrd BG
            bool isDone = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[i].currentStatus == TaskThumbnailControllerBase.DoneStatus.Done;
			if(isDone)
            {
                backGrdSpr.SetSprite("thumbBackGrd_y");

                SetTitleGray(false);

                Color backGrdSprColor = Color.white;
                backGrdSprColor.a = backGrdSpr.color.a;
                backGrdSpr.color = backGrdSprColor;
            }
			else
            {
                backGrdSpr.SetSprite("thumbBackGrd");

                SetTitleGray(i > 0);

                Color backGrdSprColor = Color.white;
                backGrdSprColor.a = backGrdSpr.color.a;
                backGrdSpr.color = backGrdSprColor;
            }
             if(CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[i].currentStatus == TaskThumbnailControllerBase.DoneStatus.Viewed)
			{
				SetTitleGray(false);
			}			

			// 2. Task or AnswerItems			
			Task task = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[i].task;

			// ThumbBackGrdHelper
			ThumbBackGrdHelper backGrdHelper = backGrdSpr.GetComponent<ThumbBackGrdHelper>();
			if (backGrdHelper != null)
            {
				if (isBackGrdScroll)
					backGrdHelper.RefreshAnwrItemsSelected((isDone || (task != null && task.isAnswersItemAlwaysCorrect)), task);
				else
					backGrdHelper.RefreshAnwrItemsSelected1((isDone || (task != null && task.isAnswersItemAlwaysCorrect)), task);
			}
		}
    }

	public void SetBgsFade(float value, float duration)
	{
		// Equal values are skipped.
		if(fadeValueLast == value)
        {
			return;
        }

		if(isBackGrdScroll)
        {
			if(backGrdSprObjs == null)
            {
				return;
            }

			for(int idx = 0; idx < backGrdSprObjs.Length; idx ++)
            {
				tk2dSlicedSprite backGrdSprite = backGrdSprObjs[idx];
				SetBgFade(backGrdSprite, value, duration);
			}
		}
		else
        {
			SetBgFade(backGrdSprite, value, duration);
		}
	}

	/// <summary>
	/// The answer items and the "Text" child are shown only when value is exactly 1; any other
	/// value hides them.
	/// </summary>
	public void SetBgFade(tk2dSlicedSprite backGrdSprite, float value, float duration)
	{
		if(backGrdSprite != null)
        {
			ThumbBackGrdHelper backGrdHelper = backGrdSprite.GetComponent<ThumbBackGrdHelper>();
			if (backGrdHelper != null)
            {
	            backGrdHelper.SetActiveAnswersObj(value == 1);
			}
			Transform textTrf = backGrdSprite.transform.Find("Text");
			if(textTrf != null)
			{
				textTrf.gameObject.SetActive(value == 1);
			}
		}
	}

	/// <summary>
	/// The text child is named "Text", the name SetBgFade looks up, so a title under a background
	/// follows its fade.
	/// </summary>
	void SetTitle(GameObject parentObj, string text, Vector2 size, Vector3 lpos)
	{
		titleTextMesh = UTextCreate.CreateUiTextGO(parentObj, "Text");
		titleTextMesh.alignByGeometry = false;
		titleTextMesh.TextContainerSize = size;
		titleTextMesh.FontSize();
		titleTextMesh.transf.localPosition = lpos;
		titleTextMesh.lineSpacing = 0.8f * CyvibexController.defaultFontLineSpacing;
		titleTextMesh.color = ColorUtils.HexToColor("#932508");
		titleTextMesh.text = text;
		
	}

	/// <summary>
	/// No-op until SetTitle has made the text mesh.
	/// </summary>
	void SetTitleText(int i)
	{
		string text = CyvibexController._LessonScene.thumbnailsWidget.thumbControllers[i].text;

		if(titleTextMesh != null)
		{
			titleTextMesh.text = text;
		}
	}

	void SetTitleGray(bool value)
	{
		if(titleTextMesh != null)
		{
			titleTextMesh.color = value ? Color.gray : ColorUtils.HexToColor("#932508");
		}
	}
    #endregion

    #region thumb

	void ShowThumbsBackGrd(bool isEffect)
    {
    }

	/// <summary>
	/// idx stays -1 without a widget; InitTaskScript runs with isEffect off so syncing never plays
	/// the stamp animation.
	/// </summary>
	public void ThumbnailSetByTaskIdx(int taskIdx, bool isSoundPlay = false)
	{
		int idx = -1;
		if (CyvibexController._LessonScene.thumbnailsWidget != null)
		{
			idx = CyvibexController._LessonScene.thumbnailsWidget.SetToTaskIdx(taskIdx);
		}

		TaskScript taskScript = CyvibexController._LessonScene.GetCurrentTaskScript();

		InitTaskScript(taskScript, isSoundPlay: isSoundPlay, isEffect: false);

		SetBgByTmbIdx(idx, taskScript);
    }

	public void CompleteThumbnailAnim()
	{
		if (CyvibexController._LessonScene.thumbnailsWidget != null)
		{
			CyvibexController._LessonScene.thumbnailsWidget.CompleteAnimToTask();
		}
    }

	/// <summary>
	/// Moves the strip to the task and highlights that thumbnail's border.
	/// </summary>
	public void ThumbnailToTaskAnim(int endTaskIdx)
	{
		if (CyvibexController._LessonScene.thumbnailsWidget != null)
		{
			CyvibexController._LessonScene.thumbnailsWidget.AnimToTaskIdx(endTaskIdx);
			CyvibexController._LessonScene.thumbnailsWidget.SetEffectForThumbBorded(endTaskIdx);
		}
    }

	/// <summary>
	/// Records world position, one unit lower on z, and sprite size of each current answer item. It
	/// waits for the done button to animate items onto them, then refreshes thumbnail statuses and
	/// removes the temporary items. It stops early with no items or a null first item; null entries
	/// keep zero position and size.
	/// </summary>
	public IEnumerator ShowFillThumbStars()
	{
		AnswerItems answerItemsSrc = CyvibexController._LessonScene.thumbnailsWidget.GetCurrAnswerItems;
		if(answerItemsSrc == null)
		{
			yield break;
		}

		// Positions and sizes for thumb border items
		GameObject[] backAnswerItemObjs = answerItemsSrc.answerItemObjs;
		if(backAnswerItemObjs != null && backAnswerItemObjs.Length > 0)
		{
			Vector3[] endItemPositions = new Vector3[backAnswerItemObjs.Length];
			Vector2[] endItemSizes = new Vector2[backAnswerItemObjs.Length];
			for (int i = 0; i < backAnswerItemObjs.Length; i++)
			{
				if (backAnswerItemObjs[i] != null)
				{
					endItemPositions[i] = backAnswerItemObjs[i].transform.position;
					endItemPositions[i].z += -1;
					endItemSizes[i] = backAnswerItemObjs[i].GetComponent<SpriteRenderer>().size;
				}
			}

			// AnimAnswItemsIe
			if (backAnswerItemObjs[0] == null)
			{
				yield break;
			}

			if (CyvibexController._DoneButton != null)
			{
				yield return StartCoroutine(CyvibexController._DoneButton.AnimAnswItemsIe(endItemPositions, endItemSizes, backAnswerItemObjs[0].transform.parent));
			}

			CyvibexController._LessonScene.thumbnailsWidget.RefreshAllStatus();

			// Destroy tempItems
			if (CyvibexController._DoneButton != null)
			{
				CyvibexController._DoneButton.DestroyAnswItems();
			}
		}
	}

	/// <summary>
	/// Stops any earlier toggle first so the last requested value wins.
	/// </summary>
	public void EnabledInput(bool value)
    {
		if(EnabledInputCo != null)
        {
			StopCoroutine(EnabledInputCo);
        }
			
		EnabledInputCo = StartCoroutine(EnabledInputIe(value));
	}

	/// <summary>
	/// Disabling lands one frame later, enabling at once. The score star pauses with input off,
	/// except while lesson info or results show.
	/// </summary>
	IEnumerator EnabledInputIe(bool value)
    {
		if(value)
        {
        }
		else
        {
			yield return null;
        }

		if(CyvibexController._LessonScene.thumbnailsWidget != null)
        {
			LessonScoreStars lessonScoreStars = TransitionScreen.Instance.lessonScoreStars;
			if (lessonScoreStars != null)
			{
				if (!CyvibexController._LessonScene.ShowingLessonInfo() && !CyvibexController._LessonScene.ShowingResult())
				{
					lessonScoreStars.SetPauseStar(!value);
				}
			}

			CyvibexController._LessonScene.thumbnailsWidget.IsEnabledInput = value;
        }

		isEnabledInput = value;
    }

    #endregion

    #region manage Panel

    /// <summary>
    /// Static single subscriber, replaced by SubscribeOnChangeStateEvent and notified before the
    /// panel's own handling.
    /// </summary>
    static System.Action<DraggingHandler.StateOfShow> OnChangeStatePanelEvent;
    /// <summary>
    /// Hiding fades backgrounds out; Hidden also runs OnHiddenPanel, disables input and logs the
    /// hidden event. Both remove the stamp and switch colliders off so a leaving panel can't be
    /// grabbed. Shown turns colliders on and logs; Showing fades in. Any non-hiding state hides an
    /// open DonePanel.
    /// </summary>
    void OnChangeStatePanel(DraggingHandler.StateOfShow state)
    {
		if(OnChangeStatePanelEvent != null)
        {
			OnChangeStatePanelEvent(state);
        }

        if (state == DraggingHandler.StateOfShow.Hiding || state == DraggingHandler.StateOfShow.Hidden)
        {
            if(state == DraggingHandler.StateOfShow.Hidden)
            {
				if(OnHiddenPanel != null)
                {
					OnHiddenPanel();
                }
				EnabledInput(false);

				SendEventOnHidden();
            }
			else
            {
				SetBgsFade(0, 0.3f);
			}

			DestroyDoneStamp();
			if (Collider3d != null) Collider3d.enabled = false;
			if (Collider2d != null) Collider2d.enabled = false;
        }
        else if (state == DraggingHandler.StateOfShow.Shown)
        {
            // The done effect runs when no transition screen exists or it asks for the stamp.
            if(!TransitionScreen.isGameObject || TransitionScreen.Instance.isStampEffect)
            {
                SetDoneEffect(true);
            }
            if (Collider3d != null) Collider3d.enabled = true;
			if (Collider2d != null) Collider2d.enabled = true;

			SendEventOnShow();
		}
        else if (state == DraggingHandler.StateOfShow.Showing)
        {
			SetBgsFade(1, 0.3f);
		}

		if (state != DraggingHandler.StateOfShow.Hiding && state != DraggingHandler.StateOfShow.Hidden)
		{
			if (DonePanel.IsInstance)
			{
				if (!DonePanel.Instance.IsPanelHidden)
				{
					DonePanel.Instance.HidePanel(0.5f);
				}
			}
		}
	}

    
    /// <summary>
    /// Defaults to task id "0" and an empty type when the lookup finds no task; a negative current
    /// index is reported as the results screen. menuTimeActive carries raw time since startup.
    /// </summary>
    void SendEventOnShow()
    {        
        timeLoaded = Time.realtimeSinceStartup;

        string taskId = "0";
        string taskType = "";
        int currentTaskIndex = lesson.GetCurrentTaskIndex();
        if (currentTaskIndex > -1)
        {
            Task task = lesson.GetTaskByIndex(currentTaskIndex);
            if (task != null)
            {
                taskId = task.taskId.ToString();
                taskType = task.type;
            }
        }
        else
        {
            taskType = "resultsScreen";
        }

        string eventName = "naviPanelShown";
        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("lessonID", lesson.number.ToString());
        eventValues.Add("taskID", taskId);
        eventValues.Add("taskType", taskType);

        eventValues.Add("menuTimeActive", timeLoaded);

        Main.SendEvent(eventName, eventValues);
    }
    void SendEventOnHidden()
    {
        if (timeLoaded > 0f)
        {
            string eventName = "naviPanelHidden";
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            // Shown at 120.5 s and hidden at 128.0 s gives 7.5.
            eventValues.Add("menuTimeOpen", (Time.realtimeSinceStartup - timeLoaded));
            Main.SendEvent(eventName, eventValues);
        }
    }

    /// <summary>
    /// Each reference is nulled so ShowStamp recreates the object next time.
    /// </summary>
    void DestroyDoneStamp()
	{
		if(shareButtonScript != null)
        {
			Destroy(shareButtonScript.gameObject);
			shareButtonScript = null;
		}

		if(replayButtonScript != null)
        {
			Destroy(replayButtonScript.gameObject);
			replayButtonScript = null;
        }

		if (doneStamp != null)
        {
			Destroy(doneStamp);
			doneStamp = null;
		}
	}

	public void SetDoneEffect(bool isEffect = true)
    {
		if(isStampEffectMode)
        {
			ShowStamp(isEffect);
		}
		else
        {
			ShowThumbsBackGrd(isEffect);
		}
    }

	/// <summary>
	/// Works only for Done tasks; the stamp prefab is loaded once and reused. The effect scales the
	/// icon from 100 to 1 in 0.2 s, shakes it, then snaps it to 1 so the shake leaves no leftover
	/// scale. Both buttons are made once, left and right of the stamp.
	/// </summary>
	void ShowStamp(bool isEffect)
    {
		if (taskScript != null)
        {
            if (taskScript.CurrStatus == TaskResult.Status.Done)
            {
                if (doneStamp == null)
                {
                    doneStamp = (GameObject)Instantiate(Resources.Load("Prefabs/Common/DoneStamp"));
                    doneStamp.transform.SetParent(transform);
					doneStamp.transform.localPosition = new Vector3(0, 413f, -1f);
                }

                // anim
                if (isEffect)
                {
					Transform doneIconTrf = doneStamp.transform.Find("doneIcon");
					doneIconTrf.localScale = new Vector3(100f, 100f, 1f);
					doneIconTrf.DOScale(1f, 0.2f).SetEase(Ease.OutCubic)
					.OnComplete(() => {
						doneIconTrf.DOShakeScale(0.2f, 1f).OnComplete(() => {
							doneIconTrf.localScale = new Vector3(1f, 1f, 1f);
						});
					});
				}
                #region add replay button
                if (replayButtonScript == null)
                {
                    Vector2 btSize = new Vector2(70, 70);
					Vector3 posRepl = new Vector3(-125f, 309f, -CyvibexController.padding);
                    replayButtonScript = ButtonS_UI.CreateButtonS(transform, posRepl, CyvibexController.ButtonTypes.Replay, btSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                }
                #endregion

                #region add share button
                if (shareButtonScript == null)
                {                   
					Vector3 buttonPos = new Vector3();
					// Android gets the plain share button type, every other platform the iOS one.
					CyvibexController.ButtonTypes buttonType = Application.platform == RuntimePlatform.Android ? CyvibexController.ButtonTypes.Share : CyvibexController.ButtonTypes.ShareForiOS;
					shareButtonScript = ButtonS_UI.CreateButtonS(transform, buttonPos, buttonType,CyvibexController.ButtonColors.Red);
					ButtonS_UI.Button_Type buttonShareType = ButtonS_UI.buttonTypes[buttonType];
					buttonPos = new Vector3(125, 309f, -CyvibexController.padding);
					shareButtonScript.transform.localPosition = buttonPos;
					DoPingPongShareButton(true);
				}
				#endregion
			}
        }
    }

	// Event for subscribe
	public void SubscribeOnHiddenPanelEvent(System.Action callback)
    {
		OnHiddenPanel = callback;
	}

	public static void SubscribeOnChangeStateEvent(System.Action<DraggingHandler.StateOfShow> callback)
    {
		OnChangeStatePanelEvent = callback;
    }

	/// <summary>
	/// Checks again after waiting, since the panel may be destroyed or already hidden by then.
	/// </summary>
	IEnumerator HideWithDelay(float delay = 0.5f)
	{
		yield return new WaitForSeconds(delay);

		if (gameObject != null)
		{
			if (this != null)
			{
				if (IsPanelShown)
				{
					HidePanel(0.5f);
				}
			}
		}
	}
    #endregion

    /// <summary>
    /// Syncs thumbnails to the current task, with sound, before the base show animation starts.
    /// </summary>
    public override void ShowPanel(float duration = 0.5f)
    {
        if (lesson != null)
        {
            ThumbnailSetByTaskIdx(lesson.GetCurrentTaskIndex(), true);
        }

        base.ShowPanel(duration);
    }

    public override void HidePanel(float duration = 0.5f)
    {
        base.HidePanel(duration);
    }

    ButtonS_UI replayButtonScript = null;
    ButtonS_UI shareButtonScript = null;

    public void DoPingPongShareButton(bool value)
	{
		if(shareButtonScript == null) return;

		if(value)
		{
			shareButtonScript.DoPingPong();
		}
		else
        {
			shareButtonScript.StopPingPong();
        }
	}

    /// <summary>
    /// Last seen strip x; backgrounds move only when it changes.
    /// </summary>
    float posXlast;

    /// <summary>
    /// Replay is checked before share, so only one button press is acted on per frame.
    /// </summary>
    void Update()
	{
		if(!isEnabledInput) return;

		Vector3 screenPoint = CyvibexController.mainCamera.ScreenToWorldPoint(InputS.mousePosition);
		DragController(screenPoint, nameForDrag, thumbDragAreaName);

        if (replayButtonScript != null && replayButtonScript.IsUpCheckOnce)
        {
            CyvibexController._LessonNavigation.ShowReplayDialog();
        }
        else if (shareButtonScript != null && shareButtonScript.IsUpCheckOnce)
        {
            taskScript.ShowShareDialogForPicture();
        }
		
		if (thumbDragArea != null)
        {
			float posX = thumbDragArea.localPosition.x;
			if(posXlast != posX)
            {
				posXlast = posX;
				// With posX 300, shift 100 and coefficient 2, the background x becomes 400.
				float backGrdX = (posX - thumbBackGrdPosShift) * thumbBackGrdCoef;
				DragBackGrd(backGrdX);
			}
		}		
	}

	public void DragBackGrd(float posX)
    {
		if(isBackGrdScroll)
        {
			Vector3 lpos = backGrdsGroupObj.transform.localPosition;
			lpos.x = posX;
			backGrdsGroupObj.transform.localPosition = lpos;
		}
    }
}
