/*
 * Shows an image task: a title over a dark header area, a background picture fitted to the screen
 * width, and tappable Spine skeleton animations drawn over it. Start builds the header and title,
 * then asks Storage for the picture; all later setup runs in TaskFonImageLoaded once the texture
 * arrives. That callback creates the picture quad, sets mScaleForAnimation, calls
 * LoadSpineSkeletons and SetTask, and, outside preview, starts the forward button countdown that
 * ends in SetViewed. LoadSpineSkeletons fills goAnims, which Update uses to pass taps to the
 * touched skeleton and to fly its crystal off screen. SaveResult hands a new result for the task
 * to the base class unless in preview or not yet loaded.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.IO;

namespace Cyvibex.TaskScripts
{

    public class TaskImageScript : TaskScript
    {

        /// <summary>
        /// Set by Start from InitCurrentTask; while it is null SaveResult only logs a warning and
        /// returns.
        /// </summary>
        private TaskImage task = null;
        /// <summary>
        /// Quad that shows the background picture, created and parented to this object in
        /// TaskFonImageLoaded.
        /// </summary>
        private GameObject bgImageArea = null;
        /// <summary>
        /// Skeleton objects that Update matches taps against; null until LoadSpineSkeletons reaches
        /// its skeleton list, then replaced by the array SpineLoader passes to its callback.
        /// </summary>
        private GameObject[] goAnims = null;
        /// <summary>
        /// Filled through the out parameter of CreateArea; its width and height size the title
        /// bubble.
        /// </summary>
        Rect rectHeaderArea;
        GameObject bgHeaderArea = null;
        /// <summary>
        /// Chooses where LoadSpineSkeletons gets its skeletons: true uses bundled resources picked
        /// by the title's first character, false uses task.Spines. Nothing in this class changes
        /// it.
        /// </summary>
        bool bLocal = true;
        /// <summary>
        /// Scale applied to every skeleton; stays 1 until TaskFonImageLoaded computes it from the
        /// picture size.
        /// </summary>
        float mScaleForAnimation = 1f;
		
        /// <summary>
        /// new init for new TaskController then Awake()
        /// </summary>
        void Start()
        {
		
            // init current task - always do it
            task = (TaskImage)InitCurrentTask();
            // Without task data no header, picture or skeletons are built.
            if (task == null)
            {
                return;
            }
			
            rectHeaderArea = new Rect(0, 0, 0, 0);
            // Half the screen height serves both as the header's height and as its Y position.
            float topMargin = CyvibexController.ScreenHeight / 2f;
			
            // create background for header text 
            var prefArea = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1");
            // Anchoring at upper center makes the area extend downward from its position.
            prefArea.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;
            // The positional argument after sizeHeight depends on screen shape; division binds
            // before the comparison. Example: safeAspect 0.5 gives 2.0 > 1.5, so 16; safeAspect
            // 0.75 gives about 1.33, so 8.
            float f = 1.0f / CyvibexController.safeAspect > 1.5f ? 16 : 8;

            // Active and hidden positions are equal, so the header stays in one place; the color's
            // alpha is the inherited PERCENT_WIDTH_TO_MOVE_IN value.
            bgHeaderArea = TaskUtils.CreateArea(prefArea,
                                                       title: "headerArea ",
                                                       parent: gameObject,
                                                       sizeHeight: topMargin,
                                                       f,
                                                       posZ: 100,
                                                       out rectHeaderArea,
                                                       areaActivePos: new Vector3(0, topMargin, -100),
                                                       areaHidePos: new Vector3(0, topMargin, -100),
                                                       color: new Color(0.2f, 0.2f, 0.2f, PERCENT_WIDTH_TO_MOVE_IN));


            var padding = CyvibexController.GetPadding();
            // The bubble fills the whole header rectangle, with no bottom padding and a fully
            // transparent white background, so only the text shows over the dark area.
            GameObject goTitle = TaskUtils.CreateBubble(text: sTitle,
                                                      size: new Vector2(rectHeaderArea.width, rectHeaderArea.height),
                                                      title: "titleObjUI",
                                                      parent: bgHeaderArea.transform,
                                                      posZ: -10,
                                                      followAspect: false,
                                                      lSpacing: 0f,
                                                      per: 0f,
                                                      padding: new Vector4(padding, padding, padding, 0f),
                                                      audioPath: string.Empty,
                                                      colorBg: new Color(255f / 255f, 255f / 255f, 255f / 255f, 0f/255f));

            // load and create fon image
            if (!string.IsNullOrEmpty(task.imagePath))
            {
                // With an empty imagePath the callback never runs, so no picture, skeletons,
                // SetTask call or forward timer are set up.
                Storage.GetTexture(task.imagePath, TaskFonImageLoaded);
            }
        }

        void TaskFonImageLoaded(Texture2D texture)
        {
            float origScale = 1f;
            float currHeight = texture.height;
            float currWidth = texture.width;
            // Picture height relative to 2048, combined below with the width fit factor.
            float sk = currHeight / 2048f;
            // Factor that stretches the picture to screen width. Example: a 1024x2048 picture on a
            // 1080-wide screen gives origScale 1.0547, sk 1, quad size 1080 by 2160, and
            // mScaleForAnimation 1.0547.
            origScale = CyvibexController.ScreenWidth / currWidth;

            // load image -  create quad
            bgImageArea = TaskUtils.CreateSpriteQuad(texture, new Vector2(CyvibexController.ScreenWidth, texture.height * origScale), null, "");
            bgImageArea.transform.parent = transform;
            // Must be set before LoadSpineSkeletons, because each skeleton entry copies this
            // value.
            mScaleForAnimation = sk * origScale;
            LoadSpineSkeletons();
            SetTask();

            // for correct task
            TaskImageResult tcr = (TaskImageResult)LessonResult.GetTaskResult(task);
            // In preview mode no countdown is started and the status is not restored.
            if (!PreviewMode)
            {
                if (tcr != null)
                {
                    currStatus = tcr.status;
                    if (tcr.status == TaskResult.Status.FullyViewed)
                    {
                        // Already fully viewed: no countdown, so SetViewed is not called again.
                        frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);//forw BUTTON ON
                    }
                    else
                    {
                        // Not yet fully viewed: when the 15 countdown ends, SetViewed marks the
                        // task viewed.
                        frwButtonTScript.SetCircleTimer(15, false, CyvibexController.ButtonTypes.NoIcon).OnEndTimer(() =>
                                                                                           {
                                                                                               SetViewed();
                                                                                           });
                    }
                }
                else
                {
                    // No stored result yet: same countdown as an unfinished task.
                    frwButtonTScript.SetCircleTimer(15, false, CyvibexController.ButtonTypes.NoIcon).OnEndTimer(() =>
                                                                                       {
                                                                                           SetViewed();
                                                                                       });

                }
            }
        }

        void LoadSpineSkeletons()
        {
            // Stays null when the local branch meets a title starting with anything other than 1,
            // 2 or 3, which leads to the early return below.
            SpineLoader.cSkeleton[] sks = null;

            //local  //or mode from app

            if (!bLocal)
            {
                // Missing or empty task.Spines ends loading with the indicator hidden, leaving
                // goAnims null.
                if (task.Spines == null)
                {
                    Debug.LogWarning("task.Spines = null  -> exit");
                    HideLoadingIndicator();
                    return;
                }
                if (task.Spines.Length == 0)
                {
                    Debug.LogWarning("task.Spines.Length == 0  -> exit");
                    HideLoadingIndicator();
                    return;
                }
                //init
                sks = new SpineLoader.cSkeleton[task.Spines.Length];


                for (int j = 0; j < sks.Length; j++)
                {
                    // One entry without atlasPaths stops the whole loop; texture requests already
                    // made for earlier entries still call back.
                    if (task.Spines[j].atlasPaths == null)
                    {
                        Debug.LogWarning("task.Spines[" + j + "].atlasPaths = null   -> exit");
                        HideLoadingIndicator();
                        return;
                    }
                    // A copy of j, because the loop variable is shared across iterations and the
                    // callback must write its own slot.
                    int index = j;
                    //1 получаем по описанию и пути загрузки текстур атласа
                    Storage.GetTextures(task.Spines[index].atlasPaths, (textures) =>
                   {
					
                       sks[index].atlasTextures = new Texture2D[task.Spines[index].atlasPaths.Length];
                       sks[index].atlasTextures = textures;

                       sks[index].anims_name = task.Spines[index].animation_names;
                       sks[index].AtlasMap = task.Spines[index].data;
                       sks[index].jsonSpine = task.Spines[index].sjson;
                       sks[index].scale = mScaleForAnimation;
                   }
                                          );
                }
			
            }
            else
            {
                // Local mode: the title's first character picks a resource folder and a fixed list
                // of skeletons with their animation names. Example: a title starting with "2"
                // loads five skeletons from the Sower folder.
                string dir = "";

                if (sTitle.Substring(0, 1) == "1")
                {
                    dir = "SpineScenes/JisusOnBoat/";
				
                    sks = new SpineLoader.cSkeleton[3];

                    int i = 0;

                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim boat", "anim boat2" };

                    Debug.LogWarning("skeletons[i] i = " + i.ToString());
                    // Each asset is found by the entry's names[0]: the texture by that name, the
                    // atlas and JSON text by the same name plus "_atlas" or "_json".
                    sks[i].atlasTextures[0] = (Texture2D)Resources.Load(dir + sks[i].names[0]);
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "animation" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim sower" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;
                }
                // Separate ifs rather than else-if; at most one matches because each tests a
                // different first character.
                if (sTitle.Substring(0, 1) == "2")
                {
				
                    dir = "SpineScenes/Sower/";

                    sks = new SpineLoader.cSkeleton[5];

                    int i = 0;

                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim sower" };

                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim stoun" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim thorns" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim bird" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim wheat" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;
                }

                if (sTitle.Substring(0, 1) == "3")
                {
				
                    dir = "SpineScenes/Children/";
				
                    sks = new SpineLoader.cSkeleton[4];

                    int i = 0;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "1 anim ch 1", "2 anim ch 1", "3 anim ch 1", "4 anim ch 1" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "1 anim ch 2", "2 anim ch 2", "3 anim ch 2" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "1 anim ch 3", "2 anim ch 3", "3 anim ch 3", "4 anim ch 3" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;

                    i++;
                    sks[i].atlasTextures = new Texture2D[1];
                    sks[i].anims_name = new string[] { "anim1 ch 4", "anim2 ch 4" };
                    sks[i].atlasTextures[0] = Resources.Load(dir + sks[i].names[0]) as Texture2D;
                    sks[i].AtlasMap = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_atlas")).text;
                    sks[i].jsonSpine = ((TextAsset)Resources.Load(dir + sks[i].names[0] + "_json")).text;
                    sks[i].scale = mScaleForAnimation;
                }
            }

            // Reached when no branch built a list; the indicator is hidden so the screen doesn't
            // stay in its loading state.
            if (sks == null)
            {
                Debug.LogWarning("skeletons == null   return");
                HideLoadingIndicator();
                return;
            }

            // Sized to the skeleton count; the SpineLoader callback replaces the whole array.
            goAnims = new GameObject[sks.Length];

            if (sks != null)
            {
                // Exceptions thrown while loading are logged, and execution continues to the
                // voice-over.
                try
                {
                    var s_loader = gameObject.GetComponent<SpineLoader>();
                    if (s_loader != null)
                    {
                        // Only the created objects are kept; the second callback argument is
                        // ignored.
                        s_loader.LoadAnimatedSkeletons(sks, (oSp, scs1) =>
                                                     {
                                                         goAnims = oSp;
                                                     });
                    }
                    else
                    {
                        Debug.LogWarning("GetComponent<SpineLoader>() ==  NULL");
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Not load spine: " + e.Message);
                }
            }
            // Voice-over starts whether or not the skeletons loaded; in preview mode the indicator
            // is left as it is.
            CyvibexController.voiceOverAudio.PlayAudio();
            if (!PreviewMode)
            {
                HideLoadingIndicator();
            }
        }
	
        /// <summary>
        /// Waits half a second, then calls PlayNext with an empty name on each object, so every
        /// object needs a SpineAnimControl.
        /// </summary>
        IEnumerator StartAnim(GameObject[] gos)
        {
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < gos.Length; i++)
            {
                gos[i].GetComponent<SpineAnimControl>().PlayNext(string.Empty);
            }
            Debug.Log("END  StartAnim(goAnims)");
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        void Update()
        {
            // Taps are handled only when the base class update check returns true.
            if (!InitBaseTaskUpdate(false, true))
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A zero-length 2D raycast at the pointer's world position returns the collider
                // under it.
                var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(InputS.mousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    for (int i = 0; i < goAnims.Length; i++)
                    {
                        // A skeleton reacts when the collider's parent name contains its object
                        // name; the collider's name is passed to PlayNext, and every matching
                        // skeleton reacts.
                        if (hit.collider.transform.parent.name.IndexOf((goAnims[i].name)) > -1)
                        {
                            goAnims[i].GetComponent<SpineAnimControl>().PlayNext(hit.collider.name);

                            // test  - click on crystal
                            StartCoroutine(OnClickCrystal(hit.collider.transform.parent.Find("almaz")));
                        }
                    }
                }
            }
        }
	
        /// <summary>
        /// click on anim-object
        /// </summary>
        /// <param name="trCollider">transform object of animation (spine skeleton) (parent for crystal)</param>
        /// <returns></returns>
        IEnumerator OnClickCrystal(Transform trCollider)
        {
            // Short delay before the crystal effect starts.
            yield return new WaitForSeconds(0.05f);

            // Emission rises to 50 while the crystal flies and drops to 5 when the move completes.
            var pSystem = trCollider.GetComponentInChildren<ParticleSystem>();
            if (pSystem != null)
            {
                var emmision = pSystem.emission;
                var rate = emmision.rateOverTime;
                rate.constant = 50;
                emmision.rateOverTime = rate;
            }
            var trCrustal = trCollider.Find("Crystal");
            trCrustal.GetComponent<CrystalScrt>().isVisible = true;
            // Y spans the screen height plus 100 beyond each edge; X sits 50 past the screen side.
            // Example: a 1920x1080 screen gives Y in [-640, 640] and X at ±1010.
            float randomY = UnityEngine.Random.Range(-(CyvibexController.ScreenHeight / 2f + 100f), CyvibexController.ScreenHeight / 2f + 100f);
            float randomX = CyvibexController.ScreenWidth / 2f + 50f;
            // Integer Range(0, 10) yields 0 to 9, so 5 to 9 send the crystal left and 0 to 4 send
            // it right.
            float rx = UnityEngine.Random.Range(0, 10) >= 5 ? -1 : 1;
            trCrustal.DOMove(new Vector3(rx * randomX, randomY, -400), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                   {
				
                       if (pSystem != null)
                       {
                           var emmision = pSystem.emission;
                           var rate = emmision.rateOverTime;
                           rate.constant = 5;
                           emmision.rateOverTime = rate;
                       }
                   });
            // Adds up to 179 degrees over 2 seconds, turning toward the side the crystal flies to.
            trCrustal.DOLocalRotate(new Vector3(0, 0, rx * 179), duration: 2, mode: RotateMode.LocalAxisAdd);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
            // After 5 seconds the crystal's rotation and local position are reset, so the next tap
            // starts from the same place; isVisible stays true.
            yield return new WaitForSeconds(5);
            trCrustal.transform.localRotation = Quaternion.Euler(0, 0, 0);
            trCrustal.transform.localPosition = new Vector3(0, 0, -400);
        }
        /// <summary>
        /// this is called by the TaskController
        /// but also when the task is finished using the "Correct" button
        /// </summary>
        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before the task has loaded.
            if (PreviewMode || !_loaded)
            {
                return;
            }

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            // The result carries only the task id and is handed to SaveCurrentResult.
            TaskImageResult tcr = new TaskImageResult(task.taskId);
            SaveCurrentResult(tcr);
        }
    }

}
