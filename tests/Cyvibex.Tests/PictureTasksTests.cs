using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The picture tasks of lesson 5 (Moses), played in a row from the lesson screen's forward button as a child plays them,
	// with the content server serving the lesson and its blank pictures.
	public class PictureTasksTests
	{
		static void ClickOn(string path)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(path).transform.position);
			App.Run("click " + p.x + " " + p.y);
		}

		static void DragFromTo(string from, string to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(GameObject.Find(from).transform.position);
			Vector3 b = Camera.main.WorldToScreenPoint(GameObject.Find(to).transform.position);
			App.Run("drag " + a.x + " " + a.y + " " + b.x + " " + b.y, "wait 30");
		}

		static bool DonePanelShown()
		{
			return GameObject.Find("DonePanelObj/DonePanelBkgrd") != null;
		}

		// lesson 5 is downloaded by the first tap on its icon and opened by the next
		static void OpenLessonFive()
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60", "tap Icon_4", "wait 300", "tap Icon_4");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 5 did not open");
			App.Run("wait 120");
		}

		[Fact]
		public void ColorizeDrawByDotsImageAndTextsPlayInARowFromTheForwardButton()
		{
			var server = App.Boot("pictures", true);
			try
			{
				OpenLessonFive();

				// colorize, the default view: a colour from the draw panel fills the picture's region with a tap
				App.Run("tap btn4");
				const string picture = "TaskColorizeImages/workArea_0/goPic_0";
				Assert.True(App.WaitFor(() => GameObject.Find(picture) != null), "the colorize task did not show its picture");
				App.Run("wait 60", "tap color_3", "wait 10", "tap goPic_0", "wait 30");
				Texture2D painted = (Texture2D)GameObject.Find(picture).GetComponent<MeshRenderer>().material.mainTexture;
				Assert.Equal(new Color32(0xF2, 0x27, 0x05, 0), (Color32)painted.GetPixel(0, 0));
				// the forward button turned into the check mark: it ends the task
				App.Run("tap btn4");
				Assert.True(App.WaitFor(DonePanelShown, 60), "the colorize task did not end with its done panel");

				// draw by dots: the dots of the served SVG's closed path, joined one after another
				App.Run("tap btn4");
				const string dots = "TaskDrawByDots/workArea_0/goPic_0/SVGImageBase/";
				Assert.True(App.WaitFor(() => GameObject.Find(dots + "Point_2_2") != null), "the dots did not show");
				string saved = Cyvibex.IO.Storage.directory + "/results/images/ColoringSaveResults1.png";
				Assert.True(File.Exists(saved), "the painted picture was not kept");
				App.Run("wait 60");
				// a line that skips a dot is refused
				DragFromTo(dots + "Point_0_0", dots + "Point_2_2");
				DrawingDot last = GameObject.Find(dots + "Point_2_2").GetComponent<DrawingDot>();
				Assert.False(GameObject.Find(dots + "Point_0_0").GetComponent<DrawingDot>().Connected);
				DragFromTo(dots + "Point_0_0", dots + "Point_1_1");
				DragFromTo(dots + "Point_1_1", dots + "Point_2_2");
				Assert.False(last.Connected);
				DragFromTo(dots + "Point_2_2", dots + "Point_0_0");
				// the path closed: the dots give way to the drawn picture
				Assert.True(last.Connected);
				Assert.NotNull(GameObject.Find("TaskDrawByDots/workArea_0/goPic_0/Sprite"));
				Assert.True(App.WaitFor(DonePanelShown, 60), "the dots task did not end with its done panel");

				// image: the served picture under its title, viewed once its timer has run
				App.Run("tap btn4");
				const string title = "TaskImage/headerArea /titleObjUI/bubbleSprite/titleText";
				Assert.True(App.WaitFor(() => GameObject.Find("TaskImage/SpriteQuad") != null && GameObject.Find(title) != null), "the image task did not show its picture");
				Assert.Matches("^(The burning bush|Неопалимая купина)$", GameObject.Find(title).GetComponent<ISunText>().text.Trim());

				// texts map, after the image's timer has run out: the title and the text
				App.Run("wait 960", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskTextMap/Text") != null), "the texts task did not show");
				Assert.Matches("^(God called Moses from the bush.|Бог позвал Моисея из куста.)$", GameObject.Find("TaskTextMap/Text").GetComponent<ISunText>().text.Trim());
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
