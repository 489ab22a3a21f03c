#define BUILD_FOR_IPAD
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.TaskBehaviours;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.IO;
using Cyvibex.Common;
using Cyvibex.L10n;
using Cyvibex.Models.Tasks;

using Cyvibex.Controllers;
namespace Cyvibex.Scenes
{
	public class LessonScene : GenericScene {
		#region public fields

   		public Lesson lesson;

		private DisplayLessonScreen lessonScreen;
		public DisplayLessonScreen LessonScreen {
			get { return this.lessonScreen; }
			set { this.lessonScreen = value; }
		}
		
		GameObject taskObj;
		GameObject previewTaskObj;

		// thumbnails
		public ThumbnailsWidgetBase thumbnailsWidget;

        //  task stack
        Stack<int> tasksStack = new Stack<int>();

		bool bEffTransition = true;
		ButtonS retryButton;

		[HideInInspector]
		public string nameBaseTumbN = "";		// name base for thumbnails

		public GameObject systemSceneBackGrdObj = null;

		public Hashtable notDoneTasksAutoTestList = new Hashtable();

		public bool isRegularLessonCreated = false;
		public int lastAllAdditionalScore = 0;
		public bool isCreateNewResult;
		public int lastCurrLessonScore = 0;
		public bool isPrevResultScene;
		public string infoStr = "";
		#endregion //public fields

		#region private fields
        bool isLoadingTask = false;
		GameObject scrShotSprite;
		Coroutine doStartTaskCo = null;
		DownloadScript downloadScript;
		Coroutine doLoadingTaskCo = null; // for stopping loading task
		#endregion //private fields


		public void TasksStackPush(int taskId)
		{
			if(tasksStack.Count == 0 || tasksStack.Peek() != taskId)
				tasksStack.Push(taskId);
		}
		public int TasksStackPop { 
			get { 
				CyvibexController._LessonScene.tasksStack.Pop(); //pop current
				if (CyvibexController._LessonScene.tasksStack.Count > 0)
					return CyvibexController._LessonScene.tasksStack.Pop(); //pop previous to create task with that number
				else
					return -1; 	// error
			} 
		}

		// The factory method
		public static LessonScene CreateInstance (Transform parentTrf, bool isSystemLesson = false)
		{
			var gameObject = new GameObject("LessonScene");
			gameObject.transform.SetParent (parentTrf);
			gameObject.transform.localPosition = Vector3.zero;
			var instance = gameObject.AddComponent<LessonScene> ();
			CyvibexController._LessonScene = instance;
			instance.CreateObj (isSystemLesson);
			return instance;
		}

		public static void DestroyInstance (bool cleanFlags = true)
		{
			if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.gameObject != null) {
				if (cleanFlags) {
					CyvibexController._LessonScene.lesson.showCantReadHiddenTasks = false;
				}
				CyvibexController._LessonScene.CleanupTask ();

				// Save all lang scores
				Scores.SaveScoreJsonToLocal();

				LessonResult.currentLessonResult = null;

				TaskUtils.DestroyTrf(CyvibexController._LessonScene.transform);
				CyvibexController._LessonScene = null;

                LessonNavigation.DestroyInstance();

                CyvibexController._LessonNavigation = null;
                CyvibexController._NavigationBar = null;
            }
        }

        void OnDestroy()
        {
        }

        #region MonoBehaviour functions

        void Update () 
		{
			if (retryButton != null && retryButton.IsUpCheckOnce) {
				GameObject no_net = base.transform.Find("NetworkError").gameObject;
				if (no_net != null) {
					Destroy(no_net);
				}
				InitializeScene();
			}
		}

		#if BUILD_FOR_IPAD
		//----------------------------------------------------------------------------
		void OnEnable()
		{
			AppStateController.OnAppStateChangeEvent += OnApplicationStateChange;
		}
		//----------------------------------------------------------------------------
		void OnDisable()
		{
			AppStateController.OnAppStateChangeEvent -= OnApplicationStateChange;
		}
		//----------------------------------------------------------------------------
		void OnApplicationStateChange(bool isBackground, string flavor)
		{
            if ((isBackground) && (taskObj != null))
            {
                LessonResult.SaveTaskResultToLocal();
                Scores.SaveScoreJsonToLocal();
                AutoTest.isInterupt = true;
            }
        }
		#endif // BUILD_FOR_IPAD
		#endregion // MonoBehaviour functions

		#region private functions

		private void ResultDialogClick(int btnId) 
		{
            if (btnId == 0)
            {
                Dbg.LogDebug("ResultDialogClick  CurrentLangTotalScore = " + Scores.currLangScores.CurrentLangTotalScore.ToString() +" - "+ lastCurrLessonScore.ToString() +" = "+ (Scores.currLangScores.CurrentLangTotalScore- lastCurrLessonScore).ToString(), Color.green);

                // No new result lesson
                LessonResult.CreateNewLessonResult(lesson.number);
                isCreateNewResult = true;
            }

            if (btnId == 1) {
				// go to home screen
				CyvibexController._LessonNavigation.GoHome ();
			}

			DialogM.Destroy();
        }

