/*
 * Runs a classification task in which each item group gets a grid cell holding a question bubble,
 * an optional image and a Spine skeleton whose clickable bounding boxes act as the answer choices.
 * Setup is a chain of callbacks: Start validates the groups and requests the task areas, SetAreas
 * sizes the grid and requests images, LoadTextures may also request background images,
 * CreatePlaseholdersGrid builds the cells, LoadSpineObjs loads skeletons, and SetSpineGO lays
 * everything out, restores saved answers and calls SetTask. Update then runs idle animations and
 * turns taps into answers stored in cAnswers. CheckAllCorrect, AnimHelper and SaveResult all read
 * those answers, which are the animation names of the chosen boxes.
 */
using UnityEngine;

using System.Collections.Generic;


using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;

using Cyvibex.Models.TaskParts;
using Cyvibex.IO;

using Cyvibex.Utils;

using Cyvibex.Models.Tasks;

using Spine.Unity;

using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

/// <summary>
/// Task screen for TaskClassify data, driven by the TaskScript base through Update, AnimHelper and
/// SaveResult.
/// </summary>
public class TaskClassifyChooseScript :  TaskScript
{
    /// <summary>
    /// Set in Start; every later step indexes groups through it, so the chain stops early if it is
    /// null.
    /// </summary>
    TaskClassify task;

    /// <summary>
    /// Story skeletons gathered from the groups that define one, handed to SpineTask in a single
    /// load.
    /// </summary>
    private List<prSpine> lstSpines = new List<prSpine>();

    /// <summary>
    /// Per-group answer state, kept as parallel arrays with one slot per item of the group.
    /// </summary>
    struct CAnswer
    {
        /// <summary>
        /// Item texts of the group; only slot 0 is shown, as the bubble text.
        /// </summary>
        public string[] textPartQuest;
        /// <summary>
        /// Chosen animation names, with "" meaning unanswered; only slot 0 is written by taps and
        /// read by the checks.
        /// </summary>
        public string[] textPartAnsw;
    }
    
    /// <summary>
    /// One entry per item group, in the same order as task.itemGroups, skeletonObjs and the grid
    /// cells.
    /// </summary>
    CAnswer[] cAnswers;

    /// <summary>
    /// Image object per cell, named "img_&lt;index&gt;" so that Update can recognise taps on it.
    /// </summary>
    GameObject[] images;

    /// <summary>
    /// Component added at runtime only when at least one group has a story skeleton.
    /// </summary>
    SpineTask spineTask;

    /// <summary>
    /// Stored result fetched in SetSpineGO and read by LoadResult; SaveResult uses its own local
    /// copy.
    /// </summary>
    TaskClassifyResult result;
	
	/// <summary>
	/// Main group images; entries and then the whole array are set to null once
	/// AddBubblePlaceholders has built quads from them.
	/// </summary>
	Texture2D[] imageTextures;
	/// <summary>
	/// Stays null unless every group has a background path, and that null is how
	/// CreatePlaseholdersGrid chooses the plain prefab.
	/// </summary>
	Texture2D[] imageBgTextures;
	/// <summary>
	/// One skeleton per grid cell; its name starts with the cell index, which Update parses back
	/// out.
	/// </summary>
	GameObject[] skeletonObjs;

    /// <summary>
    /// True while a group may play random idle animations; cleared when its skeleton is tapped.
    /// </summary>
    bool[] idle_flags = null;
    /// <summary>
    /// True once a group's last tap hit a "hard", "easy" or "cant" box, which keeps it out of the
    /// idle resets in Update.
    /// </summary>
    bool[] selected_flags = null;
    /// <summary>
    /// Seconds since the last random animation; reset only when a new group is picked.
    /// </summary>
    float idle_time = 0;
    /// <summary>
    /// Group animated last, so the same group is not picked twice in a row.
    /// </summary>
    int prev_idx = -1;

    /// <summary>
    /// Grid cell objects, one per group, returned by TaskUtils.CreateAreasGrid.
    /// </summary>
    GameObject[] oGridCellAreas = null;
    
    /// <summary>
    /// Always true, so SetSpineGO clones the first skeleton into every cell; it is also copied into
    /// each story skeleton's AllInOne.
    /// </summary>
    private readonly bool bAllInOne = true; 

