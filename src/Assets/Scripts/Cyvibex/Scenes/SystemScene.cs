/*
 * Runs a story-style system scene whose subclasses place the content. Start reads the task and
 * loads its screen areas. SetAreas hands each "bubble" area to SetBubbles and starts LoadTextures
 * for each "work" area. LoadTextures fetches the plain story images and sends each one to SetImage
 * or SetText, then calls LoadSpine. LoadSpine collects the spine and audio task objects and loads
 * any skeletons. Every branch ends with InitScene followed by SetTask, so a subclass can build its
 * scene knowing the images, texts and skeletons are in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Cyvibex.Common;
using Cyvibex.Events;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using static Cyvibex.TaskScripts.Common.SpineLoader;
using UnityEngine;
using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Scenes
{
    /// <summary>
    /// Base for system scenes, with virtual hooks (SetBubbles, SetImage, SetText, SetSpineGO,
    /// InitScene, OnStart) filled in by subclasses, and shared helpers for closing the scene and
    /// saving a reward score.
    /// </summary>
    public class SystemScene : TaskScript
    {
        protected GameObject bubbleObj;
        protected GameObject titleBubbleObj;
        protected GameObject subTitleBubbleObj;
        public bool isVoiceSystemScenes = false;
        public const string keyTitle = "TITLE";
        public const string keySubtitle = "SUBTITLE";
        public const string keyHint = "HINT";
        
        protected SkeletonAnimation skeletonAnimation;
        protected Spine.TrackEntry ti;
        protected SpineTask spineTask;
        /// <summary>
        /// Filled by LoadSpine from the task's "spine" objects and passed as an array to
        /// SpineTask.LoadSpineSkeletons.
        /// </summary>
        protected List<prSpine> lstSpines = new List<prSpine>();
        public List<TEventObjectAudio> soundsList = new List<TEventObjectAudio>();
        protected GameObject[] skeletonObjs;
        protected TaskAnimatedStory task;
        
        /// <summary>
        /// Indexed by each image's left-to-right position among the non-spine story images; the
        /// array is sized to all story images, so slots past the plain images stay null.
        /// </summary>
        protected GameObject[] taskAnswerImageObjs;

        /// <summary>
        /// Runs after the textures arrive. Each task object is checked against both type strings,
        /// so one whose type is neither is skipped. An id that does not parse leaves spineData.id
        /// at 0 through TryParse.
        /// </summary>
        protected void LoadSpine()
        {
            if (task.taskObjects != null && task.taskObjects.Length > 0)
            {
                // find spine object in task.taskObjects
                for (int i = 0; i < task.taskObjects.Length; i++)
                {
                    if (task.taskObjects[i].type == "spine")
                    {
                        prSpine spineData = new prSpine();
                        TEventObjectSpine sSpine = (TEventObjectSpine) task.taskObjects[i];
                        spineData.jsonPath = sSpine.jsonPath;
                        spineData.referenceHeight = sSpine.referenceHeight;
                        spineData.texturePaths = sSpine.texturePaths;
                        spineData.animationNames = sSpine.animationNames;
                        spineData.dataPath = sSpine.dataPath;
                        int.TryParse(sSpine.id, out spineData.id);
                        lstSpines.Add(spineData);
                    }
                    
                    if (task.taskObjects[i].type == "audio")
                    {
                        TEventObjectAudio audioObj = (TEventObjectAudio) task.taskObjects[i];
                        soundsList.Add(audioObj);
                    }
                }
            }
            else
            {
                // With no task objects there is nothing to load, so the scene is built at once.
                InitScene();
                SetTask();
                return;
            }
            
            if (lstSpines != null && lstSpines.Count > 0)
            {
                spineTask = gameObject.AddComponent<SpineTask>();
                // Loading is asynchronous. SetSpineGO is the callback, and through it InitScene
                // and SetTask run only after the skeletons exist.
                spineTask.LoadSpineSkeletons(lstSpines.ToArray(), null, null, new Vector2(1024, 1024), SetSpineGO);
            }
            else
            {
                InitScene();
                SetTask();
            }
        }

        /// <summary>
        /// Completion callback for spine loading. Overrides place the skeletons first and then call
        /// this base version so the scene is initialised afterwards.
        /// </summary>
        protected virtual void SetSpineGO(GameObject[] oSceletons, cSkeleton[] skeleton)
        {
            InitScene();
            SetTask();
        }
        
        protected virtual void SetBubbles(Task.Area areaData, int i)
        {
        }

        private void Start()
        {
            isVoiceSystemScenes = Features.HasFlag("enableSysScenesVoiceover");
            // A task that is not a TaskAnimatedStory, or no task at all, stops setup here; no
            // areas load and OnStart is not called.
            task = (TaskAnimatedStory) InitCurrentTask();
            if (task == null) return;
            LoadTaskAreas(SetAreas);
            StarScorePanel.Instance.HidePanel();
            
            OnStart();
        }

        protected virtual void OnStart()
        {
        }
        
        /// <summary>
        /// Bubble areas are handled in a first pass over every area before any texture load begins.
        /// The object is then pushed to z = -10 in local space.
        /// </summary>
        protected void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "bubble")
                {
                    SetBubbles(areasData[i], i);
                }
            }
            
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    // Runs once per "work" area, so two work areas would load the textures twice.
                    LoadTextures();
                }
            }

            Vector3 temp = transform.localPosition;
            temp.z = -10;
            transform.localPosition = temp;
        }
        
        /// <summary>
        /// Skips images that carry a storySpine and orders the rest by position.x, ascending.
        /// Example: with three story images, one of them a spine, storyImg holds two, texturePaths
        /// has length 3 and its last entry stays null.
        /// </summary>
        private void LoadTextures()
        {
            List<storyImage> storyImg = new List<storyImage>();
            string[] texturePaths = new string[task.storyImages.Length];
            for (int i = 0; i < task.storyImages.Length; i++)
            {
                if (task.storyImages[i].storySpine == null)
                {
                    storyImg.Add(task.storyImages[i]);
                }
            }

            // The comparer returns -1 only when obj1 lies strictly left of obj2, and 1 in every
            // other case, so images sharing an x have no fixed relative order.
            storyImg.Sort( delegate(storyImage obj1, storyImage obj2)
                {
                    if (obj1.position.x < obj2.position.x)
                    {
                        return -1;
                    }

                    return 1;
                }
            );
            for (int i = 0; i < storyImg.Count; i++)
            {
                texturePaths[i] = storyImg[i].imagePath;
            }

            taskAnswerImageObjs = new GameObject[texturePaths.Length];
            Storage.GetTextures(texturePaths, delegate(Texture2D[] textures)
            {
                for (int i = 0; i < storyImg.Count; i++)
                {
                    // A texture that is missing or only 1 pixel wide is treated as text content,
                    // so the entry goes to SetText instead of becoming an image.
                    if (textures[i] != null && textures[i].width > 1)
                    {
                        SetImage(textures[i],storyImg[i],i);
                    }
                    else if(storyImg[i] != null)
                    {
                        SetText(storyImg[i]);
                    }
                }

                // Spine loading starts only after every texture has been handled, which keeps
                // InitScene from running before taskAnswerImageObjs is filled.
                LoadSpine();
            });
        }
        protected virtual void SetImage(Texture2D texture, storyImage storyImg ,int idx)
        {
            
        }

        protected virtual void SetText(storyImage storyImg)
        {
            
        }
        
        /// <summary>
        /// Whatever the caller passes, hints are forced hidden and voiceover is suppressed, and
        /// base.RunTask always receives false.
        /// </summary>
        public override void RunTask(bool isRunPlayVoiceover = true)
        {
            forceHintHide = true;
            forceNotToPlayVoiceover = true;
            base.RunTask(false);
        }
        
        protected virtual void InitScene()
        {
        }

        // to be set for each scene
        protected virtual string sceneName()
        {
            return "system";
        }
        
        protected void CloseSceneNoAction(bool isRestart = false)
        {
            GoHome(isRestart);
        }

        /// <summary>
        /// Reports the outcome to the main controller but leaves the scene open.
        /// </summary>
        protected void ActionOnScene(bool isHelping, string response = "", string param = "")
        {
            CyvibexController.mainScript.OnSystemSceneEnd(sceneName(), isHelping, response, param);
        }

        /// <summary>
        /// Same report as ActionOnScene, followed by leaving the scene.
        /// </summary>
        protected void CloseScene(bool isHelping, string response = "", string param = "", bool isRestart = false)
        {
            CyvibexController.mainScript.OnSystemSceneEnd(sceneName(), isHelping, response, param);
            GoHome(isRestart);
        }

        protected void GoHome(bool isRestart = false)
        {
            // Clearing _loaded makes subclass Update loops stop at once, so a close is not
            // triggered again while the delay runs.
            _loaded = false;
            StartCoroutine(GoHomeWithBlurIe(isRestart));
        }

        IEnumerator GoHomeWithBlurIe(bool isRestart)
        {
            float time = 0.4f;
            // Waits 0.2 s (half of 0.4) before the controller restarts the lesson or returns home.
            yield return new WaitForSeconds(time / 2);

            CyvibexController.mainScript.RestartLessonOrGoHome(isRestart);
        }
        
        /// <summary>
        /// Reuses the task's stored result if one exists, otherwise creates a new one for this
        /// taskId, then adds the extra score, saves, and refreshes the diamond display.
        /// </summary>
        protected void AddScoreAndSave(int rewardedScore)
        {
            result = (TaskAnimatedStoryResult) LessonResult.GetTaskResult(task);

            if (result == null)
            {
                result = new TaskAnimatedStoryResult(task.taskId);
            }

            AddTaskAdditionalScore(rewardedScore);
            SaveCurrentResult(result);
            DiamondScorePanel.Instance.UpdateScore();
        }

        public override void SaveResult()
        {
            
        }

        public void LoadResult()
        {
            
        }

        private TaskAnimatedStoryResult result;
    }

}