		private bool CheckLessonResult() 
		{
			bool isAlreadyCreated = false;

			if (lesson != null)
			{
				if (LessonResult.currentLessonResult == null)
				{
					// Check if already done
					if (LessonResult.ReadFromLocalByLesson(lesson.number)) {
						isAlreadyCreated = true;
					} else {
						lastCurrLessonScore = Scores.currLangScores.GetUniversalScoreByLessonNum(lesson.number);
						Dbg.LogDebug("Lesson CreateObj  currLessonScore = " + lastCurrLessonScore.ToString(), Color.green);
						if (lastCurrLessonScore > 0 && !Settings.LoadAllFromWeb) {
							var btnsList = new string[]{ Localization.Translate("ReplayLesson"), Localization.Translate("Cancel") };
							if (DialogM.Show("info", Localization.Translate("NoLessonResult"), Localization.Translate("NoLessonResultDescription"), btnsList)) {	
								DialogM.SubscribeToButtonClick(ResultDialogClick);	
							}
						} else {	
							// no score - create new result empty
							isCreateNewResult = true;
							LessonResult.CreateNewLessonResult(lesson.number);														
						}
					}
				}
			}

			return isAlreadyCreated;
		}


		private void CreateObj(bool isSystemLesson) 
		{     
			// Save current lesson result
			lesson = Lesson.GetCurrent ();

			// Check result
			bool isAlreadyCreated = CheckLessonResult();
           
			// Keep Lesson numbers in the history of lessons
			if (!isSystemLesson) {
				isRegularLessonCreated = true;
				ScorePanel.ShowLessonProgressInd (true);
                CyvibexController.backgrdMusicController.FixMusicOnState();
            }

            if (NaviBar.IsInstance)
            {
                NaviBar.DestroyInstance();
            }
            if (LessonNavigation.IsInstance)
            {
                LessonNavigation.DestroyInstance();
            }

            InitializeScene ();

			// Update result
			if (isAlreadyCreated && Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel (lesson.number).score == 0) {
				// save
				LessonResult.currentLessonResult.SaveToLocal ();

				// Update Score
				Scores.currLangScores.CurrentLangTotalScore += LessonResult.currentLessonResult.score;
				if (StarScorePanel.Instance != null)
					StarScorePanel.Instance.SetScoreText(Scores.TotalScores);
			}

			// Load results
			LessonResult.CheckTasksVers(lesson);
		}

		private void InitializeScene()
		{
            CyvibexController.ShowLoadingIndicator();

            if (CyvibexController.mainScript.jumpToLessonNo != 0 && CyvibexController.mainScript.jumpToTaskId >= 0) {	// special case - jumping to a specific lesson and maybe to a task from a push notification
				CyvibexController.mainScript.jumpToLessonNo = 0;	// reset the external jump flag so we don't do this again next time we open the app
				if (Lesson.Count <= 0 || lesson == null) {
					GetLessonsJson (Storage.GetLessonsJsonPath (Settings.Language, Settings.Level), Lesson.currentNumber);
				} else {
					if (CyvibexController.mainScript.jumpTimestamp > 0) {
						Storage.GetStringWithTs(lesson.jsonPath, CyvibexController.mainScript.jumpTimestamp, JumpToTask);
					} else {
						Storage.GetString(lesson.jsonPath, JumpToTask);
					}
				}
			} else {
                LessonScoreStars.jumpToTaskId = CyvibexController.mainScript.jumpToTaskId;
				CyvibexController.mainScript.jumpToLessonNo = 0;
				CyvibexController.mainScript.jumpToTaskId = 0;
				if (lesson == null) {
					Debug.LogWarning ("No current lesson found, loading lesson list.");
					CyvibexController.LoadHome(false);
					return;
				}
				lesson.isPart = false; // doesn't matter that we say it's part if it's not, and for this let's refresh with the whole task list
				lesson.GetLessonJson((string json) => { // needs to happen synchronously so the flags are correctly set while the scripts go through 'Awake'
					if (string.IsNullOrEmpty(json) == false) {
						if (!lesson.UpdateFromJson (json, Lesson.TaskParsing.FullTaskParsing)) {
							Debug.LogWarning ("Damaged lesson JSON!!");
							CyvibexController.LoadHome(false);
							return;
						}
						InitSceneObjects ();
						StartLesson ();
					} else {
						DownloadScript.DownloadFailedCheckNetworkMessage ("empty json", false);
					}
				}); 
			}
			if (lesson != null) {
				HomeScene.lessonNumberLast = lesson.number;
			}
		}

		void InitSceneObjects() 
		{
			CyvibexController._NavigationBar = NaviBar.Instance;
			CyvibexController._NavigationBar.lesson = lesson;

			CyvibexController._LessonNavigation = LessonNavigation.Instance;
            LessonNavigation.Instance.Init(lesson, base.transform);

			// create task object holder
			taskObj = new GameObject("Task");
			taskObj.transform.SetParent(base.transform);
			taskObj.transform.localPosition = new Vector3(0, 0, 0);
			taskObj.AddComponent<CurrentTask>();
			taskObj.SetActive(false);

			Task.LoadTasksViews ();

			// clear preview task
			previewTaskObj = null;
		}

