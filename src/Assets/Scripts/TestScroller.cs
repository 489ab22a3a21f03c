using Cyvibex;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

public class TestScroller : CyvibexController
{
    private ScrollingHelper scrollingHelper;
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("TestScroller scene loaded.");

        // Define viewer metrics
        float viewer_padding = ScreenHeight * 0.025f;

        // Create an invisible spacehelper for options to adjust the collider to when placed in viewer.
        // Otherwise the collider would be instantiated and stretched outside of the viewer.

        GameObject scrollingViewerCollider = new GameObject("ScrollerViewArea");
        // Create the colliders
        Vector2 scrollingViewArea =  new Vector2(ScreenWidth, ScreenHeight/3);
        // The view area is the full screen width and one third of the screen height.
        scrollingViewerCollider.AddComponent<BoxCollider>().size = scrollingViewArea;

        // Place new scrollingViewerCollider in viewer viewport.
        scrollingViewerCollider.transform.localPosition = new Vector3(0, 0);
        
        // Create static backgrounds
        Vector2 spriteSize = new Vector2(ScreenHeight/4, ScreenHeight/4);
        // Sprites sit one sprite width plus twice the padding apart. For height 800 that is 200 +
        // 40 = 240.
        float paddingH = viewer_padding*2f;
        GameObject[] spriteObjArr = new GameObject[7];
        for(int i = 0; i < spriteObjArr.Length; i++)
        {
            spriteObjArr[i] = TaskUtils.CreateSpriteQuad((Texture2D)Resources.Load("Textures/Flags/en"), spriteSize, null, "");
            spriteObjArr[i].AddComponent<BoxCollider>().size = spriteSize;
            spriteObjArr[i].transform.SetParent(scrollingViewerCollider.transform);
            // Subtracting the parent's x keeps the first sprite at the parent's origin. z of -1
            // draws the sprites in front.
            spriteObjArr[i].transform.localPosition = new Vector3(-scrollingViewerCollider.transform.localPosition.x + i*(spriteSize.x+paddingH), 0f, -1f);
        }
        // Defines how much the transform is spaced from eachother.
        float bgr_segment_spacing_width = (spriteObjArr.Length>1) ? spriteObjArr[1].transform.localPosition.x-spriteObjArr[0].transform.localPosition.x : 0f;
        // Create and attach the scroller to the new collider object.

        scrollingHelper = scrollingViewerCollider.AddComponent<ScrollingHelper>();


        // The spacing is taken from the first two sprites and is 0 when there are fewer than two.
        scrollingHelper.SetScrollController(CyvibexController.DirectionMode.Horizontal, scrollingViewArea, false, false, 0, bgr_segment_spacing_width, null);
        
    }

    // Update is called once per frame
    void Update()
    {
        // Relies on Start having created scrollingHelper.
        scrollingHelper.UpdateScrolling();
    }
}
