using System;
using System.Linq;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.Player;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The choose-answers views of lesson 3 (Abraham), played in turn from its lesson screen as a child plays them: a wrong choice
	// first (images, carousel and opposites: checked, its Oops panel swiped down), then the right ones, each task ending with
	// its done panel and its star. One boot with the content server.
	public class ChooseAnswersTests
	{
		static TaskScript Task
		{
			// Null while no lesson scene is loaded, so the helpers built on it can be polled from
			// Home before a lesson opens.
			get { return CyvibexController._LessonScene != null ? CyvibexController._LessonScene.GetCurrentTaskScript() : null; }
		}

		/// <summary>
		/// Checks every link for null, so it is safe to poll while a lesson is still loading or
		/// between tasks.
		/// </summary>
		static bool IsTask(int id)
		{
			var task = Task;
			return task != null && task.CurrentTask != null && task.CurrentTask.taskId == id;
		}

		static bool IsDone
		{
			// Dereferences Task without a null check: use it only once a task is on screen.
			get { return Task.CurrStatus == TaskResult.Status.Done; }
		}

		static GameObject Find(string path)
		{
			return GameObject.Find(path);
		}

		static string Text(string path)
		{
			var go = Find(path);
			// Null when the object is missing or has no ISunText; callers that match a pattern on
			// the result pass it through ?? "" first.
			return go != null && go.GetComponent<ISunText>() != null ? go.GetComponent<ISunText>().text : null;
		}

		static string Title
		{
			get { return Text("TaskChooseAnswers/bubbleArea /BubbleUI/bubbleSprite/titleText"); }
		}

		static string ScreenPoint(GameObject go)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
			// Cut to whole pixels and joined with a space, the form the drag and click commands
			// take, e.g. (412.7, 96.2) gives "412 96".
			return (int)p.x + " " + (int)p.y;
		}

		static void Drag(GameObject from, GameObject to)
		{
			App.Run("drag " + ScreenPoint(from) + " " + ScreenPoint(to), "wait 60");
		}

		static void Drag(GameObject from, int dx)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(from.transform.position);
			// A horizontal drag only: y stays put, a negative dx goes left. A knob at x 300 with
			// dx -60 is dragged to x 240.
			App.Run("drag " + (int)p.x + " " + (int)p.y + " " + ((int)p.x + dx) + " " + (int)p.y, "wait 60");
		}

		// the forward button (after a done task: the done panel's forward) until the task of that id shows its answers
		static void Forward(int id, string answer)
		{
			// At most 12 taps, 150 frames apart. The check comes before each tap, so a task
			// already showing its answer gets no tap that would move past it.
			for (int i = 0; i < 12 && !(IsTask(id) && Find(answer) != null); i++)
			{
				App.Run("tap btn4", "wait 150");
			}
			// The last tap's task may still be loading, so this waits up to 100 more frames.
			Assert.True(App.WaitFor(() => IsTask(id) && Find(answer) != null, 100), "task " + id + " did not show " + answer);
			App.Run("wait 60");
		}

		static void AssertDone(int id)
		{
			Assert.True(App.WaitFor(() => IsDone, 60), "task " + id + " was not done");
			// (the done panel in place of an Oops panel swiped down)
			Assert.True(App.WaitFor(() => Find("ResultStar/BorderStar/GoldStar") != null
				&& System.Text.RegularExpressions.Regex.IsMatch(Text("DonePanelObj/DonePanelBkgrd/Text") ?? "", "^(Готово!|Done!)$"), 60),
				"task " + id + " ended without its done panel and star");
		}

		// the wrong choice checked (the check mark): the app's red done panel, swiped down at once (before it would let the
		// task go on by itself); the child chooses again
		static void CheckWrongAndSwipe()
		{
			// (the reward panel comes first; the task takes taps again when the transition lets it go on)
			App.Run("tap btn4");
			// The swipe is only taken once the panel is fully shown; a drag during its slide-in
			// would be lost.
			Assert.True(App.WaitFor(() => DonePanel.IsInstance && DonePanel.Instance.State == Cyvibex.Handlers.DraggingHandler.StateOfShow.Shown, 20), "the done panel did not show");
			Assert.Matches("^(Ой!|Oops!)$", Text("DonePanelObj/DonePanelBkgrd/Text"));
			// Straight down at the screen's middle x, from y 190 to the bottom edge.
			App.Run("drag 277 190 277 1");
			// Until the reward and done panel coroutine ends, the task takes no taps, so the next
			// choice would be ignored.
			Assert.True(App.WaitFor(() => CyvibexController._LessonNavigation.ShowRewardAndDonePanelCo == null, 30), "the transition did not end");
			App.Run("wait 60");
		}

		static void TapRadio(AwButtonAnim button)
		{
			// The click goes to the Radio child's position, not the button's centre, because the
			// radio is what slides and checks.
			App.Run("click " + ScreenPoint(button.transform.Find("Radio").gameObject), "wait 90");
		}

		// the cells of the images view hold the answers in the data's order (no shuffle)
		static void Tap(string name)
		{
			App.Run("tap " + name, "wait 40");
		}

		[Fact]
		public void LessonThreesChooseAnswersViewsPlayWithAWrongThenTheRightChoicesToTheirDonePanels()
		{
			var server = App.Boot("chooseanswers", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60", "tap Icon_2");
				// the first tap downloads lesson 3, the next one opens it
				Assert.True(App.WaitFor(() => { App.Run("tap Icon_2", "wait 60"); return Find("LessonScreen") != null; }, 30), "lesson 3 did not open");
				App.Run("wait 120");

				// images (single choice): the answers' pictures and texts; a wrong tap is not done, the right one is
				Forward(301, "TaskChooseAnswers/workArea/cell_2");
				Assert.Matches("Кто пошёл с Аврамом\\?|Who went with Abram\\?", Title);
				Assert.NotNull(Find("TaskChooseAnswers/workArea/cell_0/image"));
				Assert.Matches("Сара|Sarai", string.Join(" ", Find("TaskChooseAnswers/workArea/cell_0").GetComponentsInChildren<ISunText>().Select(t => t.text)));
				Tap("cell_0");
				// Found by bare name: GameObject.Find returns the first active object of that
				// name.
				Assert.True(Find("cell_0").GetComponent<ItemAnim>().isSelected);
				Assert.False(IsDone);
				CheckWrongAndSwipe();
				Tap("cell_1");
				Assert.False(Find("cell_0").GetComponent<ItemAnim>().isSelected);
				AssertDone(301);
				// the check mark turned forward as the done panel came: one tap goes on (not a second check and star)
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => IsTask(302), 60), "forward after the right choice did not go on");

				// image pairs: cards face down; two of different answers turn back, each pair found stays open
				Forward(302, "TaskChooseAnswers/workArea/cell_3");
				var cards = Enumerable.Range(0, 4).Select(i => Find("TaskChooseAnswers/workArea/cell_" + i)).ToArray();
				Assert.All(cards, c => Assert.False(c.GetComponentInChildren<ISunText>(true).gameObj.activeSelf));
				int mark0 = cards[0].GetComponent<ItemAnim>().idMark;
				// On a board of two pairs with marks [a, b, a, b], other is 1 and twin is 2.
				int other = Array.FindIndex(cards, c => c.GetComponent<ItemAnim>().idMark != mark0);
				int twin = Array.FindIndex(cards, c => c != cards[0] && c.GetComponent<ItemAnim>().idMark == mark0);
				App.Run("tap cell_0", "wait 10", "tap cell_" + other, "wait 10");
				Assert.True(cards[other].GetComponentInChildren<ISunText>(true).gameObj.activeSelf);
				// Long enough for the two unmatched cards to turn face down again.
				App.Run("wait 90");
				Assert.False(cards[other].GetComponentInChildren<ISunText>(true).gameObj.activeSelf);
				Assert.False(IsDone);
				App.Run("tap cell_0", "wait 10", "tap cell_" + twin, "wait 90");
				Assert.True(cards[0].GetComponent<ItemAnim>().isSelected && cards[twin].GetComponent<ItemAnim>().isSelected);
				// Indices 1 to 3 without twin, i.e. the other pair. With twin 2 this gives { 1, 3
				// }.
				int[] rest = Enumerable.Range(1, 3).Where(i => i != twin).ToArray();
				App.Run("tap cell_" + rest[0], "wait 10", "tap cell_" + rest[1], "wait 90");
				AssertDone(302);

				// carousel (single choice): the front cloud is tapped (a wrong one), the carousel turned, the right front cloud tapped
				Forward(303, "TaskChooseAnswers/workArea/prefCloud3");
				Assert.Matches("машины|cars", Text("prefCloud0/textBox/TextMesh"));
				Tap("prefCloud0");
				Assert.True(Find("prefCloud0").GetComponent<ItemAnim>().isSelected);
				Assert.False(IsDone);
				CheckWrongAndSwipe();
				// Taken before the turn; after the drag, prefCloud3 must stand within 1 unit of
				// this spot.
				Vector3 front = Find("prefCloud0").transform.position;
				Drag(Find("prefCloud0"), Find("prefCloud1"));
				App.Run("wait 60");
				Assert.True(Vector2.Distance(Find("prefCloud3").transform.position, front) < 1f, "the carousel did not turn");
				Tap("prefCloud3");
				AssertDone(303);

				// drop: a wrong answer dragged onto the picture shakes it and goes back, the right one is taken in
				Forward(304, "TaskChooseAnswers/workArea/AnswerText_1");
				App.Run("wait 60");
				var target = Find("TaskChooseAnswers/imagePlaceholder");
				var words = new[] { Find("AnswerText_0"), Find("AnswerText_1") };
				// isMarked singles out the right answer; the unmarked word is the wrong one.
				var wrong = words.First(w => !w.GetComponent<ItemAnim>().isMarked);
				var star = words.First(w => w.GetComponent<ItemAnim>().isMarked);
				Drag(wrong, target);
				App.Run("wait 60");
				Assert.True(wrong.activeSelf && !wrong.GetComponent<ItemAnim>().isSelected);
				Assert.False(IsDone);
				Drag(star, target);
				App.Run("wait 60");
				Assert.True(star.GetComponent<ItemAnim>().isSelected);
				AssertDone(304);

				// toggle: each statement's switch dragged to yes or no; a wrong switch is not done
				Forward(305, "TaskChooseAnswers/workArea/TextPanel_1/ToggleObject/ToggleBG/Knob");
				var knob0 = Find("TextPanel_0/ToggleObject/ToggleBG/Knob");
				var knob1 = Find("TextPanel_1/ToggleObject/ToggleBG/Knob");
				// Left to No, then a longer drag right back to Yes.
				Drag(knob0, -60);
				Assert.Matches("Нет|No", Text("TextPanel_0/ToggleObject/ToggleTextUI"));
				Assert.False(IsDone);
				Drag(knob0, 80);
				Assert.Matches("Да|Yes", Text("TextPanel_0/ToggleObject/ToggleTextUI"));
				Drag(knob1, -60);
				AssertDone(305);

				// opposites: a tapped card turns to its opposite; the wrong one first, then the right one
				Forward(306, "TaskChooseAnswers/workArea/prefOpposit_1");
				Assert.Matches("старый|old", Text("prefOpposit_1/shortBubble/ISunText"));
				Assert.Matches("молодой|young", Text("prefOpposit_1/shortBubble/TextMeshO"));
				Tap("prefOpposit_0");
				Assert.True(Find("prefOpposit_0").GetComponent<ItemAnim>().isSelected);
				Assert.False(IsDone);
				CheckWrongAndSwipe();
				Tap("prefOpposit_1");
				AssertDone(306);

				// positioned buttons: a radio's first tap slides its button out, the next one checks it
				Forward(307, "TaskChooseAnswers/AwButtons/AwButton/Radio");
				var buttons = Find("TaskChooseAnswers/AwButtons").GetComponentsInChildren<AwButtonAnim>();
				// The button whose text is "left" is the right answer here.
				var right = buttons.First(b => b.text == "left");
				var wrongButton = buttons.First(b => b.text == "right");
				TapRadio(wrongButton);
				TapRadio(wrongButton);
				Assert.True(wrongButton.IsChecked());
				Assert.False(IsDone);
				TapRadio(right);
				TapRadio(right);
				Assert.True(right.IsChecked() && !wrongButton.IsChecked());
				AssertDone(307);

				// multiple choice, only the correct ones (two of three): a wrong one with a right one is not done
				Forward(308, "TaskChooseAnswers/workArea/cell_2");
				Tap("cell_0");
				Tap("cell_1");
				Assert.False(IsDone);
				// A second tap on a chosen cell unchooses it, leaving only the right ones.
				Tap("cell_1");
				Tap("cell_2");
				AssertDone(308);

				// multiple choice, one or two correct ones: a wrong one is not done, one right one is
				Forward(309, "TaskChooseAnswers/workArea/cell_2");
				Tap("cell_2");
				Assert.False(IsDone);
				Tap("cell_2");
				Tap("cell_0");
				AssertDone(309);
			}
			finally
			{
				// In finally, so a failed assert never leaves the server running for the next
				// test.
				Program.StopServer(server);
			}
		}
	}
}