		private void StartLesson(bool bForce = false) {
			if (CyvibexController.unloadUnusedAssetsNewMode) {
				DoStartLesson();
			} else {
				StartCoroutine(DoStartLessonIe(bForce));
			}
		}

		IEnumerator DoStartLessonIe(bool bForce) 
		{
			DoStartLesson();
			AsyncOperation op = Resources.UnloadUnusedAssets ();
			yield return new WaitForSeconds (0.01f);
			while (!op.isDone) {
				yield return 0;
			}
			Resources.UnloadUnusedAssets ();
			yield return null;
		}
		
		private void DoStartLesson() {
			// This lesson is no longer new, so remove the balloon on the home button
			lesson.IsNew = false;
            lesson.IsNewlyPublished = false;
			Lesson.SavePreviouslyPublishedList ();
            	
			// Set last lesson played#. This is saved to local storage and sent to the server periodically
            lesson.lessonStartTime = Time.time;	// don't count the time used for decision on balloon placement

            LessonResult lr = LessonResult.currentLessonResult;

            int score = 0;
            int addScore = 0;

            bool isDone = LessonResult.IsDoneOrEmpty(lesson.number);

            if (lr != null)
            {
                score = lr.score;
                addScore = lr.additionalScore;
            }
            
			//set the settings to the same as the current entered lesson
			if (!lesson.isSystem) {
				Settings.LastTaskId = 0;
				Settings.LastLessonId = lesson.number;
				Main.lastActiveTask 		= 0;
				Main.lastActiveTaskType 	= "";
				Main.lastActiveLesson 		= lesson.number;
			
				//send an analytics event			
				Main.LessonStarted (lesson);
                Dictionary<string, object> lessonParams = new Dictionary<string, object> {
                    { "lessonID", lesson.number.ToString() },
                    { "language", lesson.language },
                    { "level", Settings.LevelOfDifficulty },
                    { "lessonScore", score },
                    { "lessonIsDone", isDone?"true":"false" },
                    { "additionalScore", addScore },
                    { "teamTag", Lesson.currentTag }
                };
                if (!string.IsNullOrEmpty(lesson.GetBTIdString))
                    lessonParams.Add("btLessonID", lesson.GetBTIdString);
                Main.SendEvent("startLesson", lessonParams);
			}
			
			// tumbnails
			nameBaseTumbN = "L" + lesson.Index.ToString() + "_Task_";

			PlayLessonBackgrdMusic(lesson.backgroundMusicName);
			ShowLessonInfo();
			lesson.ResetCurrentTask();
			if (lr != null)
			{
				// fix scores
				lr.UpdateScoreAndIsDone(false);
				StarScorePanel.Instance.SetScoreText(Scores.TotalScores);
				StarScorePanel.Instance.UpdateScore();
			}

            DiamondScorePanel.Instance.UpdateScore();
		}
		private void PlayLessonBackgrdMusic(string lessonMusicName) 
		{
			if (Settings.HasFlag(CyvibexController.ForceBgMusicFlag)) {
				return;
			}
 			string tagbgMusic = lesson.GetTagProp().bgMusicPath;

            string path = string.IsNullOrEmpty(lessonMusicName) ? (string.IsNullOrEmpty(tagbgMusic)? string.Empty : tagbgMusic)
            : lesson.audiosPath + lessonMusicName;
			CyvibexController.backgrdMusicController.PlayBackgrdMusicByPath(path);
		}
		
		//bool isShowDonePanelOnDone is false for TaskAb, TaskBa. used in TaskSW
		public IEnumerator StartTask(int taskIdx, CyvibexController.TransitionMode transMode, bool isShowDonePanelOnDone)
		{
			CyvibexController.soundControl.UnPauseAudio ();
			if(!isLoadingTask)
			{
				isLoadingTask = true;
				doStartTaskCo = StartCoroutine(DoStartTask(taskIdx, transMode, isShowDonePanelOnDone));
				yield return doStartTaskCo;
			}
			doStartTaskCo = null;
		}

		public void StopTaskStarting()
		{
			if (doStartTaskCo != null) {
				StopCoroutine(doStartTaskCo);
				doStartTaskCo = null;
			}
			if (doLoadingTaskCo != null) {
				StopCoroutine(doLoadingTaskCo);
				doLoadingTaskCo = null;
			}
			if (scrShotSprite != null) {
				Destroy(scrShotSprite);
			}
			if (downloadScript != null) {
				downloadScript.StopDownloadingAudio();
			}
			isLoadingTask = false;
			CyvibexController.HideLoadingIndicatorSimple();
		}
		