    /// <summary>
    /// The area named "work", which becomes the parent of the grid.
    /// </summary>
    GameObject workAreaObj;
    Task.Area workAreaData;

    /// <summary>
    /// Any validation failure calls Quit and returns before LoadTaskAreas, so none of the later
    /// setup steps run.
    /// </summary>
    void Start ()
    {
        task = InitCurrentTask() as TaskClassify;

        if (task == null)
            return;

        // Strips line-break markup from the title.
        sTitle = sTitle.Replace("<br>","");

        if (!PreviewMode)
            frwButtonTScript.SetCircleTimer();

        if (task.itemGroups == null)
        {
            Debug.LogError(" task.itemGroups is NULL");
            Quit();
            return;
        }

        if ( task.itemGroups.Length == 0 )
        {
            Debug.LogWarning("No Item Groups !");
            Quit();
            return;
        }

        // Only even counts, or a single group, are allowed; for example 3 groups quit, while 1, 2
        // or 4 go on.
        if (task.itemGroups.Length % 2 != 0 && task.itemGroups.Length != 1)
        {
            Debug.LogWarning("The number of groups is not yet supported if they are odd!");
            Quit();
            return;
        }

        cAnswers = new CAnswer[task.itemGroups.Length];

        idle_flags = new bool[task.itemGroups.Length];
        selected_flags = new bool[task.itemGroups.Length];

        // Each group must have items, since the bubble text and the answer slot both use index 0.
        for (int i = 0; i < task.itemGroups.Length; i++)
        {
            var group = task.itemGroups[i].items;

            if (group == null || group.Length == 0)
            {
                Debug.LogWarning("No Items !");
                Quit();
                return;
            }

            // initial answer
            for (int j = 0; j < group.Length; j ++ )
            {
                // Both arrays are rebuilt on each pass of j with the same contents, so only the
                // last pass remains.
                cAnswers[i].textPartAnsw = new string[group.Length];
                cAnswers[i].textPartQuest = new string[group.Length];

                for (int a = 0; a < cAnswers[i].textPartAnsw.Length; a ++)
                {
                    // The empty string is the "unanswered" marker tested by CheckAllCorrect,
                    // AnimHelper and Update.
                    cAnswers[i].textPartAnsw[a] = "";
                    cAnswers[i].textPartQuest[a] = group[a].text;
                }
            }

            // Groups start idle and unselected, so any of them may be picked for idle animations.
            idle_flags[i] = true;
            selected_flags[i] = false;
        }

		// Continues asynchronously in SetAreas once the area layout is loaded.
		LoadTaskAreas(new TaskAreas(SetAreas));
    }

    /// <summary>
    /// Finds the work area, settles the grid size and starts the image download that continues in
    /// LoadTextures.
    /// </summary>
    private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
    {
        for (int i = 0; i < areasData.Length; i++)
        {
            if (areasData[i].name == "work")
            {
                var lP = areasData[i].oArea.transform.localPosition;
                // Moves the work area slightly forward on z.
                lP.z = -0.1f;
                areasData[i].oArea.transform.localPosition = lP;

                workAreaObj = areasData[i].oArea;
                workAreaData = areasData[i];
            }
        }

        // Rows come from the task only when the area defines neither dimension, while columns
        // always come from the task.
        if (workAreaData.itemsGridRows == 0 && workAreaData.itemsGridCols == 0)
        {
            workAreaData.itemsGridRows = task.rows;
        }

        workAreaData.itemsGridCols = task.cols;

        // The grid must have exactly one cell per group; for example 2 rows by 2 columns needs 4
        // groups.
        if ((workAreaData.itemsGridRows * workAreaData.itemsGridCols) != task.itemGroups.Length)
        {
            Debug.LogWarning("The product of the number of rows by the number of grid columns does not correspond to the number of groups!");
            Quit();
            return;
        }

        string[] images = new string[task.itemGroups.Length];
        for (int i = 0; i < task.itemGroups.Length; i++)
            images[i] = task.itemGroups[i].imagePath;

        // Loads one texture per group, in group order, so textures[i] belongs to group i.
        Storage.GetTextures(images, new Storage.TexturesCallback(LoadTextures));
    }

