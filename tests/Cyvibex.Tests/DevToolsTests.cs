using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts;
using Cyvibex.Utils;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The developer tools, reached as a developer reaches them on a device: the settings' hidden gesture, the panel, the
	// bug report sent to the content server, the console; and a deep link the app is opened with.
	public class DevToolsTests
	{
		[Fact]
		public void TheSettingsGestureOpensTheDeveloperPanelWhoseCheckBoxesSetTheirFlagsTheBugReportAndTheConsole()
		{
			StringWriter output = new StringWriter();
			TextWriter stdout = Console.Out;
			var server = App.Boot("devtools", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				// Home's menu, the gear, three taps on the Music label, then Home held down over two seconds
				App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
				Assert.False(Settings.DeveloperMode);
				App.Run("tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "press 277 54 150", "wait 60");
				Assert.True(Settings.DeveloperMode);

				App.Run("tap devPanelIconProt", "wait 60");
				Assert.True(DevPanel.IsShown);
				Assert.False(Settings.AutoTestOnlyOneLesson);
				App.Run("tap AT_OneLesson optionCheckBox", "wait 10");
				Assert.True(Settings.AutoTestOnlyOneLesson);

				// the panel's "Report a bug": the text typed is posted to the server
				Console.SetOut(TextWriter.Synchronized(output));
				Vector3 report = Vector3.zero;
				foreach (Transform child in GameObject.Find("DevPanel").transform)
				{
					if (child.name == "Button" && child.GetComponentInChildren<UiText>().text == "Report a bug")
					{
						report = Camera.main.WorldToScreenPoint(child.position);
					}
				}
				App.Run("click " + report.x + " " + report.y, "wait 60");
				Assert.Matches("^(Напиши здесь|Type here)$", GameObject.Find("ReportDialog/panel/Input/content/prefTextMesh").GetComponent<ISunText>().text);
				App.Run("tap Input", "wait 10", "type The dove flew away", "wait 30", "tap ButtonOk");
				Assert.True(App.WaitFor(() => output.ToString().Contains("POST /api/feedback")), "the report did not reach the server");
				Console.SetOut(stdout);

				// the console, from the settings' developer button: the app's information
				Vector3 gear = Camera.main.WorldToScreenPoint(GameObject.Find("SettingsScene/Buttons/Button_gearIcon").transform.position);
				App.Run("click " + gear.x + " " + gear.y, "wait 120");
				Assert.StartsWith("App Ver: " + Application.version, GameObject.Find("ConsoleScene/Info/AppInfo:/Value").GetComponent<ISunText>().text);
			}
			finally
			{
				Console.SetOut(stdout);
				Cyvibex.Player.Program.StopServer(server);
			}
		}

		// a link naming a server of its own, a language, a level and lesson 2: the app, not a developer's, keeps its own server,
		// asks, and GoTo opens the lesson; the app's analytics (AmplitudeS, its SDK's log switched on as a developer does) record the start, the link and the lesson
		[Fact]
		public void ADeepLinkOpensTheLessonItNamesAndTheAnalyticsRecordIt()
		{
			StringWriter output = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(TextWriter.Synchronized(output));
			AmplitudeSDK.Amplitude.Instance.logging = true;
			Environment.SetEnvironmentVariable("CYVIBEX_URL", "https://lessons.example/#localhost:3000/ru-ru/level1/2");
			var server = App.Boot("deeplink", true);
			try
			{
				App.FirstRun();
				Assert.True(App.WaitFor(() => GameObject.Find("DialogM/Buttons Container/Button_1") != null), "the link's dialog did not show");
				Assert.Matches("^(Перейти по ссылке|Follow the link)$", GameObject.Find("DialogM/Title").GetComponent<ISunText>().text);
				App.Run("tap Button_1");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson did not open");
				App.Run("wait 60");
				Assert.Matches("Ноев ковчег|Noah's Ark", GameObject.Find("LessonScreen/TitleArea/BubbleObjUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
				Assert.Equal(Settings.ApiServerEnum.Local, Settings.ApiServer);
				Assert.Null(Cyvibex.IO.Storage.tempServerFromDeepLink);

				string log = output.ToString();
				Assert.Matches("\\[Amplitude\\] user properties \\{.*setLanguage: ru", log);
				Assert.Matches("\\[Amplitude\\] event AppStart \\{appVersion: " + Application.version, log);
				Assert.Matches("\\[Amplitude\\] event DeepLink \\{deepLinkStr: localhost:3000/ru-ru/level1/2, deepLinkLang: ru, deepLinkLevel: 0, deepLinkLessN: 2", log);
				Assert.Matches("\\[Amplitude\\] event loadScene \\{scene: LessonScene", log);
			}
			finally
			{
				Console.SetOut(stdout);
				AmplitudeSDK.Amplitude.Instance.logging = false;
				// a developer's link switches the app to its own server (a static, as in one app process): back to none for the next tests
				Environment.SetEnvironmentVariable("CYVIBEX_URL", null);
				Cyvibex.IO.Storage.tempServerFromDeepLink = null;
				Cyvibex.Player.Program.StopServer(server);
			}
		}

		// The auto test, switched on from the developer panel: while the panel is shown Home's hand waits; slid closed (a
		// drag to the left) and back at Home, the app plays by itself, through its simulated input: the hand opens lesson 1
		// and taps the slideshow through to its end, then goes on to the next task
		public class AutoTestRun
		{
			[Fact]
			public void TheAutoTestSwitchedOnFromThePanelPlaysLessonOneByItself()
			{
				var server = App.Boot("autotest", true);
				try
				{
					App.FirstRun();
					App.Run("tap Button", "wait 60");
					App.DeveloperMode();
					App.Run("tap devPanelIconProt", "wait 60", "tap AT_Accelerate optionCheckBox", "wait 10", "tap Enable AutoTest(AT)CheckBox", "wait 60",
						"click 277 54", "wait 600");
					Assert.True(Settings.AutoTest);
					Assert.True(DevPanel.IsShown);
					Assert.Null(CyvibexController._LessonScene);

					App.Run("drag 400 400 10 400", "wait 120");
					Assert.False(DevPanel.IsShown);
					// from here on the test only waits
					Assert.True(App.WaitFor(() => CyvibexController._LessonScene != null && CyvibexController._LessonScene.GetCurrentTaskScript() is TaskSlideshowScript),
						"the auto test did not open lesson 1's first task");
					Assert.Equal(1, CyvibexController._LessonScene.lesson.number);
					Assert.True(App.WaitFor(() => CyvibexController._LessonScene.GetCurrentTaskScript().CurrStatus == TaskResult.Status.Done),
						"the auto test did not play the slideshow to its end");
					Assert.Same(CyvibexController._LessonScene.GetCurrentTaskScript(), AutoTest.Instance.currentTaskScrpt);
					// the slideshow ends without a done panel: the auto test goes forward by itself to the next task, well before its
					// 120 s watch would count the slideshow as not done (about 30 s here)
					Assert.True(App.WaitFor(() => CyvibexController._LessonScene.lesson.GetCurrentTaskIndex() > 0, 180),
						"the auto test did not go on from the slideshow");
					Assert.Empty(AutoTest.failedTasksList);
				}
				finally
				{
					Cyvibex.Player.Program.StopServer(server);
				}
			}
		}
	}
}