		//--------------------------------------------------------------------------
		public IEnumerator DoStartTask(int taskIdx, CyvibexController.TransitionMode transMode, bool isShowDonePanelOnDone) 
		{
			//check for audio and stop if exist
			if (CyvibexController.soundControl) {
				CyvibexController.soundControl.StopAudio();
			}
			if (CyvibexController.voiceOverAudio) {
				CyvibexController.voiceOverAudio.StopAudio();
			}

            if (CyvibexController.IsMovieMode)
			{
                transMode = CyvibexController.TransitionMode.None;
			}
			CyvibexController.mainScript.ShowLoadingIndicator();

			//show the loading TransScreen here for making a Screenshot from TaskScreen
			if (transMode == CyvibexController.TransitionMode.Norm) {
				yield return new WaitForEndOfFrame ();	// needed in order to not shared the transition screen when capturing the screenshot below
				var tex = TextureUtils.GetScreenshot ();
				if (tex != null) {
					scrShotSprite = TaskUtils.CreateSpriteQuad (tex, new Vector2 (CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe));
					scrShotSprite.transform.SetParent (transform);
					Vector3 pos = scrShotSprite.transform.position;
					pos.x = -1;
					pos.y = 1;
					pos.z = -350; 
					scrShotSprite.transform.position = pos;
				}
			}

			GetCurrentTaskScript();
			TransitionScreen.Instance.Show(false);	// overlays the screenshot, so the original task's contents are no longer visible

			yield return null;				// let the screens render before continuing

			// start the important task loading coroutine and wait for it to complete
			doLoadingTaskCo = StartCoroutine(DoLoadingTask(taskIdx,0,isShowDonePanelOnDone));
			yield return doLoadingTaskCo;

			// process and destroy screenshot if exist 
			if (TransitionScreen.isGameObject)
				TransitionScreen.Instance.Hide(0.4f);
			doStartTaskCo = null;
		}
		
		
		//--------------------------------------------------------------------------
		IEnumerator DoLoadingTask(int taskIdx, float delay = 0, bool isShowDonePanelOnDone = true) 
		{
			// any flags that don't need to go through Awake() are set here first

			int currentTaskIdx = lesson.GetCurrentTaskIndex ();
			
			bool isLoadingFail = false;
			
			CleanupResultInfo();
			
			CleanupTask();
			
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}
			
			lesson.SetTaskByInxAsCurrent (taskIdx);
			Task task = lesson.GetTaskByIndex(taskIdx);
			Task.CurrentTask = task;

			if (task == null) {
				Debug.LogWarning ("!!! no current task" + "  -> LoadHome");
				isLoadingFail = true;
				CyvibexController.LoadHome (false);
				isLoadingTask = false;
				CyvibexController.HideLoadingIndicatorSimple();
				doLoadingTaskCo = null;
				yield break;
			}
			
			// Add gameobject to store this task (which prefab we load next)
			var ct = taskObj.GetComponent<CurrentTask>();
			ct.task = task;
			TasksStackPush(ct.task.taskId);

			CyvibexController.ShowLoadingIndicator(bEffTransition);
			Task previewTask = (previewTaskObj != null) ? previewTaskObj.GetComponent<CurrentTask>().task : null;
			// add behaviour
			if(previewTaskObj == null || task != previewTask)
			{
				BackController.Push (BackController.SceneType.Lesson, lesson.number, task.taskId);
				CleanupPreviewTask();

				float elapsedTime = 0f;
				
				var taskBehaviour = System.Type.GetType("Cyvibex.TaskBehaviours.Task" + task.type.ToCamelCase() + "Behaviour");
				if (taskBehaviour == null) {
                    taskBehaviour = System.Type.GetType("Cyvibex.TaskBehaviours.TaskErrorBehaviour");
				}
				
				TaskBehaviour task_behaviuor_cs = (TaskBehaviour)taskObj.gameObject.AddComponent(taskBehaviour);
				task_behaviuor_cs.InitTb();
				CyvibexController._NavigationBar.ResetButtonsMode();
				while(CyvibexController.mainScript.IsLoadingIndicatorActive())
				{
					yield return null;
					elapsedTime += Time.deltaTime;
					
					if(elapsedTime > 120f)
						break;
				}
				
				if(elapsedTime > 120f)
				{
					Debug.LogWarning("!!! Can't load task object!" + " -> LoadHome");
					isLoadingFail = true;
				}
				
				if(elapsedTime > 2f)
					elapsedTime = 2f;
				
				var taskScript = CyvibexController._LessonScene.GetCurrentTaskScript();
				CyvibexController._LessonNavigation.currentTaskScrpt = taskScript;
				taskScript.isShowDonePanelOnDone = isShowDonePanelOnDone;
				
				// destroy screenshot after loading all
				if (scrShotSprite != null) {
					Destroy(scrShotSprite);
				}
				
				// stop animation
                yield return StartCoroutine(HideTransitionScreen());				
			}
			else 
			{
				if (previewTaskObj.name == "PreviewTask") 
				{
					taskObj.name = "PreviewTask";
					taskObj.transform.localPosition = new Vector3(0, 0, 1000);
					
					previewTaskObj.name = "Task";
					previewTaskObj.transform.localPosition = new Vector3(0, 0, 0);
					Destroy(previewTaskObj.GetComponent<Canvas>());
					
					var newState = previewTaskObj.GetComponentInChildren<TaskScript>();
					if (newState != null)
					{
						newState.SetPause(false);
						newState.SetTask();
					}
				} 
				else
				{
					taskObj.name = "Task";
					taskObj.transform.localPosition = new Vector3(0, 0, 0);
					
					previewTaskObj.name = "PreviewTask";
					previewTaskObj.transform.localPosition = new Vector3(0, 0, 1000);
					
					var newState = CyvibexController._LessonScene.GetCurrentTaskScript();
					if (newState != null)
					{
						newState.SetPause(false);
						newState.SetTask();
					}
				}
			}