    /// <summary>
    /// Keeps the main images, then loads backgrounds only when every group names one; either way it
    /// ends in CreatePlaseholdersGrid.
    /// </summary>
    void LoadTextures(Texture2D[] textures)
    {
        imageTextures = textures;

        string[] images = new string[task.itemGroups.Length];
        bool TexturesExists = true;

        for (int i = 0; i < task.itemGroups.Length; i++)
        {
            images[i] = task.itemGroups[i].imageBgPath;

            // A single group without a background path turns off backgrounds for all cells.
            if (string.IsNullOrEmpty(images[i]))
            {
                TexturesExists = false;
            }
        }

        if (TexturesExists)
        {
            Storage.GetTextures(images, new Storage.TexturesCallback ((Texture2D[] txs) =>
            {
                imageBgTextures = txs;

                CreatePlaseholdersGrid(workAreaObj);
            }));

        }
        else
        {
            CreatePlaseholdersGrid(workAreaObj);
        }
    }

    /// <summary>
    /// Builds a template cell, clones it into the grid, gives each cell its background if there are
    /// any, then moves on to the skeletons.
    /// </summary>
    void CreatePlaseholdersGrid(GameObject parentArea)
    {

        GameObject preRef;
        bool using_atlas_sprites = false;

        if (imageBgTextures != null)
        {
            // Sprite i of the generated collection is background i, which lets the cells below
            // pick their sprite by index.
            string[] sprite_names = new string[imageBgTextures.Length];
            for (int i = 0; i < imageBgTextures.Length; i++)
            {
                sprite_names[i] = "bgimage_" + i.ToString();
            }

            GameObject atlasGO = SpriteCollectionUtils.CreateCollection(imageBgTextures, sprite_names, true, true);
            SpriteCollectionUtils.SetCreatedCollection(gameObject);

            // Returning here stops the setup chain, so no grid or skeletons are created.
            if (atlasGO == null)
            {
                Debug.LogWarning("Not create antlas from bgTextures!");
                return;
            }

            preRef = atlasGO;
            using_atlas_sprites = true;

        }
        else
        {
            preRef = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefArea3"));
        }

        preRef.transform.SetParent(gameObject.transform);
        float g_scale = 0.25f;

        tk2dSlicedSprite sprt = preRef.GetComponent<tk2dSlicedSprite>();
        // The cell sprite and its highlight child are both drawn at quarter scale with 0.45
        // borders, and the clones inherit this.
        preRef.GetComponent<tk2dSlicedSprite>().scale = new Vector3(g_scale, g_scale, 1);
        var hl = sprt.transform.Find("highlightSprite");
        hl.GetComponent<tk2dSlicedSprite>().scale = new Vector3(g_scale, g_scale, 1);
        sprt.borderLeft = 0.45f;
        sprt.borderRight = 0.45f;
        sprt.borderTop = 0.45f;
        sprt.borderBottom = 0.45f;

        int cols = 2;
        int rows = 2;

        // Falls back to a 2x2 grid unless both dimensions are set; SetAreas has already matched
        // them to the group count.
        if (workAreaData.itemsGridRows != 0 && workAreaData.itemsGridCols != 0)
        {
            cols = workAreaData.itemsGridCols;
            rows = workAreaData.itemsGridRows;
        }

        oGridCellAreas = TaskUtils.CreateAreasGrid(
            rows,
            cols,
            parentArea,
            new Vector2(CyvibexController.padding, CyvibexController.padding),
            new Vector2(CyvibexController.padding, CyvibexController.padding),
            false, TaskChooseAnswers.ItemType.Rect, workAreaData.itemsBgColor,
            preRef,
            null, false);

        if (using_atlas_sprites)
        {
            // Cell i shows background sprite i, which is background image i by the naming above.
            for (int i = 0; i < oGridCellAreas.Length; i++)
            {
                oGridCellAreas[i].GetComponent<tk2dSlicedSprite>().SetSprite((i));
            }
        }

        // The template is only a source for cloning and is removed once the grid exists.
        Destroy(preRef);

        LoadSpineObjs(imageTextures);

    }

