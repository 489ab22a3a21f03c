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
		public void LessonOneOpensFromHomeAndItsFirstTaskShowsItsSlideshow()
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
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
