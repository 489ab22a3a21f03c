using System;
using System.Text.RegularExpressions;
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
		static void DragTo(GameObject item, string to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(item.transform.position);
			Vector3 b = Camera.main.WorldToScreenPoint(GameObject.Find(to).transform.position);
			App.Run("drag " + a.x + " " + a.y + " " + b.x + " " + b.y, "wait 30");
		}

		static void Tap(string path)
		{
			Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find(path).transform.position);
			App.Run("click " + at.x + " " + at.y, "wait 60");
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

		// a picture kept as a PVR (version 2 header: height, then width) is made at its own size
		[Fact]
		public void APvrPictureThatIsNotSquareKeepsItsSize()
		{
			byte[] bytes = new byte[52 + 4 * 2 * 4];
			bytes[0] = 52;
			bytes[4] = 2;
			bytes[8] = 4;
			bytes[24] = 32;
			System.Text.Encoding.ASCII.GetBytes("PVR!").CopyTo(bytes, 44);
			Texture2D texture = Cyvibex.IO.Storage.GetTextureFromByte(bytes);
			Assert.Equal(4, texture.width);
			Assert.Equal(2, texture.height);
		}

		[Fact]
		public void PictureTasksPlayInARowFromTheForwardButton()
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
				// the painted picture is kept where the task reads it back
				Assert.NotNull(Cyvibex.IO.Storage.ReadBinaryBytes("/results/images/ColoringSaveResults1.png"));
				App.Run("wait 60");
				// a line that skips a dot is refused
				DragTo(GameObject.Find(dots + "Point_0_0"), dots + "Point_2_2");
				DrawingDot last = GameObject.Find(dots + "Point_2_2").GetComponent<DrawingDot>();
				Assert.False(GameObject.Find(dots + "Point_0_0").GetComponent<DrawingDot>().Connected);
				DragTo(GameObject.Find(dots + "Point_0_0"), dots + "Point_1_1");
				DragTo(GameObject.Find(dots + "Point_1_1"), dots + "Point_2_2");
				Assert.False(last.Connected);
				DragTo(GameObject.Find(dots + "Point_2_2"), dots + "Point_0_0");
				// the path closed: the dots give way to the drawn picture
				Assert.True(last.Connected);
				Assert.NotNull(GameObject.Find("TaskDrawByDots/workArea_0/goPic_0/Sprite"));
				Assert.True(App.WaitFor(DonePanelShown, 60), "the dots task did not end with its done panel");

				// image: the served picture under its title, viewed once its timer has run
				App.Run("tap btn4");
				const string title = "TaskImage/headerArea /titleObjUI/bubbleSprite/titleText";
				Assert.True(App.WaitFor(() => GameObject.Find("TaskImage/SpriteQuad") != null && GameObject.Find(title) != null), "the image task did not show its picture");
				Assert.Matches("^(The burning bush|Неопалимая купина)$", GameObject.Find(title).GetComponent<ISunText>().text.Trim());

				// classify, after the image's timer has run out: items dragged to their groups, a wrong group refused
				App.Run("wait 960", "tap btn4");
				const string work = "TaskClassify/workArea/";
				Assert.True(App.WaitFor(() => GameObject.Find(work + "itemsArea/item_3") != null), "the classify task did not show its items");
				App.Run("wait 60");
				Assert.Matches("^(People|Люди)$", GameObject.Find(work + "groupsArea/cell_0/Text").GetComponent<ISunText>().text);
				GameObject[] items = new GameObject[4];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = GameObject.Find(work + "itemsArea/item_" + i);
				}
				Func<GameObject, string> groupOf = item => Regex.IsMatch(item.transform.Find("Text").GetComponent<ISunText>().text, "^(Moses|Aaron|Моисей|Аарон)$") ? "cell_0" : "cell_1";
				GameObject person = Array.Find(items, item => groupOf(item) == "cell_0");
				Vector3 home = person.transform.position;
				DragTo(person, work + "groupsArea/cell_1");
				Assert.Equal("itemsArea", person.transform.parent.name);
				Assert.Equal(home, person.transform.position);
				foreach (GameObject item in items)
				{
					DragTo(item, work + "groupsArea/" + groupOf(item));
					Assert.Equal(groupOf(item), item.transform.parent.name);
				}
				Assert.True(App.WaitFor(DonePanelShown, 60), "the classify task did not end with its done panel");

				// classify, the smileys: a face tapped under each question; the question mark takes a face back, so the task
				// is done only once every question has its face
				App.Run("tap btn4");
				const string cells = "TaskClassifyChoose/workArea/";
				Assert.True(App.WaitFor(() => GameObject.Find(cells + "cell_1/1_0_smiley_spine(Clone)/easy1_box") != null), "the smileys did not show");
				App.Run("wait 60");
				Assert.Matches("^(Was Moses afraid\\?|Боялся ли Моисей\\?)$", GameObject.Find(cells + "cell_0/BubblePlaceholder_0/bubbleSprite/titleText").GetComponent<ISunText>().text.Trim());
				Tap(cells + "cell_0/0_smiley_spine/hard1_box");
				Tap(cells + "cell_0/0_smiley_spine/question1_box");
				Tap(cells + "cell_1/1_0_smiley_spine(Clone)/easy1_box");
				Assert.False(DonePanelShown());
				Tap(cells + "cell_0/0_smiley_spine/cant1_box");
				Assert.True(App.WaitFor(DonePanelShown, 60), "the smileys task did not end with its done panel");

				// map: its question in the bubble, its places' texts; once its story has played, the wrong place chosen leaves the
				// task open, the right one ends it
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskMap/BackGrdObj/img_1") != null), "the map did not show its places");
				Func<string, string> shown = path => GameObject.Find("TaskMap/" + path).GetComponent<ISunText>().text.Trim();
				Assert.Matches("^(Where did God give the law\\?|Где Бог дал закон\\?)$", shown("bubbleArea /BubbleUI/bubbleSprite/titleText"));
				Assert.Matches("^(On Mount Sinai|На горе Синай) (In Egypt|В Египте)$", shown("BackGrdObj/img_0/TextField") + " " + shown("BackGrdObj/img_1/TextField"));
				App.Run("wait 300", "tap img_1", "wait 60");
				Assert.False(DonePanelShown());
				App.Run("tap img_1", "wait 30", "tap img_0");
				Assert.True(App.WaitFor(DonePanelShown, 60), "the map task did not end with its done panel");

				// texts map: the title and the text; the forward button opens once its timer has run (15 s), and leaves it
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskTextMap/Text") != null), "the texts task did not show");
				Assert.Matches("^(God called Moses from the bush.|Бог позвал Моисея из куста.)$", GameObject.Find("TaskTextMap/Text").GetComponent<ISunText>().text.Trim());
				App.Run("wait 300", "tap btn4", "wait 60");
				Assert.NotNull(GameObject.Find("TaskTextMap"));
				App.Run("wait 600", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskMatch") != null), "the texts task was not left for the match after it");
			}
			finally
			{
				Program.StopServer(server);
			}

			// a later run: the map, reopened by its star (the pause panel's line), shows its places and its kept answer (done)
			FrameLoop.SendApplicationMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			string map = LessonTests.SecondRun("wait 1500", "tap btn2", "wait 120", "tap TaskLineNavigationItem(Clone)_4", "wait 600", "dump", "quit");
			Assert.Matches("TaskMap/BackGrdObj/img_0/TextField \\([0-9-]+, [0-9-]+\\) \"(On Mount Sinai|На горе Синай)\"", map);
			Assert.Matches("DonePanelBkgrd/Text \\([0-9-]+, [0-9-]+\\) \"(Done!|Готово!)\"", map);
			Assert.DoesNotContain("InvalidCastException", map);
		}
	}
}