			if (isLoadingFail) {
				CyvibexController.LoadHome (false);
			} else {
				// load voiceover audio asynchronously
				if (task.voiceoverAudioPath != null) {
                    downloadScript = Storage.GetAudioSource(task.voiceoverAudioPath, (source) => {
						if (CyvibexController.voiceOverAudio.audioSource != null) {
							CyvibexController.voiceOverAudio.audioSource.Destroy();
						}
						CyvibexController.voiceOverAudio.audioSource = source;

						if (CyvibexController.voiceOverAudio.audioSource == null) {
							Debug.LogWarning ("Storage.GetAudioSource return NULL!");
							return;
						}
						CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;
					});
				}
			}

			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			isLoadingTask = false;
			CyvibexController.HideLoadingIndicatorSimple();

			doLoadingTaskCo = null;
		}
		
		//--------------------------------------------------------------------------
		IEnumerator HideTransitionScreen()
		{
			var taskScript = GetCurrentTaskScript();
			if (TransitionScreen.isGameObject != null) {
                yield return StartCoroutine(Cyvibex.Handlers.TransitionScreen.Instance.HideRewardAndDonePanel());
            }
			else {
                yield return null;
			}
			// Activate the task
			if (taskScript != null)
            {
				taskScript.RunTaskSafe();
			}
			if (TransitionScreen.isGameObject != null)
			    TransitionScreen.Instance.Hide (0.4f);

			CyvibexController.HideLoadingIndicator();
        }

		public void SetPauseTaskAndNavi(bool value)
		{
            SetPauseTask(value);

            if (TransitionScreen.isGameObject != null)
            {
			    TransitionScreen.Instance.SetPause(value);
            }
        }

		void CleanupResultInfo()
		{
			if (lessonScreen != null)
			{
				TaskUtils.DestroyTrf (lessonScreen.transform);
				lessonScreen = null;
			}
			if(!taskObj.activeSelf)
				taskObj.SetActive(true);
		}

		public void ShowLessonInfo(CyvibexController.TransitionMode transitionMode = CyvibexController.TransitionMode.Norm)
		{
			StartCoroutine(DoShow("LessonInfo", transitionMode));
		}
		
		public void BeforeLeavingLesson()
		{
			if(!lesson.isSystem)
			{
				CyvibexController.mainScript.ResetLastLessonId();

				if(lesson.GetCurrentTaskIndex() == -1) // beforeLeavingTask wasn't called earlier
				{
					//save result
					var res = LessonResult.currentLessonResult;
					if(res != null)
					{
						int score = Scores.currLangScores.GetUniversalScoreByLessonNum(lesson.number);
					    //  Leaving the Lesson Will Handle the Done
						//      Lost Stars if did not Earned enough done task but done lesson.
						res.UpdateScoreAndIsDone(false, true); 
						if(Scores.currLangScores.GetUniversalScoreByLessonNum(lesson.number) != score)
						{
							string str = Scores.GetLevelsScoresString(res);
							if(!string.IsNullOrEmpty(str))
								Scores.currLangScores.SaveCurrentLangScoreByLessonNum(lesson.number, str);
						}
					}
				}
				// else we are in the middle of a task so the results data was already saved to file
				// but will have to be saved again when the next task gets loaded
			}
		}
		
		public void SaveTaskScoreToTotal(Task task) 
		{       // save task res to total score if task want
			if(task != null && task.points > 0 && !task.isScoreAdded)
			{
				task.isScoreAdded = true;
				Scores.currLangScores.CurrentLangTotalScore += task.points;
			}
		}

		public int SaveTaskGroupResult(Task task, TaskScript taskScript)
		{
			int addScore = 0;
			Task groupTask = task.lesson.GetTaskById(task.belongsToGroupId);
			if(groupTask != null)
			{
				addScore = groupTask.points;

				TaskResult taskResult = LessonResult.GetTaskResult(task.belongsToGroupId, lesson);
				if(taskResult != null)
				{
					taskResult.status = (taskScript.CurrStatus == TaskResult.Status.NotDone)? TaskResult.Status.FullyViewed : taskScript.CurrStatus;
					if(taskResult.status == TaskResult.Status.Done)
					{
						SaveTaskScoreToTotal(groupTask);
					}
					LessonResult.AddTaskResult(groupTask, taskResult, false);
				}
			} else
			{
				Dbg.Log("SaveTaskGroupResult()   groupTask = null!  task.belongsToGroupId = " + task.belongsToGroupId, Color.yellow, false);
			}
			return addScore;
		}
		
		public int taskIdxPrev = -1;

		//---------------------------------------------------------------
		public void BeforeLeavingTask(bool isShowScore = false) 
		{
			if(lesson == null)
				return;
			
			taskIdxPrev = lesson.GetCurrentTaskIndex();
			if(lesson == null || taskIdxPrev == -1)
				return;
			
			CyvibexController._LessonNavigation.AnimHelperToFwdStop();
			
            // Before leaving this task store the result of this task			
            var taskScript = GetCurrentTaskScript();
            if(taskScript != null)
            {
                taskScript.BeforeLeavingTask();
                isPrevResultScene = BackController.isLastResultScene;
            }
			
			Task curentTask = (taskScript != null)? taskScript.CurrentTask : null;
			//if the task notify if ended we save result
			if(isSaveResult && taskScript != null)
			{
				taskScript.SaveResult();
			} else if(taskScript != null) {
			    Scores.currLangScores.CurrentLangTotalAdditionalScore += taskScript.TaskAdditionalScoreForGlobal;
			    taskScript.TaskAdditionalScoreForGlobal = 0;
			}
			
			if(NaviPanel.IsInstance)
            {                
                NaviPanel.Instance.SubscribeOnHiddenPanelEvent(null);
            }

            CyvibexController._LessonNavigation.currentTaskScrpt = null;
            
            LessonResult lr = LessonResult.currentLessonResult;
			if(curentTask != null && lr != null)
			{
				lr.SaveToLocal();
                Scores.SaveScoreJsonToLocal();
			}
			if(Settings.AutoTest && curentTask != null)
			{
				if(!AutoTest.tasksList.Contains(curentTask.taskId))
					AutoTest.tasksList.Add(curentTask.taskId);
				if(!AutoTest.lessonsList.Contains(lesson.number))
					AutoTest.lessonsList.Add(lesson.number);
			}
		}
		
		public bool isSaveResult = true;
		
		public void UpdateScoreAndPanels(TaskScript taskScript, bool isAmimate = true, bool forceNotShow = false)  
		{
			
			Task task = (taskScript != null) ? taskScript.CurrentTask : null;
			
			//save Result for Subtasks,Advanced Tasks too
			if(taskScript != null && task != null && task.belongsToGroupId > -1 && task.gotoTaskId == -1)
			{ 				
				SaveTaskGroupResult(task,taskScript);
			}
			
			bool isShowStarScorePanel=false;
			LessonResult lr = LessonResult.currentLessonResult;
			if(lr != null)
			{
				lr.UpdateScoreAndIsDone(false);
			}
			
			if(taskScript != null)
			{
				if(taskScript.CurrentTask != null && taskScript.bShowStarScoreOnExit && taskScript.CurrentTask.gotoTaskId == -1)
				{
					isShowStarScorePanel = true;
				} else if(taskScript.bShowCrystallScoreOnExit) {
					isShowStarScorePanel = true;
				}
			}
			
			//we cant change current result score after showPanel becouse it will be shown wrong
			
			if(isShowStarScorePanel && lr != null && !forceNotShow)
			{
				StarScorePanel.Instance.ShowPanel(false);                
                if (taskScript.AnswerItems == null || taskScript.AnswerItems.answerItemObjs == null)
                {
                    StarScorePanel.Instance.UpdateScore();
                    DiamondScorePanel.Instance.UpdateScore();
                }
            }
			
		}
		
		public void ShowResult(CyvibexController.TransitionMode transitionMode = CyvibexController.TransitionMode.Norm)
		{
			StartCoroutine(DoShow("Result", transitionMode));
		}
		
		public IEnumerator DoShow(string prefName, CyvibexController.TransitionMode transitionMode) 
		{

            CyvibexController.ShowLoadingIndicator();
            if ((VideoScreen.IsInstance) && (!VideoScreen.Instance.isPortrait()))
            {
                yield return StartCoroutine(CyvibexController._LessonNavigation.SetOrientPartraitIe());
            }

            DoStopEffects();

            int taskIdx = lesson.GetCurrentTaskIndex ();

            if (TransitionScreen.Instance.lessonScoreStars != null) {
                TaskUtils.DestroyTrf(TransitionScreen.Instance.lessonScoreStars.transform);
				TransitionScreen.Instance.lessonScoreStars = null;
			}

			TaskScript taskScript = CyvibexController._LessonScene.GetCurrentTaskScript();

			// Clean all task
			CleanupTask();
			if (taskIdx > -1) {
				lesson.ResetCurrentTask ();
			}
			
            foreach (Transform child in taskObj.transform) {
                Destroy(child.gameObject);
            }
			
			if(taskObj != null)
				taskObj.SetActive(false);
			
			lessonScreen = DisplayLessonScreen.CreateInstance(transform, (prefName == "Result"));

			if(prefName == "LessonInfo")
				BackController.Push (BackController.SceneType.LessonInfo, lesson.number, -1);
			else if(prefName == "Result")
				BackController.Push (BackController.SceneType.LessonResult, lesson.number, -1);
		
			if(prefName == "LessonInfo")
			{
				if(!NaviPanel.IsInstance)
				{
					NaviPanel.Instance.InitPanelObj(CyvibexController._LessonScene.transform, taskScript);
					NaviPanel.Instance.HidePanel(0);
				}
			}
			
			// Stop animation
			yield return StartCoroutine(HideTransitionScreen ());

            yield return null;

        }
		
		public void CleanupTask()
		{
			BeforeLeavingTask(true);
			
			// Stop old task
			TaskScript task_state = GetCurrentTaskScript();
			if (task_state != null)
			{
				task_state.StopTask();
			}
			
			Cyvibex.Utils.BibleHintPanel.DestroyInstance();
			
			MessageBox.DestroyAll(false);
			HintsPanel.DestroyInstance();
			
			// Destroy all task-related classes (or could destroy all because this function is called on the "done task" screen
			DonePanel.DestroyInstance();
			
			if (lesson != null && lesson.CurrentTaskScript != null) {
				lesson.CurrentTaskScript.BeforeDestroyTaskObj ();
			}
			
			if (lessonScreen != null)
			{
				TaskUtils.DestroyTrf (lessonScreen.transform);
				lessonScreen = null;
			}

			if(taskObj != null)
			{
				if(!taskObj.activeSelf)
					taskObj.SetActive(true);

				TaskBehaviour tb = taskObj.GetComponent<TaskBehaviour>();
				if(null != tb)
				{
					tb.CleanUp(!isSaveResult);
					Destroy(tb);
					GameObject wvdm = GameObject.Find("WebViewDisabledMessage");
					if(null != wvdm)
						Destroy(wvdm);
				}
			}
			
			isSaveResult = true;
			Task.CurrentTask = null;
		}
		
		public void CleanupPreviewTask()
		{
			// Destroy old preview task
			if (previewTaskObj != null)
			{
				TaskBehaviour tb = previewTaskObj.GetComponent<TaskBehaviour>();
				if(null != tb)
				{
					tb.CleanUp(false);
					Destroy(tb);
				}
			}
		}
		
		//--------------------------------------------------------------------------
		public int DoneTasksCount(out int allCount) 
		{
			int tasksCount = 0;
			var tasks = CyvibexController._LessonNavigation.GetTasksListForThumnails ();
			for (int i=0; i<tasks.Length; i++) {
				Task task = lesson.GetTaskByIndex(tasks[i]);
				TaskResult tr = LessonResult.GetTaskResult(task);
				if(tr != null)
				{
					if(task.HasResult && tr.IsDone()) 
						tasksCount++;
				}
			}

			allCount = tasks.Length;
			return tasksCount;
		}
		
		public bool ShowingTask() 
		{ 
			return taskObj != null && taskObj.activeSelf;
		}
		
		public TaskScript GetCurrentTaskScript() 
		{ 
			if (lesson == null) {
				return null;
			} else {
				return lesson.CurrentTaskScript;
			}
		}
		
		public bool LoadingTask() { 
			var ts = GetCurrentTaskScript (); 

			if (ts == null) {
				return false;
			} else {
				return !ts.IsLoaded;
			}
		}
		
		public bool ShowingResult()
		{
			if(LessonScreen == null)
				return false;

			return LessonScreen.screenType == TaskScript.ScreenType.ResultInfo;
		}

		public bool ShowingLessonInfo()
		{
			if(LessonScreen == null)
				return false;

			return LessonScreen.screenType == TaskScript.ScreenType.LessonInfo;
		}

		public void SetPauseTask(bool value)
		{
			if(taskObj != null)
			{                
                var taskScript = GetCurrentTaskScript();
                if (taskScript != null)
                    taskScript.SetPause(value);
            }
		}

		//--------------------------------------------------------------------------
		//Check for new tasks
		// Called at start, called also by bonus fun
		public static void GetSpecificLesson(string language, string lessonsJsonPath, int lessonNum, System.Action<Lesson> callback) 
		{
			
			Storage.GetString(lessonsJsonPath, (string json) => {
				Lesson lesson = GetLessonsJsonDownloaded(language, json, lessonsJsonPath, lessonNum);
				if (callback != null)
					callback(lesson);
			});

		}
		public static Lesson GetLessonsJsonDownloaded(string language, string json, string lessonsJsonPath, int lessonNum)
		{
			Lesson lesson = null;
			if(string.IsNullOrEmpty(json))
			{
				CyvibexController.HideLoadingIndicator();
				DownloadScript.DownloadFailedCheckNetworkMessage("empty json downloaded", false);
				return null;
			}
			JSONNode jsonNode;
			if (!Lesson.ParseJsonString (json, out jsonNode)) {
				Debug.LogWarning ("No usable JSON after parsing. Received <<"+json.Truncate4Log(200)+">>");
			} else {
				lesson = Lesson.ParseSpecificLessonFromJson(language, jsonNode, lessonNum);
			}

			if (lesson == null) {
				Dbg.LogDevWarning ("No lesson in level1 JSON. Received <<"+json.Truncate4Log(200)+">>", "lessonNotFound", lessonNum.ToString(), false);
				Handlers.MessageBox.Show("Lesson " +lessonNum.ToString()+ " was not found on the server. Make sure it's published: "+lessonsJsonPath, "info");
				return null;
			}
			return lesson;
		}
		
		//----------------------------------------------------------------------------
		void GetLessonsJson (string lessonsJsonPath, int lessonNum)
		{
			GetSpecificLesson (Settings.Language, lessonsJsonPath, lessonNum, (Lesson l) => LessonsJsonDownloaded(l));
		}
		//----------------------------------------------------------------------------

		void LessonsJsonDownloaded(Lesson lesson)
		{
			this.lesson = lesson;
			//
			if (lesson == null) {
				CyvibexController.HideLoadingIndicator ();
				CyvibexController.LoadHome (false);
				return;
			}
			CheckLessonResult ();
            if (CyvibexController.mainScript.jumpTimestamp > 0) {

                Storage.GetStringWithTs(lesson.jsonPath, CyvibexController.mainScript.jumpTimestamp, JumpToTask);

            } else
			{
				Storage.GetString(lesson.jsonPath, JumpToTask);
			}
		}
		
		void GetLessonJsonAndJumpToTask()
		{
			Storage.GetStringFromWeb(Storage.GetLivePathFromPath(lesson.jsonPath), CyvibexController.mainScript.jumpTimestamp, JumpToTask);
		}
		
		void JumpToTask(string json)
		{
			CyvibexController.HideLoadingIndicator ();
			DialogM.Destroy();

			if (string.IsNullOrEmpty(json) || lesson.UpdateFromJson(json, Lesson.TaskParsing.FullTaskParsing) == false) {
				Handlers.MessageBox.Show("Lesson " +Lesson.currentNumber+ " JSON was not found on the server. Make sure it's published: "+lesson.jsonPath, "info");
				CyvibexController.LoadHome(false);
			} else {
				if (this != null && transform != null) {
					InitSceneObjects ();
				} else {
					Dbg.LogWarning ("For some reason the scene was prematurely destroyed!");
					CyvibexController.mainScript.jumpToTaskId = 0;
					Main.deepLinkCtrl.isGotoComplete = true;
					return;
				}
				lesson.IsNew = false;
                lesson.IsNewlyPublished = false;
                Lesson.SavePreviouslyPublishedList ();
				
				int jumpToTaskIdx = lesson.GetTaskIdxByTaskId (CyvibexController.mainScript.jumpToTaskId);
				this.nameBaseTumbN = "L"+lesson.Index.ToString()+"_Task_";
				if (!lesson.isSystem) {
					CyvibexController._NavigationBar.HidePanel (0.5f);
				} else {
					CyvibexController.UnloadHomeBackground ();
					systemSceneBackGrdObj = TaskUtils.CreateSpriteInScreen (gameObject, Resources.Load("Textures/fon") as Texture2D, TaskUtils.Anchor.MiddleCenter, true);
				}
				
				PlayLessonBackgrdMusic (lesson.backgroundMusicName);
				
				if (CyvibexController.mainScript.jumpToTaskId >= BackController.taskIdForResultScreen) {
                    CyvibexController._LessonNavigation.GoToResults ();
				} else if (CyvibexController.mainScript.jumpToTaskId <= 0 || jumpToTaskIdx < 0) {
					// already on the next task, but that one was what we wanted?
					if (CyvibexController.mainScript.jumpToTaskId != 0) {
						Dbg.LogDevWarning ("Task with ID " + CyvibexController.mainScript.jumpToTaskId + " not found in lesson #" + lesson.number + ", going to home screen.\n json =" + json.Truncate4Log(200), "taskNotFound", CyvibexController.mainScript.jumpToTaskId.ToString());
                        Handlers.MessageBox.Show("Task " +CyvibexController.mainScript.jumpToTaskId +" was not found in lesson "+lesson.number + ". Make sure it's published: " + lesson.jsonPath, "info");
                    }
					ShowLessonInfo();
                } else {
					CyvibexController._LessonNavigation.GoToTask(jumpToTaskIdx);
				}
			}
			CyvibexController.mainScript.jumpToTaskId = 0;
            Main.deepLinkCtrl.isGotoComplete = true;
		}

		void ShowNetworkError()
		{
			CyvibexController.HideLoadingIndicator ();
			CyvibexController._NavigationBar.EnableHomeButton ();
			
			GameObject no_net = GameObject.Instantiate(Resources.Load("Prefabs/Common/NetworkError")) as GameObject;
			no_net.name = "NetworkError";
			no_net.transform.parent = base.transform;
			
			retryButton = no_net.transform.Find("RetryButton").gameObject.GetComponent<ButtonS>();
		}
		#endregion
	}
}
