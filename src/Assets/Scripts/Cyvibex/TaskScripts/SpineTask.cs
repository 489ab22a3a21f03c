/*
 * Loads Spine skeletons for a task and drives the crystal markers inside them.
 * CreateSkeletonObjFromLocal builds one skeleton from Resources assets, parents it, and plays its
 * animation. It can also fill a text frame, fit a canvas area to a requested size and report that
 * area. LoadSpineSkeletons runs a coroutine that fetches textures, atlas text and JSON for each
 * entry through Storage, waits for all of them, then hands the set to a SpineLoader;
 * LoadSpineSkeletonsLocal hands prefilled entries to the loader directly. Both store the created
 * objects in oSkeletons, which ShowCrystal and CrystalsBlink read, so those calls only find
 * crystals after a load has called back.
 */
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using System.Collections;
using Cyvibex.Handlers;
using System;

using Spine.Unity;
using Spine;
using System.Collections.Generic;
using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using cSkeleton = Cyvibex.TaskScripts.Common.SpineLoader.cSkeleton;


namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Relies on the inherited ScreenHeight from CyvibexController to scale skeletons to the
    /// screen.
    /// </summary>
    public class SpineTask: CyvibexController
    {

        Rect rectImageArea;

        GameObject bgImageArea;

        /// <summary>
        /// Skeleton objects from the latest load, replaced when the SpineLoader calls back;
        /// ShowCrystal and CrystalsBlink index into this array.
        /// </summary>
        GameObject[] oSkeletons;

        Rect rectHeaderArea;

        GameObject bgHeaderArea;


        GameObject phrTextObj;


        /// <summary>
        /// Set by LoadSpineSkels from its animGroups argument once a skeleton's textures arrive.
        /// </summary>
        public animGroup[] animGroups;
        public storyImage[] taskStoryImages;

        /// <summary>
        /// The loaded texture height cancels out, so the result equals ScreenHeight /
        /// OriginalSpineBackGrdHeight: for a loaded height of 1024, an original of 2048 and
        /// ScreenHeight 768, ratio is 0.5, newYSize is 0.75 and the scale is 0.375.
        /// </summary>
        private float GetScaleForSkeleton(Vector2 SizeLoadedSpineBackGrdTexture, float OriginalSpineBackGrdHeight)
        {
            float ratio = SizeLoadedSpineBackGrdTexture.y / OriginalSpineBackGrdHeight;

            float newYSize = ScreenHeight / SizeLoadedSpineBackGrdTexture.y;

            return ratio * newYSize;
        }

    /// <summary>
    /// Size overload: the scale passed on is 1, and the skeleton is later fitted into size using
    /// its canvas area.
    /// </summary>
    public static void CreateSkeletonObjFromLocal(string path, GameObject parentObj, Vector2 size, float posY = 0, string textField="", Action<Bounds> canvasBounds = null)
        {
            CreateSkeletonObjLocal(path, parentObj, 1f, size, posY, textField, canvasBounds);
        }
        /// <summary>
        /// Scale overload: passes a zero size, so the given scale is used as is and no canvas
        /// fitting happens.
        /// </summary>
        public static void CreateSkeletonObjFromLocal(string path, GameObject parentObj, float scale, float posY = 0, string textField = "", Action<Bounds> canvasBounds = null)
        {
            CreateSkeletonObjLocal(path, parentObj, scale, new Vector2(), posY, textField, canvasBounds);
        }
        private static void CreateSkeletonObjLocal(string path, GameObject parentObj, float scale, Vector2 size, float posY = 0, string textField="", Action<Bounds> canvasBounds = null)
        {
            cSkeleton _skel = new cSkeleton();

            // The path must contain at least one '/' so that idx2 - 1 is a valid start index; for
            // "Spines/Owl/owl" names becomes ["owl"] and name becomes "Owl".
            int idx2 = path.LastIndexOf('/');
            int idx1 = path.LastIndexOf('/', idx2 - 1);

            _skel.names = new string[] { path.Substring(idx2 + 1) };
            _skel.name = path.Substring(idx1 + 1, idx2 - idx1 - 1);

            // The asset at path itself holds the atlas image bytes; the "_atlas" and "_json"
            // assets beside it hold the atlas map and skeleton JSON.
            TextAsset spineFile = Resources.Load<TextAsset>(path);
            if (spineFile == null)
            {
                Debug.LogWarning("No spine file!");
                return;
            }

            _skel.atlasTextures = new Texture2D[1];
            _skel.atlasTextures[0] = Storage.GetTextureFromByte(spineFile.bytes, path);


            _skel.AtlasMap = ((TextAsset)Resources.Load(path + "_atlas")).text;
            _skel.jsonSpine = ((TextAsset)Resources.Load(path + "_json")).text;

            _skel.anims_name = new string[] { "animation" };

            // The caller's scale counts only when it is positive and no target size was given;
            // otherwise it is 1 and any size fitting happens after loading.
            _skel.scale = 1f * ((scale > 0 && size == new Vector2()) ? scale : 1);
            SpineLoader sl;
            try
            {
                // Reuses a SpineLoader already on the parent, adding one only if none exists.
                sl = parentObj.GetComponent<SpineLoader>();
                if (sl == null) sl = parentObj.AddComponent<SpineLoader>();
                sl.LoadAnimatedSkeletons(new cSkeleton[] { _skel }, (oSp, skeletons) =>
                {
                    GameObject obj = oSp[0];

                    obj.transform.SetParent(parentObj.transform);
                    // Keeps the loaded x, moves the skeleton to posY and sets z to -1.
                    obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, posY, -1f);

                    string anim = obj.GetComponent<SkeletonAnimation>().AnimationName;
                    obj.GetComponent<SpineAnimControl>().PlayAnim(0, anim);

                    // Text goes in only when the skeleton has a "text_field" child with a
                    // PolygonCollider2D and the caller gave non-empty text.
                    Transform textFrame = obj.transform.Find("text_field");
                    if ((textFrame != null)&& (!String.IsNullOrEmpty(textField)))
                    {
                        PolygonCollider2D textArea = textFrame.GetComponent<PolygonCollider2D>();
                        if (textArea != null)
                        {
                            ISunText WordText = UTextCreate.CreateUiTextGO(textFrame.gameObject, "EncourageText");
                            // Horizontal placement uses the collider's bounds centre, vertical
                            // placement uses the polygon's centre, and the text box takes the
                            // bounds size.
                            Vector2 pos = TaskUtils.GetCenterOfPolygon(textArea.points);
                            WordText.rectTransform.localPosition = new Vector3(textArea.bounds.center.x, pos.y, -1f);
                            WordText.TextContainerSize = new Vector2(textArea.bounds.size.x, textArea.bounds.size.y);
                            WordText.color = Color.white;
                            WordText.FontSize(30, 8);
                            WordText.text = textField;
                        }
                    }


                    // canvasBounds is called with the canvas area when a "canvas" child has a
                    // collider, with an empty Bounds when there is no "canvas" child, and not at
                    // all when the child lacks a collider.
                    Transform text_canvas = obj.transform.Find("canvas");
                    if (text_canvas != null)
                    {
                        PolygonCollider2D canvasArea = text_canvas.GetComponent<PolygonCollider2D>();
                        if (canvasArea != null)
                        {
                            float new_scale = 1;
                            if (size != new Vector2())
                            {
                                cSkeleton data = skeletons[0];

                                // Picks the smaller axis ratio so the whole canvas fits inside
                                // size without stretching: size (400, 300) and canvasSize (800,
                                // 400) give scaleY 0.75 and scaleX 0.5, so 0.5.
                                if (data.canvasSize.x != 0 && data.canvasSize.y != 0)
                                {
                                    float scaleY = size.y / data.canvasSize.y;
                                    float scaleX = size.x / data.canvasSize.x;
                                    new_scale = scaleY < scaleX ? scaleY : scaleX;
                                    data.scale = new_scale;
                                    data.canvasCentre *= new_scale;

                                    obj.transform.localScale = new Vector3(new_scale, new_scale, 1);

                                }
                                else
                                {
                                    // With no recorded canvas size there is nothing to fit
                                    // against, so a fixed scale of 0.1 is used.
                                    data.scale = new_scale = 0.1f;
                                    obj.transform.localScale = new Vector3(new_scale, new_scale, 1);
                                }

                            }

                            // The reported area takes x and size from the canvas collider but its
                            // y centre from the skeleton's originCentre.
                            Bounds bounds = new Bounds(new Vector3(canvasArea.bounds.center.x, _skel.originCentre.y, -1f), canvasArea.bounds.size);

                            if (canvasBounds != null) canvasBounds(bounds);
                        }
                    }
                    else
                    {
                        if (canvasBounds != null) canvasBounds(new Bounds());
                    }
                }, null);
            }
            catch (Exception e)
            {
                // Only exceptions thrown while the load call is being made end up here.
                Debug.LogError("Not load spine: " + e.Message); ;
            }
        }




        /// <summary>
        /// Adds a new SpineLoader on every call; with null input the callback gets (null, null) at
        /// once.
        /// </summary>
        public void LoadSpineSkeletonsLocal(SpineLocal[] spineLocal, Vector2 SizeLoadedSpineBackGrdTexture, Action<GameObject[], cSkeleton[]> callback)
        {
            SpineLoader spLoader = gameObject.AddComponent<SpineLoader>();

            if (spineLocal == null)
            {
                Debug.LogWarning("No spineLocal -> quit");
                callback(null, null);
                return;
            }

            cSkeleton[] _skeletons = new cSkeleton[spineLocal.Length];
            for (int i = 0; i < _skeletons.Length; i++)
            {
                _skeletons[i].canvasCentre = Vector2.zero;
                // Each skeleton is named after its atlas image file without extension and given
                // the single animation "animation".
                _skeletons[i].names = new string[] { System.IO.Path.GetFileNameWithoutExtension(spineLocal[i].atlasImagePath) };
                _skeletons[i].anims_name = new string[] { "animation" };
                _skeletons[i].AllInOne = false;
                _skeletons[i].animBindings = null;

                _skeletons[i].AtlasMap = "";

                _skeletons[i].jsonSpine = "";
            }

            oSkeletons = new GameObject[_skeletons.Length];
            try
            {
                spLoader.LoadAnimatedSkeletons(_skeletons, (skObjs, sks) =>
                {
                    // Keeps the created objects so that later crystal calls can find them.
                    oSkeletons = skObjs;
                    callback(skObjs, sks);
                });
            }
            catch (Exception e)
            {
                Debug.LogError("Not LoadAnimatedSkeletons: " + e.Message); ;
                callback(null, null);
            }
        }

        public void LoadSpineSkeletons(prSpine[] spineObjects, animGroup[] animGroups, animBinding[] animBindings, Vector2 SizeLoadedSpineBackGrdTexture, Action<GameObject[], cSkeleton[]> callback)
        {
            // Loading happens over several frames, so the callback fires later, not before this
            // method returns.
            StartCoroutine(LoadSpineSkels(spineObjects, animGroups, animBindings, SizeLoadedSpineBackGrdTexture, callback));
        }

        IEnumerator LoadSpineSkels(prSpine[] spineObjects, animGroup[] _animGroups, animBinding[] animBindings, Vector2 SizeLoadedSpineBackGrdTexture, Action<GameObject[], cSkeleton[]> callback)
        {
            SpineLoader spLoader = gameObject.AddComponent<SpineLoader>();
            // Links the loader back to this task.
            spLoader.spineTask = this;
            if (spineObjects == null)
            {
                Debug.LogWarning("No spineObjects -> quit");
                callback(null, null);
                yield break;
            }
            cSkeleton[] skeletons = new cSkeleton[spineObjects.Length];

            float elapsedTime = 0f;
            bool loadError = false;
            int texsMemory = 0;
            int doneCallbacks = 0;
            // Three async loads per skeleton (textures, atlas data, JSON); the wait below ends
            // only when all of them have counted in.
            int maxCallbacks = skeletons.Length * 3;

            for (int k = 0; k < skeletons.Length; k++)
            {
                // A per-iteration copy, so each callback writes into its own skeletons slot
                // instead of the loop's final index.
                int k1 = k;

                // An entry with textures but no atlas data path aborts the whole load with (null,
                // null).
                if (spineObjects[k1].dataPath == null && spineObjects[k1].texturePaths.Length != 0)
                {
                    Debug.LogWarning("No spineObjects data  -> exit");
                    callback(null, null);
                    yield break;
                }
                Storage.GetTextures(spineObjects[k1].texturePaths, (textures) =>
                {
                    // A failed fetch sets loadError and does not count in, so the wait loop
                    // reports failure on its next frame.
                    if (textures == null)
                    {
                        loadError = true;
                        return;
                    }
                    skeletons[k1].atlasTextures = new Texture2D[spineObjects[k1].texturePaths.Length];

                    skeletons[k1].atlasTextures = textures;
                    skeletons[k1].names = new string[spineObjects[k1].texturePaths.Length];
                    for (int n = 0; n < spineObjects[k1].texturePaths.Length; n++)
                    {
                        skeletons[k1].names[n] = System.IO.Path.GetFileNameWithoutExtension(spineObjects[k1].texturePaths[n]);
                        // Estimates texture memory at 4 bytes per pixel, for example 2048 x 2048
                        // gives 16,777,216 bytes.
                        texsMemory += 4 * textures[n].width * textures[n].height;
                    }
                    skeletons[k1].anims_name = spineObjects[k1].animationNames;
                    skeletons[k1].AllInOne = spineObjects[k1].AllInOne;



                    animGroups = _animGroups;
                    skeletons[k1].animBindings = animBindings;

                    doneCallbacks++;
                });

                Storage.GetString(spineObjects[k1].dataPath, (strData) =>
                {
                    if (strData == null)
                    {
                        loadError = true;
                        return;
                    }
                    skeletons[k1].AtlasMap = strData;

                    doneCallbacks++;
                });

                skeletons[k1].canvasCentre = Vector2.zero;
                Storage.GetString(spineObjects[k1].jsonPath, (strJSON) =>
                {
                    if (strJSON == null)
                    {
                        loadError = true;
                        return;
                    }
                    skeletons[k1].jsonSpine = strJSON;

                    // A positive referenceHeight fits the skeleton to the screen height; otherwise
                    // it keeps scale 1.
                    if (spineObjects[k1].referenceHeight > 0)
                    {
                        skeletons[k1].scale = GetScaleForSkeleton(SizeLoadedSpineBackGrdTexture, spineObjects[k1].referenceHeight);
                    }
                    else
                    {
                        skeletons[k1].scale = 1;
                    }

                    doneCallbacks++;
                });
            }

            int oldTexsMemory = 0;
            // Waits one frame at a time for all fetches, giving up with (null, null) on any failed
            // fetch or after 120 seconds.
            while (doneCallbacks < maxCallbacks)
            {
                elapsedTime += Time.deltaTime;
                if (loadError || elapsedTime >= 120f)
                {
                    callback(null, null);
                    yield break;
                }

                yield return null;

                // Frees memory each time the texture estimate has grown by more than 12,000,000
                // bytes since the last cleanup, so one 2048 x 2048 texture is enough to trigger
                // it.
                if (texsMemory > 15 * 800000 + oldTexsMemory)
                {
                    oldTexsMemory = texsMemory;
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }

            if (skeletons == null)
            {
                Debug.LogWarning("skeletons == null,    quit");
                callback(null, null);
                yield break;
            }

            if (spLoader == null)
            {
                Debug.LogWarning("not attach script SpineLoader ,   quit");
                callback(null, null);
                yield break;
            }

            oSkeletons = new GameObject[skeletons.Length];
            try
            {
                // Passes the source entries along with the filled skeletons so the loader can read
                // their settings.
                spLoader.LoadAnimatedSkeletons(skeletons, (skObjs, sks) =>
                {
                    oSkeletons = skObjs;
                    callback(skObjs, sks);
                }, spineObjects);
            }
            catch (Exception e)
            {
                Debug.LogError("Not LoadAnimatedSkeletons: " + e.Message); ;
                callback(null, null);
            }
        }

        /// <summary>
        /// Returns the crystal found for the last listed name that matched a child, or null when
        /// nothing matched or the index is out of range.
        /// </summary>
        public CrystalScrt ShowCrystal(int idxSkeleton, string name_Crystals = "", float blinking_delay = -1, float blinking_time = 1)
        {
            CrystalScrt crystal = null;
            //если имеется кристаллы
            if ((oSkeletons != null) && (oSkeletons.Length > 0) && (idxSkeleton < oSkeletons.Length))
            {
                //если имеются имена насадок кристаллов
                if (name_Crystals != null && name_Crystals != "")
                {
                    // Names are ';'-separated, and empty entries such as those from "a;;b" are
                    // dropped.
                    string[] nameCrystals = name_Crystals.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < nameCrystals.Length; i++)
                    {
                        Transform crys = oSkeletons[idxSkeleton].transform.Find(nameCrystals[i]);
                        if (crys != null)
                        {
                            crystal = crys.transform.GetComponentInChildren<CrystalScrt>();
                            if (crystal)
                            {
                                // Each matched crystal gets the blink settings, becomes visible
                                // and not done, and is centred on its parent in x and y while
                                // keeping its z.
                                crystal.blinking_delay = blinking_delay;
                                crystal.blinking_time = blinking_time;
                                crystal.isVisible = true;
                                crystal.isDone = false;
                                Vector3 pos = crystal.transform.localPosition;
                                pos.x = 0;
                                pos.y = 0;
                                crystal.transform.localPosition = pos;
                            }
                        }
                        else Debug.Log("!!!wrong nameCrystal : " + nameCrystals[i]);
                    }
                }
                else if (idxSkeleton >= 0)
                {
                    //ищем первый компонент
                    crystal = oSkeletons[idxSkeleton].transform.GetComponentInChildren<CrystalScrt>();
                    // Without names only the first crystal found is shown, and the blink settings
                    // are left unchanged.
                    if (crystal)
                    {
                        crystal.isVisible = true;
                    }
                }
            }
            return crystal;
        }

        /// <summary>
        /// Only crystals already marked visible blink.
        /// </summary>
        public void CrystalsBlink(float crystal_blinking_delay)
        {
            if ((oSkeletons != null) && (oSkeletons.Length > 0))
            {
                for (int ind = 0; ind < oSkeletons.Length; ind++)
                {
                    CrystalScrt[] crystals = oSkeletons[ind].GetComponentsInChildren<CrystalScrt>();
                    for (int k = 0; k < crystals.Length; k++)
                    {
                        if (crystals[k].isVisible)
                        {
                            // Staggers skeletons by two units each: with a base delay of 1,
                            // crystals of skeleton 0 use 1 and those of skeleton 1 use 3.
                            crystals[k].EffectBlink(crystal_blinking_delay + ind * 2, 4, 8);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paths for one locally loaded skeleton; LoadSpineSkeletonsLocal takes the skeleton name
        /// from atlasImagePath without its extension.
        /// </summary>
        public struct SpineLocal
        {
            public string jsonPath;
            public string atlasImagePath;
            public string atlasDataPath;
        }
    }


}
