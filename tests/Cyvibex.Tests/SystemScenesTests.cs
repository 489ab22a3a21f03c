using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Cyvibex.Tests
{
	// The system scenes the app gets from its content server as system lessons, and the media views of lesson 3 (music,
	// video), as a child reaches them from the start with the content server (the player's --server).
	public class SystemScenesTests
	{
		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		static StreamingAudioSourceInterop Audio()
		{
			return CyvibexController.backgroundAudio.audioSource;
		}

		// the button under that parent whose caption says that
		static Transform ButtonCaptioned(string parent, string caption)
		{
			GameObject p = GameObject.Find(parent);
			if (p == null)
			{
				return null;
			}
			foreach (Transform child in p.transform)
			{
				Transform c = child.Find("caption");
				if (child.name == "Button" && c != null && System.Text.RegularExpressions.Regex.IsMatch(c.GetComponent<ISunText>().text, caption))
				{
					return child;
				}
			}
			return null;
		}

		// the parent gate's sum typed on its keyboard, then OK
		static void AnswerParentGate()
		{
			string question = TextOf("Captcha/Question");
			string[] terms = question.Substring(0, question.IndexOf('=')).Split('+');
			string answer = (int.Parse(terms[0]) + int.Parse(terms[1])).ToString();
			foreach (char digit in answer)
			{
				App.Run("tap KeyBtn_" + (digit == '0' ? 10 : digit - '1'), "wait 10");
			}
			ClickAt(GameObject.Find("Captcha/Button").transform); // its OK (in developer mode the panel's buttons are named Button too)
		}

		// a new device with the content server, through the first run to Home, until the system lesson (that scene's) is down
		static ContentServer.Server BootWithSystemLesson(string name, CyvibexController.SystemLesson scene)
		{
			var server = App.Boot(name, true);
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			if (!App.WaitFor(() => Lesson.IsSystemSceneDownloaded(scene)))
			{
				Program.StopServer(server);
				Assert.Fail("the system lesson did not download");
			}
			return server;
		}

		static bool Enabled(string path)
		{
			return GameObject.Find(path).GetComponent<Cyvibex.Handlers.ButtonS_UI>().Enabled;
		}

		// with --server the system lesson downloads as the app downloads its system lessons: Home's store button opens the
		// Shop scene with its music and video, Info offers Share and Rate, and Share makes its call past the parent gate
		[Fact]
		public void SystemLessonDownloadsSoTheStoreOpensTheShopAndInfosShareCallsPastTheParentGate()
		{
			var server = BootWithSystemLesson("system", CyvibexController.SystemLesson.ShareScene);
			try
			{
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.RateScene));
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.Shop));

				App.Run("wait 60");
				Assert.True(Enabled("Home/BottomBar/Button_storeIcon"));
				App.Run("tap Button_storeIcon");
				const string items = "TaskChooseAnswers/workArea/";
				Assert.True(App.WaitFor(() => GameObject.Find(items + "Placeholder_1/Text") != null, 100), "the shop did not show");
				Assert.Matches("Музыка|Music", TextOf(items + "Placeholder_0/Text"));
				Assert.Matches("Видео|Video", TextOf(items + "Placeholder_1/Text"));

				// Music: a track tapped plays at once and on past its end, with no exception logged; the back arrow returns to the shop
				StringWriter output = new StringWriter();
				TextWriter stdout = Console.Out;
				Console.SetOut(TextWriter.Synchronized(output));
				try
				{
					App.Run("wait 60", "tap Placeholder_0");
					Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_0/Title") != null, 100), "the music scene did not show");
					App.Run("wait 120", "tap icon_0");
					Assert.True(App.WaitFor(() => Audio() != null && Audio().Url.EndsWith("/lessons/audios/1000/track1.mp3") && Audio().isPlaying, 10), "the track did not play");
					App.Run("wait 200");
					Assert.True(Audio().isPlaying);
				}
				finally
				{
					Console.SetOut(stdout);
				}
				Assert.DoesNotContain("NullReferenceException", output.ToString());
				App.Run("tap Button_arrowIcon");
				Assert.True(App.WaitFor(() => GameObject.Find(items + "Placeholder_1/Text") != null, 100), "the music scene did not close back to the shop");
				App.Run("tap Button_arrowIcon");
				Assert.True(App.WaitFor(() => GameObject.Find("Home/BottomBar/Button_groupIcon") != null, 100), "the shop did not close back to Home");

				App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200");
				Assert.True(Enabled("InfoScene/Buttons/Share"));
				Assert.True(Enabled("InfoScene/Buttons/Rate"));

				// Share: the app icon dragged up to the friends asks the parent gate; a wrong answer is refused, the right one
				// makes the platform share call and the scene closes back to Home
				App.Run("tap Share");
				Assert.True(App.WaitFor(() => GameObject.Find("Phone/Signal_bubble/Phone_App_Icon") != null, 100), "the share scene did not show");
				App.Run("wait 200");
				Assert.Matches("Поделиться приложением|Share the app", TextOf("TaskAnimatedStory/bubbleArea /BubbleUI/bubbleSprite/titleText"));
				Vector3 icon = Camera.main.WorldToScreenPoint(GameObject.Find("Phone/Signal_bubble/Phone_App_Icon").transform.position);
				App.Run("drag " + (int)icon.x + " " + (int)icon.y + " " + (int)icon.x + " " + (int)(icon.y + 250));
				Assert.True(App.WaitFor(() => GameObject.Find("Captcha/CustomKeyboard/KeyBtn_10") != null, 100), "the parent gate did not show");
				App.Run("wait 60", "tap KeyBtn_4", "wait 10", "tap Button", "wait 90"); // 5: no sum of the gate
				Assert.NotNull(GameObject.Find("Captcha/Question"));
				Assert.Equal(0, PlayerPrefs.GetInt("timesShareWithFriendsPressed", 0));
				AnswerParentGate();
				Assert.True(App.WaitFor(() => PlayerPrefs.GetInt("timesShareWithFriendsPressed", 0) == 1, 100), "no share call was made");
				Assert.True(App.WaitFor(() => GameObject.Find("Home/BottomBar/Button_storeIcon") != null, 100), "the share scene did not close back to Home");
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		// Rate (Home's menu, Info): the flying star tapped into the phone until its five stars shine, then Yes sends the rating
		[Fact]
		public void InfosRateTakesTheStarsAndSendsTheRating()
		{
			var server = BootWithSystemLesson("rate", CyvibexController.SystemLesson.RateScene);
			try
			{
				App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200", "tap Rate");
				Assert.True(App.WaitFor(() => GameObject.Find("Phone/PhoneStar") != null, 100), "the rate scene did not show");
				App.Run("wait 200");
				Assert.Matches("Тебе нравится приложение\\?|Do you like the app\\?", TextOf("TaskAnimatedStory/bubbleArea /BubbleUI/bubbleSprite/titleText"));
				const string girl = "Phone/GirlBubble/bubbleSprite/titleText";
				Assert.Matches("Поймай для нас звёзды!|Catch the stars for us!", TextOf(girl));
				// the child taps the first star, and taps it again while it fades falling into the phone: it counts once, one phone star shines
				Func<float> fade = () => GameObject.Find("TaskAnimatedStory/StarFly").GetComponent<SpriteRenderer>().color.a;
				for (int i = 0; i < 40 && fade() == 1f; i++)
				{
					App.Run("wait 40", "tap StarFly");
				}
				App.Run("tap StarFly", "wait 100");
				int shining = 0;
				foreach (Transform star in GameObject.Find("Phone").transform)
				{
					shining += star.name == "PhoneStar" && star.GetComponent<SpriteRenderer>().color.a > 0.5f ? 1 : 0;
				}
				Assert.Equal(1, shining);
				string said = "";
				for (int i = 0; i < 40 && GameObject.Find("TaskAnimatedStory/StarFly") != null; i++)
				{
					App.Run("wait 40", "tap StarFly");
					said += TextOf(girl) + "|";
				}
				Assert.Null(GameObject.Find("TaskAnimatedStory/StarFly"));
				Assert.Matches("Ещё две!|Two more!", said); // the girl's words at the third star
				Assert.Equal(0, PlayerPrefs.GetInt("timesRateAppPressed", 0));
				Transform yes = null;
				Assert.True(App.WaitFor(() => (yes = ButtonCaptioned("Phone", "Да|Yes")) != null && yes.localScale.x > 0.5f, 100), "Yes was not offered");
				Vector3 at = Camera.main.WorldToScreenPoint(yes.position);
				App.Run("click " + (int)at.x + " " + (int)at.y, "wait 30");
				Assert.Equal(1, PlayerPrefs.GetInt("timesRateAppPressed", 0));

				// Settings' Notify with no reminder set yet: "No, thanks!" (below it only the wheel's hint) turns the reminders off and closes it
				Assert.True(App.WaitFor(AtHome, 100), "the rate scene did not close back to Home");
				App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 100", "tap Notify");
				Transform no = null;
				Assert.True(App.WaitFor(() => (no = ButtonCaptioned("NotifyObj", "Нет, спасибо!|No, thanks!")) != null && no.localScale.x > 0.85f, 100), "the notify scene did not show");
				ClickAt(no);
				Assert.True(App.WaitFor(AtHome, 100), "No, thanks! did not close the notify scene");
				Assert.Equal(-2, Settings.UserNotifyMinute);
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		static void ClickAt(Transform t)
		{
			Vector3 at = Camera.main.WorldToScreenPoint(t.position);
			App.Run("click " + (int)at.x + " " + (int)at.y);
		}

		static bool AtHome()
		{
			return GameObject.Find("Home/BottomBar/Button_groupIcon") != null && GameObject.Find("LessonScene/Task/TaskAnimatedStory") == null;
		}

		// a link to a lesson (LESSON or LESSON/TASK), as a tapped link opens the app; the link's dialog's GoTo opens it
		static ContentServer.Server BootAtLink(string name, string lessonAndTask)
		{
			Environment.SetEnvironmentVariable("CYVIBEX_URL", "https://lessons.example/#localhost:3000/ru-ru/level1/" + lessonAndTask);
			var server = App.Boot(name, true);
			App.FirstRun();
			Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Buttons Container/Button_1") != null), "the link's dialog did not show");
			App.Run("tap Button_1");
			return server;
		}

		static void StopLinkedServer(ContentServer.Server server)
		{
			// a developer's link switches the app to its own server (a static, as in one app process): back to none for the next tests
			Environment.SetEnvironmentVariable("CYVIBEX_URL", null);
			Cyvibex.IO.Storage.tempServerFromDeepLink = null;
			Program.StopServer(server);
		}

		// lesson 3's music view lists its tracks, plays one from the content server and pauses it
		[Fact]
		public void LessonThreesMusicViewPlaysATrackAndPausesIt()
		{
			var server = BootAtLink("music", "3/340");
			try
			{
				const string tracks = "TaskChooseAnswers/workArea/IconsConteinerObj/content/";
				Assert.True(App.WaitFor(() => GameObject.Find(tracks + "icon_0/Title") != null), "the music view did not show");
				Assert.Matches("Обещание|The promise", TextOf(tracks + "icon_0/Title"));
				Assert.Matches("Звёзды|The stars", TextOf(tracks + "icon_1/Title"));

				App.Run("wait 120", "tap icon_0");
				Assert.True(App.WaitFor(() => Audio() != null && Audio().Url != null && Audio().Url.EndsWith("/lessons/audios/3/track1.mp3") && Audio().isPlaying, 60), "the track did not play");
				App.Run("wait 20");
				float time = Audio().time;
				Assert.True(time > 0f);
				App.Run("tap icon_0", "wait 20");
				Assert.False(Audio().isPlaying);
				Assert.True(Audio().isPausing);
				float paused = Audio().time;
				App.Run("wait 30");
				Assert.Equal(paused, Audio().time);
			}
			finally
			{
				StopLinkedServer(server);
			}
		}

		// lesson 3's video view plays its video from the content server to its end
		[Fact]
		public void LessonThreesVideoViewPlaysItsVideoToTheEnd()
		{
			var server = BootAtLink("video", "3/341");
			try
			{
				Assert.True(App.WaitFor(() => GameObject.Find("TaskChooseAnswers/workArea/IconsConteinerObj/content/icon_0/Title") != null), "the video view did not show");
				Assert.Matches("Путь|The journey", TextOf("TaskChooseAnswers/workArea/IconsConteinerObj/content/icon_0/Title"));
				App.Run("wait 120", "tap icon_0");
				Func<VideoPlayer> player = () => GameObject.Find("VideoScreenObj")?.GetComponent<VideoPlayer>();
				Assert.True(App.WaitFor(() => player() != null && player().isPlaying, 60), "the video did not play");
				Assert.EndsWith("/lessons/videos/3/journey.mp4", player().url.Split('?')[0]);
				Assert.True(App.WaitFor(() => !player().isPlaying, 60), "the video did not end");
				Assert.Equal((long)player().frameCount - 1, player().frame);
			}
			finally
			{
				StopLinkedServer(server);
			}
		}

		// a link to lesson 2, its download cancelled (the downloading dialog's Cancel): Home comes, and a link tapped next
		// (as Main hands it on) is still followed: its dialog shows lesson 3
		[Fact]
		public void ALinkTappedAfterALinksDownloadWasCancelledIsFollowed()
		{
			var server = BootAtLink("cancel", "2");
			try
			{
				App.Run("wait 2");
				Assert.Matches("^(Урок загружается|The lesson is downloading)", TextOf("DialogM/Description"));
				App.Run("tap Button_0");
				Assert.True(App.WaitFor(() => GameObject.Find("DialogM") == null && GameObject.Find("Home/BottomBar/Button_groupIcon") != null), "Home did not come");
				Main.deepLinkCtrl.Goto("localhost:3000/ru-ru/level1/3", false, true);
				Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Buttons Container/Button_1") != null), "the next link's dialog did not show");
				Assert.Matches("Авраам|Abraham", TextOf("DialogM/Description"));
			}
			finally
			{
				StopLinkedServer(server);
			}
		}

		// the scenes below each boot in a class of their own, so that tests/run runs them in a process of their own (a
		// second boot in one process meets the first one's statics, e.g. the achievements' list)
		public class SettingsScenes
		{
			// Settings' Notify (offered once the system lesson is down): the wheel's time taken sets the lesson reminder (the
			// notifications scheduled) and closes back to Home; the achievements table (Home's menu) counts the alarm clock won;
			// Settings' Paper shows its slides, forward to the last one, whose Later closes back to Home; the store lists the stories
			[Fact]
			public void SettingsNotifySetsTheReminderTheAchievementsCountItPaperShowsItsSlidesAndTheStoreItsStories()
			{
				var server = BootWithSystemLesson("notify", CyvibexController.SystemLesson.NotifyScene);
				try
				{
					App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 100");
					Assert.True(Enabled("SettingsScene/Buttons/Notify"));
					Assert.True(Enabled("SettingsScene/Buttons/Paper"));
					App.Run("tap Notify");
					Transform remind = null;
					Assert.True(App.WaitFor(() => (remind = ButtonCaptioned("NotifyObj", "Напомнить|Remind me")) != null && remind.localScale.x > 0.9f, 100), "the notify scene did not show");
					Assert.Matches("Когда тебе напомнить об уроке\\?|When shall we remind you of the lesson\\?", TextOf("TaskAnimatedStory/bubbleArea /BubbleUI/bubbleSprite/titleText"));
					Assert.Equal(-1, Settings.UserNotifyMinute);
					ClickAt(remind);
					Assert.True(App.WaitFor(() => Settings.NotifyCount == 5, 100), "no reminder was scheduled");
					Assert.NotEqual(-1, Settings.UserNotifyMinute);
					Assert.True(App.WaitFor(AtHome, 100), "the notify scene did not close back to Home");

					App.Run("wait 100", "tap Button_groupIcon", "wait 60", "tap Button_achievementIcon");
					Assert.True(App.WaitFor(() => GameObject.Find("AchievementTable/CounterObject/Count") != null, 100), "the achievements did not show");
					App.Run("wait 60");
					Assert.Matches("^1 (из|of) 31$", TextOf("AchievementTable/CounterObject/Count"));
					Assert.Matches("Будильник|Alarm clock", TextOf("Achievement_alarmClock/AchievementTitle"));
					App.Run("tap buttonBack");
					Assert.True(App.WaitFor(() => GameObject.Find("AchievementTable") == null, 100), "the achievements did not close");

					App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 100", "tap Paper");
					Assert.True(App.WaitFor(() => GameObject.Find("Slide2/Header/Title/bubbleSprite/titleText") != null, 100), "the paper scene did not show");
					Assert.Matches("Получи бумажные уроки|Get the paper lessons", TextOf("Slide2/Header/Title/bubbleSprite/titleText"));
					App.Run("wait 60", "tap buttonForward", "wait 60", "tap buttonForward");
					Assert.True(App.WaitFor(() => GameObject.Find("Slide4/LaterButton") != null, 100), "the paper scene's last slide did not show");
					Assert.Matches("Хочешь получить уроки по почте\\?|Do you want the lessons by post\\?", TextOf("Slide4/Panel/noteHeadTxt"));
					App.Run("wait 30", "tap LaterButton");
					Assert.True(App.WaitFor(AtHome, 100), "the paper scene did not close back to Home");
					Assert.Equal(1, Main.remindLaterPaperInvite);

					// with the story scene down, the diamonds' panel opens the store, whose Stories (beside the music and video) open the story scene
					Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.StoryScene));
					App.Run("wait 60", "tap diamond_score");
					Assert.True(App.WaitFor(() => GameObject.Find("TaskChooseAnswers/workArea/Placeholder_2/Text") != null, 100), "the store did not show");
					Assert.Matches("Истории|Stories", TextOf("TaskChooseAnswers/workArea/Placeholder_2/Text"));
					App.Run("wait 120", "tap Placeholder_2");
					Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_0/Title") != null
						&& CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask.taskId == 1014, 100), "the store's Stories did not open the stories");
					Assert.Matches("Сотворение мира|The creation", TextOf("IconsConteinerObj/content/icon_0/Title"));
					ClickAt(GameObject.Find("naviArea/Button_infoIcon").transform); // its Info (Home's bar has one of that name too)
					App.Run("wait 30");
					Assert.Matches("Нажми на историю, чтобы послушать её|Tap a story to listen to it", TextOf("MessagePanel_0/Hint"));
					App.Run("wait 60", "tap Button_homeIcon");
					Assert.True(App.WaitFor(AtHome, 100), "the stories did not close back to Home");
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// offline the system lesson is not on the device: Settings' Notify and Paper stay greyed, a tap leaves Settings open
		public class Offline
		{
			[Fact]
			public void SettingsNotifyAndPaperWaitForTheirScenes()
			{
				App.Boot("offline", false);
				App.FirstRun();
				App.Run("tap Button", "wait 60", "tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 100");
				Assert.False(Enabled("SettingsScene/Buttons/Notify"));
				Assert.False(Enabled("SettingsScene/Buttons/Paper"));
				App.Run("tap Notify", "wait 100", "tap Paper", "wait 100");
				Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Notify"));
				Assert.Null(GameObject.Find("LessonScene/Task/TaskAnimatedStory"));
			}
		}

		public class DeveloperKeys
		{
			// in developer mode the app's keys open its scenes: W the welcome (whose box, tapped, gives the welcome-back
			// diamonds and closes back to Home), B the lab (its machine, then Continue past the parent gate offers the donation,
			// which opens the donation page and closes back to Home); the encouragements come with the system lesson
			[Fact]
			public void WelcomesBoxGivesItsDiamondsAndTheLabOpensTheDonationPage()
			{
				var server = BootWithSystemLesson("welcome", CyvibexController.SystemLesson.WelcomeScene);
				try
				{
					App.Run("wait 60");
					App.DeveloperMode();
					App.Run("click 277 54", "wait 200");
					Assert.True(Settings.DeveloperMode);

					int diamonds = Scores.TotalAdditionalScores;
					App.Run("key W");
					Assert.True(App.WaitFor(() => GameObject.Find("TaskAnimatedStory/Box_Spine") != null, 100), "the welcome scene did not show");
					App.Run("wait 60");
					Assert.Matches("С возвращением!|Welcome back!", TextOf("TaskAnimatedStory/Title"));
					App.Run("tap Box_Spine");
					Assert.True(App.WaitFor(() => Scores.TotalAdditionalScores == diamonds + Features.welcomeback_reward, 100), "the box gave no diamonds");
					Assert.True(App.WaitFor(AtHome, 100), "the welcome scene did not close back to Home");

					App.Run("wait 60", "key B");
					Transform go = null;
					Assert.True(App.WaitFor(() => (go = GameObject.Find("TaskAnimatedStory/buttonContinue")?.transform) != null && go.localScale.y > 0.9f, 100), "the lab scene did not show");
					Assert.Matches("Лаборатория уроков|The lessons laboratory", TextOf("Banner/HeaderText"));
				Assert.Matches("Мы делаем новые уроки|We are making new lessons|скоро выйдет|leaves the laboratory|Помоги нам|Help us", TextOf("TaskAnimatedStory/DonateText"));
					Assert.NotNull(GameObject.Find("Machine/stage3"));
					App.Run("tap buttonContinue");
					Assert.True(App.WaitFor(() => GameObject.Find("Captcha/CustomKeyboard/KeyBtn_10") != null, 100), "the parent gate did not show");
					App.Run("wait 60");
					AnswerParentGate();
					Assert.True(App.WaitFor(() => (go = GameObject.Find("TaskAnimatedStory/buttonConfirm")?.transform) != null && go.localScale.y > 0.9f, 100), "the lab did not offer its donation");
					App.Run("tap buttonConfirm");
					Assert.True(App.WaitFor(() => Application.OpenedUrls.Contains("https://donations.example/donate"), 100), "the donation page was not opened");
					Assert.True(App.WaitFor(AtHome, 100), "the lab scene did not close back to Home");

					// the system lesson's encouragements are loaded; the developer panel's test goes through them
					Assert.Contains(EncourageData.encourageTexts, t => t == "Молодец!" || t == "Well done!");
					App.Run("wait 60", "tap devPanelIconProt", "wait 100");
					ClickAt(ButtonCaptioned("DevPanel", "Test Encouragements"));
					Assert.True(App.WaitFor(() => TextOf("DevPanel/Label") == "Running...", 10), "the encouragements' test did not start");
					Assert.True(App.WaitFor(() => TextOf("DevPanel/Label") == "Finished!", 200), "the encouragements' test did not go through them");
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}
	}
}
