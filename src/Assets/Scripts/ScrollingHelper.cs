/*
 * Turns this object's children, or a supplied content transform, into content that a
 * ScrollingHandler scrolls inside a fixed view. It also adds a vertical slider button that fades
 * in while scrolling and can be dragged. SetScrollController must run first: it reparents and
 * measures the content, adds colliders and the handler, sizes the content through
 * UpdateContentSize, then builds the slider. After that, Update moves the slider to match the
 * handler's Position while nothing is dragged, and while the slider is dragged it writes Position
 * back from the slider's world y. _viewSize, contentHeight and _sliderConstraints are shared by
 * the sizing, slider and mask code.
 */
using DG.Tweening;
using Cyvibex;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using UnityEngine;

public class ScrollingHelper : CyvibexController
{
 private Transform _tr;

 /// <summary>
 /// Added to the content object by SetScrollController and null until then; Position, AnimToPos and
 /// the mouse check in Update use it without a null check.
 /// </summary>
 protected ScrollingHandler scroller = null;
 protected bool is_scrolling = false;

 private Vector2 _viewSize;

 #region Slider
 /// <summary>
 /// Set from the scroll direction; the ShowSlider setter keeps the slider off for horizontal
 /// scrollers.
 /// </summary>
 private bool isHor = false;

 public SunSprite topLine;
 public SunSprite bottomLine;

 private MeshRenderer sliderBtn = null;

 private float sliderBtnOffset = 0;

 private bool showSlider = false;
 /// <summary>
 /// World-space y range for the slider centre: x is the lowest value, y the highest.
 /// </summary>
 private Vector2 _sliderConstraints;
 private bool upperAnchor = true;

 public BoxCollider2D ScrollerCollider = null;

 private GameObject contObj;

 /// <summary>
 /// True when this helper created its own "Prot3d" collider; the XOR in Update uses it to decide
 /// whether a press may start a slider drag.
 /// </summary>
 private bool hasProtect = false;

 /// <summary>
 /// Seconds spent without scrolling; past 1.5 the slider fades out unless AppConfig keeps it shown
 /// permanently.
 /// </summary>
 private float idleTime = 0;
 /// <summary>
 /// True while the matching DOTween fade runs, so a running fade is not started again.
 /// </summary>
 private bool fadein = false,
              fadeout = false;

 /// <summary>
 /// The slider's game object while it is being dragged, otherwise null; a non-null value also
 /// counts as scrolling in IsScrolling and UpdateScrolling.
 /// </summary>
 GameObject dragObj = null;
 /// <summary>
 /// World-y gap between the pointer and the slider centre at grab time, so the button does not jump
 /// to the pointer.
 /// </summary>
 private float deltaPos = 0;
 public bool isSliding = false;

 private Vector2 sliderBtnSize = new Vector2(40, 80);
 #endregion

 private float contentHeight;
 private float contentWidth;

 private void Awake()
 {
  _tr = transform;
 }

 public ScrollingHandler Handler
 {
  get
  {
   return scroller;
  }
 }

 public bool IsScrolling
 {
  get
  {
   // A slider drag counts as scrolling even when the handler reports no motion.
   return scroller != null && (scroller.didScrolling || dragObj?true:false);
  }
 }

 public void ShowLines(bool showTop, bool showBottom, Color color = new Color())
 {
  if(topLine == null & showTop)
  {
   // Line is 2 units high and narrower than the view by padding on each side; a default colour
   // with all components zero is replaced by WhiteTransp.
   topLine = SunSprite.CreateSpriteFromCollection("TopLine", _tr, new Vector2(_viewSize.x - 2 * padding, 2), "ButtonIconCollection", "square16x16", false, false, 0, 1, TaskUtils.Anchor.MiddleCenter, false);
   topLine.Color = (color == default(Color) ? ColorUtils.cyvibexColors[CyvibexColors.WhiteTransp]: color);
   topLine.transform.localPosition = new Vector3(0, _viewSize.y / 2, -1);
  }
  else if(topLine != null && showTop == false)
  {
   Destroy(topLine.gameObject);
  }

  if(bottomLine == null & showBottom)
  {
   bottomLine = SunSprite.CreateSpriteFromCollection("BottomLine", _tr, new Vector2(_viewSize.x - 2 * padding, 2), "ButtonIconCollection", "square16x16", false, false, 0, 1, TaskUtils.Anchor.MiddleCenter, false);
   bottomLine.Color = (color == default(Color)? ColorUtils.cyvibexColors[CyvibexColors.WhiteTransp]: color);
   bottomLine.transform.localPosition = new Vector3(0, -_viewSize.y / 2, -1);
  }
  else if(bottomLine != null && showBottom == false)
  {
   Destroy(bottomLine.gameObject);
  }
 }

