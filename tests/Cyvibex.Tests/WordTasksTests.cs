using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.RevealText;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.FillBlanksWithImages;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// Word and letter tasks, played with the player's taps, drags and typed text. Each is reached as the lesson
	// screen's star line reaches it in developer mode (the app's rule: a child reaches it after the tasks before it).
	public class WordTasksTests
	{
		// Home's menu, the gear, three taps on the Music label and Home held: developer mode; then the lesson's icon (the first
		// tap downloads a lesson not yet on the device, the next opens it)
		static void OpenLessonInDeveloperMode(string icon)
		{
			DeveloperMode();
			App.Run("click 277 54", "wait 200");
			OpenLesson(icon);
		}

		static void DeveloperMode()
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			App.DeveloperMode();
		}

		static void OpenLesson(string icon)
		{
			App.Run("tap " + icon);
			Assert.True(App.WaitFor(() => { App.Run("tap " + icon); return GameObject.Find("LessonScreen") != null; }, 100), "the lesson did not open");
			App.Run("wait 120");
		}

		// the task's star on the star line (from a task, the up button brings the line), until the task shows that object
		static void OpenTask(int taskId, string shown)
		{
			// The star's position is the task's index among the indices of tasks that have a star.
			// For a task with no star, IndexOf gives -1, no object "_-1" is ever found, and the
			// assertion below fails.
			int star = Array.IndexOf(Task.GetTaskHasStarIdxs(CyvibexController._LessonScene.lesson.showCantReadHiddenTasks),
				CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(taskId));
			string item = "TaskLineNavigationItem(Clone)_" + star;
			if (GameObject.Find("LessonScreen") == null)
			{
				// from a task: its done panel shown when it ended, then the up button
				App.WaitFor(() => !Done(CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask.taskId) || DonePanel.IsInstance && DonePanel.Instance.IsPanelShown, 60);
				App.Run("wait 60", "tap btn2", "wait 120");
			}
			// If the star line is not there yet, the up button is tapped again, at most 5 times.
			Assert.True(App.WaitFor(() => { if (GameObject.Find(item) == null) App.Run("tap btn2", "wait 120"); return GameObject.Find(item) != null; }, 5), "no star of task " + taskId);
			App.Run("tap " + item);
			Assert.True(App.WaitFor(() => GameObject.Find(shown) != null), "task " + taskId + " did not show " + shown);
			App.Run("wait 60");
		}

		static bool Done(int taskId)
		{
			TaskResult result = LessonResult.GetTaskResult(CyvibexController._LessonScene.lesson.GetTaskById(taskId));
			return result != null && result.status == TaskResult.Status.Done;
		}

		// the task's result is Done and the lesson's navigation shows its done panel (or has begun to: its coroutine runs)
		static bool Ended(int taskId)
		{
			return Done(taskId)
				&& (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown || CyvibexController._LessonNavigation.ShowRewardAndDonePanelCo != null);
		}

		static GameObject[] Children(string path, string prefix)
		{
			GameObject root = GameObject.Find(path);
			// GetComponentsInChildren also returns the root itself and, by default, only active
			// objects. A missing root gives an empty array, so callers fail on their length checks
			// instead of on null.
			return root == null ? new GameObject[0] : root.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith(prefix)).Select(t => t.gameObject).ToArray();
		}

		// the player's drag from one object to another (their screen points)
		static void Drag(GameObject from, GameObject to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(from.transform.position), b = Camera.main.WorldToScreenPoint(to.transform.position);
			// Invariant culture and the "0" format keep the command independent of the device's
			// culture: each coordinate is a whole pixel, so 123.6 is written as 124.
			App.Run(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", a.x, a.y, b.x, b.y), "wait 10");
		}

		// what the app logs (its standard output) while the commands run
		static string Logged(Action commands)
		{
			TextWriter output = Console.Out;
			StringWriter log = new StringWriter();
			// The capture writer is synchronized because the app may write to the console from
			// more than one thread.
			Console.SetOut(TextWriter.Synchronized(log));
			try
			{
				commands();
			}
			finally
			{
				// Console.Out is restored even when an assertion inside throws, so later output is
				// not swallowed by this log.
				Console.SetOut(output);
			}
			return log.ToString();
		}

		// a word dropped on the other word's blank stays there, not done; dragged from there onto its own blank, then the other word
		static void PlayFillBlanks()
		{
			var items = Children("TaskFillBlanks/workArea", "Item_");
			var blanks = Children("TaskFillBlanks/workArea2", "HideBox");
			Assert.Equal(2, items.Length);
			Assert.Equal(2, blanks.Length);
			// Both sides are lowercased with the invariant culture, so a capitalised item still
			// matches its blank's correct text.
			Func<GameObject, string> word = item => item.GetComponent<ItemAnim>().text.ToLowerInvariant();
			Func<GameObject, HideTextScript> blank = go => go.GetComponent<HideTextScript>();
			// First throws if no blank expects the first item's word.
			GameObject ownBlank = blanks.First(b => blank(b).correctText.ToLowerInvariant() == word(items[0]));
			GameObject otherBlank = blanks.First(b => b != ownBlank);
			Drag(items[0], otherBlank);
			App.Run("wait 60");
			Assert.Equal(word(items[0]), blank(otherBlank).currentText.ToLowerInvariant());
			Assert.False(blanks.Any(b => blank(b).isDone));
			// The word is moved out of the wrong blank, which frees that blank for the second
			// word.
			Drag(otherBlank, ownBlank);
			App.Run("wait 60");
			Drag(items[1], otherBlank);
			App.Run("wait 60");
			Assert.True(blanks.All(b => blank(b).isDone));
		}

		// a line that is no word is let go (nothing found), then each word's line, from its first letter to its last
		static void PlayFindWords(int taskId, int[] wrongLine, int[][] lines)
		{
			Func<int, GameObject> cell = idx => GameObject.Find("TaskFindWords/workArea/FindWordsLetterGrid/Letter_" + idx);
			Drag(cell(wrongLine[0]), cell(wrongLine[1]));
			// Null means the wrong line left no result at all, not just an undone one.
			Assert.Null(LessonResult.GetTaskResult(CyvibexController._LessonScene.lesson.GetTaskById(taskId)));
			foreach (int[] line in lines)
			{
				// Each line is [first cell, last cell] in row-major order. In a 4x4 grid, 4 to 7
				// is the whole second row.
				Drag(cell(line[0]), cell(line[1]));
			}
		}

		[Fact]
		public void WordTasksPlayToTheirEnd()
		{
			var server = App.Boot("words", true);
			// The server is stopped even when an assertion fails, so the next test can boot its
			// own.
			try
			{
				OpenLessonInDeveloperMode("Icon_0");

				bool ru = Settings.Language == "ru";
				// crossword: a horizontal and a vertical word crossing at their first letter (cell 0_0)
				OpenTask(110, "TaskCrossword/workArea/GridArea/cell_0_0/ltr");
				const string grid = "TaskCrossword/workArea/GridArea/";
				// a wrong letter shows, but is refused: the word stays undone
				App.Run("tap ltr", "wait 60", "type " + (ru ? "Х" : "X"), "wait 30");
				Assert.Equal(ru ? "Х" : "X", GameObject.Find(grid + "cell_0_0/ltr/letterSprW/letterMesh").GetComponent<ISunText>().text);
				// the same letter tapped again selects the crossing word; its letters typed, then the other word's (selected by itself)
				App.Run("tap ltr", "wait 60");
				// '_' is never typed: it becomes a pause between the two words.
				foreach (char letter in (ru ? "МИР" : "SEA") + "_" + (ru ? "МОРЕ" : "SUN"))
				{
					App.Run(letter == '_' ? "wait 120" : "type " + letter, "wait 20");
				}
				Assert.Equal(ru ? "М" : "S", GameObject.Find(grid + "cell_0_0/lt_/letterSprW/letterMesh").GetComponent<ISunText>().text);
				Assert.Null(GameObject.Find(grid + "cell_0_3/ltr"));
				Assert.True(App.WaitFor(() => Ended(110)), "the crossword did not end");

				// fill blanks, left unfinished by a star of the pause panel's line (the up button) over it, which it does not take for one
				// of its words; find words' back button opens it again (its pictures on the device now): a word dropped on the other
				// word's blank stays there, not done; dragged from there onto its own blank, then the other word; and no exception
				OpenTask(113, "TaskFillBlanks/workArea2/HideBox");
				// Only the find-words play and the reopened fill blanks are captured, because the
				// exception this looks for would come from reopening a task that was left
				// unfinished.
				string log = Logged(() =>
				{
					// find words: the rows of a 4x4 grid
					OpenTask(114, "TaskFindWords/workArea/FindWordsLetterGrid/Letter_15");
					PlayFindWords(114, new[] { 0, 3 }, ru ? new[] { new[] { 0, 2 }, new[] { 4, 7 }, new[] { 8, 11 }, new[] { 12, 15 } }
						: new[] { new[] { 0, 2 }, new[] { 4, 6 }, new[] { 8, 10 }, new[] { 12, 15 } });
					Assert.True(App.WaitFor(() => Ended(114)), "find words did not end");
					App.Run("wait 60", "tap btn0");
					Assert.True(App.WaitFor(() => GameObject.Find("TaskFillBlanks/workArea2/HideBox") != null), "back did not open fill blanks again");
					App.Run("wait 60");
					PlayFillBlanks();
					Assert.True(App.WaitFor(() => Ended(113)), "fill blanks did not end");
				});
				// (?m) lets ^ match at the start of every logged line, so an exception logged by
				// either task fails the test even after both tasks have ended.
				Assert.DoesNotMatch("(?m)^Exception: |error inside a tween callback", log);

				// first letter: a letter dragged onto another letter's picture goes back, then each onto its own
				OpenTask(115, "TaskFirstLetter/workArea2/letter_2");
				var pics = Children("TaskFirstLetter/workArea/h_word_0", "pic_");
				var letters = Children("TaskFirstLetter/workArea2", "letter_");
				Assert.Equal(3, letters.Length);
				Func<GameObject, string> text = go => go.GetComponent<ItemAnim>().text;
				// This picks a picture whose letter differs from the first letter's. It throws if
				// every picture shows the same letter.
				Drag(letters[0], pics.First(pic => text(pic) != text(letters[0])));
				App.Run("wait 60");
				Assert.False(letters[0].GetComponent<ItemAnim>().isSelected);
				foreach (GameObject letter in letters)
				{
					Drag(letter, pics.First(pic => text(pic) == text(letter)));
					App.Run("wait 60");
				}
				Assert.True(letters.All(l => l.GetComponent<ItemAnim>().isSelected));
				Assert.True(App.WaitFor(() => Ended(115)), "first letter did not end");
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		// lesson 4 (Joseph), from Home as a child opens it (the first tap downloads it, the next opens it), its tasks by the forward button:
		// find words in the angled view (a word along a diagonal), fill blanks with images (played as fill blanks, its pictures dragged),
		// mark words in the colorize view (a word's letters coloured by a drag), find words in the reveal-text view (cells uncovered by drags)
		[Fact]
		public void JosephsWordTasksPlayFromTheForwardButton()
		{
			var server = App.Boot("words-joseph", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60", "tap Icon_3", "wait 300", "tap Icon_3");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 4 did not open");
				App.Run("wait 120");
				bool ru = Settings.Language == "ru";

				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("TaskFindWords/workArea/FindWordsLetterGrid/Letter_35") != null), "the angled find words did not show");
				App.Run("wait 60");
				// In a 6-wide grid (cells 0 to 35), 7 to 28 steps by 7, which is a diagonal from
				// row 1, column 1 to row 4, column 4. 11 to 35 goes down column 5.
				PlayFindWords(402, new[] { 30, 34 }, ru ? new[] { new[] { 0, 4 }, new[] { 7, 28 }, new[] { 11, 23 } }
					: new[] { new[] { 0, 5 }, new[] { 7, 28 }, new[] { 11, 35 } });
				Assert.True(App.WaitFor(() => Ended(402)), "the angled find words did not end");
				// forward, from its done panel, to the next task
				Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj/DonePanelBkgrd") != null), "the done panel did not show");
				App.Run("wait 60", "tap btn4");
				Assert.True(App.WaitFor(() => Children("TaskFillBlanks/workArea", "Item_").Length == 2), "fill blanks with images did not show");
				App.Run("wait 60");
				// its words as the lesson's pictures (the served images), each over its silhouette
				Assert.NotNull(GameObject.Find("TaskFillBlanks/workArea/silhouette_1"));
				Assert.NotNull(GameObject.Find("TaskFillBlanks/workArea/Item_0").GetComponent<tk2dSprite>());
				PlayFillBlanks();
				Assert.True(App.WaitFor(() => Ended(401)), "fill blanks with images did not end");

				// mark words, colorize: a drag over part of the name's letters colours them, not done; a drag over all of them ends it
				Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj/DonePanelBkgrd") != null), "the done panel did not show");
				App.Run("wait 60", "tap btn4");
				Assert.True(App.WaitFor(() => UnityEngine.Object.FindObjectOfType<TaskMarkWordsColorizeScript>() != null
					&& Children("scrollObj", "ink_VersePart").Length > 0), "mark words colorize did not show");
				App.Run("wait 60");
				// The parts are sorted by screen x, so their texts join into the name in reading
				// order.
				var inks = Children("scrollObj", "ink_VersePart").OrderBy(l => l.transform.position.x).ToArray();
				Assert.Equal(ru ? "Иосифом" : "Joseph", string.Concat(inks.Select(l => l.GetComponent<ISunText>().text)));
				Drag(inks[0], inks[1]);
				App.Run("wait 60");
				Assert.False(Done(403));
				Vector3 first = Camera.main.WorldToScreenPoint(inks[0].transform.position), last = Camera.main.WorldToScreenPoint(inks[inks.Length - 1].transform.position);
				// The drag starts 5 pixels left of the first letter's centre and ends 5 pixels
				// right of the last letter's centre, so both outer letters lie inside it.
				App.Run(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", first.x - 5, first.y, last.x + 5, last.y), "wait 10");
				Assert.True(App.WaitFor(() => Ended(403)), "mark words colorize did not end");

				// find words, reveal text: a drag along a row uncovers its cells, those not in the picture cover again when the finger
				// lifts (not done); a drag along each row's picture cells uncovers the picture and ends it
				// (its done panel takes the first tap of the forward button; the next one goes on)
				Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj/DonePanelBkgrd") != null), "the done panel did not show");
				App.Run("wait 60");
				const string revealed = "TaskRevealText/workArea/Grid/gridLetter_2:2";
				// Because the done panel takes the first tap of the forward button, the button is
				// tapped again while the view is missing, at most 4 times.
				Assert.True(App.WaitFor(() => { if (GameObject.Find(revealed) == null) App.Run("tap btn4", "wait 100"); return GameObject.Find(revealed) != null; }, 4),
					"reveal text did not show");
				App.Run("wait 60");
				Func<int, int, GameObject> box = (x, y) => GameObject.Find("TaskRevealText/workArea/Grid/gridLetter_" + x + ":" + y);
				Func<int, int, HiddenBoxController> hidden = (x, y) => box(x, y).GetComponent<HiddenBoxController>();
				Drag(box(0, 2), box(2, 2));
				App.Run("wait 60");
				Assert.False(hidden(0, 2).On);
				Assert.True(hidden(1, 2).On);
				Assert.False(Done(404));
				for (int y = 0; y < 3; y++)
				{
					// This assumes every row has at least one cell that must be on. Otherwise
					// xs[0] throws.
					int[] xs = Enumerable.Range(0, 3).Where(x => hidden(x, y).MustBeOn).ToArray();
					Drag(box(xs[0], y), box(xs[xs.Length - 1], y));
				}
				Assert.True(App.WaitFor(() => Ended(404)), "reveal text did not end");
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		// the chat views, in a process of their own (a second boot), on a device where the developer console's EnableChat is
		// on: the lesson's chat room asks for a login first (the child registers and gives a name)
		public class ChatViews
		{
			// the chat's input field, tapped in its lower half (its upper edge lies under the scroll mask above it)
			static string TapInput()
			{
				Bounds field = GameObject.Find("InputArea/SunInputText").GetComponent<Collider>().bounds;
				// The point is halfway down the lower half. For a field centred at y 100 with
				// extents 20, it is y 90 in world space.
				Vector3 p = Camera.main.WorldToScreenPoint(field.center - new Vector3(0, field.extents.y / 2, 0));
				return string.Format(CultureInfo.InvariantCulture, "click {0:0} {1:0}", p.x, p.y);
			}

			static string[] ChatTexts(string task)
			{
				return GameObject.Find(task + "/Chat/View/content").GetComponentsInChildren<Transform>()
					.Where(t => t.name == "Text").Select(t => t.GetComponent<ISunText>()?.text).Where(t => t != null).ToArray();
			}

			// input_text (lesson 2) as the chat takes it: an empty answer is not sent, a one-letter one is sent but does not
			// count, a word ends the task; find_words in the chat view (lesson 4): the grid's word for the question asked,
			// another word is refused
			[Fact]
			public void InputTextAndFindWordsTakeTheChildsAnswersInTheChat()
			{
				var server = App.Boot("words-chat", true);
				try
				{
					DeveloperMode();
					App.Run("click 492 54", "wait 120", "drag 277 100 277 250", "wait 60", "tap EnableChatCheckBox", "wait 30", "tap Home", "wait 120");
					Assert.True(CyvibexController.enableChat);
					OpenLesson("Icon_1");
					bool ru = Settings.Language == "ru";

					OpenTask(202, "LoginDialog/panel/RegisterButton");
					// A fresh address on every run keeps the registration from meeting an account
					// left by an earlier run on the same server. "N" gives 32 hex digits, and the
					// first 8 are kept.
					string email = "reader" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
					App.Run("tap RegisterButton", "wait 60", "tap LoginInput", "wait 10", "type " + email, "wait 10",
						"tap PassInput", "wait 10", "type psalm-23", "wait 10", "tap Pass2Input", "wait 10", "type psalm-23", "wait 10", "tap ButtonOk", "wait 420");
					App.Run("tap LoginInput", "wait 10", "type Reader", "wait 10", "tap ButtonOk");
					// The chat asks the task's title as its question.
					string question = CyvibexController._LessonScene.lesson.GetTaskById(202).title;
					Assert.True(App.WaitFor(() => GameObject.Find("TaskChat/Chat/View/content") != null && ChatTexts("TaskChat").Contains(question)), "the chat did not ask");
					App.Run("wait 60");
					// Messages are counted before the empty answer is sent. An unchanged count
					// means it was not sent.
					int asked = ChatTexts("TaskChat").Length;
					App.Run(TapInput(), "wait 10", "tap Button_upArrowIcon", "wait 60");
					Assert.Equal(asked, ChatTexts("TaskChat").Length);
					App.Run(TapInput(), "wait 10", "type " + (ru ? "Я" : "I"), "wait 10", "tap Button_upArrowIcon", "wait 120");
					// The one-letter answer adds exactly one message but leaves the task undone.
					Assert.Equal(asked + 1, ChatTexts("TaskChat").Length);
					Assert.False(Done(202));
					string answer = ru ? "Ковчег" : "The ark";
					App.Run(TapInput(), "wait 10", "type " + answer, "wait 10", "tap Button_upArrowIcon", "wait 120");
					Assert.Contains(answer, ChatTexts("TaskChat"));
					Assert.True(App.WaitFor(() => Ended(202)), "input text did not end");

					// Home (the pause panel's button), lesson 4, its chat task
					App.Run("wait 60", "tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1", "wait 400");
					OpenLesson("Icon_3");
					OpenTask(405, "TaskFindWords_Chat/FindWordsLetterGrid/Letter_9");
					TaskFindWords find = (TaskFindWords)CyvibexController._LessonScene.lesson.GetTaskById(405);
					Assert.True(App.WaitFor(() => ChatTexts("TaskFindWords_Chat").Length >= 2), "the chat did not ask");
					Func<int, GameObject> cell = idx => GameObject.Find("TaskFindWords_Chat/FindWordsLetterGrid/Letter_" + idx);
					// Cell index is row × column count + column, e.g. row 1, column 2 of a 5-wide
					// grid is 7. The drags below take each word as running left to right along its
					// row.
					Func<FwWord, int> start = w => w.posRow * find.fieldColNum + w.posCol;
					// the second word first: refused
					Drag(cell(start(find.words[1])), cell(start(find.words[1]) + find.words[1].word.Length - 1));
					App.Run("wait 60");
					Assert.DoesNotContain(find.words[1].word, ChatTexts("TaskFindWords_Chat"));
					Assert.False(Done(405));
					foreach (FwWord w in find.words)
					{
						Drag(cell(start(w)), cell(start(w) + w.word.Length - 1));
						App.Run("wait 90");
						Assert.Contains(w.word, ChatTexts("TaskFindWords_Chat"));
					}
					Assert.True(App.WaitFor(() => Ended(405)), "find words in the chat did not end");
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// letter matching: a letter typed into the crossword counts as its similar form (case, accents, Ё/Й), not as a look-alike of another alphabet
		[Fact]
		public void LettersMatchTheirSimilarForms()
		{
			Assert.Equal(TextUtils.MakeSimilar("Е"), TextUtils.MakeSimilar("ё"));
			Assert.Equal(TextUtils.MakeSimilar("И"), TextUtils.MakeSimilar("й"));
			Assert.Equal(TextUtils.MakeSimilar("E"), TextUtils.MakeSimilar("é"));
			Assert.NotEqual(TextUtils.MakeSimilar("Х"), TextUtils.MakeSimilar("X"));
			Assert.NotEqual(TextUtils.MakeSimilar("М"), TextUtils.MakeSimilar("Н"));
		}

		// the reveal-text view: its cells to uncover are the letters of its data, not the blanks ('_' or space), row by row
		[Fact]
		public void RevealTextUncoversTheCellsOfItsLetters()
		{
			var task = new TaskFindWords();
			task.lesson = new Lesson();
			task.UpdateFromJson(SimpleJSON.JSON.Parse("{\"id\": 1, \"type\": \"find_words\", \"data\": {\"view\": \"reveal_text\", "
				+ "\"geometry\": {\"width\": 3, \"height\": 2}, \"letters\": \"_C CCC\", \"words\": [{\"id\": 1, \"word\": \"CROSS\"}]}}"));
			Assert.Equal(TaskFindWords.View.RevealText, task.view);
			// Row 0 "_C " gives false, true, false, and row 1 "CCC" gives true, true, true.
			Assert.Equal(new[] { false, true, false, true, true, true }, task.matrix);
		}

		// the grid's words: along rows and columns (either way); the diagonals only in the angled view
		[Fact]
		public void FindWordsGridHoldsItsWordsAlongTheAllowedLines()
		{
			// The grid's rows are SUNX, AKYX, SEAX, TREE. Column 0 reads SAST, and the diagonal
			// from cell 0 reads SKE.
			var straight = FindWordsLetterGrid.CreateGrid(null, new Vector2(400, 400), new Vector2Int(4, 4), "SUNXAKYXSEAXTREE", FindWordsLetterGrid.SelectionMode.Straight,
				Color.white, Color.black, Color.yellow, Color.yellow);
			var angled = FindWordsLetterGrid.CreateGrid(null, new Vector2(400, 400), new Vector2Int(4, 4), "SUNXAKYXSEAXTREE", FindWordsLetterGrid.SelectionMode.Angled,
				Color.white, Color.black, Color.yellow, Color.yellow);
			int[] idxs;
			Assert.True(straight.Exist("SUN", out idxs));
			Assert.Equal(new[] { 0, 1, 2 }, idxs);
			Assert.True(straight.Exist("TREE", out idxs));
			Assert.True(straight.Exist("NUS", out idxs));			// backwards
			Assert.True(straight.Exist("SAST", out idxs));			// down the first column
			Assert.False(straight.Exist("SKA", out idxs));			// the diagonal S, K, A
			Assert.True(angled.Exist("SKA", out idxs));
			Assert.Equal(new[] { 0, 5, 10 }, idxs);
			Assert.False(angled.Exist("SUNS", out idxs));			// no line is that long
		}
	}
}