    /// <summary>
    /// Collects the groups' story skeletons and loads them, with SetSpineGO as the completion
    /// callback.
    /// </summary>
    void LoadSpineObjs(Texture2D[] textures)
    {
        for (int i = 0; i < task.itemGroups.Length; i++)
        {
            if (task.itemGroups[i].storySpine != null)
            {
                // Tags each skeleton with its group index before loading.
                task.itemGroups[i].storySpine.idImage = i;
                task.itemGroups[i].storySpine.AllInOne = bAllInOne;
                lstSpines.Add(task.itemGroups[i].storySpine);
            }
        }

        if (lstSpines != null && lstSpines.Count > 0)
        {
            spineTask = gameObject.AddComponent<SpineTask>();
            // The first group's image size is passed to the loader, or (1,1) when that image is
            // missing.
            spineTask.LoadSpineSkeletons(lstSpines.ToArray(), task.animGroups, task.animBindings, textures[0] == null ? new Vector2(1f, 1f) : new Vector2(textures[0].width, textures[0].height), new System.Action<GameObject[], SpineLoader.cSkeleton[]>(SetSpineGO));
        }
        else
        {
            Debug.LogWarning("! No Spine objects !");
            Quit();
        }
    }

    /// <summary>
    /// Builds the per-cell skeleton list, lays out the cells, then restores any saved answers
    /// before SetTask starts the task.
    /// </summary>
    void SetSpineGO(GameObject[] oSkeletons, SpineLoader.cSkeleton[] skeletons)
    {
        if (oSkeletons == null)
        {
            Debug.LogError("Spine Skeleton is null");
            Quit();
            return;
        }

        if (bAllInOne)
        {
            skeletonObjs = new GameObject[oGridCellAreas.Length];

            for (int i = 0; i < skeletonObjs.Length; i++)
            {
                // Only the first loaded skeleton is used; cell 0 takes it and every other cell
                // gets its own clone.
                if (oSkeletons[0] != null)
                {
                    if(i == 0)
                    {
                        skeletonObjs[i] = oSkeletons[0];
                    } else
                    {
                        skeletonObjs[i] = GameObject.Instantiate(oSkeletons[0]);
                    } 

                    // Scale grows with the distance of safeAspect from 0.46; for example
                    // safeAspect 0.56 gives 0.9 + 0.1 * 0.67 = 0.967.
                    float scale = 0.9f + Mathf.Abs(CyvibexController.safeAspect - 0.46f) * 0.67f;
                    skeletonObjs[i].transform.localScale = new Vector3(scale, scale, 1);

                    if (i > 0)
                    {
                        // Clones set up their animations again, with this object's transform as
                        // the parent argument.
                        skeletonObjs[i].GetComponent<SpineAnimControl>().InitAnimations(null, gameObject.transform);
                    }

                    // The leading index is what Update reads back with Substring(0,1), so only the
                    // first character of the name is parsed.
                    skeletonObjs[i].name = i.ToString() + "_" + skeletonObjs[i].name;

                    skeletonObjs[i].GetComponent<SpineAnimControl>().SetFirstAnimToStart(true);
                }
            }
        }  else {
            skeletonObjs = oSkeletons;
        }

        AddBubblePlaceholders(oGridCellAreas);

        result = LessonResult.GetTaskResult(task) as TaskClassifyResult;
        LoadResult();
        SetTask();
    }