 public float SliderBtnOffset
 {
  set
  {
   if(sliderBtn != null)
   {
    sliderBtnOffset = value;
    Vector3 pos = sliderBtn.transform.localPosition;
    // Puts the slider near the right edge: with view width 600, coefficient 2 and slider width 40,
    // x = 300 - 20 + offset. The offset is stored only when a slider exists.
    pos.x = _viewSize.x / 2 - sliderBtnSize.x / sliderPosCoef + sliderBtnOffset;
    sliderBtn.transform.localPosition = pos;
   }
  }
 }

 public bool ShowSlider
 {
  set
  {
   // Hiding the slider makes it transparent, deactivates it, ends any drag and clears the fade-out
   // flag.
   showSlider = (!isHor & value);
   if(sliderBtn != null && showSlider == false)
   {
    Color _color = sliderBtn.material.color;
    _color.a = 0;
    sliderBtn.material.color = _color;
    sliderBtn.gameObject.SetActive(false);
    fadeout = false;
    dragObj = null;
   }
  }
 }

 public Vector2 SliderConstraints
 {
  set
  {
   // Converts the local bounds to world y using the position at set time and insets each end by
   // 0.75 of the slider height (60). For example, with a world y of 0 and (-800, 0) the result is
   // (-740, -60).
   _sliderConstraints = new Vector2(_tr.position.y + value.x + 0.75f * sliderBtnSize.y, _tr.position.y + value.y - 0.75f * sliderBtnSize.y);
  }
 }

 public ScrollingHandler SetScrollController(DirectionMode scrollable, Vector2 viewSize, bool isSetMasks = true, bool isParentUpperAnchor = true,
  float contentAreaExtension = 0, float stepItemsOffset = 0, Transform parentBaseTrf = null, bool isBotProtect = false, bool isTopProtect = false, Color fadeColor = new Color())
 {

  // Passing null content makes the current children of this transform the content.
  return SetScrollController(null, Vector2.zero, scrollable, viewSize, isSetMasks, isParentUpperAnchor, contentAreaExtension, stepItemsOffset, parentBaseTrf, isBotProtect, isTopProtect, fadeColor);
 }

 public GameObject ContentObject
 {
  get
  {
   return contObj;
  }
 }

