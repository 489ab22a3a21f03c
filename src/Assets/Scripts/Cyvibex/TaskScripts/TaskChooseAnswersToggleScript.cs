/*
 * Builds a yes/unknown/no toggle row for each answer of a choose-answers task and grades the task
 * by comparing each toggle's state with whether its answer is correct. SetItemsToAreas hands off
 * to CreateAnswerObjects, which reshapes the answer objects into stacked rows and attaches a
 * ToggleS, starting in Unknown, with a caption above it. A toggle change restarts a coroutine that
 * recolours the row, updates the caption and the ItemAnim flags, and then runs CheckAllCorrect
 * after 0.2 s. AnimHelperT finds the first row that is not yet right, scrolls it into view when
 * needed and plays a hand drag hint.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;
using Cyvibex.Handlers;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts {
  public class TaskChooseAnswersToggleScript : TaskChooseAnswersScript {
    /// <summary>
    /// Default captions for the three toggle states; CreateAnswerObjects may replace them with
    /// translated or task-supplied texts.
    /// </summary>
    protected string toggleTextOn = "YES";
    protected string toggleTextUnknown = "?";
    protected string toggleTextOff = "NO";
    /// <summary>
    /// Holds the pending toggle coroutine so a newer toggle can stop it before its delayed
    /// CheckAllCorrect runs.
    /// </summary>
    Coroutine onToggling;
    protected List<Color> itemColorDef = new List<Color>();

    /// <summary>
    /// Each area starts as a UI text object with a 200x100 container, which CreateAnswerObjects
    /// later resizes per row.
    /// </summary>
    protected override GameObject GetAreaPrefabs() {
      var tmpGO = UTextCreate.CreateUiTextGO(gameObject, "oTextUI", true);
      tmpGO.TextContainerSize = new Vector2(200, 100);

      return tmpGO.gameObj;
    }

    /// <summary>
    /// A zero padding or spacing falls back to 5x5, and the area colour is left as the all-zero
    /// default Color.
    /// </summary>
    protected override void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing, out Color areasColor) {
      areaPadding = itemsPadding != Vector2.zero ? itemsPadding : new Vector2(5, 5);
      areaSpacing = itemsSpacing != Vector2.zero ? itemsSpacing : new Vector2(5, 5);
      areasColor = new Color();
    }

    /// <summary>
    /// Only the area colours are kept here; the texts and the background flag are not used in this
    /// override.
    /// </summary>
    protected override void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures = false) {
      for (int i = 0; i < areasColors.Length; i++) {
        if (areasColors != null) itemColorDef.Add(areasColors[i]);
      }

      CreateAnswerObjects(textures);
    }

    void CreateAnswerObjects(Texture2D[] textures) {
      // Captions change only when at least two texts are given: index 0 is On, index 1 is Off, and
      // the last entry becomes Unknown only with three or more, so ["A","B"] keeps "?". Empty
      // entries keep the translated YES/NO.
      if (task.toggleControlData.texts != null && task.toggleControlData.texts.Length > 1) {
        toggleTextOn = Localization.Translate("YES");
        toggleTextOff = Localization.Translate("NO");

        var txtOn = task.toggleControlData.texts[0];
        var txtUs = task.toggleControlData.texts.Length > 2 ? task.toggleControlData.texts[task.toggleControlData.texts.Length - 1] : null;
        var txtOf = task.toggleControlData.texts[1];

        if (!string.IsNullOrEmpty(txtOn)) toggleTextOn = txtOn;
        if (!string.IsNullOrEmpty(txtUs)) toggleTextUnknown = txtUs;
        if (!string.IsNullOrEmpty(txtOf)) toggleTextOff = txtOf;
      }

      Color[] itemColors = null;
      // With two or more task colours, the palette defaults to blue, red, cold gray and shade
      // white, and up to four supplied colours override those slots. An all-zero Color entry keeps
      // its default.
      if (task.toggleControlData.colors != null && task.toggleControlData.colors.Length > 1) {
        itemColors = new Color[] { ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Blue],
        ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Red],
        ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ColdGray],
        ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite] };

        var colorsCount = task.toggleControlData.colors.Length > 4 ? 4 : task.toggleControlData.colors.Length;

        for (int i = 0; i < colorsCount; i++) {
          itemColors[i] = task.toggleControlData.colors[i] != new Color() ? task.toggleControlData.colors[i] : itemColors[i];
        }
      }

      // Running y of the next row's top edge, starting one padding below the content origin.
      var _py = -CyvibexController.padding;

      for (int i = 0; i < answerObjects.Length; ++i) {
        // The collider size is read before the collider is destroyed because it is still needed to
        // place the image.
        var boxSize = answerObjects[i].GetComponent<BoxCollider>().size;
        Destroy(answerObjects[i].GetComponent<BoxCollider>());
        Destroy(answerObjects[i].transform.Find("highlightSprite").gameObject);

        var sunText = answerObjects[i].GetComponentInChildren<ISunText>();
        Vector3 toggleSize = new Vector2(88, 48);
        // The toggle sits at the right edge of the row, and the text gets the remaining width less
        // five paddings, shifted toward the left.
        Vector3 togglePos = new Vector3(CyvibexController.ScreenWidth / 2f - toggleSize.x / 2f - 2 * CyvibexController.padding, -CyvibexController.padding / 2f, -1f);
        sunText.TextContainerSize = new Vector2(CyvibexController.ScreenWidth - toggleSize.x - 5 * CyvibexController.padding, 0);
        sunText.transf.localPosition = -(CyvibexController.ScreenWidth - sunText.TextContainerSize.x) / 2 * Vector3.right + CyvibexController.padding * Vector3.right;
        sunText.color = itemFontColorDef == new Color() ? new Color(0.4f, 0.4f, 0.4f) : itemFontColorDef;
        sunText.SetShadow(new Color(), new Vector2());

        float imgHeight = 0;

        // The image is 128 wide, and its height keeps the texture's aspect, so a 256x128 texture
        // gives 128x64. The text loses 128 plus padding of width and moves right by half that
        // amount.
        if (answers[i].imagePaths != null && textures != null && textures[i] != null) {
          const float IMG_SIZE = 128;
          imgHeight = IMG_SIZE;
          Vector2 imgTextSize = new Vector2(IMG_SIZE, IMG_SIZE * textures[i].height / textures[i].width);

          Vector3 imgPos = -boxSize.x / 2 * Vector3.right + CyvibexController.padding / 2 * Vector3.right + imgTextSize.x / 2 * Vector3.right - CyvibexController.padding / 2 * Vector3.up;
          float psx = imgTextSize.x + CyvibexController.padding;

          var spriteTransform = SunSprite.CreateSpriteFromTexture("icon", answerObjects[i].transform, imgTextSize, textures[i], false, false, 0, 0, TaskUtils.Anchor.MiddleCenter, false).transform;
          spriteTransform.localPosition = new Vector3(imgPos.x, 0, -1f);

          sunText.TextContainerSize += psx * Vector2.left;
          sunText.transf.localPosition += psx / 2 * Vector3.right;
        }

        var height = sunText.preferredHeight;

        var pos = answerObjects[i].transform.localPosition;

        // The row height is at least 110, plus padding, and never less than the image height plus
        // padding. For example, with padding 10, a preferred height of 60 becomes 110 and then
        // 120, or 138 when there is a 128 image. Dividing by the y scale makes the scaled sprite
        // exactly that tall.
        height = height < 110f ? 110f : height;
        var sprite = answerObjects[i].GetComponent<tk2dSlicedSprite>();
        var scaleHeight = height + CyvibexController.padding < imgHeight + CyvibexController.padding ? imgHeight + CyvibexController.padding : height + CyvibexController.padding;
        sprite.dimensions = new Vector2(sprite.dimensions.x, scaleHeight / sprite.scale.y);

        // The row is centred just below _py, and the next top is this row's bottom minus half a
        // padding. For example, _py -10 and height 120 give pos.y -70 and a next _py of -135.
        pos.y = _py - scaleHeight / 2f;
        answerObjects[i].transform.localPosition = pos;

        _py = pos.y - (scaleHeight / 2f + CyvibexController.padding / 2f);

        // This marks the row as unanswered until its first toggle.
        answerObjects[i].GetComponent<ItemAnim>().unknownState = true;

        var toggleStateScript = ToggleS.Create(answerObjects[i].transform, togglePos, toggleSize, ToggleS.States.Unknown);
        toggleStateScript.Id = i;
        // The palette order is passed as red, blue, cold gray, shade white, in the argument order
        // DefineColors expects.
        if (itemColors != null) toggleStateScript.DefineColors(itemColors[1], itemColors[0], itemColors[2], itemColors[3]);
        toggleStateScript.SubscribeOnToggling(OnTogglingState);

        //центр
        var textUI = UTextCreate.CreateUiTextGO(toggleStateScript.gameObject, "ToggleTextUI", true);

        textUI.color = itemFontColorDef == new Color() ? new Color(0.4f, 0.4f, 0.4f) : itemFontColorDef;
        textUI.alignment = TextAnchor.MiddleCenter;
        textUI.TextContainerSize = new Vector2(toggleSize.x + 2 * CyvibexController.padding, 40);
        textUI.horizontalOverflow = HorizontalWrapMode.Wrap;
        textUI.FontSize(20f, 16f);
        textUI.text = toggleTextUnknown;
        // The caption sits above the toggle, offset by half the toggle height plus half its own
        // height (24 + 20 = 44).
        textUI.transf.localPosition = new Vector3(0, toggleSize.y / 2 + textUI.TextContainerSize.y / 2, 0);
      }

      // The content height is the absolute bottom plus one padding. If that fits inside the work
      // area's collider, scrolling is turned off.
      if (scroller != null) {
        scroller.ContentSize = new Vector2(0, Mathf.Abs(_py) + CyvibexController.padding);

        if (scroller.ContentSize.y < oWorkArea.GetComponent<BoxCollider>().size.y) isItemsScrollable = false;
      }
    }

    protected override void RunAnimOnStart() {
      // Only an opened task with a scroller plays the bounce scroll before the base start
      // animation.
      if (scroller != null && currStatus == Models.Results.TaskResult.Status.Opened) {
        ScrollAnimOnStart(() => base.RunAnimOnStart());
      } else {
        base.RunAnimOnStart();
      }
    }

    /// <summary>
    /// The hint target is the first row whose toggle is Unknown, Off on a correct answer, or On on
    /// an incorrect one.
    /// </summary>
    protected override bool AnimHelperT(int targetAnswerIdx) {
      int answIdx = targetAnswerIdx;
      ToggleS tg = null;

      for (int i = 0; i < answerObjects.Length; i++) {
        tg = answerObjects[i].GetComponentInChildren<ToggleS>();
        if (tg != null) {
          if ((tg.State == ToggleS.States.Off && answers[i].isCorrect) || (tg.State == ToggleS.States.On && !answers[i].isCorrect) || tg.State == ToggleS.States.Unknown) {
            answIdx = i;
            break;
          }
        }
      }

      if (answIdx >= 0 && answIdx < answerObjects.Length && tg != null) {
        if (scroller != null) {
          //check if can tap to toggle
          float padd = 0;

          float scrollerHeight = oWorkArea.GetComponent<BoxCollider>().size.y;
          float scrollerTopPos = oWorkArea.transform.position.y + scrollerHeight / 2;
          float scrollerBotPos = oWorkArea.transform.position.y - scrollerHeight / 2;

          float toggleCenter = tg.Knob.position.y;
          float toggleHeight = tg.Knob.gameObject.GetComponent<BoxCollider>().size.y;
          float toggleTopPos = toggleCenter + toggleHeight / 2;
          float toggleBotPos = toggleCenter - toggleHeight / 2;

          // padd is how far the knob sticks out above the work area (positive) or below it
          // (negative). The scroller moves by -padd, the hint plays when that finishes, and true
          // is returned at once.
          if (toggleTopPos > scrollerTopPos) {
            padd = toggleTopPos - scrollerTopPos;
          } else if (toggleBotPos < scrollerBotPos) {
            padd = -scrollerBotPos + toggleBotPos;
          }

          Vector3 sclPos = scroller.Position;
          scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y - padd, sclPos.z), 0.2f, true, Ease.OutQuad, () => {
            AnimHelperNew(tg, answers[answIdx].isCorrect);
          });

          return true;
        } else {
          return AnimHelperNew(tg, answers[answIdx].isCorrect);
        }
      }

      return false;
    }

    private bool AnimHelperNew(ToggleS tg, bool isCorrect) {
      //pause(D);move1(D);down(V);move2(D);up(B);move3(D);
      Vector3 start = tg.Knob.position;
      // The hint drags right for a correct answer and left otherwise. From On or Off it crosses
      // the whole track (1.05 × width / 2), and from Unknown it covers only the middle-to-side
      // distance. For a width of 88 this gives ±46.2 or ±24.2.
      float moveX = (isCorrect ? 1 : -1) * tg.Size.x * (tg.State != ToggleS.States.Unknown ? 1.05f : 0.55f) / 2;
      Vector3 move1 = start;
      move1.x += moveX;
      Vector3 end = start;
      // The end point lies one toggle height below the start, and the script string sets the pause
      // and move timings.
      end.y -= tg.Size.y;

      HandHelper.Instance.AnimHelper(start, move1, end, "pause(0.2);move1(1.0);down(0.0);move2(0.2);up(0.5);move3(0.2);");

      return true;
    }

    /// <summary>
    /// Restarting the coroutine means rapid toggles run only one recolour-and-check, the one for
    /// the latest change.
    /// </summary>
    void OnTogglingState(int id) {
      if (onToggling != null) StopCoroutine(onToggling);
      onToggling = StartCoroutine(OnTogglingCo(id));
    }

    IEnumerator OnTogglingCo(int id) {
      ToggleS toggle = answerObjects[id].GetComponentInChildren<ToggleS>();
      // Only On counts as selected, so Unknown and Off recolour the plate alike. The unknown flag
      // is cleared even when the toggle has returned to Unknown.
      bool isSelected = toggle.State == ToggleS.States.On;

      SetColorTextPlate(id, isSelected);

      ItemAnim ans_Ia = answerObjects[id].GetComponent<ItemAnim>();
      ans_Ia.isSelected = isSelected;
      ans_Ia.unknownState = false;

      toggle.GetComponentInChildren<ISunText>().text = isSelected ? toggleTextOn : toggle.State == ToggleS.States.Unknown ? toggleTextUnknown : toggleTextOff;

      yield return new WaitForSeconds(0.2f);

      CheckAllCorrect();

      onToggling = null;
      yield return null;
    }

    /// <summary>
    /// Unknown toggles are skipped. The result is true only when every row is set, On for correct
    /// answers and Off for incorrect ones. For example, three rows with two right and one Unknown
    /// give false, and SelectedAnswCount is 2.
    /// </summary>
    public override bool CheckAllCorrect(bool isLoad = false) {
      bool fll = true;
      int answerCount = 0;
      int answercorrectCount = 0;

      for (int i = 0; i < answerObjects.Length; ++i) {
        ItemAnim ans_Ia = answerObjects[i].GetComponent<ItemAnim>();
        ToggleS toggle = answerObjects[i].GetComponentInChildren<ToggleS>();

        if (toggle.State == ToggleS.States.Unknown)
          continue;

        answerCount++;

        if ((answers[i].isCorrect && toggle.State == ToggleS.States.On) || (answers[i].isCorrect == false && toggle.State == ToggleS.States.Off))
          answercorrectCount++;
      }

      if (answercorrectCount < answerObjects.Length)
        fll = false;

      SelectedAnswCount = answerCount;

      showDonePanelDelayedForOldNav = true;
      NotifyOnNewAnswerGiven(fll, isLoad);

      return fll;
    }

    /// <summary>
    /// The empty override suppresses the base press effect for these rows.
    /// </summary>
    protected override void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false) { }

    /// <summary>
    /// Declared new and private, so only calls inside this class reach it. Per-item colours use
    /// index 1 when selected and index 0 otherwise, or the single colour for both. Without them,
    /// the plate is transparent white with a yellow stroke when selected.
    /// </summary>
    private new void SetColorTextPlate(int idx, bool isSelect) {
      string texture_stroke1 = "texture_stroke1";
      Color oColor;

      if (idx < itemsColors.Length && itemsColors[idx].colors != null) {
        if (itemsColors[idx].colors.Length > 1) {
          oColor = isSelect ? itemsColors[idx].colors[1] : itemsColors[idx].colors[0];
        } else oColor = itemsColors[idx].colors[0];
      } else {
        texture_stroke1 = isSelect ? "texture_ylw_stroke1" : "texture_stroke1";
        oColor = isSelect ? CyvibexController.isNavigation ? new Color32(255, 255, 255, 0) : new Color32(255, 255, 255, 0) : new Color32(255, 255, 255, 0);
      }

      Color tmpFinnalFontColor;

      if (isSelect) {
        tmpFinnalFontColor = selectedItemFontColor == new Color() ? new Color(0.2f, 0.2f, 0.2f) : selectedItemFontColor;
      } else {
        tmpFinnalFontColor = itemFontColorDef == new Color() ? new Color(0.4f, 0.4f, 0.4f) : itemFontColorDef;
      }

      var s = answerObjects[idx].GetComponent<tk2dBaseSprite>();
      if (s != null) {
        s.color = oColor;
        // The stroke sprite is swapped only when the collection contains that name, which is
        // indicated by an id above -1.
        if (s.Collection.GetSpriteIdByName(texture_stroke1) > -1) s.SetSprite(texture_stroke1);

        var t = answerObjects[idx].GetComponentInChildren<ISunText>();
        if (t != null) t.color = tmpFinnalFontColor;

        var tbi = answerObjects[idx].GetComponentInChildren<BubbleUI_Script>();
        if (tbi != null) {
          tbi.TextColor = tmpFinnalFontColor;
        }
      }
    }

    /// <summary>
    /// Restores the plate colours from ItemAnim.isSelected before the base handling, then plays the
    /// click-up sound.
    /// </summary>
    protected override void ClickUpItemEffect(int idx, bool isClickOutsideButton = false) {
      if (answerObjects[idx].GetComponent<ItemAnim>().isSelected) {
        SetColorTextPlate(idx, true);
      } else {
        SetColorTextPlate(idx, false);
      }

      base.ClickUpItemEffect(idx, isClickOutsideButton);

      CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
    }

    /// <summary>
    /// Scrolls the content up by a tenth of the screen height, then settles it one padding below
    /// its starting position, and then invokes the callback.
    /// </summary>
    protected void ScrollAnimOnStart(System.Action callback) {
      if (scroller != null) {
        Vector3 sclPos = scroller.Position;
        float AnimOnStartHeight = CyvibexController.ScreenHeight / 10f;
        scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y + AnimOnStartHeight, sclPos.z), 0.2f, false, Ease.Linear, () => {
          scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y - CyvibexController.padding, sclPos.z), 0.2f, true, Ease.Linear, () => {
            if (callback != null) callback();
          });
        });
      }
    }
  }
}
