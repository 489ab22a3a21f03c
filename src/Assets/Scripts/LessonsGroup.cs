/*
 * Shows a popup panel of lesson icons for a given list of lesson ids, with one shared instance
 * that Instance creates on demand. CreateIconsList builds the dimming overlay, background area and
 * close button on its first call only. It then creates one icon per id, lays the icons out inside
 * the area and grows the area from a tiny scale at the parent transform's position. Update ignores
 * input until that grow animation ends. After that it forwards clicks to the icons, and on the
 * close button it shrinks the area back and destroys the instance.
 */
using Cyvibex;
using Cyvibex.Scenes;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Controllers;
using Cyvibex.TaskScripts;
using Cyvibex.Handlers;
using UnityEngine;

public class LessonsGroup : GenericScene
{
  static private LessonsGroup instance;

  private Transform areaTrf;
  private LessonIconController[] iconCtrls;
  private ButtonS_UI closeBtnS;
  private Transform overlayTrf;
  private ItemAnim areaItemAnim;
  private Transform iconTrf;
  private bool isShown;

  private void Awake()
  {
    // A second copy destroys itself at once so only the first one stays as instance.
    if (instance)
      DestroyImmediate(gameObject);
    else
      instance = this;
  }

  static public LessonsGroup Instance
  {
    get
    {
      // AddComponent runs Awake immediately, and Awake sets instance to the new component too.
      if (instance == null) {
        GameObject lGrObj = new GameObject("LessonsGroupObj");
        instance = lGrObj.AddComponent<LessonsGroup>();
      }
      return instance;
    }
  }

  static public void DestroyInstance()
  {
    if (instance != null) {
      Destroy(instance.gameObject);
      // Destroy is deferred to the end of the frame; clearing the field now lets Instance build a
      // fresh object straight away.
      instance = null;
    }
  }

  static public bool IsInstance { get { return instance != null; } }

  public void CreateIconsList(Transform parentTrf, int[] lessonsIds)
  {
    // Stays zero on later calls, where it is not used.
    Vector2 areaSize = Vector3.zero;

    // Later calls reuse the area, overlay and close button, and keep the first call's parentTrf as
    // the target for hiding.
    if (areaTrf == null) {
      transform.SetParent(HomeScene.Instance.transform);
      transform.localPosition = new Vector3(0, 0, -10f);
      overlayTrf = TaskUtils.CreateOverlay(transform, 
                    new Vector2(ScreenWidth, ScreenHeight), new Color(0f, 0f, 0f, 0.5f)).transform;
      overlayTrf.localPosition = new Vector3(0, 0, -0.5f);
      // With ScreenWidth 800 and padding 20, for example, the area is 780 by 840.
      areaSize = new Vector2(ScreenWidth - padding, ScreenWidth + padding * 2);
      var area = TaskUtils.CreateSlicedArea(Resources.Load("Prefabs/Tasks/Common/bubbleSprite") as GameObject, "BackGnd",
        transform, areaSize, new Vector3(0, 0, -1f), new Color(1, 1, 1, 0.8f));
      area.gameObject.AddComponent<BoxCollider>();
      areaTrf = area.transform;
      areaItemAnim = areaTrf.gameObject.AddComponent<ItemAnim>();
      iconTrf = parentTrf;
      Vector3 sizeBtn2 = new Vector2(padding * 4, padding * 4);
      // Puts the button at the area's top-right corner; in the example above it is 80 by 80,
      // placed at (350, 420).
      closeBtnS = ButtonS_UI.CreateButtonS(areaTrf, 
                                              new Vector3(areaSize.x/2 - sizeBtn2.x/2, areaSize.y/2),
                                              CyvibexController.ButtonTypes.Close, sizeBtn2, CyvibexController.ButtonColors.Blue);
    }

    // Replaces the array, so Update and GetLessonIconController see only the icons from this call.
    iconCtrls = new LessonIconController[lessonsIds.Length];
    GameObject[] iconItems = new GameObject[iconCtrls.Length];
    Vector2[] iconItemSizes = new Vector2[iconCtrls.Length];
    for (int i = 0; i < iconCtrls.Length; i++) {
      Lesson lesson = Lesson.GetLessonByNumber(lessonsIds[i]);
      var ctlr = LessonIconController.CreateInstance(transform, lesson, i, Vector3.zero, false, true, false);
      iconCtrls[i] = ctlr;
      iconItems[i] = iconCtrls[i].gameObject;
      // Each icon must carry a BoxCollider; its x and y size feeds the layout in SetObjsInArea.
      iconItemSizes[i] = (Vector2)ctlr.GetComponent<BoxCollider>().size;
    }
    Vector2 maxPad = new Vector2(padding, padding);
    TaskUtils.SetObjsInArea(iconItems, "Item", iconItemSizes, areaTrf.gameObject, maxPad, maxPad);

    // Starting tiny at the parent's position makes the panel grow out of it; isShown is set only
    // after the animation ends.
    areaTrf.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    areaTrf.position = parentTrf.position;
    areaItemAnim.DoTweenEffect(new Vector3(0, 0, -1f), 3, 0.5f, true).OnEndEffect(
      delegate {
        isShown = true;
      });
  }
    
  public LessonIconController GetLessonIconController(Lesson lesson)
  {
    // Returns the first icon whose Lesson is == to the argument, or null if none matches.
    LessonIconController res = null;
    for (int i = 0; i < iconCtrls.Length; i++) {
      if (iconCtrls[i].Lesson == lesson) {
        res = iconCtrls[i];
        break;
      }
    }
    return res;
  }

  private void HideAndDestroy()
  {
    // Shrinks the area toward the stored icon position, then destroys the instance when the
    // animation ends.
    areaItemAnim.DoTweenEffect(iconTrf.position, 3, 0.5f, false).OnEndEffect(DestroyInstance);
  }

  private void Update()
  {
    if (!isShown)
      return;

    for (int i = 0; iconCtrls != null && i < iconCtrls.Length; i++)
      iconCtrls[i].UpdateClickIcon();

    if (closeBtnS.IsUpCheckOnce)
      HideAndDestroy();
  }
}