 public ScrollingHandler SetScrollController(Transform contentObj, Vector2 contSize, DirectionMode scrollable, Vector2 viewSize, bool isSetMasks = true, bool isParentUpperAnchor = true,
  float contentAreaExtension = 0, float stepItemsOffset = 0, Transform parentBaseTrf = null, bool isBotProtect = false, bool isTopProtect = false, Color fadeColor = new Color())
 {
  Vector2 contentSize = Vector2.zero;
  _viewSize = viewSize;
  upperAnchor = isParentUpperAnchor;

  if (contentObj == null)
  {
   // Children are copied into an array before reparenting, because moving them changes childCount
   // and child indices. This also keeps the new "content" object out of the list.
   Transform[] tasks = new Transform[_tr.childCount];
   float max, min;
   for(int t = 0; t < _tr.childCount; t++)
   {
    tasks[t] = _tr.GetChild(t);
   }

   contObj = new GameObject("content");
   contObj.transform.SetParent(_tr);
   contObj.transform.localPosition = Vector3.zero;

   isHor = scrollable == DirectionMode.Horizontal;

   max = -100000f;
   min = 100000f;
   for(int t = 0; t < tasks.Length; t++)
   {
    Transform task = tasks[t];
    task.SetParent(contObj.transform);
    BoxCollider taskCollider = task.GetComponent<BoxCollider>();
    Vector2 forSize = Vector2.one;
    Vector2 shift = Vector2.one * 0.5f;

    // Size comes from a scaled 3D BoxCollider, or else from ISunText width and preferred height
    // with its pivot. A child with neither keeps Vector2.one and is left out of the bounds.
    if(taskCollider != null)
    {
     forSize = new Vector2(taskCollider.size.x * task.localScale.x, taskCollider.size.y * task.localScale.y);
    }
    else
    {
     ISunText _itemText = task.GetComponent<ISunText>();
     if(_itemText != null)
     {
      forSize = new Vector2(_itemText.TextContainerSize.x, _itemText.preferredHeight);
      shift = _itemText.Pivot;
     }
    }

    if(forSize != Vector2.one)
    {
     // Only two pivots are measured. A centre pivot extends half the size both ways; a top pivot
     // (y = 1) runs from the position down by the full height.
     if(shift.x == 0.5f && shift.y == 0.5f)
     {
      float _max = isHor ? (task.localPosition.x + (forSize.x / 2)) : (task.localPosition.y + (forSize.y / 2)); if(_max > max) { max = _max; }
      float _min = isHor ? (task.localPosition.x - (forSize.x / 2)) : (task.localPosition.y - (forSize.y / 2)); if(_min < min) { min = _min; }
     }
     else if(shift.x == 0.5f && shift.y == 1)
     {
      float _max = isHor ? (task.localPosition.x + (forSize.x / 2)) : (task.localPosition.y); if(_max > max) { max = _max; }
      float _min = isHor ? (task.localPosition.x - (forSize.x / 2)) : (task.localPosition.y - (forSize.y)); if(_min < min) { min = _min; }
     }
    }
   }
   if(isHor)
   {
    // Only the far edge is used: a right edge of 900 in a 600-wide view gives 900 + 300 +
    // extension.
    contentSize.x = max + _viewSize.x / 2 + contentAreaExtension;
    contentSize.y = _viewSize.y;
   }
   else
   {
    // When anchored at the top and every item lies below 0, the top is taken as 0, so the gap
    // above the first item counts. For example, max -20 and min -1000 give a height of 1000.
    float _max = max >= 0 | isParentUpperAnchor == false ? max : 0;
    contentSize.y = _max - min + contentAreaExtension;
    contentSize.x = _viewSize.x;
   }

   // let's make reset of step items
   if (stepItemsOffset > 0)
   {
    // Centres a "ContentCentreObj" wrapper between the first and last child's x, in child order.
    // First x 0 and last x 800 give a centre of 400. This needs at least one child.
    float _dist = (tasks[tasks.Length - 1].transform.localPosition.x - tasks[0].transform.localPosition.x) / 2;
    contentObj = new GameObject("ContentCentreObj").transform;
    contentObj.SetParent(_tr);
    contentObj.localPosition = new Vector3(tasks[0].transform.localPosition.x + _dist, 0, 0);
    contObj.transform.SetParent(contentObj);
   }
   else
   {
    contentObj = contObj.transform;
   }
  }
  else
  {
   contentObj.SetParent(_tr);
   // Supplied content is placed at z -1, and its given size is used only along the scroll axis.
   contentObj.localPosition = new Vector3(0, 0, -1);

   isHor = scrollable == DirectionMode.Horizontal;

   if(isHor)
   {
    contentSize.x = contSize.x + contentAreaExtension;
    contentSize.y = _viewSize.y;
   }
   else
   {
    contentSize.y = contSize.y + contentAreaExtension;
    contentSize.x = _viewSize.x;
   }

   contObj = contentObj.gameObject;
  }

  // Outside step mode this is half the extra width: content 1200 in a 600 view gives 300.
  float firstCenterOffcet = stepItemsOffset > 0 ? contentObj.transform.localPosition.x : (contentSize.x / 2 - _viewSize.x / 2);

  scroller = contentObj.gameObject.AddComponent<ScrollingHandler>();

  BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
  BoxCollider collider3dr = gameObject.GetComponent<BoxCollider>();

  // A 2D collider is added only when no collider exists. If only a 3D one exists, ScrollerCollider
  // stays null and UpdateViewSize will not resize it.
  if (collider == null && collider3dr == null)
  {
   collider = gameObject.AddComponent<BoxCollider2D>();
  }

  if (collider != null)
  {
   collider.size = _viewSize;
  }
  // An upper anchor means this transform sits at the view's top edge, so the collider centre moves
  // down by half the height.
  if (isParentUpperAnchor)
  {
   if(collider != null)
   {
    collider.offset = new Vector2(0, -_viewSize.y / 2);
   }
   else if(collider3dr != null)
   {
    collider3dr.center = new Vector3(0, -_viewSize.y / 2, 0);
   }
  }
  else
  {
   if(collider != null)
   {
    collider.offset = new Vector2(0, 0);
   }
   else if(collider3dr != null)
   {
    collider3dr.center = new Vector3(0, 0, 0);
   }

  }

  // no need to create an extra invisible 3d collider if there is already one
  if (collider3dr == null)
  {
   // The extra collider sits at z 0.5 with the view's size, so 3D raycasts in the view area have
   // something to hit.
   GameObject obj = new GameObject(gameObject.name + "Prot3d");
   obj.transform.SetParent(transform);
   obj.transform.localPosition = new Vector3(0, 0, 0.5f);
   BoxCollider _colider3d = obj.AddComponent<BoxCollider>();
   _colider3d.size = _viewSize;
   if(isParentUpperAnchor)
   {
    _colider3d.center = new Vector2(0, -_viewSize.y / 2);
   }
   hasProtect = true;
  }

  ScrollerCollider = collider;

  // InitScroll runs before UpdateContentSize, which hands the sizes to the same handler.
  scroller.InitScroll(scrollable == DirectionMode.Horizontal, contentObj.transform);
  UpdateContentSize(contentSize, isParentUpperAnchor, firstCenterOffcet, stepItemsOffset);

  if (isSetMasks && !isHor)
  {
   masks = TaskUtils.AddVerticalMaskForView(_tr, _viewSize, CyvibexController.padding / 2, isParentUpperAnchor, parentBaseTrf, isBotProtect, isTopProtect, fadeColor);
  }

  Texture2D tex = Resources.Load<Texture2D>("Textures/scrollBtn");
  UpdateSliderTexture(tex);
  // Local bounds of the view: with height 800 this gives (-800, 0) when anchored at the top, or
  // (-400, 400) when centred.
  SliderConstraints = new Vector2(-viewSize.y / 2 - (upperAnchor ? viewSize.y / 2: 0), viewSize.y / 2 - (upperAnchor ? viewSize.y / 2: 0));
  ShowSlider = true;

  if(AppConfig.isShowSliderPermanently && isNeedSlider)
  {
   SliderFadeIn();
  }
  return scroller;
 }

