/*
 * Runs a connect-the-dots drawing task in which each task image is an SVG whose stroked paths
 * become chains of draggable dots, one slide per image. Start loads the task and asks for the
 * screen areas, SetTaskArea lays out one work area per image, and LoadSvgToArea fetches the SVG
 * text, builds dots, lines and a hidden filled sprite, restores any saved progress and selects a
 * start dot. Update then turns press, drag and release into links between consecutive dots of one
 * path. CheckAllCorrect reveals each finished picture and reports progress, and SaveResult and
 * LoadResult keep the link state as a text grid.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DG.Tweening;
using Unity.VectorGraphics;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Results;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
    public class TaskDrawByDotsScript : TaskScript
    {
        /// <summary>
        /// One drawable stroke of an SVG image, kept as a value type, so any change made to a copy
        /// taken from a list must be written back to that list.
        /// </summary>
        private struct Path
        {
            /// <summary>
            /// Assigned from a counter that rises only when a path is added, so within one image it
            /// equals the path's index in SVGImage.paths; CheckPathComletion relies on this to
            /// index the list.
            /// </summary>
            public byte id;
            /// <summary>
            /// True when the source contour is closed; its last dot then links back to the first
            /// dot instead of ending the chain.
            /// </summary>
            public bool closed;
            /// <summary>
            /// Set by CheckPathComletion and LoadResult once every dot in the path is connected;
            /// DisableColliders keeps a completed path's colliders off.
            /// </summary>
            public bool completed;
            /// <summary>
            /// The dots in drawing order; index k here is the dot's pathIdx.
            /// </summary>
            public DrawingDot[] points;
            public Color color;
        }

        /// <summary>
        /// Everything built for one slide: its texts, its parsed paths, the area the picture
        /// covers, the container holding the dots and the filled sprite shown once all paths are
        /// done.
        /// </summary>
        private struct SVGImage
        {
            public int          id;
            public string       title;
            public string       description;
            public List<Path>   paths;
            /// <summary>
            /// The SVG viewport when the file gives one, otherwise the bounding box of all dot
            /// positions; it sets the scale the picture is fitted at.
            /// </summary>
            public Rect         rect;
            /// <summary>
            /// Parent of all dots of this image; CheckAllCorrect deactivates it when the image is
            /// complete.
            /// </summary>
            public GameObject   baseObj;
            /// <summary>
            /// Filled rendering of the whole SVG, kept inactive until the image is complete.
            /// </summary>
            public GameObject   sprite;
        }

        Rect rectHeaderArea = new Rect(0, 0, 0, 0);

        /// <summary>
        /// The task data cast from InitCurrentTask; its images array decides how many slides, SVGs
        /// and work areas exist.
        /// </summary>
        private Cyvibex.Models.Tasks.TaskColorizeImage task = null;

        private int[]           imageIds;

        /// <summary>
        /// Index of the slide shown now; DisableColliders, GetNextStartDot, CheckPathComletion and
        /// AnimHelper all act only on this slide.
        /// </summary>
        private int             selectedSlide;

        private int             countSVG;

        private GameObject      bgDragArea;
        /// <summary>
        /// One work area per image, placed side by side; index 0 is the area created by the base
        /// task, the rest are clones.
        /// </summary>
        private GameObject[]    bgWorkAreas;
        private GameObject      prefAreaScroll;

        /// <summary>
        /// Parallel to task.images and bgWorkAreas, filled in two stages: texts in SetTaskArea,
        /// geometry in the storage callback of LoadSvgToArea.
        /// </summary>
        private SVGImage[]      svgImages;

        /// <summary>
        /// Size of the original work area's collider, the box every picture is fitted into.
        /// </summary>
        private Vector2         workAreaSize;

        private PinchZoom pinchZoomScript;

        /// <summary>
        /// Whether colliders of other paths are currently switched off; DisableColliders compares
        /// against it so it only walks the dots when the state changes.
        /// </summary>
        private bool            disabled = false;

        /// <summary>
        /// The dot the current drag starts from and the dot it has just reached; dp_start also
        /// persists between presses so a later press elsewhere can reselect it.
        /// </summary>
        private DrawingDot      dp_start = null;
        private DrawingDot      dp_end = null;

        /// <summary>
        /// True while the task's main voiceover coroutine runs; slide changes do not start a slide
        /// voiceover while it is set.
        /// </summary>
        private bool isMainVoiceOverPlaying;

        /// <summary>
        /// Taken from task.drawingOnly; when true, dots start shrunk to almost nothing and are
        /// revealed a few at a time as the drawing advances, otherwise all dots are visible and use
        /// the PingPong highlight.
        /// </summary>
        bool dotByDot = true;

        /// <summary>
        /// Gives every work area's PinchZoom a fresh Init and disables it, then enables only the
        /// one on slide idx, so pinch gestures act on the visible picture alone; pinchZoomScript
        /// keeps that component for FixedUpdate.
        /// </summary>
        private void SetZoomEnable(int idx)
        {
            // set zoom
            for (int i = 0; i < bgWorkAreas.Length; i++)
            {
                if (bgWorkAreas[i] != null && bgWorkAreas[i].GetComponentInChildren<PinchZoom>() != null)
                {
                    // Uses the same vertical offset as when the PinchZoom was added in
                    // LoadSvgToArea.
                    bgWorkAreas[i].GetComponentInChildren<PinchZoom>().Init(- CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight());
                    bgWorkAreas[i].GetComponentInChildren<PinchZoom>().enabled = false;
                }
            }
            // Does no null check on bgWorkAreas[idx], so idx has to be a valid slide index.
            pinchZoomScript = bgWorkAreas[idx].GetComponentInChildren<PinchZoom>();
            if (pinchZoomScript != null)  pinchZoomScript.enabled = true;
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        // Use this for initialization
        void Start()
        {
            // A missing task leaves the script idle without quitting.
            this.task = (TaskColorizeImage)InitCurrentTask();

            if (this.task == null)
            {
                return;
            }

            // A task with no images cannot build any slide, so the task is closed.
            if (this.task.images == null || this.task.images.Length == 0)
            {
                Debug.LogWarning("No images, exit!");

                Quit("");
                return;
            }

            // Every image needs a vector path; if one lacks it, setup stops here, and outside
            // preview mode the loading indicator is hidden so the screen does not stay on it.
            foreach (var image in this.task.images)
            {
                if (String.IsNullOrEmpty(image.vectorImagePath))
                {
                    Debug.LogWarning("No vector image found!");

                    if (!this.PreviewMode)
                    {
                        HideLoadingIndicator();
                    }

                    return;
                }
            }

            svgImages = new SVGImage[task.images.Length];
            // Must be set before LoadSvgToArea runs, because dot highlight mode and initial scale
            // are chosen from it while the dots are built.
            dotByDot = task.drawingOnly;

            // Copies each image's id in task order, so imageIds[i] belongs to slide i.
            imageIds = new int[task.images.Length];

            if (task.images.Length > 0)
            {
                for (int i = 0; i < imageIds.Length; i++)
                {
                    imageIds[i] = task.images[i].imageId;
                }
            }

            // create working area prefab object
            GameObject prefArea = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1");
            // The background prefab later passed to TaskUtils.CreateDragArea for the swipe area.
            prefAreaScroll = (GameObject)Resources.Load("Prefabs/Tasks/Common/BlankBackground");

            // Area setup is asynchronous; SetTaskArea receives the area data, and all SVG loading
            // starts from there.
            LoadTaskAreas(SetTaskArea);
        }

        /// <summary>
        /// Callback of LoadTaskAreas: copies image texts, checks that the base work and header
        /// areas exist, clones one work area per image side by side, adds a hidden drag area for
        /// swiping between them and then loads the SVGs into them.
        /// </summary>
        private void SetTaskArea(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int i = 0; i < areasData.Length; i++)
            {
                // Texts are only copied when the area data contains a Title area; otherwise titles
                // and descriptions keep their default null.
                if (areasData[i].areaType == Task.AreaType.Title)
                {
                    for (int j = 0; j < task.images.Length; j++)
                    {
                        svgImages[j].id = task.images[j].imageId;
                        svgImages[j].title = task.images[j].title == null ? string.Empty : task.images[j].title;
                        svgImages[j].description = task.images[j].text == null ? string.Empty : task.images[j].text;
                    }
                }
            }

            // Without the work area, header area or sliced sprite nothing can be laid out, so the
            // task quits.
            if (oWorkArea == null || oHeaderArea == null || oWorkArea.GetComponent<tk2dSlicedSprite>() == null)
            {
                Debug.LogWarning("Error while create Area from backend!");
                Quit("");
                return;
            }

            // Anchoring at the upper centre makes the work area hang down from locY, which is why
            // the picture quad is later placed at minus half the area height.
            oWorkArea.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;

            rectHeaderArea.width = oHeaderArea.GetComponent<BoxCollider>().size.x;
            rectHeaderArea.height = oHeaderArea.GetComponent<BoxCollider>().size.y;

            countSVG = task.images.Length;
            bgWorkAreas = new GameObject[countSVG];

            // Top edge of the work area: its centre y plus half its collider height.
            float locY = oWorkArea.transform.localPosition.y + oWorkArea.GetComponent<BoxCollider>().size.y / 2;
            float sizeX = CyvibexController.ScreenWidth;
            workAreaSize = oWorkArea.GetComponent<BoxCollider>().size;
            // One percent of the screen width, used as the gap between neighbouring slides.
            float phw = CyvibexController.ScreenWidth / 100;

            for (int i = 0; i < bgWorkAreas.Length; i++)
            {
                // Slide 0 reuses the existing work area and only the others are instantiated, so
                // bgWorkAreas[0] is oWorkArea itself.
                if (i == 0)
                {
                    bgWorkAreas[i] = oWorkArea;
                }
                else
                {
                    bgWorkAreas[i] = Instantiate(oWorkArea);
                }

                bgWorkAreas[i].name = "workArea_" + i;
                // Slides sit one screen width plus the gap apart; with a screen width of 1000, phw
                // is 10 and slide 2 lands at x = 2020.
                bgWorkAreas[i].transform.localPosition = new Vector3(i * (sizeX + phw), locY, -2);
                bgWorkAreas[i].GetComponent<tk2dSlicedSprite>().CreateBoxCollider = true;
                bgWorkAreas[i].GetComponent<Common.ItemAnim>().itemId = i;
            }

            selectedSlide = 0;
            Rect nullRect;
            // The drag area spans all work areas and drives slide changes through its ItemAnim; it
            // is created with slide 0 selected.
            bgDragArea =
            TaskUtils.CreateDragArea(prefAreaScroll, "dragArea", phw, out nullRect,
                new Color(0.1f, 0.9f, 0.1f, 0.5f),
                bgWorkAreas, selectedSlide);
            // Only the drag area's behaviour is needed, so its mesh is hidden.
            bgDragArea.GetComponent<MeshRenderer>().enabled = false;

            // Must run after bgWorkAreas is filled, since each SVG is parented to the work area at
            // the same index.
            LoadSvgToArea(bgWorkAreas);
        }

        /// <summary>
        /// Slide title followed by two non-breaking spaces.
        /// </summary>
        private string GetImageText(int idx)
        {
            return svgImages[idx].title + TextUtils.spaceNoBreake.ToString() + TextUtils.spaceNoBreake.ToString(); ;
        }

        /// <summary>
        /// Fetches every image's SVG text in one storage request and, in its callback, builds for
        /// each image a transparent zoomable quad, a container of DrawingDot objects made from the
        /// stroked SVG paths and a hidden filled sprite, all scaled to fit the work area. After the
        /// loop it restores saved progress, picks the first start dot, enables zoom on slide 0 and
        /// finishes task setup.
        /// </summary>
        private void LoadSvgToArea(GameObject[] parentAreas)
        {
            int len = parentAreas.Length;

            GameObject point = (GameObject)Resources.Load("Prefabs/Tasks/ColorizeImage/DrawingDot");
            // Tessellation settings used only to build the filled sprite; the dots come from the
            // raw contour segments, not from this tessellation.
            VectorUtils.TessellationOptions tessOptions = new VectorUtils.TessellationOptions
            {
                StepDistance         = 100.0f,
                MaxCordDeviation     = 0.5f,
                MaxTanAngleDeviation = 0.1f,
                SamplingStepSize     = 0.01f
            };

            // Paths are listed in task order so the callback's svgStr[i] matches task.images[i]
            // and parentAreas[i].
            string[] paths = new string[len];

            for (int i = 0; i < len; i++)
            {
                paths[i] = task.images[i].vectorImagePath;
            }

            try
            {
                // The exception filter below wraps this call; the catch logs only null-reference
                // and out-of-range errors and lets any other exception pass without a log.
                Storage.GetStrings(paths, delegate (string[] svgStr)
                {
                    for (int i = 0; i < svgStr.Length; i++)
                    {
                        Vector2 parentSize = parentAreas[i].GetComponent<BoxCollider>().size;
                        // A clear quad at 90 % of the area size that carries the MeshCollider for
                        // pinch zoom and parents everything of this picture.
                        GameObject baseQuad = TaskUtils.CreateSpriteQuad(TaskUtils.CreateTexture2x2(Color.clear), parentSize * 0.9f, null, "");
                        baseQuad.name = "goPic_" + i;
                        baseQuad.transform.SetParent(parentAreas[i].transform);
                        // Moves the quad down by half the area height to the area's centre,
                        // because the area is anchored at its upper edge; z = -100 puts it in
                        // front of the area.
                        baseQuad.transform.localPosition = new Vector3(0, -parentSize.y / 2, -100f);
                        baseQuad.AddComponent<MeshCollider>();
                        baseQuad.AddComponent<PinchZoom>().Init(-CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight());

                        GameObject baseSvg = new GameObject("SVGImageBase");
                        baseSvg.transform.SetParent(baseQuad.transform);

                        // The parsed scene is used twice: tessellated for the filled sprite and
                        // walked node by node for the dots.
                        SVGParser.SceneInfo sceneInfo = SVGParser.ImportSVG(new StringReader(svgStr[i]), 0, 1, 0, 0, false);
                        List<VectorUtils.Geometry > geoms = VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions, (Dictionary<SceneNode, float>)null);

                        svgImages[i].sprite = new GameObject("Sprite");
                        svgImages[i].sprite.transform.SetParent(baseQuad.transform);
                        SpriteRenderer sr = svgImages[i].sprite.AddComponent<SpriteRenderer>();
                        // The sprite is built with 10 SVG units per Unity unit, which is why its
                        // scale further down is the dot scale divided by 0.1, that is ten times
                        // larger.
                        sr.sprite = VectorUtils.BuildSprite(geoms, 10, VectorUtils.Alignment.Center, Vector2.zero, 128, true);

                        SceneNode sceneNode = null;
                        // The first entry of NodeIDs is taken as the root whose children are the
                        // drawable shapes.
                        if (sceneInfo.NodeIDs.Count > 0)
                            sceneNode = sceneInfo.NodeIDs.ElementAt(0).Value;
                        else
                        {
                            Debug.LogWarning("Create SVG object ERROR [sceneInfo.NodeIDs.Count = 0]" + "\nsomething wrong with SVG file #" + (i + 1));
                            // This return leaves the whole callback, so later images are not built
                            // and the calls after the loop do not run.
                            return;
                        }

                        // Counts only paths that are really created, which keeps each path's id
                        // equal to its list index.
                        byte pathId = 0;

                        svgImages[i].paths = new List<Path>();

                        Rect bbox = new Rect();
                        // Numbers the dots of the whole image across all paths; it becomes
                        // DrawingDot.imageIdx, a per-image unique id that Update uses to tell two
                        // dots apart.
                        short pointIdx = 0;
                        if (sceneNode != null && sceneNode.Children != null)
                        {
                            foreach (SceneNode cNode in sceneNode.Children)
                            {
                                // Only the first shape and first contour of each child node are
                                // used; children without a stroke are not turned into paths.
                                if (cNode.Shapes != null && cNode.Shapes[0] != null)
                                {
                                    if (cNode.Shapes[0].PathProps.Stroke != null)
                                    {
                                        Path newPath = new Path();

                                        newPath.id = pathId++;

                                        int pointsInPath = 0;
                                        // One dot per contour segment, taken from the segment's
                                        // start point P0.
                                        if (cNode.Shapes != null && cNode.Shapes[0] != null && cNode.Shapes[0].Contours != null && cNode.Shapes[0].Contours.Length > 0)
                                        {
                                            pointsInPath = cNode.Shapes[0].Contours[0].Segments.Length;
                                            // A closed contour contributes one dot fewer than its
                                            // segment count, and its last dot links back to dot 0
                                            // instead; a contour of 5 segments gives 4 dots.
                                            if (cNode.Shapes[0].Contours[0].Closed)
                                            {
                                                newPath.closed = true;
                                                pointsInPath--;
                                            }
                                        }
                                        // A node with a stroke but no contours gets an empty
                                        // points array.
                                        newPath.points = new DrawingDot[pointsInPath];
                                        newPath.color = cNode.Shapes[0].PathProps.Stroke.Color;

                                        for (int pathIdx = 0; pathIdx < pointsInPath; pathIdx++)
                                        {
                                            GameObject p = Instantiate(point, baseSvg.transform);
                                            p.name = "Point_" + pathIdx + "_" + pointIdx;

                                            DrawingDot point_obj = p.GetComponent<DrawingDot>();

                                            // Scale highlighting fits the dot-by-dot reveal;
                                            // PingPong is used when all dots are visible from the
                                            // start.
                                            point_obj.highlightMode = dotByDot ? DrawingDot.Mode.Scale : DrawingDot.Mode.PingPong;
                                            point_obj.pos = cNode.Shapes[0].Contours[0].Segments[pathIdx].P0;
                                            point_obj.pathId = newPath.id;
                                            point_obj.imageIdx = pointIdx;
                                            point_obj.pathIdx = (short)pathIdx;
                                            // Flags the chain ends: pathIdx 0 is first and pathIdx
                                            // pointsInPath - 1 is last, so a path with one dot is
                                            // both.
                                            point_obj.first = pathIdx > 0 ? false : true;
                                            point_obj.last = pathIdx < (pointsInPath - 1) ? false : true;
                                            if (newPath.closed && point_obj.last)
                                            {
                                                point_obj.lastClosed = true;
                                            }
                                            else
                                            {
                                                point_obj.lastClosed = false;
                                            }
                                            // The end dot of an open path goes to the Ignore
                                            // Raycast layer, which the default Physics.Raycast
                                            // calls in Update skip; every other dot stays on
                                            // Default.
                                            point_obj.gameObject.layer = LayerMask.NameToLayer(point_obj.last && !point_obj.lastClosed ? "Ignore Raycast" : "Default");
                                            point_obj.SetColor = newPath.color;

                                            newPath.points[pathIdx] = point_obj;

                                            // Grows the bounding box of all dot positions; a
                                            // minimum still at 0 is treated as not yet set, so the
                                            // first dot always overwrites it.
                                            if (bbox.xMin == 0 || bbox.xMin > point_obj.pos.x)
                                            {
                                                bbox.xMin = point_obj.pos.x;
                                            }
                                            if (bbox.xMax < point_obj.pos.x)
                                            {
                                                bbox.xMax = point_obj.pos.x;
                                            }
                                            if (bbox.yMin == 0 || bbox.yMin > point_obj.pos.y)
                                            {
                                                bbox.yMin = point_obj.pos.y;
                                            }
                                            if (bbox.yMax < point_obj.pos.y)
                                            {
                                                bbox.yMax = point_obj.pos.y;
                                            }

                                            pointIdx++;

                                        }

                                        svgImages[i].paths.Add(newPath);
                                    }
                                }
                            }

                            // Rect.zero from the parser means the SVG has no usable viewport, so
                            // the dot bounding box is used instead.
                            svgImages[i].rect = (sceneInfo.SceneViewport != Rect.zero) ? sceneInfo.SceneViewport : bbox;


                            // Fits the picture's width plus six paddings into the work area width,
                            // then refits by height if the result is too tall. For example, with
                            // padding 1, a 194 by 300 rect in a 1000 by 800 area first gives 1000
                            // / 200 = 5, and since 300 × 5 > 800 it becomes 800 / 306.
                            float sprY = workAreaSize.x / (svgImages[i].rect.width + 6 * CyvibexController.padding);

                            if (svgImages[i].rect.height * sprY > workAreaSize.y)
                            {
                                sprY = workAreaSize.y / (svgImages[i].rect.height + 6 * CyvibexController.padding);
                            }

                            // The dot container sits slightly in front of the quad and is
                            // uniformly scaled by sprY, so dot coordinates stay in SVG units.
                            baseSvg.transform.localPosition = new Vector3(0, 0, -10);
                            baseSvg.transform.localScale = Vector3.one * sprY;

                            svgImages[i].baseObj = baseSvg;


                            // create Path lines between points
                            for (int j = 0; j < svgImages[i].paths.Count; j++)
                            {
                                Path cPath = svgImages[i].paths[j];

                                for (int k = 0; k < cPath.points.Length; k++)
                                {
                                    DrawingDot point_obj = cPath.points[k];
                                    // Links each dot to the next one in the chain; a closed path's
                                    // last dot links back to dot 0, and an open path's last dot
                                    // gets null.
                                    point_obj.nextPoint = k < (cPath.points.Length - 1) ? cPath.points[k + 1] : (cPath.closed ? cPath.points[0] : null);
                                    // Centres the dots on the bounding box centre and flips y,
                                    // because SVG y grows downwards while Unity local y grows
                                    // upwards.
                                    point_obj.transform.localPosition = new Vector3(point_obj.pos.x - (bbox.width / 2 + bbox.x), -(point_obj.pos.y - (bbox.height / 2 + bbox.y)), -1);
                                    // Dividing by sprY cancels the container's scale, so dots and
                                    // lines keep the same on-screen size whatever the picture's
                                    // size.
                                    point_obj.dot.scale = Vector3.one * 0.14f / sprY;
                                    point_obj.line.scale = Vector3.one * (0.06f / sprY);
                                    // The collider radius is 3.4 times the visible dot radius,
                                    // which makes dots easier to hit with a finger.
                                    point_obj.GetComponent<SphereCollider>().radius = 0.5f * point_obj.dot.dimensions.x * point_obj.dot.scale.x * 3.4f;
                                    // In dot-by-dot mode every dot starts almost invisible;
                                    // GetNextStartDot and DrawImageLines scale up the ones that
                                    // may be drawn next.
                                    if (dotByDot)
                                    {
                                        point_obj.transform.localScale = CyvibexController.nearZeroVector;
                                    }
                                }
                            }

                            svgImages[i].sprite.transform.localPosition = svgImages[i].baseObj.transform.localPosition;
                            // Matches the sprite's size to the dot container: sprY for the
                            // container and sprY × 10 for a sprite built at 10 units per Unity
                            // unit.
                            svgImages[i].sprite.transform.localScale = Vector3.one * sprY / 0.1f;
                            // The filled picture stays hidden until CheckAllCorrect finds every
                            // dot of the image connected.
                            svgImages[i].sprite.SetActive(false);
                        }
                    }

                    // Saved progress is applied after all dots exist; only when it fully matches
                    // is slide 0 redrawn to show its restored lines.
                    if (LoadResult())
                    {
                        DrawImageLines(svgImages[0]);
                    }

                    // Selects and, in dot-by-dot mode, reveals the first unconnected dot of slide
                    // 0.
                    GetNextStartDot();

                    SetZoomEnable(0);

                    // Task setup finishes only after the SVGs are built, so the task is not marked
                    // ready while dots are missing.
                    SetThisTask();

                });
            }
            catch (Exception ex)
            {
                if (ex is System.NullReferenceException || ex is System.ArgumentOutOfRangeException)
                {
                    Debug.LogWarning("Create SVG object ERROR: " + ex);
                }
            }

        }

        /// <summary>
        /// Finishes base task setup and shows slide 0's title in the title bubble.
        /// </summary>
        private void SetThisTask()
        {
            SetTask();

            // clear title text and set task title
            UpdateTitleText(0);
        }

        /// <summary>
        /// Turns the colliders of every path on the current slide other than pathId off (enable
        /// false) or back on (enable true), so a drag that started on one path can only land on
        /// that same path. Completed paths stay off when re-enabling. The walk happens only when
        /// the requested state differs from the current one.
        /// </summary>
        private void DisableColliders(int pathId, bool enable = true)
        {
            // True exactly when disabled equals enable, that is when the state changes: a disable
            // while enabled or an enable while disabled.
            if (!disabled ^ enable)
            {
                for (int i = 0; i < svgImages[selectedSlide].paths.Count; i++)
                {
                    if (svgImages[selectedSlide].paths[i].id == pathId) continue;
                    DrawingDot[] dp = svgImages[selectedSlide].paths[i].points;
                    for (int j = 0; j < dp.Length; j++)
                    {
                        // A completed path is not made touchable again.
                        dp[j].ColliderEnabled = enable && !svgImages[selectedSlide].paths[i].completed;
                    }
                }
            }
            // Passing -1 as pathId matches no path, so every path is affected.
            disabled = !enable;
        }

        /// <summary>
        /// Marks the path with this id complete only when all its dots are connected, writes the
        /// struct copy back into the list and returns the result. It uses pathId as a list index,
        /// which holds because ids equal indices.
        /// </summary>
        private bool CheckPathComletion(int pathId)
        {
            Path p = svgImages[selectedSlide].paths[pathId];
            p.completed = true;
            for (int i = 0; i < p.points.Length; i++)
            {
                if (!p.points[i].Connected)
                {
                    p.completed = false;
                    break;
                }
            }
            // Path is a struct, so without this write-back the completed flag would be lost.
            svgImages[selectedSlide].paths[pathId] = p;
            return p.completed;
        }

        /// <summary>
        /// Walks the current slide's paths in order and returns the first unconnected dot, clearing
        /// its selection and, in dot-by-dot mode, making it visible; returns null when every dot on
        /// the slide is connected.
        /// </summary>
        private DrawingDot GetNextStartDot()
        {
            DrawingDot dp = null;

            foreach (Path path in svgImages[selectedSlide].paths)
            {
                if (dp != null) break;

                foreach (DrawingDot point in path.points)
                {
                    if (point.Connected) continue;

                    dp = point;
                    dp.Selected = false;
                    // Only the chosen dot is revealed; the others stay as they are.
                    if (dotByDot)
                        dp.ShowPoint();
                    break;
                }
            }

            return dp;
        }

        /// <summary>
        /// Rebuilds the visual state of one slide from the dots' Connected flags after loading or a
        /// slide change: connected dots show their line and stop pulsing, and in dot-by-dot mode
        /// the two dots following the last connected one are scaled in. The first dot of the first
        /// path is always scaled in.
        /// </summary>
        private void DrawImageLines(SVGImage svgImage)
        {
            if (svgImage.paths[0].points.Length == 0)
            {
                return;
            }

            // Expects at least one path; an image whose first path has no dots draws nothing.
            svgImage.paths[0].points[0].transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutBounce);

            foreach (Path p in svgImage.paths)
            {
                // Each connected dot resets counter to 2, and each following step reveals one
                // nextPoint. With dots A connected and B, C, D not, A reveals B, B reveals C, and
                // C reveals nothing.
                byte counter = 0;

                DrawingDot firstPoint = p.points[0];
                if (firstPoint.Connected)
                {
                    firstPoint.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutBounce);
                }

                foreach (DrawingDot dp in p.points)
                {
                    if (dp.Connected)
                    {
                        if (!dp.last || (dp.last && dp.lastClosed))
                        {
                            dp.ShowLine();
                        }
                        dp.PingPong = false;
                        // Lines are shown for connected dots except the end of an open path, which
                        // has no segment after it.
                        counter = 2;
                    }

                    if (dotByDot && counter > 0 && dp.nextPoint != null)
                    {
                        dp.nextPoint.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutBounce);
                        counter--;
                    }
                }
            }
        }

        /// <summary>
        /// Always passes true to the base, so the voiceover request flag is not forwarded, then
        /// starts the wait for the main voiceover.
        /// </summary>
        public override void RunTask(bool isRunPlayVoiceover = true)
        {
            base.RunTask(true);
            StartCoroutine(WhileMainVoiceOverPlay());
        }

        /// <summary>
        /// Hides the done bar whenever the task is paused.
        /// </summary>
        public override void SetPause(bool value)
        {
            base.SetPause(value);
            if (value && DoneBar.IsInstance)
            {
                DoneBar.Instance.Hide();
            }
        }

        /// <summary>
        /// Keeps the current slide's pinch zoom enabled on every physics step.
        /// </summary>
        private void FixedUpdate()
        {
            if (this.pinchZoomScript == null) return;

            this.pinchZoomScript.enabled = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Handles one gesture per frame in three states: press selects a start dot, hold draws
            // a rubber line and tries to connect to the next dot, release resets an unfinished
            // line and re-enables all paths' colliders.
            if (!InitBaseTaskUpdate(false,true))
                return;

            // On press, a hit on a dot makes it the start dot; a hit on anything else reselects
            // the last start dot or, if there is none, the next unconnected dot.
            if (InputS.GetMouseButtonDown(0))
            {
                RaycastHit hit;

                if (Physics.Raycast(MainCamera.ScreenPointToRay(InputS.mousePosition), out hit))
                {
                    string name = hit.collider.name;
                    // Dots are recognised by their GameObject name containing "Point", which
                    // LoadSvgToArea sets.
                    if (!String.IsNullOrEmpty(name) && name.IndexOf("Point") > -1)
                    {
                        if (HintsPanel.IsInstance && HintsPanel.Instance.IsPanelShown)
                        {
                            HintsPanel.Instance.HidePanel(0.5f);
                        }

                        if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown)
                        {
                            DonePanel.Instance.HidePanel(0.5f);
                        }

                        // Touching any dot counts as having fully viewed the task.
                        currStatus = TaskResult.Status.FullyViewed;

                        // Keeps the previous start dot so its pulsing can be stopped if a
                        // different dot is now chosen.
                        DrawingDot lastPoint = dp_start;

                        dp_start = hit.collider.gameObject.GetComponent<DrawingDot>();
                        // Collider disabling happens before the checks below, so a rejected dot
                        // still confines the drag to its own path until release.
                        DisableColliders(dp_start.pathId, false);

                        // A dot that already has its outgoing link, or the end of an open path
                        // that has none, cannot start a new segment.
                        if (dp_start.Connected)
                        {
                            dp_start = null;
                        }
                        else
                        {
                            if (dp_start.last && !dp_start.lastClosed)
                            {
                                dp_start = null;
                            }
                            else
                            {
                                // imageIdx is unique within the image, so this tests whether the
                                // user switched to another dot.
                                if (lastPoint != null && lastPoint.imageIdx != dp_start.imageIdx)
                                {
                                    lastPoint.PingPong = false;
                                }
                                dp_start.Selected = true;
                            }
                        }
                    }
                    else
                    {
                        // When the press misses every dot, the current start dot stays selected so
                        // the user keeps their place.
                        if (dp_start != null)
                        {
                            dp_start.Selected = true;
                        }
                        else
                        {
                            // After a finished chain dp_start is null, so the next press off the
                            // dots offers the next unconnected dot.
                            dp_start = GetNextStartDot();
                            if (dp_start != null)
                            {
                                dp_start.Selected = true;
                            }
                        }
                    }
                }
            }
            else if (InputS.GetMouseButton(0) && dp_start != null)
            {
                // While held, the rubber line follows the pointer at the start dot's depth so it
                // draws in the dot's plane.
                Vector3 p = MainCamera.ScreenToWorldPoint(InputS.mousePosition);
                p.z = dp_start.transform.position.z;
                dp_start.LineTo(p);

                RaycastHit dstSelect;
                if (Physics.Raycast(MainCamera.ScreenPointToRay(InputS.mousePosition), out dstSelect))
                {
                    string name = dstSelect.collider.name;
                    if (!String.IsNullOrEmpty(name))
                    {
                        // dp_end is cleared again at the end of this block, so each frame tests at
                        // most one target dot.
                        if ((name.IndexOf("Point") > -1) && dp_end == null)
                        {
                            dp_end = dstSelect.collider.gameObject.GetComponent<DrawingDot>();

                            // A target is accepted only if it is a different dot on the same path
                            // and is either the next dot (pathIdx one higher) or closes the path
                            // from its last dot to its first. From pathIdx 2, pathIdx 3 is
                            // accepted and pathIdx 4 is rejected.
                            if (dp_start.imageIdx == dp_end.imageIdx || dp_start.pathId != dp_end.pathId
                                || ((dp_end.pathIdx - dp_start.pathIdx != 1) && !(dp_end.first && dp_start.last)))
                            {
                                dp_end = null;
                            }
                            else
                            {
                                // Snaps the line onto the target and marks the start dot as having
                                // its outgoing link.
                                dp_start.LineTo(dp_end.transform.position);
                                dp_start.targetPos = dp_end.transform.position;
                                dp_start.Connected = true;
                                dp_start.Selected = false;
                                // Reaching an already connected dot means the chain has met
                                // finished work; it ends when that dot is the path's first, or at
                                // once when not in dot-by-dot mode.
                                if (dp_end.Connected)
                                {
                                    if (dp_end.first || !dotByDot)
                                    {
                                        GetNextStartDot();
                                        dp_start = null;
                                    }
                                }
                                else
                                {
                                    // Reaching the end of an open path connects it too, since it
                                    // has no outgoing segment, and the chain ends.
                                    if (dp_end.last && !dp_end.lastClosed)
                                    {
                                        dp_end.Connected = true;
                                        GetNextStartDot();
                                        dp_start = null;
                                    }
                                    else
                                    {
                                        // Any other target becomes the new start dot, so the user
                                        // can keep dragging along the path without lifting.
                                        if (dp_end.last && dp_end.lastClosed)
                                        {
                                            dp_end.Selected = true;
                                            dp_start = dp_end;
                                        }
                                        else
                                        {
                                            if (!dp_end.last)
                                            {
                                                dp_end.Selected = true;
                                                dp_start = dp_end;
                                            }
                                        }
                                    }
                                }
                                // Completion is checked on the target's path, then the whole task
                                // is re-evaluated, which may reveal a finished picture.
                                CheckPathComletion(dp_end.pathId);
                                CheckAllCorrect();
                            }
                            // The return skips the remaining frame's work after a connection
                            // attempt, whether accepted or not.
                            dp_end = null;
                            return;
                        }
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                // A released drag that did not connect collapses its rubber line back to the dot.
                if (dp_start != null && !dp_start.Connected)
                {
                    dp_start.LineTo(dp_start.transform.position);
                    dp_start.Selected = false;
                }
                // -1 matches no path, so every unfinished path becomes touchable again.
                DisableColliders(-1, true);
            }
        }

        /// <summary>
        /// Fills the title bubble for a slide: the slide title with its description in brackets, or
        /// the description alone, or, when both are empty, the task title with its subtitle in
        /// brackets.
        /// </summary>
        private void UpdateTitleText(int slideIdx)
        {
            string headerText = task.title + (!String.IsNullOrEmpty(task.subtitle) ? "[" + task.subtitle + "]" : String.Empty);
            string slideText = !String.IsNullOrEmpty(svgImages[slideIdx].description) ? svgImages[slideIdx].description : String.Empty;
            string slideTextTemp = !String.IsNullOrEmpty(svgImages[slideIdx].title) ? svgImages[slideIdx].title + (slideText != String.Empty ? "[" + slideText + "]" : String.Empty) : (slideText != String.Empty ? slideText : headerText);

            titleBubbleScript.BubbleAllUpdate(slideTextTemp, String.Empty, bubleAreaSize, false);
            TitleBubbleWidthUpdate(slideTextTemp);
        }

        /// <summary>
        /// Waits for the task's main voiceover and for the pause to end, then, after a second pause
        /// window, loads the current slide's own voiceover. It plays at once only while the task
        /// status is below Done.
        /// </summary>
        IEnumerator WhileMainVoiceOverPlay()
        {
            isMainVoiceOverPlaying = true;

            // The first second gives the main voiceover time to start before IsPlaying is polled.
            yield return new WaitForSeconds(1f);

            // Waiting for the main voiceover to finish, and for the task to be unpaused.
            while (CyvibexController.voiceOverAudio.IsPlaying() || _pause)
            {
                yield return null;
            }

            if (CyvibexController.voiceOverAudio)
            {
                CyvibexController.voiceOverAudio.StopAudio();
            }

            isMainVoiceOverPlaying = false;

            // isMainVoiceOverPlaying is cleared before this wait, so slide changes from here on
            // may already start their own voiceover.
            yield return new WaitForSeconds(1f);

            while (_pause)
            {
                yield return null;
            }

            // Only images with a voiceover path play one.
            if (task.images[selectedSlide].voiceoverAudioPath != null)
            {
                PlayNewVoiceOver(currStatus < TaskResult.Status.Done);
            }
            else
            {
                isMainVoiceOverPlaying = false;
            }
        }

        /// <summary>
        /// Swipes to the next slide and returns false when already on the last one. On arrival it
        /// sets the forward button timer for the last slide, hides the done panel, redraws the
        /// slide after the animation and updates title, zoom and voiceover.
        /// </summary>
        public override bool NextSlide()
        {
            Cyvibex.TaskScripts.Common.ItemAnim scr = bgDragArea.GetComponent<Cyvibex.TaskScripts.Common.ItemAnim>();
            // animToNextItemDrag returns -1 when there is no next slide; selectedSlide is then
            // pinned to the last index.
            selectedSlide = scr.animToNextItemDrag();
            if (selectedSlide == -1)
            {
                selectedSlide = bgWorkAreas.Length - 1;
                return false;
            }

            CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_");

            // The forward button's timer depends on the status only when the last slide is
            // reached.
            if (selectedSlide == (bgWorkAreas.Length - 1))
            {

                // With status Unknown the timer runs and its end calls SetViewed; with Done or any
                // other status it gets different fixed settings.
                if (currStatus == TaskResult.Status.Done)
                {
                    frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
                }
                else if (currStatus == TaskResult.Status.Unknown)
                {
                    frwButtonTScript
                        .SetCircleTimer(
                        15,
                        false,
                        CyvibexController.ButtonTypes.NoIcon
                    )
                    .OnEndTimer(
                        () =>
                        {
                            SetViewed();
                        }
                    );
                }
                else
                {
                    frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
                }

            }

            if (DonePanel.IsInstance && CurrStatus == TaskResult.Status.Done)
            {
                DonePanel.Instance.HidePanel(0.5f);
            };

            // Dots are redrawn only after the slide animation ends, so the scale tweens play on
            // the visible slide.
            scr.OnEndAnim(() =>
            {
                DrawImageLines(svgImages[selectedSlide]);

                GetNextStartDot();

            });

            UpdateTitleText(selectedSlide);
            SetZoomEnable(selectedSlide);


            // A slide voiceover replaces whatever is playing, but not while the main voiceover
            // coroutine is still running.
            if (task.images[selectedSlide].voiceoverAudioPath != null && !isMainVoiceOverPlaying)
            {
                CyvibexController.voiceOverAudio.StopAudio();

                PlayNewVoiceOver();
            }

            return true;
        }

        /// <summary>
        /// Mirror of NextSlide for moving back, returning false at the first slide; it sets the
        /// forward button timer on every move, based only on whether the task is Done.
        /// </summary>
        public override bool PrevSlide()
        {
            Cyvibex.TaskScripts.Common.ItemAnim scr = bgDragArea.GetComponent<Cyvibex.TaskScripts.Common.ItemAnim>();
            // -1 means there is no earlier slide, so selectedSlide is pinned to 0.
            selectedSlide = scr.animToPrevItemDrag();
            if (selectedSlide == -1)
            {
                selectedSlide = 0;
                return false;
            }

            // Holds for any valid slide index, so this runs on every successful move back.
            if (selectedSlide <= (bgWorkAreas.Length - 1))
            {
                if (currStatus == TaskResult.Status.Done)
                {
                    frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
                }
                else
                {
                    frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
                }
            }

            CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_");

            // As in NextSlide, the redraw waits for the end of the animation.
            scr.OnEndAnim(() =>
            {
                DrawImageLines(svgImages[selectedSlide]);

                GetNextStartDot();
            });

            UpdateTitleText(selectedSlide);
            SetZoomEnable(selectedSlide);

            if (task.images[selectedSlide].voiceoverAudioPath != null && !isMainVoiceOverPlaying)
            {
                CyvibexController.voiceOverAudio.StopAudio();

                PlayNewVoiceOver();
            }

            return true;
        }

        /// <summary>
        /// Loads the current slide's voiceover asynchronously, destroys the previous audio source
        /// before replacing it, routes the new one to the voice mixer group and plays it only when
        /// isPlay is true.
        /// </summary>
        private void PlayNewVoiceOver(bool isPlay = true) {
            Storage.GetAudioSource(task.images[selectedSlide].voiceoverAudioPath, source =>
            {
                // The old source is destroyed even when the new load returns null, which leaves no
                // voiceover source set.
                if (CyvibexController.voiceOverAudio.audioSource != null) CyvibexController.voiceOverAudio.audioSource.Destroy();
                CyvibexController.voiceOverAudio.audioSource = source;
                if (source != null)
                {
                    CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;
                    if (isPlay)
                    {
                        CyvibexController.voiceOverAudio.PlayAudio(false);
                    }
                }
            });
        }

        /// <summary>
        /// The done button only marks the task Done when it reports done.
        /// </summary>
        protected override void OnDoneButtonClick(bool isDone)
        {
            if (isDone)
            {
                isCorrectAllAnswers = true;
                CurrStatus = TaskResult.Status.Done;
            }
        }

        /// <summary>
        /// Handles a confirmation from the done bar: it marks the task fully viewed, clears the
        /// delayed done-panel flag and reports a positive answer.
        /// </summary>
        private void OnDoneBarEvent(bool isDone)
        {
            if (isDone)
            {
                currStatus = TaskResult.Status.FullyViewed;

                showDonePanelDelayedForOldNav = false;

                NotifyOnNewAnswerGiven(isDone, false);
            }
        }

        /// <summary>
        /// Keeps the done panel from showing at the same time as the done bar.
        /// </summary>
        private void OnDoneBarShownEvent()
        {
            if (DonePanel.IsInstance && !DonePanel.Instance.IsPanelHidden)
            {
                DonePanel.Instance.HidePanel(0.5f);
            }
        }

        /// <summary>
        /// Also removes the sharing dialog and the done bar created for this task.
        /// </summary>
        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();
            SharingDialog.Hide();
            DoneBar.DestroyGO();
        }

        /// <summary>
        /// Counts images whose every dot is connected, swaps a newly completed image's dots for its
        /// filled sprite with a sound and an elastic pop-in, and, once the task is loaded, reports
        /// the count and whether every image is complete.
        /// </summary>
        private void CheckAllCorrect()
        {
            int count = 0;

            // All slides are checked, not only the current one, so progress restored by LoadResult
            // completes other slides too.
            for (int i = 0; i < svgImages.Length; i++)
            {
                bool correct = true;

                foreach (Path p in svgImages[i].paths)
                {
                    foreach (DrawingDot point in p.points)
                    {
                        if (!point.Connected)
                        {
                            correct = false;
                        }
                    }
                }

                if (correct)
                {
                    // An active dot container means this image was not yet revealed, so the reveal
                    // runs once per image.
                    if (svgImages[i].baseObj.activeSelf)
                    {
                        // Play sound
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.magicMallet);

                        svgImages[i].baseObj.SetActive(false);
                        Vector3 sc = svgImages[i].sprite.transform.localScale;
                        // The sprite starts scaled down by PERCENT_WIDTH_TO_MOVE_IN and tweens
                        // back to its stored size.
                        svgImages[i].sprite.transform.localScale *= PERCENT_WIDTH_TO_MOVE_IN;
                        svgImages[i].sprite.SetActive(true);
                        svgImages[i].sprite.transform.DOScale(sc, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutElastic);
                    }
                    count++;
                }
            }

            // While loading, pictures may still be revealed, but no answer is reported.
            if (!IsLoaded)
                return;

            SelectedAnswCount = count;

            if (answerItemsAreaScrt != null)
                answerItemsAreaScrt.SetAnswerSelected(SelectedAnswCount, minAnswerCount, true);

            // The task counts as correct only when all images are complete; with 3 images and 2
            // finished, count is 2 and false is reported.
            NotifyOnNewAnswerGiven(count == svgImages.Length, false);
        }

        /// <summary>
        /// Stores the Connected state of every dot as text: one character per dot, "1" or "0", a
        /// ";" after each path and a newline after each image. An image with paths of 3 and 2 dots,
        /// all connected but the second, gives "101;11;" and a newline.
        /// </summary>
        public override void SaveResult()
        {
            if (PreviewMode || !_loaded)
            {
                return;
            }

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            // An existing result for this task is updated; otherwise a new one is created.
            TaskColorizeImageResult result = (TaskColorizeImageResult)LessonResult.GetTaskResult(task);

            if (result == null)
            {
                result = new TaskColorizeImageResult(task.taskId);
            }

            // The string is rebuilt from scratch on every save, in the order LoadResult reads it
            // back.
            result.paintColors = string.Empty;

            for (int i = 0; i < svgImages.Length; i++)
            {
                foreach (Path p in svgImages[i].paths)
                {
                    foreach (DrawingDot point in p.points)
                    {
                        result.paintColors += point.Connected ? "1" : "0";
                    }
                    result.paintColors += ";";
                }
                result.paintColors += "\n";
            }

            // Nothing is saved in preview mode or before loading finishes.
            SaveCurrentResult(result);
        }

        /// <summary>
        /// Applies a saved paintColors string to the dots built by LoadSvgToArea and returns true
        /// when its image count matches. Any path-count or dot-count mismatch stops with false,
        /// possibly after earlier paths were already applied. CheckAllCorrect runs whenever a saved
        /// result exists.
        /// </summary>
        private bool LoadResult()
        {
            bool res = false;

            TaskColorizeImageResult result = (TaskColorizeImageResult)LessonResult.GetTaskResult(task);

            if (result != null)
            {
                // Empty lines are dropped, so a trailing newline does not count as an image.
                string[] images = result.paintColors.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // With a different number of images nothing is applied and false is returned,
                // though completion is still checked below.
                if (images.Length == svgImages.Length)
                {
                    try
                    {
                        for (int i = 0; i < images.Length; i++)
                        {
                            string[] paths = images[i].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            
                            // A different number of paths for an image means the saved data does
                            // not fit this SVG.
                            if (paths.Length != svgImages[i].paths.Count)
                            {
                                Debug.Log("Load resut: result corrupted");
                                return false;
                            }

                            for (int j = 0; j < paths.Length; j++)
                            {
                                Path path = svgImages[i].paths[j];
                                // Each path's character count must equal its dot count.
                                if (path.points.Length != paths[j].Length)
                                {
                                    Debug.Log("Load resut: result corrupted");
                                    return false;
                                }
                                
                                // A path is complete only when its string contains no "0".
                                path.completed = !(paths[j].IndexOf('0') >= 0);
                                
                                // Remembers the index of the path's first dot so a connected last
                                // dot can point back to it; it stays 0 unless dot 0 is connected,
                                // which is the same index.
                                int startPoint = 0;
                                for (int k = 0; k < paths[j].Length; k++)
                                {
                                    if (paths[j][k] == '1')
                                    {
                                        path.points[k].Connected = true;
                                        if (path.points[k].first)
                                        {
                                            startPoint = k;
                                        }
                                        if(path.points[k].last)
                                        {
                                            // The saved link target is recomputed from the loaded
                                            // dot positions: the first dot for a last dot, the
                                            // next dot otherwise.
                                            path.points[k].targetPos = path.points[startPoint].transform.position;
                                        }
                                        else if ((k + 1) < path.points.Length)
                                        {
                                            path.points[k].targetPos = path.points[k + 1].transform.position;
                                        }

                                        // targetPos is stored with the slide's horizontal world
                                        // offset removed.
                                        path.points[k].targetPos.x -= svgImages[i].baseObj.transform.position.x;
                                    }
                                    else
                                    {
                                        path.points[k].Connected = false;
                                    }
                                }
                                svgImages[i].paths[j] = path;
                            }
                        }
                    }
                    catch (NullReferenceException ex)
                    {
                        Debug.Log("LoadResult: " + ex);
                    }

                    // A NullReferenceException during restore is logged and the result still
                    // counts as applied.
                    res = true;
                }
                // Reveals pictures that the restored data completes; no answer is reported yet
                // since the task is still loading.
                CheckAllCorrect();

            }
            else
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Outside automatic testing this defers to the base helper and returns false if it does.
        /// During automatic testing it instead shows a hand animation along the next unconnected
        /// run of the current slide, or points to the forward button when nothing is left.
        /// </summary>
        override protected bool AnimHelper()
        {
            // The base helper is not called during automatic testing.
            if (!HandHelper.isInAutoTest && !base.AnimHelper()) return false;

            if (HandHelper.isInAutoTest)
            {
                // i and point keep their last values after the loop, which the forward-button
                // check below reads.
                int i = 0;
                Path path = new Path();
                DrawingDot point = null;
                List<Vector3> dstPoints = new List<Vector3>();

                for (int pathNum = 0; pathNum < svgImages[selectedSlide].paths.Count; pathNum++)
                {
                    i = pathNum;
                    path = svgImages[selectedSlide].paths[pathNum];

                    // Display first unconnected point with next point position
                    for (int j = 0; j < path.points.Length; j++)
                    {
                        point = path.points[j];
                        if (!point.Connected)
                        {
                            // Collects the first unconnected run of the first path that has one,
                            // adding each dot and its link target while skipping consecutive
                            // duplicates. With A connected and B, C, D unconnected on an open
                            // path, it gives B, C, D.
                            if (dstPoints.Count <= 0 || dstPoints[dstPoints.Count-1] != point.transform.position) dstPoints.Add(point.transform.position);
                            if (point.last)
                            {
                                // The end of an open path has no outgoing segment, so the run
                                // stops there; a closed path's end adds the first dot as its
                                // target.
                                if (! point.lastClosed) { break; }

                                dstPoints.Add(path.points[0].transform.position);
                            }
                            else if (point.nextPoint != null)
                            {
                                dstPoints.Add(point.nextPoint.transform.position);
                            }
                        }
                        else if (dstPoints.Count > 0) break;
                    }

                    // Only one run is animated; later paths are ignored once positions were found.
                    if (dstPoints.Count > 0) break;
                }

                if (dstPoints.Count > 0)
                {
                    HandHelper.Instance.AnimHelperPath(dstPoints.ToArray(), false);
                }
                else if (i == svgImages[selectedSlide].paths.Count - 1 && point.last)
                {
                    // With nothing left to draw on the last path, the hand helper points to the
                    // forward button.
                    CyvibexController._LessonNavigation.AnimHelperToFwd(0.1f, false);
                }
            }

            return true;
        }
    }
}