    /// <summary>
    /// Stacks a text bubble, an image and a skeleton from top to bottom inside each cell, then
    /// gives all bubbles the same font size.
    /// </summary>
    void AddBubblePlaceholders(GameObject[] oPlaceholders)
    {
        images = new GameObject[imageTextures.Length];
        // The bubble gets a quarter of the cell height and the image at most half of it; the
        // skeleton fills what remains.
        float boxHeight = oPlaceholders[0].GetComponent<BoxCollider>().size.y * 0.25f;
        float boxTextHeight = oPlaceholders[0].GetComponent<BoxCollider>().size.y * 0.5f;

        // Starts high so the first bubble's font size always replaces it; the smallest size is
        // then applied to all bubbles.
        int min_fs = 1000;
        float bbXsize = oPlaceholders[0].GetComponent<BoxCollider>().size.x;
        GameObject[] oBubbles = new GameObject[oPlaceholders.Length];

        for (int i = 0; i < oPlaceholders.Length; i++ )
        {
            if (i >= task.itemGroups.Length)
            {
                Destroy(skeletonObjs[i]);
                break;
            }

            // Tags the cell for lookups outside this class.
            oPlaceholders[i].tag = "ltrspr";

            oBubbles[i] = TaskUtils.CreateBubble(
                cAnswers[i].textPartQuest[0],
                new Vector2(bbXsize, boxHeight),
                "BubblePlaceholder_" + i.ToString(),
                oPlaceholders[i].transform,
                -5f, false, 0, 0,
                new Vector4(CyvibexController.padding / 4, 0, CyvibexController.padding / 4, CyvibexController.padding / 4),
                "Textures/white_bubble",new Color(1,1,1,0),
                workAreaData.itemsFontColor,default(Color),true,TaskUtils.Anchor.UpperCenter);

            Vector3 olp = oBubbles[i].transform.localPosition;
            // Aligns the bubble's top with the cell's top, using the bubble's actual collider
            // height rather than the requested one.
            olp.y = oPlaceholders[i].GetComponent<BoxCollider>().size.y / 2 - oBubbles[i].GetComponent<BoxCollider>().size.y / 2;
            oBubbles[i].transform.localPosition = olp;

            string scTextGroup = "";
            for (int j = 0; j < task.itemGroups[i].items.Length; j++) {
                // Every item text of the group, each followed by '|', is handed to the cell's
                // ItemAnim.
                scTextGroup += task.itemGroups[i].items[j].text + "|";
            }

            oPlaceholders[i].GetComponent<ItemAnim>().text = scTextGroup;

            float imgSize = 0.0f;
            if (imageTextures[i] != null)
            {
                // The image fits within the bubble width and half the cell height; for example a 4
                // x 8 cell and a 200 x 100 texture give an aspect of 0.5, a width of 8 clamped to
                // 4, and a height of 2.
                float aspectR = (float)imageTextures[i].height / (float)imageTextures[i].width;
                float xs = boxTextHeight / aspectR;
                imgSize = boxTextHeight;
                if (xs > bbXsize)
                {
                    xs = bbXsize;
                    imgSize = xs * aspectR;
                }

                images[i] = TaskUtils.CreateSpriteQuadRounded(imageTextures[i], new Vector2(xs, imgSize));

                // The mesh collider is what the 3D raycast in Update hits when the image is
                // tapped.
                images[i].AddComponent<MeshCollider>();

                imageTextures[i] = null;
            }
            else
            {
                // A cell with no image gets an empty placeholder and imgSize stays 0, so the
                // skeleton takes that space.
                images[i] = new GameObject();
            }

            images[i].transform.parent = oPlaceholders[i].transform;
            images[i].name = "img_" + i.ToString();
            Vector3 ilp = new Vector3(0, 0, -30f);

            // Puts the image just under the bubble; with a cell height of 8, a bubble of 2 and an
            // image of 2, its centre is at 8/2 - 2 - 1 = 1.
            ilp.y = oPlaceholders[i].GetComponent<BoxCollider>().size.y / 2 - oBubbles[i].GetComponent<BoxCollider>().size.y - imgSize / 2;
            images[i].transform.localPosition = ilp;

            if (skeletonObjs !=null && skeletonObjs.Length == oPlaceholders.Length && skeletonObjs[i] != null)
            {
                skeletonObjs[i].transform.parent = oPlaceholders[i].transform;
                skeletonObjs[i].transform.localScale *= 0.4f;
                Vector3 slp = new Vector3(0, 0, -50f);

                // The height left below the bubble and image; in the example above it is 8 - 2 - 2
                // = 4, so the skeleton centre sits at 4 - 2 - 2 - 2 = -2.
                float skelSize = oPlaceholders[i].GetComponent<BoxCollider>().size.y - oBubbles[i].GetComponent<BoxCollider>().size.y - imgSize;

                slp.y = oPlaceholders[i].GetComponent<BoxCollider>().size.y / 2 - oBubbles[i].GetComponent<BoxCollider>().size.y - imgSize - skelSize/2;
                skeletonObjs[i].transform.localPosition = slp;
            }

            int tmp_fsize = oBubbles[i].GetComponent<BubbleUI_Script>().GetFontSize();
            if (tmp_fsize < min_fs)
                min_fs = tmp_fsize;

        }

        // A second pass is needed because the common size is only known after every bubble has
        // been created.
        for (int i = 0; i < oBubbles.Length; i++)
        {
            if (oBubbles[i] != null)
            {
                BubbleUI_Script b_s = oBubbles[i].GetComponent<BubbleUI_Script>();

                if (b_s != null)
                {

                    b_s.ForceSetFontSize(min_fs);
                    b_s.SetTextToCenter();
                }
            }
        }
        imageTextures = null;
    }

