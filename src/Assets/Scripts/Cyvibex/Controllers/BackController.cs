/*
 * Keeps a short history of visited screens and uses it to handle the back action. Screens call
 * Push as they open, which puts the newest entry at index 0 and keeps at most three. DoBack first
 * closes any open dialog, input dialog or achievements table, or does nothing while a mini game is
 * running. Otherwise it either exits the app, when the last push was Home, or pops to the previous
 * entry and loads that screen. All of this state is static and shared across the app.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


using Cyvibex.Utils;
using Friends2d;
using System.Linq;
using UnityEngine.UI;


namespace Cyvibex.Controllers
{
	public class BackController : CyvibexController
	{
		public static bool isBackPrevent = true;

		public static int taskIdForResultScreen = 7777777;

		public enum SceneType
		{
			None = 0,
			Home = 1,
			About = 2,
			HowToPlay = 3,
			Info = 4,
			TextStory = 5,
			Settings = 6,
			DevSettings = 7,
			Language = 8,
			Lesson = 9,
			LessonInfo = 10,
			LessonResult = 11,
			UserInfo = 12,
			Music = 13,
			Rate = 14,
			Share = 15,
			Paper = 16,
			ActivationCode = 17,
			Dummy = 18,
			Avatars = 19,
			Chat = 20,
		}
		
		public struct SceneProp
		{
			public SceneType type;
			public int lessonId;
			public int taskId;
			public List<string>  tags;
		}
		
		/// <summary>
		/// Index 0 is the current screen and index 1 the one before it. Push and Pop both rely on
		/// this order.
		/// </summary>
		private static List<SceneProp> scenesList = new List<SceneProp>();
		/// <summary>
		/// Set by Push and DoBack so that a back press from Home exits the app instead of popping.
		/// </summary>
		private static bool isNextExit = false;


		public static bool isLastResultScene
		{
			get
			{
				// A lone entry has nothing behind it, so it does not count as a result screen to
				// return from.
				if ( scenesList.Count <= 1)
				{
					return false;
				}
				else
				{
					return scenesList[0].type == SceneType.LessonResult;
				}
			}
		}

		public static void Push(SceneType st, int lessonId = -1, int taskId = -1, params string[] tags)
		{
			SceneProp newProp = new SceneProp() {type = st};

			if (lessonId > -1)
			{
				Lesson lesson = null;
				if ((lesson = Lesson.GetLessonByNumber(lessonId)) != null)
				{
					if (lesson.isSystem)
					{
						// Only the local st changes here, not newProp.type, so this affects just
						// the Home check below.
						st = SceneType.Dummy;
						newProp.lessonId = lessonId;
					}
					else
					{
						newProp.lessonId = 0;
					}
					
					if (newProp.type == SceneType.Lesson)
					{
						newProp.taskId = 0; // intro
					}
					else if (newProp.type == SceneType.LessonInfo)
					{
						newProp.taskId = -1;
						newProp.lessonId = lessonId;

						// Stops repeated LessonInfo entries from stacking. The earlier one is
						// replaced, but only when it is not the sole entry.
						if (scenesList.Count > 1 && scenesList[0].type == SceneType.LessonInfo)
						{
							scenesList.RemoveAt(0);
						}
					}
					else if (newProp.type == SceneType.LessonResult)
					{
						newProp.taskId = -1;
						newProp.lessonId = lessonId;
					}

				}
			}


			if (st == SceneType.Home)
			{
				isNextExit = true;
			}
			else
			{
				isNextExit = false;
			}

			if (scenesList.Count > 0)
			{
				SceneProp last = scenesList[0];

				// A repeat of the current screen is dropped. isNextExit has already been updated
				// above.
				if ( last.type == newProp.type && last.lessonId == newProp.lessonId && last.taskId == newProp.taskId)
				{
					// not interesting for us
					return;
				}
			}


			scenesList.Insert(0, newProp);


			// Example: with [About, Settings, Home], pushing Info gives [Info, About, Settings],
			// and Home falls off the end.
			if (scenesList.Count > 3)
			{
				scenesList.RemoveAt(scenesList.Count - 1);
			}
		}

		private static SceneProp Pop()
		{
			if (scenesList.Count <= 1)
			{
				// The default value has type None (0) and lessonId and taskId of 0. DoBack maps
				// None to Home.
				return default(SceneProp); // None
			}

			// Removing index 0 leaves the returned entry on top as the new current screen. For
			// [About, Settings], this returns Settings and leaves [Settings].
			SceneProp result = scenesList[1];
			scenesList.RemoveAt(0);

			return result;
		}
		
		public static void DoBack()
		{
			if (mainScript.IsLoadingIndicatorActive())
				return;

			// Set on every back press that is not ignored while loading.
			isBackPrevent = true;
			
			if (DialogM.isShown())
			{
				DialogM.Destroy();
				return;
			}

			if (InputDialog.isInstance)
			{
				InputDialog.Instance.HideAndDestroy();
				return;
			}


			if (MCtrl.miniGameObj != null)
			{
				return;
			}

			if (achievementHandler != null && achievementHandler.IsShown)
			{
				achievementHandler.HideAndDestroyAchievementsTable();
				return;
			}



			if ( (isNextExit))
			{
				Clear();
				SceneProp prop = new SceneProp() {type = SceneType.Home};
				// After exiting, Home is kept as the only entry.
				scenesList.Add(prop);
				PlatformAPIs.ExitFromApp(false);
				Dbg.Log("BackController --- Pop  Quit!!!", Color.magenta);
				return;
			}


			SceneProp sceneProp = Pop();

			Dbg.Log("BackController --- Pop  type = "+ sceneProp.type.ToString() +"   isNextExit = "+ isNextExit.ToString(), Color.magenta);

			if (sceneProp.type == SceneType.None)
			{
				sceneProp.type = SceneType.Home;
			}


			Lesson lesson = _LessonScene != null ? _LessonScene.lesson : null;

			bool doStartSpecificLesson = false;

			switch (sceneProp.type)
			{
				case SceneType.Home:
					// When a lesson is open in the music or story scene, the current task handles
					// the exit instead of going straight to Home.
					if (lesson != null && (Main.lastActiveScene == "MusicScene" || Main.lastActiveScene == "StoryScene"))
					{
						lesson.CurrentTaskScript.OnExitTask();
					}
					else
					{
						LoadHome();
					}
					isNextExit = true;
					break;
				case SceneType.Dummy:
					LoadHome();
					isNextExit = true;
					break;
				case SceneType.Info:
					LoadHowToPlay();
					break;
				case SceneType.About:
					LoadAbout();
					break;
				case SceneType.Settings:
					LoadSettings();
					break;
				case SceneType.Lesson:
					// The target task is reached in place only when the open lesson has the stored
					// number. Otherwise the app returns to Home.
					if (_LessonNavigation != null && lesson != null && lesson.number == sceneProp.lessonId)
					{
						if (sceneProp.taskId > -1)
						{
							_LessonNavigation.GoToTask(lesson.GetIndexByTaskNum(sceneProp.taskId));
						}
						else
						{
							LoadHome();
						}
					}
					else
					{
						LoadHome();
					}
					break;
				case SceneType.LessonResult:
					if (_LessonScene != null && lesson != null && lesson.number == sceneProp.lessonId)
					{
						LoadHome();
					}
					else
					{
						doStartSpecificLesson = true;
					}
					break;
				case SceneType.LessonInfo:
					if (_LessonScene != null && lesson != null && lesson.number == sceneProp.lessonId)
					{
						_LessonScene.ShowLessonInfo();
					}
					else
					{
						doStartSpecificLesson = true;
					}
					
					break;
				case SceneType.UserInfo:
					// Going back to UserInfo does nothing.
					break;
				default:
					LoadHome();
					break;
			}

			// Used when the stored lesson is not the one currently open. That lesson is started
			// again at the stored task.
			if (doStartSpecificLesson)
			{
				mainScript.StartSpecificLesson(sceneProp.lessonId, sceneProp.taskId);
			}
		}

		public static void Clear()
		{
			scenesList.Clear();
		}
		
	}
}
