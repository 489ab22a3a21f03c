using System;
using System.IO;
using System.Threading;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The tasks of lesson 1, as a child goes through them from the lesson screen (the content server serves the lesson).
	public class TaskTests
	{
		static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		// runs frames, with the device's time passing, until the condition holds or about 40 s have passed
		static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 400 && !condition(); i++)
			{
				Run("wait 10");
				Thread.Sleep(100);
			}
			return condition();
		}

		[Fact]
		public void FirstTaskOfLessonOneShowsItsSlideshow()
		{
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-task-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			var server = new ContentServer.Server(ContentServer.Server.DefaultRoot(), 3000);
			server.Start();
			try
			{
				Settings.ApiServer = Settings.ApiServerEnum.Local;
				Program.LayOutScene();
				Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300", "tap Button", "wait 60", "tap Icon_0");
				Assert.True(WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
				Run("wait 120", "tap btn4");
				const string slide = "TaskSlideshow/Slides/Current/Background/BubbleTextUI/bubbleSprite/titleText";
				Assert.True(WaitFor(() => GameObject.Find(slide) != null), "the slideshow did not show");
				Assert.Equal("В начале сотворил Бог небо и землю.", GameObject.Find(slide).GetComponent<ISunText>().text.Trim());
				Assert.Contains("Бог сотворил мир", GameObject.Find("TaskSlideshow/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
