using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// A lesson, as a child opens it from Home: the content server serves the lesson's download (as the player's --server does).
	public class LessonTests
	{
		// the first run's language choice may land on another object named "ru" (Home is built beneath the first-run
		// screens), so the lesson's texts are checked in either shipped language
		[Fact]
		public void LessonOnesSlideshowPlayedToItsEndGivesItsStarKeptForTheNextRun()
		{
			// as the player's --server: the content server, the app's setting pointed at it, frames paced to real time
			var server = App.Boot("lesson", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				Assert.NotNull(GameObject.Find("Icon_0"));

				App.Run("tap Icon_0");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
				App.Run("wait 120");
				Assert.Null(GameObject.Find("Icon_0"));
				Assert.Matches("Сотворение мира|Creation", GameObject.Find("LessonScreen/TitleArea/BubbleObjUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
				Assert.NotNull(GameObject.Find("NaviPanelObj/ThumbnailsScrollingWidget/thumbDragArea/Thumb1"));

				// the lesson screen's forward button starts the first task: a slideshow of the Creation
				App.Run("tap btn4");
				const string slide = "TaskSlideshow/Slides/Current/Background/BubbleTextUI/bubbleSprite/titleText";
				Assert.True(App.WaitFor(() => GameObject.Find(slide) != null), "the slideshow did not show");
				Assert.Matches("^(В начале сотворил Бог небо и землю.|In the beginning God created the heavens and the earth.)$", GameObject.Find(slide).GetComponent<ISunText>().text.Trim());
				Assert.Matches("Бог сотворил мир|God made the world", GameObject.Find("TaskSlideshow/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text);

				// played to its end: the child swipes through all its slides
				App.Run("wait 300", "drag 450 450 50 450", "wait 120", "drag 450 450 50 450", "wait 300");
				Assert.Equal(277f, Mathf.Round(Camera.main.WorldToScreenPoint(GameObject.Find("TaskSlideshow/Slides/Previous").transform.position).x));
				Assert.Matches("хорошо весьма|it was very good", GameObject.Find("TaskSlideshow/Slides/Previous/Background/BubbleTextUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
				Assert.Equal("0", StarTotal());

				// the pause panel (the up button) shows the lesson's stars and its thumbnails, titled in words (the app's texts of
				// the tasks' thumbnail aliases, not the text keys); swiped down, it leaves the done panel of the done task
				App.Run("tap btn2", "wait 120");
				Assert.NotNull(GameObject.Find("NaviPanelObj/LessonScoreStars"));
				Assert.Matches("^(Слайд-шоу|Slideshow)$", Text("NaviPanelObj/ThumbnailsScrollingWidget/thumbDragArea/Thumb1/Text"));
				Assert.DoesNotContain(GameObject.Find("NaviPanelObj/ThumbnailsScrollingWidget/thumbDragArea").GetComponentsInChildren<ISunText>(), t => t.text.StartsWith("tn_"));
				App.Run("drag 277 190 277 1", "wait 90");
				Assert.Matches("^(Готово!|Done!)$", GameObject.Find("DonePanelObj/DonePanelBkgrd/Text").GetComponent<ISunText>().text);

				// the lesson's stars (the pause panel again) jump to the next task with a star (choose answers: the animated
				// story and the bubble, only seen, have none): the slideshow's star reaches the top bar's total
				App.Run("tap btn2", "wait 120", "tap TaskLineNavigationItem(Clone)_1");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskChooseAnswers/workArea/cell_1") != null), "the lesson's star did not jump to its task");
				Assert.True(App.WaitFor(() => StarTotal() == "1"), "the star did not reach the top bar");

				// a wrong answer ("Who made the world?": the fish), checked: the red done panel, no star, no diamonds
				string diamonds = GameObject.Find("TopBar/diamond_score/Text").GetComponent<ISunText>().text;
				App.Run("wait 60", "tap cell_1", "wait 60", "tap btn4", "wait 150");
				Assert.Matches("^(Ой!|Oops!)$", GameObject.Find("DonePanelObj/DonePanelBkgrd/Text").GetComponent<ISunText>().text);
				Assert.Equal("1", StarTotal());
				Assert.Equal(diamonds, GameObject.Find("TopBar/diamond_score/Text").GetComponent<ISunText>().text);

				// Home (up, up: the pause panel, its Home): lesson 1's star on its icon
				App.Run("tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1");
				Assert.True(App.WaitFor(() => GameObject.Find("Icon_0/prefIns/Status/ISunText") != null), "Home did not show");
				Assert.Equal("1", GameObject.Find("Icon_0/prefIns/Status/ISunText").GetComponent<ISunText>().text);
			}
			finally
			{
				Program.StopServer(server);
			}

			// as the device keeps it when the app is left; a second run on the same data folder reopens the lesson where it
			// was left, the top bar with the lesson's star; its pause panel's Home (up, up, home) shows the star on its icon
			FrameLoop.SendApplicationMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			string home = SecondRun("wait 1500", "tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1", "wait 400", "dump", "quit");
			Assert.Matches("TopBar/star_score/Text \\([0-9-]+, [0-9-]+\\) \"1\"", home);
			Assert.Matches("Icon_0/prefIns/Status/ISunText \\([0-9-]+, [0-9-]+\\) \"1\"", home);
		}

		// developer mode (the lesson screen's star line then jumps to any task), then lesson 1 (its first tap downloads it if needed)
		static void OpenLessonOneInDeveloperMode()
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			App.DeveloperMode();
			App.Run("click 277 54", "wait 200");
			App.Run("tap Icon_0", "wait 300", "tap Icon_0");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 1 did not open");
			App.Run("wait 300");
		}

		static string Text(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		const string LessonTitle = "LessonScreen/TitleArea/BubbleObjUI/bubbleSprite/titleText";

		// a class of its own, so that tests/run boots it in a process of its own (a second boot in one process meets the
		// first one's statics): the tasks with no play of their own, reached by the star line, back and forward
		public class TheTasksWithNoPlay
		{
			[Fact]
			public void BackReturnsTheDummyGoesOnAfterItsDialogAndTheFinalScreenShowsTheLessonsResult()
			{
				var server = App.Boot("lesson-end", true);
				try
				{
					OpenLessonOneInDeveloperMode();
					App.Run("tap TaskLineNavigationItem(Clone)_6");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskFindWords") != null), "the star line did not jump to find words");

					// back (the navigation bar's back button) returns to the task before, then to the one before that: the dummy
					App.Run("wait 60", "tap btn0");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskFillBlanks") != null), "back did not return to fill blanks");
					App.Run("wait 60", "tap btn0");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskDummy") != null), "back did not return to the dummy");

					// the dummy names no task type to play (additional data's task_type), so it never loads: the app's dialog, whose
					// OK goes on to the next task
					Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Title") != null && System.Text.RegularExpressions.Regex.IsMatch(Text("DialogM/Title"), "^(Ой!|Oops!)$")), "the dummy's dialog did not show");
					App.Run("wait 60", "press Button_0 5");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskFillBlanks") != null), "the lesson did not go on after the dialog");

					// forward from the last task with a star (the dummy whose additional data names choose_answers): the task of a
					// type the app does not know is left off the lesson's way (the error model is not visible), the final screen
					// shows the lesson's result
					App.Run("wait 60", "tap btn2", "wait 120", "tap TaskLineNavigationItem(Clone)_8");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskChooseAnswers") != null), "the star line did not jump to the dummy");
					App.Run("wait 60", "tap btn4");
					bool error = false;
					Assert.True(App.WaitFor(() =>
					{
						error |= GameObject.Find("Task/TaskError") != null;
						return CyvibexController._LessonScene.ShowingResult();
					}), "the lesson's result did not show");
					Assert.False(error);
					App.Run("wait 60");
					Assert.Matches("^(Урок ещё не пройден|The lesson is not done yet)$", Text(LessonTitle));

					// its back: the last task the child sees (the dummy), not the final screen again; forward: the result again
					App.Run("tap btn0");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskChooseAnswers") != null), "back did not return to the last task");
					App.Run("wait 60", "tap btn4");
					Assert.True(App.WaitFor(() => CyvibexController._LessonScene.ShowingResult()), "forward did not return to the lesson's result");
					App.Run("wait 60");

					// its forward: the next lesson
					App.Run("tap btn4");
					Assert.True(App.WaitFor(() => GameObject.Find(LessonTitle) != null && System.Text.RegularExpressions.Regex.IsMatch(Text(LessonTitle), "Ноев ковчег|Noah's Ark")), "lesson 2 did not open");
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// a class of its own (a boot of its own): the error task is not visible on the lesson's way, a link to it opens it
		public class ATaskOfATypeTheAppDoesNotKnow
		{
			[Fact]
			public void GetsTheErrorTaskWhoseDialogGoesOnToTheFinalScreen()
			{
				Environment.SetEnvironmentVariable("CYVIBEX_URL", "https://lessons.example/#localhost:3000/ru-ru/level1/1/116");
				var server = App.Boot("error-task", true);
				try
				{
					App.FirstRun();
					Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Buttons Container/Button_1") != null), "the link's dialog did not show");
					App.Run("tap Button_1");
					Assert.True(App.WaitFor(() => GameObject.Find("Task/TaskError/Title") != null), "the error task did not show");
					Assert.Equal("Task loaded with error!", Text("Task/TaskError/Title"));

					// it never loads: the app's dialog; its OK goes on, to the final screen and so the lesson's result
					Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Title") != null && System.Text.RegularExpressions.Regex.IsMatch(Text("DialogM/Title"), "^(Ой!|Oops!)$")), "the error task's dialog did not show");
					App.Run("wait 60", "press Button_0 5");
					Assert.True(App.WaitFor(() => CyvibexController._LessonScene.ShowingResult()), "the lesson did not go on to its result");
					App.Run("wait 60");
					Assert.Matches("^(Урок ещё не пройден|The lesson is not done yet)$", Text(LessonTitle));
				}
				finally
				{
					// a developer's link switches the app to its own server (a static, as in one app process): back to none
					Environment.SetEnvironmentVariable("CYVIBEX_URL", null);
					Cyvibex.IO.Storage.tempServerFromDeepLink = null;
					Program.StopServer(server);
				}
			}
		}

		static string StarTotal()
		{
			return GameObject.Find("TopBar/star_score/Text").GetComponent<ISunText>().text;
		}

		// the player as a new process on this run's data folder (offline: the content server is stopped); its output
		internal static string SecondRun(params string[] commands)
		{
			return PlayerRun("", commands);
		}

		// the same with the player's arguments before the script (e.g. --server)
		internal static string PlayerRun(string arguments, string[] commands)
		{
			string script = Path.Combine(Environment.GetEnvironmentVariable("CYVIBEX_DATA"), "second-run.txt");
			File.WriteAllLines(script, commands);
			var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + arguments + " \"" + script + "\"");
			start.RedirectStandardOutput = true;
			using (var player = System.Diagnostics.Process.Start(start))
			{
				string output = player.StandardOutput.ReadToEnd();
				player.WaitForExit();
				return output;
			}
		}
	}
}
