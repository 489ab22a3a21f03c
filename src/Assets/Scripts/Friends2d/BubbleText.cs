/*
 * Builds the bubble at runtime: Awake makes a sliced background sprite, a text and a box collider,
 * then hides the object. ShowBubble sizes all three to the text, makes the Yes/No buttons once
 * when a question needs them, places the bubble and may start an auto-hide timer. HideBubble,
 * called directly, by a tap or by that timer, stops the timer and forgets the friend and callback.
 * All sizes come from the screen size and padding that MCtrl provides.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Friends2d
{
  // The speech bubble of the game, on the game's camera: over the friend who speaks (followed by UpdatePosition), or in
  // the middle of the screen with no friend (the exit question, with the Yes (0) / No (1) buttons).
  // A tap on the bubble calls onClick(0) when given, else hides it when isCloseOnTap; a question only by its buttons.
  public class BubbleText : MCtrl
  {
    const float posZ = 2f;

    private ISunText         textM;
    private SpriteRenderer   bgrSpr;
    private BoxCollider      bc;
    private BtnHelper        btnYes, btnNo;
    private CharacterSettings owner;
    private Action<int>      onClick;
    private bool             isCloseOnTap;
    private bool             isYesNo;
    private bool             isShown;
    private Coroutine        HideCo;

    public bool IsShown => isShown;

    private void Awake()
    {
      bgrSpr          = new GameObject("Bgr").AddComponent<SpriteRenderer>();
      bgrSpr.transform.SetParent(transform, false);
      bgrSpr.sprite   = Resources.Load<Sprite>("Textures/Friends2d/bubble");
      bgrSpr.drawMode = SpriteDrawMode.Sliced;
      bgrSpr.color    = Color.white;

      textM = UTextCreate.CreateUiTextGO(gameObject, "Text", true);
      bc    = gameObject.AddComponent<BoxCollider>();

      isShown = false;
      gameObject.SetActive(false);
    }

    public void ShowBubble(CharacterSettings owner, bool isCloseOnTap, string text, Action<int> onClick = null,
                           float hideAfter = 0f, bool isYesNo = false)
    {
      this.owner        = owner;
      this.isCloseOnTap = isCloseOnTap;
      this.onClick      = onClick;
      this.isYesNo      = isYesNo;
      gameObject.SetActive(true);
      isShown = true;

      // 70% of the screen width with no friend, 45% over a friend; for example, a screen 10 wide
      // gives 7 or 4.5.
      var width     = ScreenWidth * (owner == null ? 0.7f : 0.45f);
      var btnHeight = isYesNo ? padding * 8f : 0f;
      var textSize  = new Vector2(width - padding * 4f, ScreenHeight * 0.3f);
      textM.Init(textSize, padding * 2.5f, padding * 5f, blueColor, LocalizationM.Translate(text ?? string.Empty), TextAnchor.MiddleCenter);
      // The text is laid out first in a box up to 30% of the screen high, then the box shrinks to
      // the height the text needs; that height drives the bubble's height.
      textSize.y             = textM.preferredHeight;
      textM.TextContainerSize = textSize;

      // Text plus 2 paddings of margin on each side, plus the button row and its gap for a
      // question; with text 2 and padding 0.1 this gives 2.4, or 3.4 with buttons.
      var size = new Vector2(width, textSize.y + padding * 4f + (isYesNo ? btnHeight + padding * 2f : 0f));
      bgrSpr.size = size;
      bgrSpr.transform.localPosition = new Vector3(0f, 0f, 0.1f);
      bc.size   = new Vector3(size.x, size.y, 0.1f);
      // For a question the text moves up by half the button row and its gap, so it stays centred
      // in the space above the buttons.
      textM.transf.localPosition = new Vector3(0f, isYesNo ? (btnHeight + padding * 2f) * 0.5f : 0f, -0.1f);

      if (isYesNo)
      {
        // Button centres sit 2 paddings above the bubble's bottom edge plus half a button height.
        var btnY = -size.y * 0.5f + padding * 2f + btnHeight * 0.5f;
        // The buttons are made once and kept, so later questions reuse them and their Click
        // handlers.
        if (btnYes == null)
        {
          btnYes      = BtnHelper.CreateBtn(transform, "BtnYes", Vector3.zero, false);
          btnYes.Text = LocalizationM.Translate("Да");
          btnYes.SubscriberOnMouse(null, () => Click(0));
          btnNo       = BtnHelper.CreateBtn(transform, "BtnNo", Vector3.zero, false);
          btnNo.Text  = LocalizationM.Translate("Нет");
          btnNo.SubscriberOnMouse(null, () => Click(1));
        }
        btnYes.transform.localPosition = new Vector3(-width * 0.25f, btnY, -0.2f);
        btnNo.transform.localPosition  = new Vector3(width * 0.25f, btnY, -0.2f);
      }
      // Hides buttons left over from an earlier question when this bubble is not one.
      if (btnYes != null)
      {
        btnYes.gameObject.SetActive(isYesNo);
        btnNo.gameObject.SetActive(isYesNo);
      }

      UpdatePosition();

      // A pending auto-hide from an earlier ShowBubble is cancelled, so it cannot close this new
      // bubble early.
      if (HideCo != null)
      {
        StopCoroutine(HideCo);
        HideCo = null;
      }
      if (hideAfter > 0f)
        HideCo = StartCoroutine(HideAfterIe(hideAfter));
    }

    public void HideBubble()
    {
      if (HideCo != null)
      {
        StopCoroutine(HideCo);
        HideCo = null;
      }
      isShown = false;
      // Clearing these means the hidden bubble keeps no reference to the old friend or callback.
      owner   = null;
      onClick = null;
      gameObject.SetActive(false);
    }

    // over the friend who speaks, kept inside the screen
    public void UpdatePosition()
    {
      if (!isShown) return;

      var size = bgrSpr.size;
      var pos  = new Vector3(0f, 0f, posZ);
      // Without a friend or a parent, the bubble stays at local (0, 0), the middle of the screen.
      if (owner != null && transform.parent != null)
      {
        var ownerPos = transform.parent.InverseTransformPoint(owner.transform.position);
        var ownerCol = owner.GetComponent<Collider>();
        // Height of the friend's top above its pivot, taken from its collider, or 5 paddings when
        // it has none.
        var top      = ownerCol != null ? ownerCol.bounds.max.y - owner.transform.position.y : padding * 5f;
        // Clamped so the whole bubble stays inside the screen: on a screen 10 wide with a bubble
        // 4.5 wide, x stays within -2.75..2.75.
        pos.x = Mathf.Clamp(ownerPos.x, -ScreenWidth * 0.5f + size.x * 0.5f, ScreenWidth * 0.5f - size.x * 0.5f);
        // Placed a padding above the friend's top, but no higher than where the bubble's top meets
        // the screen's top; there is no lower limit.
        pos.y = Mathf.Min(ownerPos.y + top + size.y * 0.5f + padding, ScreenHeight * 0.5f - size.y * 0.5f);
      }
      transform.localPosition = pos;
    }

    private void Click(int btnNum)
    {
      var callback = onClick;
      if (callback != null) callback(btnNum);
      else if (isCloseOnTap) HideBubble();
    }

    // a question is answered by its buttons only (a tap on a button is a tap on the bubble too)
    private void OnMouseUpAsButton()
    {
      if (isYesNo) return;
      Click(0);
    }

    private IEnumerator HideAfterIe(float delay)
    {
      yield return new WaitForSeconds(delay);
      // Cleared before HideBubble, so HideBubble does not stop the coroutine that is running it.
      HideCo = null;
      HideBubble();
    }
  }
}
