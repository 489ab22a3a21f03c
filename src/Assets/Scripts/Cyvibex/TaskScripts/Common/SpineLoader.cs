/*
 * Builds Spine skeleton GameObjects at runtime from the JSON, atlas text and textures in cSkeleton
 * entries, then passes them to a callback. LoadAnimatedSkeletons starts a coroutine that, for each
 * entry in turn, creates atlas and data assets and builds the object in LoadAnimatedSkeleton. It
 * then attaches SpineAnimControl and waits a bounded time for event audio. AddColliderAttribute
 * next runs once over all objects: it waits for bounding-box followers to bind, adds bone
 * followers, and by slot name adds crystal objects, text boxes, canvas measurements or tracking
 * points. It writes canvas size, centre and scale back into the same skeletons array that the
 * callback receives. The fields skeletonDataAssets and atlasAssets are indexed like that array and
 * are read by GetAudioPathsFromEvents and FetchFromWeb.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
	public class SpineLoader : MonoBehaviour 
	{		
		/// <summary>
		/// Accumulates the data asset's log text and per-skeleton creation times. OnGUI draws it
		/// only while guiShow is true.
		/// </summary>
		private string sLog = "";
        /// <summary>
        /// Reset at the start of each skeleton's iteration and read in LoadAnimatedSkeleton to log
        /// how long that skeleton took to create.
        /// </summary>
        float loadStart;

		/// <summary>
		/// Passed by value, so LoadAnimatedSkeleton works on a copy, but its arrays are shared
		/// references. names[j] labels atlas texture j, and names[0] also names the GameObject.
		/// canvasSize, canvasCentre, originCentre and scale are overwritten by AddColliderAttribute
		/// when a "canvas" slot is measured.
		/// </summary>
		public struct cSkeleton
		{
			public string[] 				names;             
			public string[] 				anims_name;        
			public string 					jsonSpine;
			public string 					AtlasMap;
			public Texture2D[]				atlasTextures;
			public float 					scale;
			public animGroup[] 				animGroups;
			public animBinding[] 			animBindings;
			public Vector2					canvasSize;
			public Vector2					canvasCentre;
            public Vector2                  originCentre;
            public bool                     AllInOne;
			public string 					name;
		}

		/// <summary>
		/// URLs read by FetchFromWeb: one JSON, one atlas, and one per atlas texture, in material
		/// order.
		/// </summary>
		public struct cWebSpine
		{
			public string jsonUrl;
			public string atlasUrl;
			public string[] textureUrls;
		}

        /// <summary>
        /// Both arrays are reallocated on every LoadAnimatedSkeletonsIe run, so an index passed to
        /// GetAudioPathsFromEvents refers to the most recent batch.
        /// </summary>
        private SkeletonDataAsset[] skeletonDataAssets;
        private SpineAtlasAsset[] atlasAssets;
        /// <summary>
        /// Each bone-followed bounding box gets z = -zSpacing * its count within its skeleton. The
        /// first gets -0.01 and the third -0.03, so they sit at distinct depths.
        /// </summary>
        private float zSpacing = 0.01f;
        private Material skeletonMat;
        internal SpineTask spineTask;

        private bool guiShow = false;
        void Awake()
        {
            // Fallback copied in LoadAnimatedSkeleton when building a material from Shader.Find
            // throws. If it is null too, that skeleton is abandoned.
            skeletonMat = (Material)Resources.Load("Materials/spineSkeleton");
        }

        /// <summary>
        /// Returns immediately. The callback runs only after every skeleton and
        /// AddColliderAttribute have finished, and entries that failed to build are null in its
        /// GameObject array. spineObjects is matched to skeletons by index.
        /// </summary>
        public void LoadAnimatedSkeletons(cSkeleton[] skeletons, Action<GameObject[], cSkeleton[]> callback, prSpine[] spineObjects = null)
        {
            StartCoroutine(LoadAnimatedSkeletonsIe(skeletons, callback, spineObjects));
        }

        private IEnumerator LoadAnimatedSkeletonsIe(cSkeleton[] skeletons, System.Action<GameObject[], cSkeleton[]> callback, prSpine[] spineObjects)
        {
            skeletonDataAssets = new SkeletonDataAsset[skeletons.Length];
            atlasAssets = new SpineAtlasAsset[skeletons.Length];
            GameObject[] goSkeletons = new GameObject[skeletons.Length];

            for (int i = 0; i < skeletons.Length; i++)
            {
                loadStart = Time.realtimeSinceStartup;
                skeletonDataAssets[i] = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                // The material array has one empty slot per atlas texture, and
                // LoadAnimatedSkeleton fills each slot.
                atlasAssets[i] = SpineAtlasAsset.CreateRuntimeInstance(skeletons[i].AtlasMap, new Material[skeletons[i].atlasTextures.Length]);

                goSkeletons[i] = LoadAnimatedSkeleton(skeletons[i], atlasAssets[i], skeletonDataAssets[i], goSkeletons[i]);
                // A failed build leaves a null entry and skips audio. Both later passes skip null
                // entries.
                if (goSkeletons[i] == null) continue;
                SpineAnimControl animCtrl = goSkeletons[i].AddComponent<SpineAnimControl>();

                // Must follow LoadAnimatedSkeleton, because it reads the events from the data
                // asset filled there.
                string[] audios = GetAudioPathsFromEvents(i);
                animCtrl.audios = new Hashtable();
                if (audios != null && audios.Length> 0)
                {
                    float elapsedTime = 0;
                    int audiosLoaded = 0;
                    int audiosCount = audios.Length;
                    foreach (string ap in audios)
                    {
                        if (string.IsNullOrEmpty(ap)) continue;
                        string fileName = Path.GetFileNameWithoutExtension(ap);
                        // Only the file name of the event path is kept, placed between the
                        // lesson's audio folder and the platform audio extension. For example,
                        // "sfx/door.wav" becomes audiosPath + "door." + extension.
                        string audioPath = CyvibexController._LessonScene.lesson.audiosPath + fileName
                            + "." + Utils.CommonUtils.GetAudioFormatExtension();
                        // A file missing locally is counted as loaded so the wait loop below does
                        // not stall on it.
                        if (!Cyvibex.Common.Settings.LoadAllFromWeb && !Cyvibex.IO.Storage.FileExists(audioPath))
                        {
                            Dbg.LogDevWarning("Spine '" + goSkeletons[i].name + "' audio '" + fileName + "' exist in events but not exist by path:" + audioPath, "Spine audio not exist!", goSkeletons[i].name);
                            audiosLoaded++;
                            continue;
                        }

                        // The loader may answer later. Successes are keyed by the original event
                        // path ap with the source Id as value, and every answer, success or
                        // failure, advances audiosLoaded.
                        IO.Storage.GetAudioSource(audioPath, (audioSource) =>
                        {
                            if (audioSource != null)
                            {
                                animCtrl.audios.Add(ap, audioSource.Id);
                            }
                            else
                            {
                                Dbg.LogDevWarning("Spine '" + goSkeletons[i].name + "' audio source not created:" + audioPath, "Spine audio source not created!", goSkeletons[i].name);
                            }
                            audiosLoaded++;
                        });
                    }
                    // Waits until every path has been counted or about ten seconds of frame time
                    // pass, then moves to the next skeleton. Answers arriving after the timeout
                    // still add to animCtrl.audios.
                    while (audiosLoaded < audiosCount)
                    {
                        elapsedTime += Time.deltaTime;
                        if (elapsedTime >= 10) break;
                        yield return null;
                    }
                }
                // Runs a full collection and waits for finalizers after each skeleton, blocking
                // the frame while it does.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            // Run as a nested coroutine, so the callback sees the canvas and scale values
            // AddColliderAttribute writes into skeletons.
            yield return StartCoroutine(AddColliderAttribute(goSkeletons, skeletons, spineObjects != null ? spineObjects : null));
            callback(goSkeletons, skeletons);
        }

        /// <summary>
        /// Collects every non-empty event AudioPath, keeping any repeats. It returns an empty array
        /// when no event names audio.
        /// </summary>
        public string[] GetAudioPathsFromEvents(int skeletonIdx)
        {
            List<string> audios = new List<string>();
            foreach (EventData eventData in skeletonDataAssets[skeletonIdx].GetSkeletonData(true).Events)
            {
                if (!string.IsNullOrEmpty(eventData.AudioPath))
                    audios.Add(eventData.AudioPath);
            }
            return audios.ToArray();
        }

       

        /// <summary>
        /// Fills the atlas materials, configures the data asset, creates the object under this
        /// transform, initializes it, and adds a BoundingBoxFollower child per listed slot. Returns
        /// null when no material can be made or Initialize throws. The goSkeleton argument is
        /// replaced, not used.
        /// </summary>
        private GameObject LoadAnimatedSkeleton(cSkeleton skeleton, SpineAtlasAsset atlasAsset, SkeletonDataAsset skeletonDataAsset, GameObject goSkeleton)
        {
            for (int j = 0; j < skeleton.atlasTextures.Length; j++)
            {
                // Requires names to have at least as many entries as atlasTextures. Renaming
                // affects the caller's textures, since the array is shared.
                skeleton.atlasTextures[j].name = skeleton.names[j];
                Material mat = null;
                string shdrName = "Spine/Skeleton";
                Shader shdr = Shader.Find(shdrName);
                // When constructing from the found shader throws, a copy of the preloaded
                // skeletonMat is used instead.
                try
                {
                    mat = new Material(shdr);
                }
                catch
                {
                    Debug.LogWarning("Not create new Material(Shader.Find('" + shdrName + "')) do temp fix create form skeletonMat");
                    if (skeletonMat != null)
                    {
                        mat = new Material(skeletonMat);
                    }
                    else
                    {
                        Debug.LogError("skeletonMat is NULL, exit");
                        return null;
                    }
                }

                mat.mainTexture = skeleton.atlasTextures[j];
                atlasAsset.materials[j] = mat;
            }

			// Empty mix arrays and a single atlas asset; the scale comes from the entry.
			skeletonDataAsset.rawJsonData = skeleton.jsonSpine;
			skeletonDataAsset.fromAnimation = new string[0];
			skeletonDataAsset.toAnimation = new string[0];
			skeletonDataAsset.duration = new float[0];
			skeletonDataAsset.atlasAssets = new SpineAtlasAsset[1];
			skeletonDataAsset.atlasAssets[0] = atlasAsset;
            skeletonDataAsset.scale = skeleton.scale;

            // Named after names[0] and placed at local z 100 under this loader.
            goSkeleton = new GameObject(skeleton.names[0], typeof(MeshFilter), typeof(MeshRenderer), typeof(SkeletonAnimation));
            goSkeleton.transform.parent = transform;
            goSkeleton.transform.localPosition = new Vector3(0f, 0f, 100);

            SkeletonAnimation skeletonAnimation = goSkeleton.GetComponent<SkeletonAnimation>();
            skeletonAnimation.skeletonDataAsset = skeletonDataAsset;
            sLog += skeletonAnimation.skeletonDataAsset.sLog;
            sLog += "CreateInstance time: " + (Time.realtimeSinceStartup - loadStart).ToString("f6") + "\n";

            try
            {
                // Initialize parses rawJsonData. On failure only the SkeletonAnimation component
                // is destroyed; the GameObject stays parented here while null is returned.
                skeletonAnimation.Initialize(true);
            }
            catch (Exception ex)
            {
                Debug.LogError("Not Initialize SkeletonAnimation: " + goSkeleton.name + "\n" + ex.Message + "\n" + ex.StackTrace, this);
                Destroy(goSkeleton.GetComponent<SkeletonAnimation>());
                return null;
            }

            // A failure while listing bounding-box slots is only logged, and the skeleton is
            // returned without followers.
            string slotWithBB = string.Empty;
            try
            {
                slotWithBB = GetNameSlotsWithBoundBox(goSkeleton); // Проверяем на наличие слотов с Bound Box
            }
            catch(Exception ex)
            {
                Debug.LogWarning("Not GetNameSlotsWithBoundBox: \n" + ex.Message + "\n" + ex.StackTrace, this);
            }

            if (slotWithBB != string.Empty)
            {
                // Names arrive ';'-terminated, and RemoveEmptyEntries drops the trailing empty
                // piece, so "hit;canvas;" yields "hit" and "canvas". A name listed twice gets two
                // children.
                string[] split = slotWithBB.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < split.Length; i++) // Парсим имя каждого слота.
                {
                    GameObject bb = new GameObject(split[i]); // Создаем новый объект с именем слота (split[i]).
                    bb.transform.SetParent(goSkeleton.transform, false); // Устанавливаем в качестве родительского наш скелет
                    BoundingBoxFollower boundingBoxFollower = bb.AddComponent<BoundingBoxFollower>(); // Добавляем к только-что созданному объекту компонент BoundingBoxFollower
                    boundingBoxFollower.skeletonRenderer = goSkeleton.transform.GetComponent<SkeletonRenderer>(); // Присваиваем компоненту скелетон.
                    boundingBoxFollower.Initialize(false); // Инициализируем
                    boundingBoxFollower.slotName = split[i]; // Присваиваем имя слота компоненту
                }
            }
            return goSkeleton; // Возвращаем скелет
        }

        
        /// <summary>
        /// For each built skeleton, optionally renames it, waits for its followers, then handles
        /// each follower by slot name. It also rescales the skeleton to fit spineObjects' imageSize
        /// when a canvas was measured. A final pass hands canvasCentre and animBindings to each
        /// SpineAnimControl.
        /// </summary>
        private IEnumerator AddColliderAttribute(GameObject[] goSkeletons, cSkeleton[] skeletons, prSpine[] spineObjects)
        {
            int j = 0;
            for(int i=0; i<goSkeletons.Length; i++)
            {
                if (goSkeletons[i] == null) continue;
                // The object is renamed to the matching spineObjects key when that entry exists
                // and has one.
                if (spineObjects != null && spineObjects.Length > i && !string.IsNullOrEmpty(spineObjects[i].key))
                {
                    goSkeletons[i].name = spineObjects[i].key;
                }

                BoundingBoxFollower[] followers = goSkeletons[i].GetComponentsInChildren<BoundingBoxFollower>();
                if (followers == null)
                    yield break;

                if (followers.Length > 0) // Если компонентов больше нуля
                {
                    int k = 0;
                    bool isAllSlots = false;
                    // Polls up to 500 frames until every follower has a Slot. It proceeds even if
                    // some are still unbound.
                    while (!isAllSlots && k++ < 500)
                    {
                        isAllSlots = true;
                        foreach(BoundingBoxFollower h in followers)
                        {
                            if(h.Slot == null)
                            {
                                isAllSlots = false;
                                break;
                            }
                        }
                        if(isAllSlots) break;
                        
                        yield return null;
                    }

                    // Polygon centres below are offset by the root bone's setup x and y, which
                    // stays zero when there is no bone named "root".
                    SkeletonRenderer skeletonRenderer = goSkeletons[i].GetComponent<SkeletonRenderer>(); // Компонент SkeletonRenderer текущего игрового объекта
                    Vector2 rootPos = Vector2.zero;
                    // Reset per skeleton; it counts only followers whose slot exists, and that
                    // count sets their depth.
                    j = 0; // Счётчик слотов с BoundingBox
                    if (skeletonRenderer != null) // Если он есть
                    {
                        Bone rootBone = skeletonRenderer.skeleton.FindBone("root");
                        if(rootBone != null)
                        {
                            rootPos = new Vector2(rootBone.Data.x, rootBone.Data.y);
                        }
                        foreach (BoundingBoxFollower b in followers) // Для каждого компонента BoundingBox из палитры компонентов у скелетона
                        {
                            if (skeletonRenderer.skeleton.FindSlot(b.slotName) != null) // Если существует слот с таким именем
                            {
                                j++; // Увеличиваем счётчик на единицу
                                BoneFollower boneFollower = b.gameObject.AddComponent<BoneFollower>(); // Добавляем компонент BoneFollower объекту с компонентом BoundingBox
                                boneFollower.boneName = b.Slot.Data.BoneData.Name; // Присваиваем имя кости
                                // Multiplies the setup ScaleX of every ancestor bone. Parent 0.5
                                // and grandparent 2 give 1.0, and with the slot bone's own scaleX
                                // of 0.8 the coefficient is 0.8.
                                BoneData boneData = b.Slot.data.BoneData.Parent;
                                float scale = 1f;
                                if (boneData != null)
                                {
                                    do
                                    {
                                        scale *= boneData.ScaleX;
                                        boneData = boneData.Parent;
                                    }
                                    while (boneData != null);
                                }
                                float boneScale = b.Slot.Data.BoneData.scaleX * scale;
                                boneFollower.boneScaleCoeff = boneScale;

                                boneFollower.skeletonRenderer = skeletonRenderer;
                                boneFollower.followZPosition = false;
                                boneFollower.followLocalScale = true;
                                Vector3 localpos = b.gameObject.transform.localPosition;
                                localpos.z = -zSpacing * j;
                                b.gameObject.transform.localPosition = localpos;

                            }

							// These branches are exclusive and tested in order: "almaz", then
							// "folder" or "text_box", then "canvas", then tracking. A name
							// containing both "almaz" and "canvas" takes only the first branch.
							if (b.slotName.IndexOf ("almaz") > -1) {
                                k = 0;
                                PolygonCollider2D bbColl = b.GetComponent<PolygonCollider2D>();
                                // Waits up to 500 frames for the follower's PolygonCollider2D. The
                                // crystal is created even if the collider never appears.
                                while (bbColl == null && k++ < 500) {
                                    yield return null;
                                    bbColl = b.GetComponent<PolygonCollider2D>();
								}
								CrystalScrt crystal = TaskUtils.CreateCrystalObj (b.transform, true);
								crystal.gameObject.name = "spine_almaz";
								crystal.isVisible = false;
								crystal.gameObject.AddComponent<BoxCollider> ();

                                BoneData boneData = b.Slot.data.BoneData.Parent;
                                float scale = 1f;
                                if (boneData != null)
                                {
                                    do
                                    {
                                        scale *= boneData.ScaleX;
                                        boneData = boneData.Parent;
                                    }
                                    while (boneData != null);
                                }
                                // Applies the inverse of the ancestor scale. An ancestor product
                                // of 0.5 gives a sprite scale of 2.
                                crystal.GetComponent<tk2dSlicedSprite>().scale = new Vector3(1f / scale, 1f / scale, 1f);
                            }
                            else if (b.slotName.IndexOf("folder") > -1 || b.slotName.IndexOf("text_box") > -1)
                            {
                                k = 0;
                                PolygonCollider2D bbColl = b.GetComponent<PolygonCollider2D>();
                                while (bbColl == null && k++ < 500)
                                {
                                    yield return null;
                                    bbColl = b.GetComponent<PolygonCollider2D>();
                                }
                                // The text object is created only if a collider appeared. It is
                                // centred on the collider bounds in x at y 0 and sized to the
                                // bounds.
                                if (bbColl != null)
                                {
                                    ISunText oTextTail = UTextCreate.CreateUiTextGO(b.gameObject, "oTextF");
                                    oTextTail.transf.localPosition = new Vector3(bbColl.bounds.center.x, 0, -0.1f);
                                    oTextTail.TextContainerSize = new Vector2(bbColl.bounds.size.x, bbColl.bounds.size.y);
                                    oTextTail.color = new Color(0.1f, 0.1f, 0.1f, 0.9f);
                                }
                            }
							else if (b.slotName.IndexOf("canvas") > -1) {
                                k = 0;
                                PolygonCollider2D bbColl = b.GetComponent<PolygonCollider2D>();
                                // Waits, capped at 500 frames, until a collider exists whose first
                                // two points are not both zero, taking that as the polygon being
                                // filled.
                                while (bbColl == null || bbColl.points.Length < 2 || (bbColl.points[0] == Vector2.zero && bbColl.points[1] == Vector2.zero)) {
                                    if (k++ >= 500) break;
                                    yield return null;
                                    bbColl = b.GetComponent<PolygonCollider2D>();
                                }
                                if (bbColl != null && bbColl.points != null && bbColl.points.Length > 0)
								{
                                    Vector2[] vertices = bbColl.points;

                                    Vector2 size = TaskUtils.GetMaxSizeFromVertices(vertices);
									Vector2 centre = TaskUtils.GetCenterOfPolygon(vertices);
									// canvasCentre includes the root offset, while originCentre
									// keeps the raw polygon centre.
									skeletons[i].canvasCentre = new Vector2(centre.x + rootPos.x, centre.y + rootPos.y);
									skeletons[i].canvasSize = size;
                                    skeletons[i].originCentre = centre;
                                }
                            }
                            //трекинговая точка
                            else if (spineTask != null)
                            {
                                // A slot counts as tracking when any storyImage's bboxName equals
                                // its name exactly.
                                bool isTracking = false;
                                if(spineTask.taskStoryImages != null)
                                {
                                    foreach (storyImage st in spineTask.taskStoryImages)
                                    {
                                        if (st.bboxName == b.slotName)
                                        {
                                            isTracking = true;
                                            break;
                                        }
                                    }
                                }
                                if (isTracking)
                                {
                                    k = 0;
                                    PolygonCollider2D bbColl = b.GetComponent<PolygonCollider2D>();
                                    while (bbColl == null && k++ < 500)
                                    {
                                        yield return null;
                                        bbColl = b.GetComponent<PolygonCollider2D>();
                                    }
                                    // One extra frame after the collider is found, before its
                                    // points are read.
                                    yield return null;
                                    if (bbColl != null && bbColl.points != null && bbColl.points.Length > 0)
                                    {
                                        Vector2 centre = TaskUtils.GetCenterOfPolygon(bbColl.points);
                                        Vector2 pos = new Vector2(centre.x + rootPos.x, centre.y + rootPos.y);
                                        BoneData boneData = b.Slot.data.BoneData.Parent;
                                        float scale = 1f;
                                        if (boneData != null)
                                        {
                                            do
                                            {
                                                scale *= boneData.ScaleX;
                                                boneData = boneData.Parent;
                                            }
                                            while (boneData != null);
                                        }
                                        // Marker side is padding * 3.5 divided by the ancestor
                                        // scale. Padding 10 with scale 0.5 gives 70.
                                        Vector2 size = Vector2.one * CyvibexController.padding * 3.5f / scale;



                                        Cyvibex.Utils.SunSprite spr = Cyvibex.Utils.SunSprite.CreateSpriteFromTexture("point_btn", b.transform, size, Resources.Load<Texture2D>("Textures/point_btnA"));
                                        spr.Color = Color.cyan;
                                        // Fades to 0.65 alpha over 0.3 s and back, endlessly, with
                                        // a random start delay of up to 0.3 s so markers don't
                                        // pulse in step.
                                        spr.SprRenderer.material.DOFade(0.65f, 0.3f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0f, 0.3f));
                                        CrystalScrt crystal = spr.gameObject.AddComponent<CrystalScrt>();
                                        crystal.isClickAnim = true;
                                        crystal.isVisible = false;
                                        crystal.blinking_delay = 1;
                                        crystal.blinking_time = 7;
                                        crystal.isBlinkingStep = true;
                                        crystal.transform.localPosition = new Vector3(pos.x, pos.y, -0.1f);
                                    }
                                }
                            }
                        }

                        // Applies only when spineObjects is given with a non-positive
                        // referenceHeight and both canvas dimensions were measured as non-zero.
                        if (spineObjects != null && spineObjects[i].referenceHeight <= 0)
                        {
                            if(skeletons[i].canvasSize.x != 0 && skeletons[i].canvasSize.y != 0)
                            {
                                
                                float ratioy = spineObjects[i].imageSize.y / skeletons[i].canvasSize.y;
                                float ratiox = spineObjects[i].imageSize.x / skeletons[i].canvasSize.x;
                                // Takes the smaller ratio so the canvas fits inside the image.
                                // Image 800×600 on canvas 400×400 gives ratioy 1.5 and ratiox 2,
                                // so the scale is 1.5, and canvasCentre and localScale are
                                // multiplied by it.
                                float scale = ratioy < ratiox ? ratioy : ratiox;
                                skeletons[i].scale = scale;
                                skeletons[i].canvasCentre *= scale;
                                goSkeletons[i].transform.localScale = new Vector3(scale, scale, 1);
                            }
                        }
                    }
                }
            }            
            // Runs after every skeleton is measured. Each non-null object got its SpineAnimControl
            // in LoadAnimatedSkeletonsIe; without a canvas slot, canvasCentre is whatever the
            // caller supplied.
            for(int i=0; i<goSkeletons.Length; i++)
            {
                if (goSkeletons[i] == null) continue;
                goSkeletons[i].GetComponent<SpineAnimControl>().canvasCentre = skeletons[i].canvasCentre;
                goSkeletons[i].GetComponent<SpineAnimControl>().InitAnimations(skeletons[i].animBindings, transform);
            }
		}


		/// <summary>
		/// Checks every slot index against every skin's attachments.
		/// </summary>
		private string GetNameSlotsWithBoundBox(GameObject goSkeleton)
		{
			string nameOfSlotsWithBB = "";
			Skeleton skeleton = goSkeleton.GetComponent <SkeletonRenderer> ().skeleton;
			for (int i = 0; i < skeleton.Slots.Count; i++)
			{
				foreach (Spine.Skin skin in skeleton.Data.Skins) // Для каждого скина
				{
					List<string> attachmentNames = new List<string>();
					skin.FindNamesForSlot(i, attachmentNames); // Ищем названия всех аттачментов 
					foreach (string attach in attachmentNames) // Для каждого аттачмента
					{
						var attachment = skin.GetAttachment(i, attach); // Получаем аттачмент
						if (attachment is BoundingBoxAttachment) // Если это аттачмент типа boundingBox
						{
							// Appended once per bounding-box attachment in each skin, so one slot
							// can appear several times.
							nameOfSlotsWithBB += (skeleton.Slots.Items[i].data.Name + ";"); // Добавляем имя слота
						}
					}
				}
			}
			return nameOfSlotsWithBB;
		}

		/// <summary>
		/// Downloads each cWebSpine entry into the existing atlasAssets and skeletonDataAssets at
		/// the same index, so both must already hold at least webSpine.Length entries. Each
		/// skeletons[i].atlasTextures array must be at least as long as its textureUrls.
		/// </summary>
		private IEnumerator FetchFromWeb(cSkeleton[] skeletons, cWebSpine[] webSpine)
		{
			for (int i = 0; i < webSpine.Length; i++)
			{
				WWW jsonGet = new WWW(webSpine[i].jsonUrl);
				WWW atlasGet = new WWW(webSpine[i].atlasUrl);

				// Both requests were started above, so these two yields wait for both downloads
				// together rather than one after the other.
				yield return jsonGet;
				yield return atlasGet;

				atlasAssets[i].rawAtlasData = atlasGet.text;
				atlasAssets[i].materials = new Material[webSpine[i].textureUrls.Length];
				for (int j = 0; j < webSpine[i].textureUrls.Length; j++)
				{

					WWW textureGet = new WWW(webSpine[i].textureUrls[j]);
					// Textures are fetched one at a time, each becoming the main texture of its
					// own material.
					yield return textureGet;					
					skeletons[i].atlasTextures[j] = textureGet.textureNonReadable;
					skeletons[i].atlasTextures[j].name = Path.GetFileNameWithoutExtension(textureGet.url);

					Material mat = new Material(Shader.Find("Spine/Skeleton"));
					mat.mainTexture = skeletons[i].atlasTextures[j];



					atlasAssets[i].materials[j] = mat;
				}

				skeletonDataAssets[i].rawJsonData = jsonGet.text;
				skeletonDataAssets[i].fromAnimation = new string[0];
				skeletonDataAssets[i].toAnimation = new string[0];
				skeletonDataAssets[i].duration = new float[0];
				skeletonDataAssets[i].atlasAssets = new SpineAtlasAsset[1];
				skeletonDataAssets[i].atlasAssets[0] = atlasAssets[i];
				// Unlike the cSkeleton path, which takes the scale from the entry, the scale here
				// is fixed at 0.01.
				skeletonDataAssets[i].scale = 0.01f;
				// Overwrites names[0] with the JSON file name, for example "hero" from
				// ".../hero.json".
				skeletons[i].names[0] = Path.GetFileNameWithoutExtension(webSpine[i].jsonUrl);
			}
		}

        private void OnGUI()
        {
            GUI.color = Color.blue;
            // Draws the accumulated load log only while guiShow is true.
            if(guiShow)
                GUI.Label(new Rect(100, 100, 300, 500), sLog);
        }

	}

}
