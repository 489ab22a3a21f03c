/*
 * Builds a draggable done button that can show a tick icon and a row of answer indicators.
 * CreateNewObj makes a plain button at the hidden position, adds this component, lays out the tick
 * and sets dragging between the shown and hidden positions. SetAnswerCount rebuilds the
 * AnswerItems child in the left part of the button, and AnimAnswItemsIe moves those items to new
 * parents and positions. Update reports a click once to the subscribed callback unless the loading
 * indicator is active.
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

public class DoneButton : DraggablePanel
{
	/// <summary>
	/// The done button script.
	/// </summary>
	ButtonS_UI buttonScrt;
	/// <summary>
	/// Gets the Done button script
	/// </summary>
	/// <value>The done button script.</value>
	public ButtonS_UI ButtonScrt
	{
		get
		{
			return buttonScrt;
		}
	}

	public static int buttonIconMode = 0;
	public static int poinIconMode = 0;

	AnswerItems answerItems;
	public static int pointsCount = 7;
	/// <summary>
	/// Fraction of the button width left for answer items after the tick area.
	/// </summary>
	float starsWidtPc;

	/// <summary>
	/// Latches after the first reported click so later presses are ignored until something outside
	/// clears it.
	/// </summary>
	public bool isDoneButtonClick = false;

	public static DoneButton CreateNewObj (string name, Transform parentTrf, Vector2 size, Vector3 doneButtonShownPos, Vector3 doneButtonHiddenPos, bool isTick = false)
	{
		var doneButtonScrt = ButtonS_UI.CreateButtonS(
			parentTrf,
			doneButtonHiddenPos,
            CyvibexController.ButtonTypes.NoIcon,
			size,
            CyvibexController.ButtonColors.Blue,
            "",
			0,
			45
		);

		GameObject obj = doneButtonScrt.gameObject;
		obj.name = name;
		var scrt = obj.AddComponent<DoneButton>();
		scrt.CreatePrefab(size, doneButtonScrt, isTick);
		scrt.SetDragProperties(doneButtonShownPos, doneButtonHiddenPos, CyvibexController.DirectionMode.Horizontal);

		return scrt;
	}

	void CreatePrefab(Vector2 size, ButtonS_UI buttonScript, bool isTick)
	{
		_size = size;
		buttonScrt = buttonScript;

		// With a tick on a 300-wide button the tick area is 90 wide and the items get 210.
		var tickWidtPc = isTick ? .3f : 0f; //percentage of width that the tick icon takes
		starsWidtPc = 1f - tickWidtPc;

		if (isTick == true)
		{
			// The tick is square and sized from the width: 300 * 0.3 - 1.5 * 20 padding gives 60
			// by 60.
			Vector2 tickSize = new Vector2(_size.x * tickWidtPc - CyvibexController.padding * 1.5f, _size.x * tickWidtPc - CyvibexController.padding * 1.5f);

			var tickSprite = SunSprite.CreateSpriteFromTexture("TickObj", this.transform, tickSize, "Textures/button-tick", false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter, false);
			// Right-aligns the tick: x = 150 - 30 - padding / 1.5.
			tickSprite.transform.localPosition = new Vector3(0f + _size.x / 2 - tickSize.x / 2 - CyvibexController.padding / 1.5f, 0f, -CyvibexController.padding / 5);
		}
	}

	public void RefreshCurrentAnswItems () { }

	/// <summary>
	/// Sets the visible answer count.
	/// </summary>
	/// <param name="answerCount">Answer count.</param>
	/// <param name="isStarsAnswersCorrect">Maximum stars.</param>
	public void SetAnswerCount(int answerCount, int selectedAnswerCount, int minCount, bool isStarsAnswersCorrect = true)
	{
		// Child sprites are destroyed first, then the container, before a new container is built.
		if (answerItems != null)
		{
			// remove old sprites
			if (answerItems.transform.childCount > 0)
			{
				foreach (Transform child in answerItems.transform)
				{
					Destroy(child.gameObject);
				}
			}

			Destroy(answerItems.gameObject);
		}
		// Centres the items in the left starsWidtPc share; for width 300 and 0.7 that gives x =
		// -150 + 105 + padding / 2.
		answerItems = AnswerItems.CreateNewObj(this.transform, new Vector2(_size.x * starsWidtPc, _size.y * .85f), new Vector3(0f - _size.x / 2 + _size.x * starsWidtPc / 2 + CyvibexController.padding / 2, 0f, - CyvibexController.padding / 10));

		answerItems.SetAnswerCount(answerCount, minCount);
		SetAnswerSelected(selectedAnswerCount, minCount, isStarsAnswersCorrect);
	}

	/// <summary>
	/// Sets the selected answer count.
	/// </summary>
	/// <param name="selectedAnswerCount">Selected answer count.</param>
	/// <param name="isStarsAnswersCorrect">Maximum stars.</param>
	public void SetAnswerSelected(int selectedAnswerCount, int minCount, bool isStarsAnswersCorrect = true)
	{
		if (answerItems == null) { return; }

		answerItems.SetAnswerSelected(selectedAnswerCount, minCount, isStarsAnswersCorrect);
	}

	/// <summary>
	/// Destroies the answer items objects when we had change tasks.
	/// </summary>
	public void DestroyAnswItems()
	{
		if (answerItems == null) { return; }

		// Destroys only the item objects; the container and the answerItems reference remain.
		foreach (var item in answerItems.answerItemObjs)
		{
			Destroy(item);
		}
	}

	/// <summary>
	/// Checks that every target index has an existing item before moving anything. It then
	/// reparents one item per frame and tweens it in world space over 0.5 s. Finally it waits for
	/// the last tween to complete, or for 300 frames.
	/// </summary>
	public IEnumerator AnimAnswItemsIe(Vector3[] positions, Vector2[] sizes, Transform newParent)
	{
		if (answerItems == null) { yield break; }
		Vector3[] _m_OldPositions = new Vector3[positions.Length];
		for (int i = 0; i < positions.Length; i++)
		{
			if (i < answerItems.answerItemObjs.Length && answerItems.answerItemObjs[i] != null)
				_m_OldPositions[i] = answerItems.answerItemObjs[i].transform.localPosition;
			else
				yield break;
		}
		
		if (positions.Length > answerItems.answerItemObjs.Length)
		{
			yield break;
		}

		bool isEndAnim = false;

		for (int i = 0; i < positions.Length; i++)
		{

			if (answerItems != null && answerItems.answerItemObjs[i] != null)
			{
				answerItems.answerItemObjs[i].transform.SetParent(newParent);
				
				if (i == positions.Length - 1)
				{
					answerItems.answerItemObjs[i].transform.DOMove(positions[i], .5f).OnComplete(() =>
					{
						isEndAnim = true;
					});
				}
				else
				{
					answerItems.answerItemObjs[i].transform.DOMove(positions[i], .5f);
				}
				
				// Dividing by the local y scale makes the world size match sizes[i]: at scale 2, a
				// size of (40, 40) sets the sprite to (20, 20). sizes needs at least as many
				// entries as positions.
				answerItems.answerItemObjs[i].GetComponent<SpriteRenderer>().size = sizes[i] / answerItems.answerItemObjs[i].transform.localScale.y;
			}
			yield return null;
		}
		int num = 0;
		// The 300-frame cap, about 5 s at 60 fps, ends the wait even if the completion callback
		// never fires.
		while (isEndAnim == false && num < 300)
		{
			yield return null;
			num++;
		}
	}

	public void DestroyAnswrItems()
	{
		if (answerItems != null)
		{
			Destroy(answerItems.gameObject);
		}
	}
	void Update()
	{
		if (CyvibexController.mainScript.IsLoadingIndicatorActive())
			return;

		// The latch is set only when a callback exists, so a click with no subscriber leaves later
		// clicks live.
		if (buttonScrt.IsUpCheckOnce && isDoneButtonClick == false)
		{
			if (OnDoneEvent != null)
			{
				OnDoneEvent(true);
				isDoneButtonClick = true;
			}
		}
	}

	System.Action<bool> OnDoneEvent;

	public void SubscribeToDoneButtonEvent(System.Action<bool> callback)
	{
		OnDoneEvent = callback;
	}

	public void UnSubscribeToDoneButtonEvent()
	{
		OnDoneEvent = null;
	}
}
