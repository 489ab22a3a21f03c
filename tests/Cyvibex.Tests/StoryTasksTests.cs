using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
	// The story, picture and media tasks (animated story, bubble, match in its views, sort, video), played as a child plays them
	// from the lessons' screens, on one boot: the tests run in the order they are written, each going on from where the one
	// before left the app. Developer mode is on (as MiniGameTests turns it on), so the lesson screen's star line jumps to any
	// task of the lesson (the app's rule; a child reaches it after the tasks before it): lesson 1's animated story by the
	// forward button from its slideshow, its bubble (no star: it is only read) by back from the next task's star; lesson 2's default match, lesson 5's match views, lesson 2's
	// sort by their stars, its video by the forward button from the sort.
	[TestCaseOrderer("Cyvibex.Tests.InWrittenOrder", "Cyvibex.Tests")]
	public class StoryTasksTests
	{
		/// <summary>
		/// This boot is shared by all tests of the class. The first test sets it and the video test
		/// stops its server.
		/// </summary>
		static ContentServer.Server s_server;

		// a new device with the content server; the first run; developer mode (Home's menu, the settings' gear, three taps on
		// the Music label, Home held); lesson 1 from Home
		static void OpenLessonOne()
		{
			// Only the first test boots. The rest go on from where the test before them left the
			// app.
			if (s_server != null)
			{
				return;
			}
			s_server = App.Boot("story", true);
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			App.DeveloperMode();
			App.Run("click 277 54", "wait 200");
			App.Run("tap Icon_0");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
			App.Run("wait 120");
		}

		// from a task: up twice (the pause panel), Home, and the lesson's icon, tapped again where the first tap downloads it
		static void OpenLesson(int icon, bool download)
		{
			// btn2 twice goes up to the pause panel, then btn1 goes Home.
			App.Run("tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1");
			Assert.True(App.WaitFor(() => GameObject.Find("Icon_" + icon) != null), "Home did not show");
			App.Run("wait 60", "tap Icon_" + icon);
			if (download)
			{
				App.Run("wait 300", "tap Icon_" + icon);
			}
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
			App.Run("wait 300");
		}

		// the star line (on the lesson screen, or the pause panel from a task) jumps to the lesson's task with that star
		static T Jump<T>(string name, int star, bool fromTask) where T : Component
		{
			// From a task, btn2 first opens the pause panel, which carries the star line.
			if (fromTask)
			{
				App.Run("tap btn2", "wait 120");
			}
			App.Run("tap TaskLineNavigationItem(Clone)_" + star);
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScene/Task/" + name) != null), "the star line did not reach " + name);
			App.Run("wait 120");
			// The component is found by bare name, without the LessonScene/Task prefix used in the
			// wait above.
			return GameObject.Find(name).GetComponent<T>();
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
				// A forward from one match to the next shows a task of the same name, so the one
				// just left must not count.
				if (shown != null && shown != left)
				{
					return true;
				}
				// a video moves the navigation bar off the screen: taps low on the video bring its progress bar, then the navigation bar back
				GameObject forward = GameObject.Find("btn4");
				// A screen y of 0 or less means the navigation bar is off the screen. A low click
				// then brings it back instead of tapping btn4.
				App.Run(forward != null && Camera.main.WorldToScreenPoint(forward.transform.position).y > 0 ? "tap btn4" : "click 277 60", "wait 50");
				return false;
			}, 60), "the forward button did not reach " + name);
			App.Run("wait 120");
		}

		static void WaitForDone(TaskScript task)
		{
			// Done status alone is not enough; the done panel must also be shown.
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
			// Only stickers directly under workArea2 with a BoxCollider count. ToDictionary throws
			// on a duplicate idMark.
			return task.GetComponentsInChildren<ItemAnim>().Where(a => a.transform.parent.name == "workArea2" && a.GetComponent<BoxCollider>() != null)
				.ToDictionary(a => a.idMark, a => a.gameObject);
		}

		static Dictionary<int, GameObject> Places(GameObject task)
		{
			return task.GetComponentsInChildren<StickerPhScript>().ToDictionary(p => p.stickerId, p => p.gameObject);
		}

		// a match task: the second sticker to its place, the first onto that filled place (wrong), then each to its own place;
		// returns where the wrong one was left
		static Vector3 PlayMatch(TaskMatchStickersScript script)
		{
			Dictionary<int, GameObject> stickers = Stickers(script.gameObject);
			Dictionary<int, GameObject> places = Places(script.gameObject);
			// Each match view has exactly two stickers, with the same ids as its places.
			Assert.Equal(2, stickers.Count);
			Assert.Equal(stickers.Keys.OrderBy(k => k), places.Keys.OrderBy(k => k));
			int first = stickers.Keys.Min(), second = stickers.Keys.Max();

			Drag(stickers[second], places[second]);
			// The first sticker is dropped on the second's place, which is already filled: a wrong
			// move.
			Drag(stickers[first], places[second]);
			// The screen point is taken right after the wrong drop, before the stickers are placed
			// properly.
			Vector3 wrongLeftAt = Camera.main.WorldToScreenPoint(stickers[first].transform.position);
			Assert.NotEqual(TaskResult.Status.Done, script.CurrStatus);

			// The second sticker goes first, so the first one's place is free when the first
			// sticker is dropped on it.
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
			Forward("TaskSlideshow");
			TaskAnimatedStoryScript story = Forward<TaskAnimatedStoryScript>("TaskAnimatedStory");
			Assert.Matches("Да будет свет!|Let there be light!", GameObject.Find("TaskAnimatedStory/BackGrdObj/img_0/TextField").GetComponent<ISunText>().text);
			WaitForDone(story);
		}

		// a bubble is read: its text shows, the forward button's timer runs out and the task counts as viewed
		[Fact]
		public void BubbleShowsItsTextAndIsViewedWhenTheForwardTimerRunsOut()
		{
			OpenLessonOne();
			// Star 1 jumps past the bubble; back (btn0) then returns to it.
			Jump<TaskScript>("TaskChooseAnswers", 1, true);
			App.Run("tap btn0");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScene/Task/TaskBubble") != null), "back did not return to the bubble");
			TaskBubbleScript bubble = GameObject.Find("TaskBubble").GetComponent<TaskBubbleScript>();
			Assert.Matches("Бог создал солнце, луну и звёзды.|God made the sun, the moon and the stars.", GameObject.Find("TaskBubble/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text);
			Assert.True(App.WaitFor(() => bubble.CurrStatus == TaskResult.Status.FullyViewed, 150), "the bubble was not viewed");
		}

		// default (lesson 2) and stickers (lesson 5): a wrong sticker stays on the filled place it was dropped on (the one there
		// goes back), not done; puzzle: a wrong piece is refused (goes back), and the piece on that place keeps it; images: as
		// stickers; each done with every sticker on its own place
		[Fact]
		public void MatchViewsAreDoneWithEveryStickerOnItsPlaceAfterAWrongOne()
		{
			OpenLessonOne();
			OpenLesson(1, true);
			TaskMatchStickersScript match = Jump<TaskMatchStickersScript>("TaskMatch", 3, false);
			// The four views come in this order. The prefix checks below tell them apart:
			// "Соедини|" matches only the first view, not "Соедини с" or "Соедини слова".
			foreach (string title in new[] { "Соедини|Match", "Соедини с картинками|Match the pictures", "Собери пазл|Put the puzzle together", "Соедини слова с картинками|Match the words to the pictures" })
			{
				Assert.Matches("^(" + title + ")$", GameObject.Find("TaskMatch/bubbleArea /BubbleUI/bubbleSprite/titleText").GetComponent<ISunText>().text.Trim());
				if (title.StartsWith("Соедини с картинками"))
				{
					// stickers (530): the child puts a sticker on its place, picks it up again and drops it outside (where it came
					// from), then puts the other on its own place; left and reopened, the first is not on its place, not done
					Dictionary<int, GameObject> stickers = Stickers(match.gameObject), at = Places(match.gameObject);
					int one = stickers.Keys.Min();
					Vector3 home = Camera.main.WorldToScreenPoint(stickers[one].transform.position), placed = Camera.main.WorldToScreenPoint(at[one].transform.position);
					Drag(stickers[one], at[one]);
					App.Run("drag " + placed.x + " " + placed.y + " " + home.x + " " + home.y, "wait 60");
					Drag(stickers[stickers.Keys.Max()], at[stickers.Keys.Max()]);
					// Leaving through star 4 and coming back through star 5 reopens the match with
					// what it kept.
					Jump<TaskScript>("TaskMap", 4, true);
					match = Jump<TaskMatchStickersScript>("TaskMatch", 5, true);
					Assert.NotEqual(TaskResult.Status.Done, match.CurrStatus);
					Vector2 shown = Camera.main.WorldToScreenPoint(Stickers(match.gameObject)[one].transform.position);
					// A sticker more than 2 pixels from its place counts as not shown on it.
					Assert.True(Vector2.Distance(shown, Camera.main.WorldToScreenPoint(Places(match.gameObject)[one].transform.position)) > 2f, "the sticker taken off its place is shown on it again at " + shown);
				}
				Dictionary<int, GameObject> places = Places(match.gameObject);
				Vector3 wrongLeftAt = PlayMatch(match);
				bool puzzle = title.StartsWith("Собери");
				Vector3 wrongPlace = Camera.main.WorldToScreenPoint(places[places.Keys.Max()].transform.position);
				// Only the puzzle view leaves the wrong piece's y away from the filled place; the
				// other views leave it within 2 pixels.
				Assert.True(Mathf.Abs(wrongLeftAt.y - wrongPlace.y) < 2f == !puzzle, title + ": the wrong one left at " + wrongLeftAt + ", its wrong place at " + wrongPlace);
				if (title.StartsWith("Соедини|"))
				{
					// lesson 5's match views, from its sixth star on
					OpenLesson(4, true);
					match = Jump<TaskMatchStickersScript>("TaskMatch", 5, false);
				}
				else if (!title.StartsWith("Соедини слова"))
				{
					match = Forward<TaskMatchStickersScript>("TaskMatch", match.gameObject);
				}
			}
		}

		// sort: an item dragged onto its neighbour swaps places with it; done when they stand top to bottom in the lesson's order
		[Fact]
		public void SortIsDoneWhenTheItemsStandInTheirOrder()
		{
			OpenLessonOne();
			// Lesson 2 was downloaded in the match test, so a single tap opens it.
			OpenLesson(1, false);
			TaskSortScript sort = Jump<TaskSortScript>("TaskChooseAnswers", 7, false);
			List<ItemAnim> items = sort.transform.Find("workArea").GetComponentsInChildren<ItemAnim>().Where(i => i.transform.parent.name == "workArea").ToList();
			Assert.Equal(4, items.Count);
			// Rank 0 is the item highest on screen.
			Func<int, ItemAnim> atRank = rank => items.OrderByDescending(i => i.transform.position.y).ElementAt(rank);
			Action<int> swapDown = rank =>
			{
				ItemAnim upper = atRank(rank);
				Drag(atRank(rank + 1).gameObject, upper.gameObject);
				App.Run("wait 30");
				// After a drop on its neighbour, the upper item must stand one rank lower: the two
				// have swapped.
				Assert.Equal(upper, atRank(rank + 1));
			};
			// The items are sorted when every item's itemId equals its rank from the top.
			Func<bool> sorted = () => Enumerable.Range(0, items.Count).All(r => atRank(r).itemId == r);

			// the two on top swapped: while the order is wrong the task is not done
			swapDown(0);
			// The task is done exactly when the order is right.
			Assert.Equal(sorted(), sort.CurrStatus == TaskResult.Status.Done);
			// Each pass moves at least one item into its place, so at most as many passes as items
			// are needed.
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

		// the video, forward from the sort past the tasks between them
		[Fact]
		public void VideoPlaysTheLessonsMp4ToItsEnd()
		{
			try
			{
				OpenLessonOne();
				// The forward button goes on from the sort, past the tasks in between, until the
				// video shows.
				TaskVideoScript video = Forward<TaskVideoScript>("TaskVideo");
				UnityEngine.Video.VideoPlayer player = video.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
				Assert.NotNull(player);
				Assert.True(App.WaitFor(() => video.CurrStatus == TaskResult.Status.Done, 100), "the video did not play to its end");
				// The served video is 64 pixels wide.
				Assert.Equal(64u, player.width);
				Assert.False(player.isPlaying);
			}
			finally
			{
				// the content server of the shared boot stops
				Program.StopServer(s_server);
			}
		}

		// the last of the class: a later run on the same device; the sort done above, reopened by its star, shows its items in
		// the order it was done in, and its done panel
		[Fact]
		public void SortReopenedOnALaterRunShowsItsKeptOrder()
		{
			// s_server is already set, so nothing is booted here. The lesson state of the tests
			// above is kept.
			OpenLessonOne();
			FrameLoop.SendApplicationMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			string run = LessonTests.SecondRun("wait 1500", "tap btn2", "wait 120", "tap TaskLineNavigationItem(Clone)_7", "wait 600", "dump", "quit");
			// The cells are ordered by their dumped y, highest first, which gives the
			// top-to-bottom order.
			string[] cells = run.Split('\n').Select(l => System.Text.RegularExpressions.Regex.Match(l, "TaskChooseAnswers/workArea/cell_[0-9] \\([0-9-]+, ([0-9-]+)\\) \"(.+)\"$"))
				.Where(m => m.Success).OrderByDescending(m => int.Parse(m.Groups[1].Value)).Select(m => m.Groups[2].Value).ToArray();
			Assert.Equal(new[] { "Ной строит ковчег", "Идёт дождь", "Голубь приносит лист", "Бог показывает радугу" }, cells);
			Assert.Matches("DonePanelBkgrd/Text \\([0-9-]+, [0-9-]+\\) \"Готово!\"", run);
		}
	}

	// the tests of a class in the order they are written
	public class InWrittenOrder : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			// A method's metadata token follows its place in the class, so sorting by it gives the
			// written order.
			return testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
		}
	}
}
