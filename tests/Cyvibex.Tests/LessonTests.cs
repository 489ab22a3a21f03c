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
		static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		// runs frames (paced to real time) until the condition holds or about a minute has passed
		static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 400 && !condition(); i++)
			{
				Run("wait 10");
			}
			return condition();
		}

		// the first run's language choice may land on another object named "ru" (Home is built beneath the first-run
		// screens), so the lesson's texts are checked in either shipped language
		[Fact]
		public void LessonOneOpensFromHomeAndItsFirstTaskShowsItsSlideshow()
		{
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-lesson-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			// as the player's --server: the content server, the app's setting pointed at it, frames paced to real time
			var server = Program.StartServer(ContentServer.Server.DefaultRoot());
			try
			{
				Program.LayOutScene();
				Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300", "tap Button", "wait 60");
				Assert.NotNull(GameObject.Find("Icon_0"));

				Run("tap Icon_0");
				Assert.True(WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
				Run("wait 120");
				Assert.Null(GameObject.Find("Icon_0"));
				Assert.Matches("Сотворение мира|Creation", GameObject.Find("LessonScreen/TitleArea/BubbleObjUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
				Assert.NotNull(GameObject.Find("NaviPanelObj/ThumbnailsScrollingWidget/thumbDragArea/Thumb1"));

				// the lesson screen's forward button starts the first task: a slideshow of the Creation
				Run("tap btn4");
				const string slide = "TaskSlideshow/Slides/Current/Background/BubbleTextUI/bubbleSprite/titleText";
				Assert.True(WaitFor(() => GameObject.Find(slide) != null), "the slideshow did not show");
				Assert.Matches("^(В начале сотворил Бог небо и землю.|In the beginning God created the heavens and the earth.)$", GameObject.Find(slide).GetComponent<ISunText>().text.Trim());
				Assert.Matches("Бог сотворил мир|God made the world", GameObject.Find("TaskSlideshow/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
