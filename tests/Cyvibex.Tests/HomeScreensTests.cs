using System;
using System.IO;
using Cyvibex.Player;
using Cyvibex.Common;
using Cyvibex.Controllers;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The screens around Home, reached with taps from Home as the player does: settings, the level selector, the language.
	public class HomeScreensTests
	{
		// a new device: language, age, then Home with the level intro closed
		static void StartAtHome()
		{
			// No content server here, so there is nothing to stop.
			App.Boot("home", false);
			App.FirstRun();
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			App.Run("tap Button", "wait 60");
			Assert.NotNull(GameObject.Find("Icon_0"));
		}

		static void ClickOn(GameObject go)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
			App.Run("click " + p.x + " " + p.y);
		}

		[Fact]
		public void SettingsFromHomeTurnsTheSoundOffAndKeepsIt()
		{
			StartAtHome();
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene"));
			// No offLine mark means the sound is on.
			Assert.Null(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));

			App.Run("tap Button_soundOnIcon", "wait 30");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
			// Stored as a string, "0" for off.
			Assert.Equal("0", PlayerPrefs.GetString("sound"));

			ClickOn(GameObject.Find("SettingsScene/Home"));
			App.Run("wait 200");
			Assert.Null(GameObject.Find("SettingsScene"));
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
		}

		[Fact]
		public void LevelSelectorChoosesLevelOneAndRefreshesTheLessons()
		{
			StartAtHome();
			// A new device starts at level 3; LevelLabel_0 picks level 0.
			Assert.Equal(3, Settings.LevelOfDifficulty);
			GameObject icon = GameObject.Find("Icon_0");

			App.Run("tap LevelLabel_0", "wait 60");
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			App.Run("tap Button", "wait 200");
			Assert.Null(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			Assert.Equal(0, Settings.LevelOfDifficulty);
			Assert.Equal("0", PlayerPrefs.GetString("level_diff"));
			Assert.NotNull(GameObject.Find("Icon_0"));
			// A new Icon_0 object shows that the lesson list was rebuilt, not just left in place.
			Assert.NotSame(icon, GameObject.Find("Icon_0"));
		}

		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		[Fact]
		public void LanguageFromHomeThroughTheAccountScreenSwitchesHomeToEnglish()
		{
			StartAtHome();
			Assert.Equal("Ветхий Завет", TextOf("GroupIdx = 1/GroupName/title"));
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_userBoyIcon", "wait 200");
			Assert.NotNull(GameObject.Find("UserInfoScript/UserInfoScene/ButtonLg"));

			App.Run("tap ButtonLg", "wait 200");
			Assert.NotNull(GameObject.Find("SelectLangScene"));
			ClickOn(GameObject.Find("SelectLangScene/ScrollAreaObj/content/en"));
			App.Run("wait 60", "tap ButtonOk", "wait 700");
			Assert.Null(GameObject.Find("SelectLangScene"));
			Assert.Equal("en", Settings.Language);
			// The account screen is retranslated at once, before its OK.
			Assert.Equal("How old are you?", TextOf("UserInfoScene/Title"));

			App.Run("tap ButtonOk", "wait 300");
			Assert.Null(GameObject.Find("UserInfoScript"));
			Assert.Equal("Old Testament", TextOf("GroupIdx = 1/GroupName/title"));
			Assert.Equal("Level", TextOf("TopBar/DifficultySelector/Title"));
		}

		// the avatars screen, with the flavor that enables it (the app's flavor setting, as a build of that flavor sets it):
		// the first run starts there; the avatar turned to the front and confirmed is kept and shown at Home. The flavor's
		// heart and gift buttons open the lab scene.
		public class Avatars
		{
			[Fact]
			public void FirstRunsAvatarIsChosenKeptAndShownAtHome()
			{
				// Read at boot, so it is set before App.Boot and cleared in finally.
				Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", "ElriRa");
				var server = App.Boot("avatars", true);
				try
				{
					const string wheel = "UserCharacterSelection/AvatarsWheel/PointsObj/";
					Assert.True(App.WaitFor(() => GameObject.Find(wheel + "Avatar_3/Item_3") != null), "the avatars screen did not show");
					App.Run("wait 60");
					Assert.Equal("Lamb", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
					// the wheel dragged by its front avatar turns the next one to the front
					Vector3 front = Camera.main.WorldToScreenPoint(GameObject.Find(wheel + "Avatar_0").transform.position);
					// A 220 pixel drag to the right, starting on the front avatar.
					App.Run("drag " + (int)front.x + " " + (int)front.y + " " + (int)(front.x + 220) + " " + (int)front.y, "wait 60");
					Assert.Equal("Fish", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
					// Turning the wheel keeps nothing: the setting still holds the first avatar
					// until ButtonOk.
					Assert.Equal("lamb", Settings.Avatar);

					App.Run("tap ButtonOk", "wait 300");
					Assert.Null(GameObject.Find("UserCharacterSelection"));
					Assert.Equal("fish", PlayerPrefs.GetString("Avatar"));
					// Null while Home's avatar object is not yet built, so the wait can poll it.
					Func<string> shown = () => GameObject.Find("Home/ScrollerViewArea/content/avatarObj/skeleton")?.GetComponent<Spine.Unity.SkeletonAnimation>().Skeleton.Data.name;
					Assert.True(App.WaitFor(() => shown() == "fish", 100), "Home does not show the avatar");

					// the user button brings the screen back with the kept avatar in front
					App.Run("tap Button_userBoyIcon", "wait 200");
					Assert.Equal("Fish", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
					App.Run("tap ButtonOk", "wait 300");

					// this flavor's heart (donate) and gift buttons (G4kDonateOrGift) open the lab scene, the heart with its
					// donation's Continue, the gift without; its back button brings Home back
					Assert.True(App.WaitFor(() => Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.LabScene)), "the system lesson did not download");
					// The lab scene comes from a system lesson, which must be downloaded before
					// the buttons can open it.
					const string lab = "LessonScene/Task/TaskAnimatedStory/";
					foreach (string button in new[] { "Button_heartIcon", "Button_giftIcon" })
					{
						App.Run("wait 60", "tap " + button);
						Assert.True(App.WaitFor(() => GameObject.Find(lab + "Banner/HeaderText") != null, 100), "the lab scene did not show");
						App.Run("wait 120");
						Assert.Equal("The lessons laboratory", TextOf(lab + "Banner/HeaderText"));
						// Only the heart has the donation's Continue.
						Assert.Equal(button == "Button_heartIcon", GameObject.Find(lab + "buttonContinue") != null);
						// The back button scales in; a tap before it is almost full size may miss.
						Assert.True(App.WaitFor(() => GameObject.Find(lab + "buttonBack").transform.localScale.x > 0.9f, 100), "the lab offered no way back");
						App.Run("tap buttonBack");
						Assert.True(App.WaitFor(() => GameObject.Find(lab + "Banner/HeaderText") == null && GameObject.Find("Home/BottomBar/Button_heartIcon") != null, 100), "the lab did not close back to Home");
					}
				}
				finally
				{
					Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", null);
					Program.StopServer(server);
				}
			}
		}

		// with the content server, in English (its lesson list holds the lessons group of level 1 and the default music)
		public class FromTheServer
		{
			static LessonIconController[] GroupIcons()
			{
				return GameObject.Find("LessonsGroupObj/BackGnd").GetComponentsInChildren<LessonIconController>();
			}

			[Fact]
			public void DefaultMusicInfosTextsAndTheLessonsGroupOpenFromHome()
			{
				var server = App.Boot("texts", true);
				try
				{
					// level 1 chosen on the first run's level panel (open at Home), then its OK: the level is kept
					App.Run("wait 1500", "tap en", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300", "tap LevelLabel_0", "wait 60", "tap Button", "wait 200");
					// The chosen level is saved as its index, "0" for level 1.
					Assert.Equal("0", PlayerPrefs.GetString("level_diff"));
					// the default music: the system lesson's track from the server, in place of the app's main theme
					Func<string> music = () => CyvibexController.backgroundAudio.audioSource?.Url;
					// audioSource may be null before any music starts; the ?. keeps the poll from
					// throwing.
					Assert.True(App.WaitFor(() => music() != null && music().EndsWith("/lessons/audios/1001/default_music.mp3") && CyvibexController.backgroundAudio.IsPlaying(), 100), "the default music did not play");

					// level 1 adds the group of Joseph's lessons: its icon opens the group's icons, and a lesson of the group is
					// downloaded by a tap on its icon and opened by the next
					Assert.Equal(20, GameObject.Find("Icon_6").GetComponent<LessonIconController>().Lesson.number);
					App.Run("tap Icon_6", "wait 120");
					// Icons come in child order, so this also checks their order.
					Assert.Equal(new[] { 20, 4, 6 }, Array.ConvertAll(GroupIcons(), icon => icon.Lesson.number));
					// its close button (on the group's panel) closes it; the group's icon opens it again
					App.Run("tap Button_closeIcon");
					Assert.True(App.WaitFor(() => GameObject.Find("LessonsGroupObj") == null, 60), "the close button did not close the group");
					App.Run("tap Icon_6", "wait 120");
					// Like Home's icons, the first tap downloads the lesson and the second opens
					// it.
					App.Run("tap Item_2", "wait 300", "tap Item_2");
					Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null, 100), "the group's lesson did not open");
					Assert.Equal(6, CyvibexController._LessonScene.lesson.number);
					App.Run("tap btn1");
					Assert.True(App.WaitFor(() => GameObject.Find("Home/BottomBar/Button_groupIcon") != null, 100), "the lesson did not close back to Home");

					// Info's About and How to play: the text viewer with the app's texts; its back arrow returns to Info
					App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200", "tap About", "wait 200");
					Assert.Equal("About", TextOf("AboutScene/titleText"));
					Assert.Equal("Bible lessons for children.", TextOf("AboutScene/oTextsScrolled/content/textItemContainer/itemText"));
					App.Run("tap Button_arrowIcon", "wait 200");
					Assert.Null(GameObject.Find("AboutScene"));
					App.Run("tap Rules", "wait 200");
					ISunText[] lines = GameObject.Find("HowToPlayScene/oTextsScrolled/content").GetComponentsInChildren<ISunText>();
					Assert.Equal(new[] { "Tap a lesson to open it.", "Finish the tasks to get stars." }, Array.ConvertAll(lines, t => t.text));
					App.Run("tap Button_arrowIcon", "wait 200");
					Assert.Null(GameObject.Find("HowToPlayScene"));
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// the privacy screen, where the app puts it: a painted picture (lesson 5's colorize task) sent from the done task's
		// share button asks the parent gate, then, the first time, the privacy notice; Read opens the privacy page in the web
		// view, over the lesson's navigation bar. Reject closes it and the picture stays unsent (the app records the refusal);
		// the next time (the task opened again) Accept allows the sharing and sends the picture to the server.
		public class Privacy
		{
			// the colorize task on screen: paint, end it, share, pass the parent gate, close the dialog, Read the notice
			static void OpenThePrivacyPage()
			{
				Assert.True(App.WaitFor(() => GameObject.Find("TaskColorizeImages/workArea_0/goPic_0") != null), "the colorize task did not show");
				App.Run("wait 60", "tap color_3", "wait 10", "tap goPic_0", "wait 30", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj/DonePanelBkgrd") != null, 60), "the task did not end");
				App.Run("wait 60", "tap btn0");
				Assert.True(App.WaitFor(() => GameObject.Find("SharingDialog/Panel/Button_arrowIcon") != null, 60), "the share dialog did not show");
				App.Run("wait 60");
				ClickOn(GameObject.Find("SharingDialog/Panel/Button_arrowIcon"));
				Assert.True(App.WaitFor(() => GameObject.Find("Captcha/CustomKeyboard/KeyBtn_10") != null, 60), "the parent gate did not show");
				App.Run("wait 60");
				string question = TextOf("Captcha/Question");
				// The question reads "a+b=...". For "7+8=" the sum is 15: '1' taps KeyBtn_0 and
				// '5' taps KeyBtn_4. Keys 1 to 9 are KeyBtn_0 to KeyBtn_8, and 0 is KeyBtn_10.
				string[] terms = question.Substring(0, question.IndexOf('=')).Split('+');
				foreach (char digit in (int.Parse(terms[0]) + int.Parse(terms[1])).ToString())
				{
					App.Run("tap KeyBtn_" + (digit == '0' ? 10 : digit - '1'), "wait 10");
				}
				App.Run("tap Button", "wait 60");
				// the notice comes once the share dialog is closed (it holds the task paused)
				Assert.Null(GameObject.Find("DialogM/Buttons Container/Button_0"));
				// The notice must not show before this close, which the assert just above holds.
				ClickOn(GameObject.Find("SharingDialog/Panel/Button_closeIcon"));
				Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Buttons Container/Button_0") != null, 60), "the privacy notice did not show");
				Assert.Matches("^(Конфиденциальность|Privacy)$", TextOf("DialogM/Title"));
				Assert.Matches("^(Мы хотим сохранить твои рисунки|We'd like to store your pictures)", TextOf("DialogM/Description"));
				App.Run("wait 30", "tap Button_0");
				Assert.True(App.WaitFor(() => GameObject.Find("PrivacyScene/WebView") != null, 60), "the privacy page did not show");
				App.Run("wait 30");
			}

			static GameObject Answer(string caption)
			{
				// The whole caption must match one of the language alternatives; the button is the
				// caption's parent. If no caption matches, Array.Find returns null and .parent
				// throws.
				return Array.Find(GameObject.Find("PrivacyScene").GetComponentsInChildren<Transform>(), t => t.name == "caption" && System.Text.RegularExpressions.Regex.IsMatch(t.GetComponent<ISunText>().text, "^(" + caption + ")$")).parent.gameObject;
			}

			[Fact]
			public void PaintedPictureSentPastTheParentGateOpensThePrivacyPageRejectKeepsItAcceptSendsIt()
			{
				StringWriter output = new StringWriter();
				TextWriter stdout = Console.Out;
				// Capture starts before the boot, so both shareShown events and the server's
				// request lines are kept.
				Console.SetOut(TextWriter.Synchronized(output));
				AmplitudeSDK.Amplitude.Instance.logging = true;
				var server = App.Boot("privacy", true);
				try
				{
					App.FirstRun();
					App.Run("tap Button", "wait 60", "tap Icon_4", "wait 300", "tap Icon_4");
					Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 5 did not open");
					App.Run("wait 120", "tap btn4");
					OpenThePrivacyPage();
					WebViewObject page = GameObject.Find("PrivacyScene/WebView").GetComponent<WebViewObject>();
					Assert.StartsWith("https://www.kids-learning.example/privacy?lang=", page.Url);
					Assert.True(page.GetVisibility());
					Assert.False(Settings.isPictureSharingAllowed);

					// Reject: the page closes, the sharing stays refused, nothing is sent, the refusal is recorded
					ClickOn(Answer("Отклонить|Reject"));
					Assert.True(App.WaitFor(() => GameObject.Find("PrivacyScene") == null, 30), "Reject did not close the page");
					Assert.False(Settings.isPictureSharingAllowed);
					Assert.Matches("\\[Amplitude\\] event shareShown \\{request: sendPictureToContest, response: rejectPrivacy", output.ToString());
					Assert.DoesNotContain("/api/result/attachment/save", output.ToString());

					// the lesson left (up twice, Home) and opened again: its colorize task anew, the page again; Accept
					App.Run("tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1");
					Assert.True(App.WaitFor(() => GameObject.Find("Icon_4") != null, 100), "Home did not come back");
					App.Run("wait 60", "tap Icon_4");
					Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 5 did not open again");
					App.Run("wait 120", "tap btn4");
					OpenThePrivacyPage();
					// Read before Accept, so the reward shows as a rise over this count.
					int diamonds = int.Parse(TextOf("TopBar/diamond_score/Text"));
					ClickOn(Answer("Принять|Accept"));
					Assert.True(App.WaitFor(() => GameObject.Find("PrivacyScene") == null, 30), "Accept did not close the page");
					Assert.True(Settings.isPictureSharingAllowed);
					Assert.True(App.WaitFor(() => output.ToString().Contains("POST /api/result/attachment/save"), 60), "the picture was not sent");
					Assert.Matches("\\[Amplitude\\] event shareShown \\{request: sharePicture, response: willShare", output.ToString());
					// the shared picture's reward
					Assert.True(App.WaitFor(() => int.Parse(TextOf("TopBar/diamond_score/Text")) > diamonds, 60), "no diamonds for the shared picture");
				}
				finally
				{
					Console.SetOut(stdout);
					AmplitudeSDK.Amplitude.Instance.logging = false;
					Program.StopServer(server);
				}
			}
		}
	}
}
