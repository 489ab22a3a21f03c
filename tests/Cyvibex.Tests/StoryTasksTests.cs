using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Cyvibex.Models.Results;
using Cyvibex.Player;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Cyvibex.Tests
{
	// The story, picture and media tasks (animated story, match in its views, video, bubble), played as a child plays them from
	// lesson 1's screen with the forward button, on one boot: the tests run in the order they are written, each going on from
	// where the one before left the lesson. Lessons 2 and 5 do not open from Home before lesson 1 is done, so the content
	// server serves lesson 1 with the tasks of lessons 2 and 5 played here right after its animated story (their data as shipped).
	[TestCaseOrderer("Cyvibex.Tests.InWrittenOrder", "Cyvibex.Tests")]
	public class StoryTasksTests
	{
		static readonly int[] Played = { 206, 530, 531, 532, 210, 213, 105 };
		static ContentServer.Server s_server;

		// a new device with the content server on the served copy; the first run; lesson 1 from Home; forward through its slideshow
		static void OpenLessonOne()
		{
			if (s_server != null)
			{
				return;
			}
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-story-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			s_server = Program.StartServer(ServedSite());
			Program.LayOutScene();
			App.FirstRun();
			App.Run("tap Button", "wait 60", "tap Icon_0");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
			App.Run("wait 120");
			Forward("TaskSlideshow");
		}

		// lesson 1 with the played tasks after its animated story, and their lessons' images
		static string ServedSite()
		{
			string root = ContentServer.Server.DefaultRoot();
			string site = Path.Combine(Path.GetTempPath(), "cyvibex-story-site-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(site, Path.GetRelativePath(root, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			foreach (string lang in new[] { "en-us", "ru-ru" })
			{
				var tasks = new Dictionary<int, JsonNode>();
				foreach (int n in new[] { 1, 2, 5 })
				{
					foreach (JsonNode t in JsonNode.Parse(File.ReadAllText(Path.Combine(root, "lessons", "json", n.ToString(), lang + ".json")))["tasks"].AsArray())
					{
						tasks[(int)t["id"]] = t.DeepClone();
					}
				}
				string lessonFile = Path.Combine(site, "lessons", "json", "1", lang + ".json");
				JsonNode lesson = JsonNode.Parse(File.ReadAllText(lessonFile));
				JsonArray list = lesson["tasks"].AsArray();
				foreach (JsonNode t in list.Where(t => Played.Contains((int)t["id"])).ToList())
				{
					list.Remove(t);
				}
				int at = list.Select(t => (int)t["id"]).ToList().IndexOf(102) + 1;
				foreach (int id in Played.Reverse())
				{
					list.Insert(at, tasks[id]);
				}
				File.WriteAllText(lessonFile, lesson.ToJsonString());
			}
			foreach (string n in new[] { "2", "5" })
			{
				foreach (string image in Directory.GetFiles(Path.Combine(site, "lessons", "images", "raster", n, "320")))
				{
					File.Copy(image, Path.Combine(site, "lessons", "images", "raster", "1", "320", Path.GetFileName(image)), true);
				}
			}
			return site;
		}

		// the forward button until the task shows (the slideshow forwards slide by slide, a task once it may be left); not the one left
		static T Forward<T>(string name, GameObject left = null) where T : Component
		{
			Forward(name, left);
			return GameObject.Find(name).GetComponent<T>();
		}

		static void Forward(string name, GameObject left = null)
		{
			Assert.True(App.WaitFor(() =>
			{
				GameObject shown = GameObject.Find("LessonScene/Task/" + name);
				if (shown != null && shown != left)
				{
					return true;
				}
				// a video moves the navigation bar off the screen: taps low on the video bring its progress bar, then the navigation bar back
				GameObject forward = GameObject.Find("btn4");
				App.Run(forward != null && Camera.main.WorldToScreenPoint(forward.transform.position).y > 0 ? "tap btn4" : "click 277 60", "wait 50");
				return false;
			}, 60), "the forward button did not reach " + name);
			App.Run("wait 120");
		}

		static void WaitForDone(TaskScript task)
		{
			Assert.True(App.WaitFor(() => task.CurrStatus == TaskResult.Status.Done && DonePanel.IsInstance && DonePanel.Instance.IsPanelShown, 60), "the done panel did not show");
		}

		static void Drag(GameObject from, GameObject to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(from.transform.position);
			Vector3 b = Camera.main.WorldToScreenPoint(to.transform.position);
			App.Run("drag " + a.x + " " + a.y + " " + b.x + " " + b.y, "wait 60");
		}

		// the stickers (or puzzle pieces) and the places of a match task, by the item each stands for
		static Dictionary<int, GameObject> Stickers(GameObject task)
		{
			return task.GetComponentsInChildren<ItemAnim>().Where(a => a.transform.parent.name == "workArea2" && a.GetComponent<BoxCollider>() != null)
				.ToDictionary(a => a.idMark, a => a.gameObject);
		}

		static Dictionary<int, GameObject> Places(GameObject task)
		{
			return task.GetComponentsInChildren<StickerPhScript>().ToDictionary(p => p.stickerId, p => p.gameObject);
		}

		// a match task: the first sticker to the second's place (wrong), then each to its own place; returns where the wrong one was left
		static Vector3 PlayMatch(TaskMatchStickersScript script)
		{
			Dictionary<int, GameObject> stickers = Stickers(script.gameObject);
			Dictionary<int, GameObject> places = Places(script.gameObject);
			Assert.Equal(2, stickers.Count);
			Assert.Equal(stickers.Keys.OrderBy(k => k), places.Keys.OrderBy(k => k));
			int first = stickers.Keys.Min(), second = stickers.Keys.Max();

			Drag(stickers[first], places[second]);
			Vector3 wrongLeftAt = Camera.main.WorldToScreenPoint(stickers[first].transform.position);
			Assert.NotEqual(TaskResult.Status.Done, script.CurrStatus);

			foreach (int id in new[] { second, first })
			{
				Drag(stickers[id], places[id]);
			}
			WaitForDone(script);
			return wrongLeftAt;
		}

		[Fact]
		public void AnimatedStoryPlaysItsFramesToItsDonePanel()
		{
			OpenLessonOne();
			TaskAnimatedStoryScript story = Forward<TaskAnimatedStoryScript>("TaskAnimatedStory");
			Assert.Matches("Да будет свет!|Let there be light!", GameObject.Find("TaskAnimatedStory/BackGrdObj/img_0/TextField").GetComponent<ISunText>().text);
			WaitForDone(story);
		}

		// default and stickers: a wrong sticker stays on the place it was dropped on, not done; puzzle: a wrong piece is refused
		// (goes back); images: as stickers; each done with every sticker on its own place
		[Fact]
		public void MatchViewsAreDoneWithEveryStickerOnItsPlaceAfterAWrongOne()
		{
			OpenLessonOne();
			GameObject left = null;
			foreach (string title in new[] { "Соедини|Match", "Соедини с картинками|Match the pictures", "Собери пазл|Put the puzzle together", "Соедини слова с картинками|Match the words to the pictures" })
			{
				TaskMatchStickersScript match = Forward<TaskMatchStickersScript>("TaskMatch", left);
				Assert.Matches("^(" + title + ")$", GameObject.Find("TaskMatch/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text.Trim());
				Dictionary<int, GameObject> places = Places(match.gameObject);
				Vector3 wrongLeftAt = PlayMatch(match);
				bool puzzle = title.StartsWith("Собери");
				Vector3 wrongPlace = Camera.main.WorldToScreenPoint(places[places.Keys.Max()].transform.position);
				Assert.True(Mathf.Abs(wrongLeftAt.y - wrongPlace.y) < 2f == !puzzle, title + ": the wrong one left at " + wrongLeftAt + ", its wrong place at " + wrongPlace);
				left = match.gameObject;
			}
		}

		// sort: an item dragged onto its neighbour swaps places with it; done when they stand top to bottom in the lesson's order
		[Fact]
		public void SortIsDoneWhenTheItemsStandInTheirOrder()
		{
			OpenLessonOne();
			TaskSortScript sort = Forward<TaskSortScript>("TaskSort");
			List<ItemAnim> items = sort.transform.Find("workArea").GetComponentsInChildren<ItemAnim>().Where(i => i.transform.parent.name == "workArea").ToList();
			Assert.Equal(4, items.Count);
			Func<int, ItemAnim> atRank = rank => items.OrderByDescending(i => i.transform.position.y).ElementAt(rank);
			Action<int> swapDown = rank =>
			{
				ItemAnim upper = atRank(rank);
				Drag(atRank(rank + 1).gameObject, upper.gameObject);
				App.Run("wait 30");
				Assert.Equal(upper, atRank(rank + 1));
			};
			Func<bool> sorted = () => Enumerable.Range(0, items.Count).All(r => atRank(r).itemId == r);

			// the two on top swapped: while the order is wrong the task is not done
			swapDown(0);
			Assert.Equal(sorted(), sort.CurrStatus == TaskResult.Status.Done);
			for (int pass = 0; pass < items.Count && !sorted(); pass++)
			{
				for (int rank = 0; rank + 1 < items.Count; rank++)
				{
					if (atRank(rank).itemId > atRank(rank + 1).itemId)
					{
						Assert.NotEqual(TaskResult.Status.Done, sort.CurrStatus);
						swapDown(rank);
					}
				}
			}
			WaitForDone(sort);
		}

		[Fact]
		public void VideoPlaysTheLessonsMp4ToItsEnd()
		{
			OpenLessonOne();
			TaskVideoScript video = Forward<TaskVideoScript>("TaskVideo");
			UnityEngine.Video.VideoPlayer player = video.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
			Assert.NotNull(player);
			Assert.True(App.WaitFor(() => video.CurrStatus == TaskResult.Status.Done, 100), "the video did not play to its end");
			Assert.Equal(64u, player.width);
			Assert.False(player.isPlaying);
		}

		// a bubble is read: its text shows, the forward button's timer runs out and the task counts as viewed
		[Fact]
		public void BubbleShowsItsTextAndIsViewedWhenTheForwardTimerRunsOut()
		{
			try
			{
				OpenLessonOne();
				TaskBubbleScript bubble = Forward<TaskBubbleScript>("TaskBubble");
				Assert.Matches("Бог создал солнце, луну и звёзды.|God made the sun, the moon and the stars.", GameObject.Find("TaskBubble/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
				Assert.True(App.WaitFor(() => bubble.CurrStatus == TaskResult.Status.FullyViewed, 150), "the bubble was not viewed");
			}
			finally
			{
				// the last of the class: the content server of the shared boot stops
				Program.StopServer(s_server);
			}
		}
	}

	// the tests of a class in the order they are written
	public class InWrittenOrder : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
		}
	}
}