 private void SliderFadeOut(float dur)
 {
  if (sliderBtn != null)
  {
			// When the fade ends, the slider is deactivated; a duration of 0 hides it at once.
			sliderBtn.material.DOFade(0f, dur).OnComplete(delegate ()
				{
					sliderBtn.gameObject.SetActive(false);
					fadeout = false;
				});
   fadein = false;
   fadeout = true;
  }
 }

 private void SliderFadeIn()
 {
  if(sliderBtn != null)
  {
   sliderBtn.gameObject.SetActive(true);
   // Killing running tweens stops a fade-out whose completion would otherwise deactivate the
   // slider after it was shown again.
   sliderBtn.material.DOKill();
   sliderBtn.material.DOFade(1, 0.3F).OnComplete(delegate ()
    {
     fadein = false;
    });
   fadein = true;
   fadeout = false;
  }
 }

 private float sliderPosCoef
 {
  get
  {
   // A larger divisor moves the slider nearer the edge: 40 / 2.9 ≈ 13.8 instead of 20.
   return (AppConfig.isShowSliderPermanently ? 2.9f : 2);
  }
 }

 public void UpdateSliderTexture(Texture2D texture)
 {
  if (sliderBtn != null)
  {
   if (DOTween.IsTweening(sliderBtn.material))
   {
    sliderBtn.material.DOKill();
   }
   Destroy(sliderBtn.gameObject);
  }
  // The new quad starts fully transparent at z -55, with a BoxCollider and the name "sliderBtn"
  // that Update's raycast matches.
  sliderBtn = TaskUtils.CreateSpriteQuad(texture, sliderBtnSize, null, "").GetComponent<MeshRenderer>();

  Color color = sliderBtn.material.color;
  color.a = 0;
  sliderBtn.material.color = color;

  sliderBtn.transform.SetParent(_tr);
  sliderBtn.transform.localPosition = new Vector3(_viewSize.x / 2  - sliderBtnSize.x / sliderPosCoef + sliderBtnOffset, 0, -55);
  sliderBtn.gameObject.AddComponent<BoxCollider>();
  sliderBtn.name = "sliderBtn";
  if(AppConfig.isShowSliderPermanently == false)
  {
   SliderFadeOut(0);
  }
 }

 private bool isNeedSlider
 {
  get
  {
   // The slider is shown only when the content is taller than 1.85 views and the view is taller
   // than three slider heights (240). For a view of 800, content must exceed 1480.
   return contentHeight > 1.85f * _viewSize.y && _viewSize.y > 3 * sliderBtnSize.y;
  }
 }

