using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using Cyvibex.Utils;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// Settings' buttons and Home's lesson search, as a child taps them from the start (one boot with the content server):
	// the lesson search, teacher mode, reset all results after lesson 1's slideshow (an achievement's reward stays), exit;
	// the next run shows what was kept.
	public class SettingsButtonsTests
	{
		[Fact]
		public void LessonSearchTeacherModeResetAndExitFromTheStart()
		{
			var server = App.Boot("settings", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");

				// the bottom bar's search: the lessons' titles; a title tapped closes the list and marks its lesson's icon
				App.Run("tap Button_listSearchIcon", "wait 120");
				Assert.NotNull(GameObject.Find("LessonsListScene"));
				string titles = "";
				foreach (ISunText text in GameObject.Find("LessonsListScene/oTextsScrolled").GetComponentsInChildren<ISunText>())
				{
					titles += text.text + "|";
				}
				Assert.Matches("(Сотворение мира|Creation)\\|.*(Моисей|Moses)\\|", titles);
				// The sixth entry (index 5) is clicked 100 pixels right of and 10 pixels below its
				// origin. Icon_4 is then the one marked.
				Tap(GameObject.Find("LessonsListScene/oTextsScrolled/content").transform.GetChild(5), 100, -10);
				App.Run("wait 120");
				Assert.Null(GameObject.Find("LessonsListScene"));
				Assert.Equal(ColorUtils.HexToColor("#F7F722"), GameObject.Find("Icon_4/prefIns/FrameNew").GetComponent<tk2dSlicedSprite>().color);
				// Only the chosen lesson's icon takes the marked colour; Icon_0 must not.
				Assert.NotEqual(ColorUtils.HexToColor("#F7F722"), GameObject.Find("Icon_0/prefIns/FrameNew").GetComponent<tk2dSlicedSprite>().color);

				// teacher mode: its label toggles it; the flag is kept for Home's icon labels (shown on the next run)
				App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200", "tap TeacherModeLabel", "wait 60");
				// The teacher-mode flag is set as soon as the label is tapped.
				Assert.True(Settings.HasFlag(Settings.TeacherMode));
				Tap("SettingsScene/Home");
				App.Run("wait 200");
				Assert.Null(GameObject.Find("SettingsScene"));

				// lesson 1's slideshow played to its end and left by forward: its star and the first done task's achievement
				// (its popup, then its reward of 10) reach the top bar
				App.Run("tap Icon_0");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
				App.Run("wait 120", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskSlideshow/Slides/Current") != null), "the slideshow did not show");
				// The two right-to-left swipes move through the slides to the slideshow's end.
				App.Run("wait 300", "drag 450 450 50 450", "wait 120", "drag 450 450 50 450", "wait 300");
				App.Run("tap btn2", "wait 120", "drag 277 190 277 1", "wait 90", "tap btn4");
				// 11 is lesson 1's star (1) plus the achievement's reward (10).
				Assert.True(App.WaitFor(() => StarTotal() == "11"), "the star and the reward did not reach the top bar");
				App.Run("wait 200", "tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1", "wait 400");
				Assert.Matches("^1$", GameObject.Find("Icon_0/prefIns/Status/ISunText").GetComponent<ISunText>().text);

				// reset all results: its confirmation, OK; the results of lesson 1 are gone, Home shows none; the achievement's
				// reward stays (the app counts the unlocked achievements' rewards again at each start)
				App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200", "tap Clean", "wait 60");
				Assert.Matches("Все твои результаты будут удалены.|All your results will be deleted.", GameObject.Find("DialogM/Description").GetComponent<ISunText>().text);
				// Button_0 is the dialog's OK.
				App.Run("tap Button_0", "wait 60");
				Assert.Null(GameObject.Find("DialogM/Description"));
				// Reset empties the current language's score total.
				Assert.Equal(0, Scores.currLangScores.CurrentLangTotalScore);
				Tap("SettingsScene/Home");
				App.Run("wait 200");
				// The top bar still shows 10 because the achievement's reward outlives the reset.
				// Lesson 1's star is gone.
				Assert.Equal("10", StarTotal());
				Assert.Equal("0", GameObject.Find("Icon_0/prefIns/Status/ISunText").GetComponent<ISunText>().text);

				// exit (Settings again): its question, OK; the player ends
				App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200", "tap CloseApp", "wait 60");
				Assert.Matches("Ты хочешь выйти из приложения?|Do you want to leave the app?", GameObject.Find("DialogM/Description").GetComponent<ISunText>().text);
				App.Run("tap Button_0");
				// OK in the exit dialog only requests the quit; the run ends on the flag.
				Assert.True(FrameLoop.QuitRequested);
			}
			finally
			{
				Program.StopServer(server);
			}

			// the next run (offline, on this data folder): the reward alone on the top bar (once), no star on lesson 1's icon;
			// lesson 3's course label shown on its icon, as Home shows them in teacher mode
			FrameLoop.SendApplicationMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			string home = LessonTests.SecondRun("wait 1500", "dump", "quit");
			// The next start shows 10, not 20: the reward is counted once again at start, not
			// added to a kept total.
			Assert.Matches("TopBar/star_score/Text \\([0-9-]+, [0-9-]+\\) \"10\"", home);
			Assert.Matches("Icon_0/prefIns/Status/ISunText \\([0-9-]+, [0-9-]+\\) \"0\"", home);
			// The "BT1" course label appears only because teacher mode was kept from this run.
			Assert.Matches("Icon_2/prefIns/Label/ISunText \\([0-9-]+, [0-9-]+\\) \"BT1\"", home);
		}

		// a click at the screen point of the object (of that path), moved by dx, dy pixels
		static void Tap(string path)
		{
			Tap(GameObject.Find(path).transform, 0, 0);
		}

		static void Tap(Transform target, int dx, int dy)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(target.position);
			// The point is cut to whole pixels before the offsets are added.
			App.Run("click " + ((int)point.x + dx) + " " + ((int)point.y + dy));
		}

		static string StarTotal()
		{
			return GameObject.Find("TopBar/star_score/Text").GetComponent<ISunText>().text;
		}
	}
}
