using System;
using System.Globalization;
using System.Linq;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.FillBlanksWithImages;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// Word and letter tasks (issue 13) of lesson 1, played with the player's taps, drags and typed text. Lesson 1 opens from Home
	// as a child opens it; its tasks before these are not all playable yet, so each is opened by the lesson navigation's GoToTask
	// (what a task's thumbnail calls), one boot for all.
	public class WordTasksTests
	{
		// the task of that id as the lesson's navigation opens it (as its thumbnail does), until it shows that object
		static void OpenTask(int taskId, string shown)
		{
			// the last task's done panel leaves as the transition screen hides (its done panel then shows for the next task)
			Cyvibex.Handlers.TransitionScreen.Instance.Hide(0);
			App.Run("wait 30");
			int idx = CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(taskId);
			CyvibexController._LessonNavigation.GoToTask(idx, true, false, CyvibexController.TransitionMode.Norm, true);
			Assert.True(App.WaitFor(() => GameObject.Find(shown) != null), "task " + taskId + " did not show " + shown);
			App.Run("wait 60");
		}

		// the task's result is Done and the lesson's navigation shows its done panel (or has begun to: its coroutine runs)
		static bool Ended(int taskId)
		{
			TaskResult result = LessonResult.GetTaskResult(CyvibexController._LessonScene.lesson.GetTaskById(taskId));
			return result != null && result.status == TaskResult.Status.Done
				&& (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown || CyvibexController._LessonNavigation.ShowRewardAndDonePanelCo != null);
		}

		static GameObject[] Children(string path, string prefix)
		{
			GameObject root = GameObject.Find(path);
			return root == null ? new GameObject[0] : root.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith(prefix)).Select(t => t.gameObject).ToArray();
		}

		// the player's drag from one object to another (their screen points)
		static void Drag(GameObject from, GameObject to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(from.transform.position), b = Camera.main.WorldToScreenPoint(to.transform.position);
			App.Run(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", a.x, a.y, b.x, b.y), "wait 10");
		}

		// a word dropped on the other word's blank stays there, not done; dragged from there onto its own blank, then the other word
		static void PlayFillBlanks()
		{
			var items = Children("TaskFillBlanks/workArea", "Item_");
			var blanks = Children("TaskFillBlanks/workArea2", "HideBox");
			Assert.Equal(2, items.Length);
			Assert.Equal(2, blanks.Length);
			Func<GameObject, string> word = item => item.GetComponent<ItemAnim>().text.ToLowerInvariant();
			Func<GameObject, HideTextScript> blank = go => go.GetComponent<HideTextScript>();
			GameObject ownBlank = blanks.First(b => blank(b).correctText.ToLowerInvariant() == word(items[0]));
			GameObject otherBlank = blanks.First(b => b != ownBlank);
			Drag(items[0], otherBlank);
			App.Run("wait 60");
			Assert.Equal(word(items[0]), blank(otherBlank).currentText.ToLowerInvariant());
			Assert.False(blanks.Any(b => blank(b).isDone));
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
			Assert.Null(LessonResult.GetTaskResult(CyvibexController._LessonScene.lesson.GetTaskById(taskId)));
			foreach (int[] line in lines)
			{
				Drag(cell(line[0]), cell(line[1]));
			}
		}

		[Fact]
		public void WordTasksPlayToTheirEnd()
		{
			var server = App.Boot("words", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60", "tap Icon_0");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "the lesson screen did not open");
				App.Run("wait 120");

				bool ru = Settings.Language == "ru";
				// crossword: a horizontal and a vertical word crossing at their first letter (cell 0_0)
				OpenTask(110, "TaskCrossword/workArea/GridArea/cell_0_0/ltr");
				const string grid = "TaskCrossword/workArea/GridArea/";
				// a wrong letter shows, but is refused: the word stays undone
				App.Run("tap ltr", "wait 60", "type " + (ru ? "Х" : "X"), "wait 30");
				Assert.Equal(ru ? "Х" : "X", GameObject.Find(grid + "cell_0_0/ltr/letterSprW/letterMesh").GetComponent<ISunText>().text);
				// the same letter tapped again selects the crossing word; its letters typed, then the other word's (selected by itself)
				App.Run("tap ltr", "wait 60");
				foreach (char letter in (ru ? "МИР" : "SEA") + "_" + (ru ? "МОРЕ" : "SUN"))
				{
					App.Run(letter == '_' ? "wait 120" : "type " + letter, "wait 20");
				}
				Assert.Equal(ru ? "М" : "S", GameObject.Find(grid + "cell_0_0/lt_/letterSprW/letterMesh").GetComponent<ISunText>().text);
				Assert.Null(GameObject.Find(grid + "cell_0_3/ltr"));
				Assert.True(App.WaitFor(() => Ended(110)), "the crossword did not end");

				// fill blanks: a word dropped on the other word's blank stays there, not done; dragged from there onto its own blank, then the other word
				OpenTask(113, "TaskFillBlanks/workArea2/HideBox");
				PlayFillBlanks();
				Assert.True(App.WaitFor(() => Ended(113)), "fill blanks did not end");

				// first letter: a letter dragged onto another letter's picture goes back, then each onto its own
				OpenTask(115, "TaskFirstLetter/workArea2/letter_2");
				var pics = Children("TaskFirstLetter/workArea/h_word_0", "pic_");
				var letters = Children("TaskFirstLetter/workArea2", "letter_");
				Assert.Equal(3, letters.Length);
				Func<GameObject, string> text = go => go.GetComponent<ItemAnim>().text;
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

				// find words: the rows of a 4x4 grid
				OpenTask(114, "TaskFindWords/workArea/FindWordsLetterGrid/Letter_15");
				PlayFindWords(114, new[] { 0, 3 }, ru ? new[] { new[] { 0, 2 }, new[] { 4, 7 }, new[] { 8, 11 }, new[] { 12, 15 } }
					: new[] { new[] { 0, 2 }, new[] { 4, 6 }, new[] { 8, 10 }, new[] { 12, 15 } });
				Assert.True(App.WaitFor(() => Ended(114)), "find words did not end");
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		// lesson 4 (Joseph), from Home as a child opens it (the first tap downloads it, the next opens it), its tasks by the forward button:
		// find words in the angled view (a word along a diagonal) played to its end, then fill blanks with images (shown with its pictures)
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
			}
			finally
			{
				Program.StopServer(server);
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

		// the grid's words: along rows and columns (either way); the diagonals only in the angled view
		[Fact]
		public void FindWordsGridHoldsItsWordsAlongTheAllowedLines()
		{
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