 private void SliderBtnUpdate(bool didScrolling)
 {
  float distance = _sliderConstraints.y - _sliderConstraints.x;
  float distContent = contentHeight - _viewSize.y;
  // Maps scroll distance to slider travel. Constraints (-740, -60) give 680 of travel; content
  // 2000 in a view of 800 leaves 1200, so about 0.567 per unit. Content that is not taller than
  // the view divides by 1 instead.
  float one_pixel_scroll = distance / (distContent > 0 ? distContent: 1);

  bool isNeed = isNeedSlider;

  // Position.y 0 puts the slider at the top bound, and the full scroll distance puts it at the
  // bottom; the world y is made local by subtracting this transform's y.
  sliderBtn.transform.DOLocalMoveY(_sliderConstraints.y - Position.y * one_pixel_scroll - _tr.position.y, 0.3f);

  if ((didScrolling && showSlider) & isNeed)
  {
   idleTime = 0;
   if(fadein == false)
   {
    SliderFadeIn();
   }
  }
  else if(dragObj == null || isNeed == false)
  {
   idleTime += Time.deltaTime;
   if(AppConfig.isShowSliderPermanently == false && idleTime > 1.5f && sliderBtn.gameObject.activeSelf && fadeout == false)
   {
    SliderFadeOut(0.7f);
   }
  }
 }

 private void Update()
 {
  if(showSlider == false)
  {
   return;
  }

  if(enableScrolling && scroller != null && dragObj == null)
  {
   SliderBtnUpdate(scroller.didScrolling);
  }

  // A drag may start when the protect collider exists and the pointer is over the area, or when it
  // does not exist and the pointer is not over it.
  if (InputS.GetMouseButtonDown(0) && dragObj == null && (hasProtect ^ (scroller.isEnable == false)))
  {
   RaycastHit hit;
   if (Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance))
   {
    if(hit.collider != null)
    {
     if(hit.collider.name.Contains("sliderBtn"))
     {
      dragObj = sliderBtn.gameObject;
      deltaPos = mainCamera.ScreenToWorldPoint(InputS.mousePosition).y - dragObj.transform.position.y;
      if(fadein == false)
      {
       SliderFadeIn();
      }
     }
    }
   }
  }
  else if(InputS.GetMouseButton(0))
  {
   if(dragObj != null)
   {
    float one_pixel_scroll = (_sliderConstraints.y - _sliderConstraints.x) / (contentHeight - _viewSize.y);
    Vector2 pos = Position;
    // Inverse of the mapping in SliderBtnUpdate. It reads the slider's position before the move
    // below, so the content follows one frame behind.
    pos.y = (_sliderConstraints.y - sliderBtn.transform.position.y) / one_pixel_scroll;
    Position = pos;
    isSliding = true;
   }
  }
  else if(InputS.GetMouseButtonUp(0))
  {
   dragObj = null;
   isSliding = false;
  }