	/// <summary>
	/// Every frame, after the base check, it animates a random group about every 1.2 seconds and
	/// handles taps on images and on skeleton boxes.
	/// </summary>
	void Update () 
	{
        // Base check
        if (!InitBaseTaskUpdate())
            return;

        idle_time += Time.deltaTime;

        if (idle_time > 1.2f) {

            // Int Random.Range excludes its upper bound, so the index always falls within the
            // groups.
            int rand_idx = Random.Range(0, task.itemGroups.Length);

            // When the same group comes up again the timer is not reset, so another group is tried
            // on the next frame.
            if (rand_idx != prev_idx) {

                if (idle_flags[rand_idx]) {
                    skeletonObjs[rand_idx].GetComponent<SpineAnimControl>().PlayAnim(0, "idle", bLoop: false, speed: 1.1f + Random.value * 0.4f);
                } else {
                    // An answered group plays a variant named after its answer; for example
                    // "abc1_box" gives "abc_node".
                    string correct_ans = "" + cAnswers[rand_idx].textPartAnsw[0];
                    if(correct_ans.Length > 0) {
                        string new_mouth_anim = correct_ans.Substring(0,  correct_ans.IndexOf("1_box"));
                        new_mouth_anim += "_node";

                        var current = skeletonObjs[rand_idx].GetComponent<SkeletonAnimation>().state.GetCurrent(0);
                        // The variant starts only when track 0 is empty or its last animation has
                        // completed, so it never cuts a running one short.
                        if (current == null) {
                            skeletonObjs[rand_idx].GetComponent<SkeletonAnimation>().state.ClearTracks();
                            skeletonObjs[rand_idx].GetComponent<SpineAnimControl>().PlayAnim(0, new_mouth_anim, bLoop: false, speed: 1.5f);
                        } else if (current.IsComplete) {
                            skeletonObjs[rand_idx].GetComponent<SkeletonAnimation>().state.ClearTracks();
                            skeletonObjs[rand_idx].GetComponent<SpineAnimControl>().PlayAnim(0, new_mouth_anim, bLoop: false, speed: 1.5f);
                        }
                    }
                }

                idle_time = 0;
                prev_idx = rand_idx;
            }
        }

        Vector2 posMouse_2D = posDrag;

        if (InputS.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            if(Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit))
            {
                if(skeletonObjs != null){

                    // A tapped image resets its cell: the answer is cleared and the skeleton goes
                    // back to its question box.
                    if (hit.collider.name.Substring(0,3) == "img")
                    {
                        var my_area = hit.collider.transform.parent.transform;
                        for (int i = 0; i < my_area.childCount; i++)
                        {
                            // The cell index is taken from the first character of the skeleton's
                            // name, which SetSpineGO set to its index.
                            if(my_area.GetChild(i).name.IndexOf("_spine")>-1){
                                int my_btn_index = -1;
                                int.TryParse(my_area.GetChild(i).name.Substring(0,1), out my_btn_index);
                                if(my_btn_index >= 0){
                                    
                                    cAnswers[my_btn_index].textPartAnsw[0] = "";

                                    CheckAllCorrect();

                                    idle_flags[my_btn_index] = false;
                                    selected_flags[my_btn_index] = false;

                                    // Other groups that have no confirmed choice are put back to
                                    // idle; the speed of 1000 makes that animation end at once.
                                    for (int k = 0; k < task.itemGroups.Length; k++) {
                                        if(k != my_btn_index && !selected_flags[k]){
                                            idle_flags[k] = true;
                                            skeletonObjs[k].GetComponent<SpineAnimControl>().PlayAnim(0, "idle",bLoop:false,speed:1000);
                                        }
                                    }

                                }

                                my_area.GetChild(i).GetComponent<SpineAnimControl>().PlayNext2("question1_box", false, true, true, 0, timeScaleForce: 1.5f);
                            }
                        }

                    }

                }
            }

            // A zero-length 2D ray tests the single point under the pointer against the skeletons'
            // box colliders.
            RaycastHit2D hit2 = Physics2D.Raycast(posMouse_2D, Vector2.zero);
            if (hit2.collider != null)
            {

                if(skeletonObjs != null){

                    var my_parent = hit2.collider.transform.parent.transform;
                    // The collider's name is taken as the animation to play, and its parent
                    // skeleton's name gives the group index.
                    if (my_parent.name.IndexOf("spine") > -1)
                    {
                        int my_spine_index = -1;
                        int.TryParse(my_parent.name.Substring(0,1), out my_spine_index);

                        if(my_spine_index >= 0){

                            string new_target_anim =  hit2.collider.name;

                            
                            // Hits on the box named "canvas" are ignored.
                            if(new_target_anim != "canvas"){
                                my_parent.GetComponent<SpineAnimControl>().PlayNext2(new_target_anim, false, true, true, 0, timeScaleForce: 1.5f);
                                // Only boxes that have text count as answers; a "question" box
                                // clears the answer, and any other box leaves it unchanged.
                                if(my_parent.GetComponent<SpineAnimControl>().isBoundBoxTextExist(new_target_anim))
                                {
                                    cAnswers[my_spine_index].textPartAnsw[0] = new_target_anim;
                                }
                                else if(new_target_anim.IndexOf("question")>-1){
                                    cAnswers[my_spine_index].textPartAnsw[0] = "";
                                }
                                
                                idle_flags[my_spine_index] = false;
                            
                                // "hard", "easy" and "cant" boxes confirm the choice and
                                // "question" withdraws it; other names leave the flag as it was.
                                if(new_target_anim.IndexOf("hard")>-1)
                                    selected_flags[my_spine_index] = true;
                                else if(new_target_anim.IndexOf("easy")>-1)
                                    selected_flags[my_spine_index] = true;
                                else if(new_target_anim.IndexOf("cant")>-1)
                                    selected_flags[my_spine_index] = true;
                                else if(new_target_anim.IndexOf("question")>-1)
                                    selected_flags[my_spine_index] = false;
                                
                                for (int k = 0; k < task.itemGroups.Length; k++) {
                                    if(k != my_spine_index && !selected_flags[k]){
                                        idle_flags[k] = true;
                                        skeletonObjs[k].GetComponent<SpineAnimControl>().PlayAnim(0, "idle",bLoop:false,speed:1000);
                                    }
                                }

                                // Hides the hint and re-checks, which also updates the selected
                                // count and notifies listeners.
                                StopHintHelper();
                                CheckAllCorrect();
                            }
                        }
                    }

                }
            }

        }
	}

    /// <summary>
    /// Called by CheckAllCorrect once every group has an answer; passes each grid cell's sprite to
    /// TaskUtils.DoFade.
    /// </summary>
    void DoneEffect()
    {
        for (int i = 0; i < oGridCellAreas.Length; i++)
            TaskUtils.DoFade(oGridCellAreas[i].GetComponent<tk2dBaseSprite>(), 
                0, 1.0f, 0, null);
    }


    /// <summary>
    /// Counts answered groups from slot 0 alone; ok means every group has a non-empty answer, so
    /// any choice counts. For example, 3 answered groups out of 4 give a count of 3 and false.
    /// </summary>
    bool CheckAllCorrect(bool isLoad = false)
    {
        int sel_count = 0;

        bool ok = true;
        if (task != null) {
            for (int ii = 0; ii < cAnswers.Length; ii++)
            {
                for (int i = 0; i < Mathf.Min(1, cAnswers[ii].textPartAnsw.Length); i++)
                {
                    if (cAnswers[ii].textPartAnsw[i] == "") {
                        ok = false;
                    }else
                    {
                        sel_count += 1;
                    }
                }
           }
        }

        if(ok)                
            DoneEffect();

        // The count is published whether or not the task is complete.
        SelectedAnswCount = sel_count;

        showDonePanelDelayedForOldNav = true;

        // isLoad is true only when called from LoadResult after restoring saved answers.
        NotifyOnNewAnswerGiven(ok, isLoad);
        return ok;
    }

    /// <summary>
    /// Points the hand hint at the question box of the first unanswered group, or stops the hint
    /// once all are answered.
    /// </summary>
    protected override bool AnimHelper()
    {
        if (!base.AnimHelper())
            return false;

        int not_answered = -1; // first not answered thing.

        if (task != null) {
            for (int ii = 0; ii < cAnswers.Length; ii++)
            {
                for (int i = 0; i < Mathf.Min(1, cAnswers[ii].textPartAnsw.Length); i++)
                {
                    if(cAnswers[ii].textPartAnsw[i] == "") {
                        not_answered = ii;
                        break;
                   }
                }

                if(not_answered != -1) {
                    break;
                }
            }
        }


        if(not_answered == -1){
            // Every group is answered, so the hint is stopped and no animation is started.
            HandHelper.AnimHelperStop(false);
            return false;
        }

        if(skeletonObjs == null || skeletonObjs.Length == 0) {
            return false;
        }

        // A skeleton without a "question1_box" child gets no hint.
        var target_go = skeletonObjs[not_answered].transform.Find("question1_box");
        if(target_go == null){
            return false;
        }

        Vector3 from = target_go.transform.position;

        // The hand travels from the box downward by half the height of the first RectTransform
        // found under this object.
        float vertSize = this.GetComponentInChildren<RectTransform>().sizeDelta.y;

        Vector3 to = from;
        to.y -= vertSize / 2;

        HandHelper.Instance.AnimHelper(from, to, Vector2.zero, "move1(1.0);down(0.5);up(0.5);move2(1.0);");

        return true;
    }

    /// <summary>
    /// Writes one '|'-terminated string per group, for example answers ["abc", ""] save as "abc|",
    /// and an unanswered group saves as "".
    /// </summary>
    public override void SaveResult()
    {
        if (PreviewMode || !_loaded)
            return;

        if (task == null)
        {
            Debug.LogWarning("no current task init, can't save result!");
            return;
        }

        // Reuses the stored result, or creates a new one for this task when there is none.
        TaskClassifyResult result = LessonResult.GetTaskResult(task) as TaskClassifyResult;
        
        if (result == null)
            result = new TaskClassifyResult(task.taskId);

        if (cAnswers == null)
            return;

        result.answers = new string[cAnswers.Length];

        for (int i = 0; i < cAnswers.Length; i++)
        {
            if(cAnswers[i].textPartAnsw != null){
                for (int j = 0; j < cAnswers[i].textPartAnsw.Length; j++) {
                    if (cAnswers[i].textPartAnsw[j].Length > 0)
                        result.answers[i] += cAnswers[i].textPartAnsw[j]+"|";
                    else
                        result.answers[i] = result.answers[i] ?? "";
                }
            }
        }

        // The status depends on the base class's isCorrectAllAnswers, not on CheckAllCorrect.
        if (isCorrectAllAnswers)
            currStatus = TaskResult.Status.Done;
        else
            currStatus = TaskResult.Status.FullyViewed;

        SaveCurrentResult(result);
    }

    /// <summary>
    /// Restores saved answers into cAnswers, jumps each answered skeleton to the end of its answer
    /// animation, and then re-checks completion.
    /// </summary>
    void LoadResult()
    {
        // A result saved for a different number of groups is ignored, and the task starts
        // unanswered.
        if (result == null || result.answers == null || result.answers.Length == 0 || cAnswers.Length != result.answers.Length)
            return;

        

        for (int i = 0; i < cAnswers.Length; i++)
        {
            if (i < result.answers.Length)
            {
                if (result.answers[i] == null)
                {
                    Debug.LogWarning("answers is null !");
                    Quit();
                    return;
                }
                // Empty pieces are dropped, so "abc|" gives a single answer "abc" and "" leaves
                // the group unanswered.
                string[] ans = result.answers[i].Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < ans.Length; j++)
                    {
                        cAnswers[i].textPartAnsw[j] = ans[j];
                    }
            }
        }
        

        for (int ii = 0; ii < cAnswers.Length; ii++)
        {
            if (cAnswers[ii].textPartAnsw == null || cAnswers[ii].textPartAnsw.Length == 0)
                continue;
            
            string answerAnim = cAnswers[ii].textPartAnsw[0];
            if(answerAnim.Length > 0){
                // Shows the chosen state straight away instead of playing the animation from its
                // start.
                skeletonObjs[ii].GetComponent<SpineAnimControl>().SetAnimationToEnd(answerAnim);
            }
        }

        // The saved status is restored before the check so that the load-time notification sees
        // it.
        currStatus = result.status;

        CheckAllCorrect(true);
    }
}

}