  if(dragObj != null)
  {
   idleTime = 0;
   sliderBtn.material.color = Color.white;
   Vector3 pos = dragObj.transform.position;
   // Pointer y minus the grab offset, clamped to the world-space slider range; x and z stay
   // unchanged.
   pos.y = Mathf.Clamp(mainCamera.ScreenToWorldPoint(InputS.mousePosition).y - deltaPos, _sliderConstraints.x, _sliderConstraints.y);
   dragObj.transform.position = new Vector3(dragObj.transform.position.x, pos.y, dragObj.transform.position.z);
  }
 }

 private void OnMouseOver()
 {
  // Unity calls these for this object's collider; Update reads the resulting isEnable flag.
  scroller.isEnable = true;
 }

 private void OnMouseExit()
 {
  scroller.isEnable = false;
 }

 private void OnDestroy()
 {
  if(sliderBtn != null && DOTween.IsTweening(sliderBtn.material))
  {
   sliderBtn.material.DOKill();
  }
 }

 public string ContentTrfName
 {
  get
  {
   return scroller.gameObject.name;
  }
 }

 public float GetBottomPosY()
 {
   // Bottom edge of the view for a layout anchored at the top.
   return -_viewSize.y;
  }

 private bool enableScrolling = true;

 public void UpdateContentSize(Vector2 contentSize, bool isUpper = true, float firstCenterOffcet = 0, float stepItemsOffcet = 0)
 {
  if (scroller == null)
  {
   return;
  }

  // Sizes are clamped to at least the view, so the scroll distance is never negative. Outside step
  // mode the centre x is the view width minus half the content width: 600 - 1200 / 2 = 0.
  contentHeight = contentSize.y < _viewSize.y ? _viewSize.y: contentSize.y;
	 contentWidth = contentSize.x < _viewSize.x ? _viewSize.x: contentSize.x;
	 float centerContentX = stepItemsOffcet > 0 ? _viewSize.x / 2: _viewSize.x - contentWidth / 2;

  scroller.UpdateScroll(contentHeight, contentWidth, 0, _viewSize.y, centerContentX, _viewSize.x, firstCenterOffcet, stepItemsOffcet);
  if (AppConfig.isShowSliderPermanently && isNeedSlider)
  {
   SliderFadeIn();
  }
 }

 public Vector2 ContentSize
 {
  get
  {
   if (scroller != null)
   {
    return scroller.ContentSize;
   }
   else
   {
    return Vector2.zero;
   }
  }
 }

 public void UpdateViewSize(Vector2 viewSize)
 {
  if (scroller == null)
  {
   return;
  }
  _viewSize = viewSize;
  Vector3 pos = _tr.localPosition;
  // Moves this transform so that its y is half the new view height, then updates the slider
  // bounds, the handler height, the 2D collider and the masks. Content width is not resent here.
  pos.y = viewSize.y / 2;
  _tr.localPosition = pos;
  SliderConstraints = new Vector2(-viewSize.y / 2 - (upperAnchor ? viewSize.y / 2: 0), viewSize.y / 2 - (upperAnchor ? viewSize.y / 2: 0));

  scroller.UpdateScroll(contentHeight, 0, 0, viewSize.y, 0, 0, 0, 0);

  if (ScrollerCollider != null)
  {
   ScrollerCollider.size = viewSize;
   Vector2 _offset = ScrollerCollider.offset;
   _offset.y = upperAnchor ? -viewSize.y / 2: 0;
   ScrollerCollider.offset = _offset;
  }
  UpdateMask(viewSize);
 }

 /// <summary>
 /// Index 0 is the top mask and index 1 the bottom mask; the array is null when no masks were
 /// added.
 /// </summary>
 private tk2dUIMask[] masks;
 public tk2dUIMask TopMask
 {
  get
  {
   return masks[0];
  }
 }
 public tk2dUIMask BottomMask
 {
  get
  {
   return masks[1];
  }
 }


 public void UpdateMask(Vector2 viewSize)
 {
  if (masks != null && masks[0] != null)
  {
   Vector3 _pos = masks[0].transform.localPosition;
   _pos.y = upperAnchor ? 0: viewSize.y / 2;
   masks[0].transform.localPosition = _pos;
  }
  if (masks != null && masks[1] != null)
  {
   Vector3 _pos = masks[1].transform.localPosition;
   _pos.y = upperAnchor ? -viewSize.y: -viewSize.y / 2;
   masks[1].transform.localPosition = _pos;
   float halfHeight = upperAnchor ? viewSize.y: viewSize.y / 2;
   // The bottom mask reaches from the view's bottom edge down past the screen; the extra unit
   // makes it overlap the view edge.
   float botMaskHeight = CyvibexController.ScreenHeightUnSafe / 2 + (_tr.position.y - halfHeight) + CyvibexController.ScreenHeight;
   Vector2 newSize = new Vector2(viewSize.x, botMaskHeight + 1);
   masks[1].size = newSize;
   masks[1].Build();
  }
 }

 public bool UpdateScrolling()
 {
  if (scroller != null)
  {
   // Advances the handler one step, then reports motion or a slider drag; it returns false when
   // there is no handler.
   scroller.ScrollController();
   return scroller.didScrolling || dragObj != null;
  }
  else
  {
   return false;
  }
 }

 /// <summary>
 /// Gets/Sets content Position
 /// </summary>
 public Vector2 Position
 {
  get
  {
   return scroller.Position;
  }
  set
  {
   scroller.Position = value;
  }
 }

 public void AnimToPos(Vector2 pos, float duration, bool isScrollPrevent = false, System.Action callback = null)
 {
  // Always uses linear easing.
  scroller.AnimToPos(pos, duration, isScrollPrevent, DG.Tweening.Ease.Linear, callback);
 }

 public bool DoCheckIsScrollArea
 {
  set
  {
   scroller.doCheckIsScrollArea = value;
  }
 }

 public void DemonstrateScrolling()
 {
  scroller.DemonstrateScrolling();
 }
}
