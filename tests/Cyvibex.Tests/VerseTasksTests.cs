using System;
using System.Linq;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Player;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The word and verse tasks of lesson 2 (Noah), as a child plays them from the lesson screen: a wrong answer first, then the right one.
	public class VerseTasksTests
	{
		static Vector3 ScreenOf(GameObject go)
		{
			// This is the transform's pivot. Tap uses the collider's centre instead, which can
			// differ.
			return Camera.main.WorldToScreenPoint(go.transform.position);
		}

		// a tap in the middle of what shows the object (its collider)
		static void Tap(GameObject go)
		{
			// The object needs a Collider. Without one GetComponent returns null and this throws.
			Vector3 p = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center);
			App.Run("click " + (int)p.x + " " + (int)p.y);
		}

		static void Drag(Vector3 from, Vector3 to)
		{
			App.Run("drag " + (int)from.x + " " + (int)from.y + " " + (int)to.x + " " + (int)to.y);
		}

		// the task of that score star of the lesson screen's star line, which jumps to any task in developer mode (the app's rule;
		// a child reaches it after the tasks before it); from a task, the up button (btn2) shows the line
		static T OpenTask<T>(int star) where T : TaskScript
		{
			// btn2 is needed only from inside a task; the lesson screen already shows the star
			// line.
			if (UnityEngine.Object.FindObjectOfType<TaskScript>() != null)
			{
				App.Run("tap btn2", "wait 120");
			}
			// The star index is appended to the clone name, e.g. 4 gives
			// "TaskLineNavigationItem(Clone)_4".
			App.Run("tap TaskLineNavigationItem(Clone)_" + star);
			// The wait is for IsLoaded and not just presence, since the script exists before its
			// content is ready.
			Assert.True(App.WaitFor(() => UnityEngine.Object.FindObjectOfType<T>() != null && UnityEngine.Object.FindObjectOfType<T>().IsLoaded), typeof(T).Name + " did not start");
			App.Run("wait 120");
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		// the app's end of a task: its done panel
		static void AssertDonePanel()
		{
			Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj/DonePanelBkgrd/Text") != null, 60), "no done panel");
			// The regex is anchored, so the whole text must be exactly the word.
			Assert.Matches("^(Готово!|Done!)$", GameObject.Find("DonePanelObj/DonePanelBkgrd/Text").GetComponent<ISunText>().text);
		}

		static string StarTotal()
		{
			// The caller parses this with int.Parse, so non-numeric text throws there.
			return GameObject.Find("TopBar/star_score/Text").GetComponent<ISunText>().text;
		}

		static void OpenLesson(string icon, bool developerMode = false)
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			if (developerMode)
			{
				App.DeveloperMode();
				App.Run("click 277 54", "wait 200");
			}
			App.Run("tap " + icon);
			// the first tap downloads the lesson, the next opens it
			Assert.True(App.WaitFor(() => { App.Run("tap " + icon); return GameObject.Find("LessonScreen") != null; }, 100), "the lesson did not open");
			App.Run("wait 120");
		}

		// the unjumble letter views (rows h_word_N of letters): a letter dropped back where it lay leaves the word jumbled; each
		// letter dragged onto the place it belongs turns the row into its word, and the last one ends the task with its done panel
		static void OrderLettersWronglyThenRightly(TaskScript task, string[] rows)
		{
			// The row is re-read and re-sorted by x on every call, because each drag rearranges
			// the letters.
			Func<int, GameObject[]> row = r => GameObject.Find("h_word_" + r).GetComponentsInChildren<LetterScript>().Select(l => l.gameObject).OrderBy(g => g.transform.position.x).ToArray();
			// Both sides are upper-cased, so letter case never decides a match.
			Func<int, string> shown = r => string.Concat(row(r).Select(g => g.transform.Find("letterSprW/letterMesh").GetComponent<ISunText>().text)).ToUpperInvariant();
			// First throws if every row is already in order, so at least one row must come
			// jumbled.
			int jumbled = Enumerable.Range(0, rows.Length).First(r => shown(r) != rows[r].ToUpperInvariant());
			// A 2-pixel drag drops the letter back where it lay.
			Drag(ScreenOf(row(jumbled)[0]), ScreenOf(row(jumbled)[0]) + new Vector3(2, 0, 0));
			App.Run("wait 30");
			Assert.False(task.isCorrectAllAnswers);
			for (int r = 0; r < rows.Length; r++)
			{
				string want = rows[r].ToUpperInvariant();
				// Each drag brings the letter wanted at the first wrong place from later in the
				// row. With "OAHN" against "NOAH", place 0 is wrong and N sits at 3, so letter 3
				// is dragged onto 0. A row gets at most 12 drags.
				for (int tries = 0; tries < 12 && shown(r) != want; tries++)
				{
					string now = shown(r);
					int at = Enumerable.Range(0, want.Length).First(i => now[i] != want[i]);
					// The earlier places already match, so the wanted letter can only lie after
					// the first wrong place.
					int from = Enumerable.Range(at + 1, now.Length - at - 1).First(i => now[i] == want[at]);
					Drag(ScreenOf(row(r)[from]), ScreenOf(row(r)[at]));
					App.Run("wait 30");
				}
				Assert.Equal(want, shown(r));
			}
			Assert.True(task.isCorrectAllAnswers);
			Assert.Equal(TaskResult.Status.Done, task.CurrStatus);
			AssertDonePanel();
		}

		// the grid of a memorize view (coloredLetters_N)
		static GameObject[] GridCells()
		{
			// Indices 0 to 199 are probed and gaps skipped. Cells numbered past 199 would be
			// missed.
			return Enumerable.Range(0, 200).Select(i => GameObject.Find("coloredLetters_" + i)).Where(g => g != null).ToArray();
		}

		// the memorize views whose verse's words are found in a grid: a drag over the first two cells of the bottom row (no
		// word of the verse) is refused; a drag from the first to the last cell of each word in turn (where findWord finds it)
		// writes it into the verse, and the last one ends the task with its done panel
		static void DragWordsWronglyThenRightly(TaskScript task, Func<string, GameObject[]> findWord)
		{
			// Words are cut to letters and digits and upper-cased, and empty ones are dropped,
			// e.g. "God's" gives "GODS" and a lone dash gives nothing.
			string[] verseWords = ((TaskMemorizeKeyVerse)task.CurrentTask).verse.Split(' ')
				.Select(w => new string(w.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant()).Where(w => w.Length > 0).ToArray();
			// Rounded y groups a row. The bottom row is the one with the lowest rounded y, ordered
			// left to right.
			GameObject[] bottom = GridCells().Where(g => Mathf.Round(g.transform.position.y) == GridCells().Min(c => Mathf.Round(c.transform.position.y)))
				.OrderBy(g => g.transform.position.x).ToArray();
			Drag(ScreenOf(bottom[0]), ScreenOf(bottom[1]));
			App.Run("wait 60");
			Assert.False(task.isCorrectAllAnswers);
			foreach (string w in verseWords)
			{
				GameObject[] ends = findWord(w);
				// A null means findWord did not find the word, and this assertion is what fails.
				Assert.NotNull(ends);
				Drag(ScreenOf(ends[0]), ScreenOf(ends[1]));
				App.Run("wait 90");
			}
			Assert.True(task.isCorrectAllAnswers);
			Assert.Equal(TaskResult.Status.Done, task.CurrStatus);
			AssertDonePanel();
		}

		// the lesson screen's forward button or a done task's: the next task
		static T Forward<T>() where T : TaskScript
		{
			App.Run("tap btn4");
			Assert.True(App.WaitFor(() => UnityEngine.Object.FindObjectOfType<T>() != null && UnityEngine.Object.FindObjectOfType<T>().IsLoaded), typeof(T).Name + " did not start");
			App.Run("wait 120");
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		[Fact]
		public void InputTextMarkWordsMemorizeVerseAndUnjumbleWordsPlayWronglyThenRightly()
		{
			var server = App.Boot("verse", true);
			try
			{
				OpenLesson("Icon_1", true);

				// input_text, plain view (the chat off): the question in the bubble; an empty answer sent does nothing; the field
				// tapped, a text typed and sent ends the task, the text kept in its result
				TaskInputTextScript input = OpenTask<TaskInputTextScript>(0);
				// The bubble must show the task's title exactly.
				Assert.Equal(input.CurrentTask.title, GameObject.Find("TaskInputText/headerArea/BubbleTitle/bubbleSprite/titleText").GetComponent<ISunText>().text);
				// Sending with the field empty must leave no result and no done panel.
				App.Run("tap Button_upArrowIcon", "wait 120");
				Assert.Null(LessonResult.GetTaskResult(input.CurrentTask));
				Assert.Null(GameObject.Find("DonePanelObj/DonePanelBkgrd"));
				App.Run("tap AnswerInput", "wait 10", "type Noah's ark", "wait 10", "tap Button_upArrowIcon");
				AssertDonePanel();
				Assert.Equal(TaskResult.Status.Done, input.CurrStatus);
				Assert.Equal("Noah's ark", ((TaskInputTextResult)LessonResult.GetTaskResult(input.CurrentTask)).text);

				// mark_words: the distractor marked first leaves the task undone; the animal marked ends it
				TaskMarkWordsScript mark = OpenTask<TaskMarkWordsScript>(2);
				// Exactly two marks are expected: one distractor and one correct word.
				WordMark[] inks = mark.GetComponentsInChildren<WordMark>();
				Assert.Equal(2, inks.Length);
				Tap(inks.First(w => !w.isCorrect).gameObject);
				App.Run("wait 30");
				Assert.False(mark.isCorrectAllAnswers);
				Tap(inks.First(w => w.isCorrect).gameObject);
				App.Run("wait 30");
				Assert.True(mark.isCorrectAllAnswers);
				Assert.Equal(TaskResult.Status.Done, mark.CurrStatus);
				AssertDonePanel();

				// memorize_key_verse, default: a wrong letter for the cursor's place is taken and marked wrong, the cursor comes back to it
				// later; the right letter at each place (the keyboard reshuffles after each) fills the verse and ends the task
				TaskMemorizeKeyVerseScript verse = OpenTask<TaskMemorizeKeyVerseScript>(4);
				// The key lookup probes KeyBtn_0 to KeyBtn_79 and skips keys whose renderer is
				// off. It throws if no visible key matches.
				TextByLetters letters = UnityEngine.Object.FindObjectOfType<TextByLetters>();
				Func<string> wanted = () => letters.selLtrObj.GetComponent<ItemAnim>().text;
				Func<Func<string, bool>, GameObject> key = which => Enumerable.Range(0, 80).Select(i => GameObject.Find("KeyBtn_" + i))
					.First(k => k != null && k.GetComponent<Renderer>().enabled && which(k.GetComponentInChildren<ISunText>().text));
				string cursor = wanted();
				// Blank keys are excluded, so the wrong tap always types a letter.
				Tap(key(t => t.Trim() != "" && t != cursor));
				App.Run("wait 30");
				Assert.False(verse.isCorrectAllAnswers);
				// left half done past the first space (a wrong letter at the second word's first place, that place's letter at its second),
				// forward and back: the kept letters show as they were; the cursor, back on the first place, takes its right letter and
				// goes on to the next wrong place (not past it, as if it were right)
				string second = wanted();
				Tap(key(t => t.Trim() != "" && t != second));
				App.Run("wait 30");
				Tap(key(t => t == second));
				App.Run("wait 30");
				Func<string[]> verseShown = () => letters.verseLettersObjs.Select(g => g.GetComponentInChildren<ISunText>()).Select(t => t.Visible ? t.text : "").ToArray();
				string[] kept = verseShown();
				App.Run("tap btn4");
				// The reference is to the old script. Returning builds a new one, which is why
				// verse and letters are looked up again below.
				Assert.True(App.WaitFor(() => CyvibexController._LessonScene.GetCurrentTaskScript() != verse && CyvibexController._LessonScene.GetCurrentTaskScript().IsLoaded), "forward did not leave the verse");
				App.Run("wait 60", "tap btn0");
				Assert.True(App.WaitFor(() => CyvibexController._LessonScene.GetCurrentTaskScript() is TaskMemorizeKeyVerseScript && CyvibexController._LessonScene.GetCurrentTaskScript().IsLoaded), "back did not open the verse again");
				App.Run("wait 120");
				verse = UnityEngine.Object.FindObjectOfType<TaskMemorizeKeyVerseScript>();
				letters = UnityEngine.Object.FindObjectOfType<TextByLetters>();
				// Hidden letters read as "", so the comparison covers their visibility as well as
				// their text.
				Assert.Equal(kept, verseShown());
				Assert.Equal(cursor, wanted());
				Tap(key(t => t == cursor));
				App.Run("wait 20");
				Assert.Equal(cursor, verseShown()[0]);
				Assert.Equal(second, wanted());
				// At most 80 letters are tapped.
				for (int tries = 0; tries < 80 && !verse.isCorrectAllAnswers; tries++)
				{
					string letter = wanted();
					Tap(key(t => t == letter));
					App.Run("wait 20");
				}
				Assert.True(verse.isCorrectAllAnswers);
				Assert.Equal(TaskResult.Status.Done, verse.CurrStatus);
				AssertDonePanel();

				// unjumble, words: a word dropped back where it lay keeps the jumble; each word dragged before the one in its place orders the phrase
				TaskUnjumbleWordsScript unjumble = OpenTask<TaskUnjumbleWordsScript>(8);
				// a word is taken by its face, off the thin collider at its middle that finds its neighbours
				Func<GameObject, Vector3> face = w => Camera.main.WorldToScreenPoint(w.transform.position + new Vector3(w.transform.Find("faceSpr").GetComponent<tk2dSlicedSprite>().dimensions.x * w.transform.lossyScale.x / 4f, 0, 0));
				// word_0 to word_9 are probed, so a phrase of more than 10 words would fail the
				// count below.
				GameObject[] words = Enumerable.Range(0, 10).Select(i => GameObject.Find("word_" + i)).Where(w => w != null).ToArray();
				string[] phrase = ((TaskUnjumble)unjumble.CurrentTask).text.Split(' ');
				Assert.Equal(phrase.Length, words.Length);
				// Rows are found by screen y in 20-pixel buckets, top row first, then left to
				// right. y 401 and 395 both round to row 20.
				Func<string[]> shown = () => words.OrderByDescending(w => Mathf.Round(ScreenOf(w).y / 20f)).ThenBy(w => ScreenOf(w).x)
					.Select(w => w.GetComponentInChildren<ISunText>().text).ToArray();
				// Words are found by their text, so the phrase's words must all differ.
				if (shown().SequenceEqual(phrase))
				{
					// the jumble came out in order: the last word dragged first makes it wrong
					GameObject last = words.First(w => w.GetComponentInChildren<ISunText>().text == phrase[phrase.Length - 1]);
					// The last word is dropped 0.3 of the first word's width left of its centre,
					// i.e. before it.
					GameObject first = words.First(w => w.GetComponentInChildren<ISunText>().text == phrase[0]);
					Drag(face(last), Camera.main.WorldToScreenPoint(first.transform.position - new Vector3(first.transform.Find("faceSpr").GetComponent<tk2dSlicedSprite>().dimensions.x * first.transform.lossyScale.x * 0.3f, 0, 0)));
				}
				else
				{
					// A 3-pixel nudge drops the word back where it lay.
					Drag(face(words[0]), face(words[0]) + new Vector3(3, 0, 0));
				}
				App.Run("wait 60");
				Assert.False(unjumble.isCorrectAllAnswers);
				for (int tries = 0; tries < 12 && !shown().SequenceEqual(phrase); tries++)
				{
					string[] now = shown();
					int at = Enumerable.Range(0, phrase.Length).First(i => now[i] != phrase[i]);
					GameObject word = words.First(w => w.GetComponentInChildren<ISunText>().text == phrase[at]);
					GameObject inPlace = words.First(w => w.GetComponentInChildren<ISunText>().text == now[at]);
					float half = inPlace.transform.Find("faceSpr").GetComponent<tk2dSlicedSprite>().dimensions.x * inPlace.transform.lossyScale.x / 2f;
					// 0.6 of half the width equals the 0.3 of the width above: the drop lands on
					// the left part of the word in place, before it.
					Drag(face(word), Camera.main.WorldToScreenPoint(inPlace.transform.position - new Vector3(half * 0.6f, 0, 0)));
					App.Run("wait 60");
				}
				Assert.Equal(phrase, shown());
				Assert.True(unjumble.isCorrectAllAnswers);
				Assert.Equal(TaskResult.Status.Done, unjumble.CurrStatus);
				AssertDonePanel();

				// forward: the task's stars join those of the tasks before in the top bar
				int before = int.Parse(StarTotal());
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => int.Parse(StarTotal()) > before, 100), "the stars did not reach the top bar: " + before + " -> " + StarTotal());
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		// a class of its own (a boot of its own): lesson 6's sea battle, reached by the lesson screen's star line in developer mode
		public class SeaBattle
		{
			// memorize_key_verse, sea battle: the verse's letters (but those in brackets) hide in a grid numbered by rows and
			// columns; a cell tapped takes the aim, the letters' wheel turned sets the shot and the fire button shoots: a wrong
			// letter splashes and the cell stays hidden, the right one shows it, and the last one ends the task
			[Fact]
			public void SeaBattlePlaysWronglyThenRightly()
			{
				var server = App.Boot("seabattle", true);
				try
				{
					OpenLesson("Icon_5", true);
					TaskSeaBattleScript battle = OpenTask<TaskSeaBattleScript>(6);
					GameObject[] cells = Enumerable.Range(0, 200).Select(i => GameObject.Find("gridLetter_" + i)).Where(g => g != null).ToArray();
					// A cell is hidden while its selItem is 0.
					Func<GameObject[]> hidden = () => cells.Where(c => c.GetComponent<ItemAnim>().selItem == 0).ToArray();
					Func<GameObject, string> letter = c => c.GetComponentInChildren<ISunText>().text;
					// the letters in brackets are given
					string verse = ((TaskMemorizeKeyVerse)battle.CurrentTask).verse;
					// Bracketed parts are removed first, e.g. "ab [cd] e" leaves three letters,
					// which must equal the hidden cells.
					Assert.Equal(System.Text.RegularExpressions.Regex.Replace(verse, @"\[.*?\]", "").Count(char.IsLetter), hidden().Length);
					// At least one letter must sit in brackets and be given.
					Assert.True(hidden().Length < verse.Count(char.IsLetter));
					WheelAiming letters = GameObject.Find("LettersAdj").GetComponent<WheelAiming>();
					GameObject fire = GameObject.Find("workArea2/itemButton(Clone)");
					// one point of the wheel along: a drag to the left of a step of its drum (8 points round)
					Vector3 step = Camera.main.WorldToScreenPoint(letters.transform.position - letters.transform.right * 45f * Mathf.Deg2Rad * letters.GetComponent<BoxCollider>().size.x / 2f) - ScreenOf(letters.gameObject);
					Action<GameObject, string> shoot = (cell, shot) =>
					{
						Tap(cell.transform.Find("frLetter").gameObject);
						App.Run("wait 40");
						// At most 8 steps, one full round of the drum.
						for (int tries = 0; tries < 8 && letters.strSelected != shot; tries++)
						{
							Drag(ScreenOf(letters.gameObject), ScreenOf(letters.gameObject) + step);
							App.Run("wait 40");
						}
						Assert.Equal(shot, letters.strSelected);
						Tap(fire);
						App.Run("wait 150");
					};

					GameObject target = hidden()[1];
					// This needs another hidden cell whose letter differs from the target's, or
					// First throws.
					shoot(target, hidden().Select(letter).First(l => l != letter(target)));
					Assert.Equal(0, target.GetComponent<ItemAnim>().selItem);
					// The splash is compared in x and y only; the Vector2 casts drop z.
					Assert.Equal((Vector2)target.transform.position, (Vector2)GameObject.Find("WaterSplash(Clone)").transform.position);
					Assert.False(battle.isCorrectAllAnswers);

					// At most 20 shots, so the grid may hide no more than 20 letters.
					for (int tries = 0; tries < 20 && hidden().Length > 0; tries++)
					{
						shoot(hidden()[0], letter(hidden()[0]));
					}
					Assert.Empty(hidden());
					Assert.True(battle.isCorrectAllAnswers);
					Assert.Equal(TaskResult.Status.Done, battle.CurrStatus);
					AssertDonePanel();
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// a class of its own, so that tests/run boots it in a process of its own (a second boot in one process meets the
		// first one's statics)
		public class LessonSix
		{
			// lesson 6 (Joseph and his brothers): the views lesson 2 lacks, each reached by the forward button (the lesson screen's, then the done task's)
			[Fact]
			public void LessonSixViewsPlayWronglyThenRightly()
			{
				var server = App.Boot("verse4", true);
				try
				{
					// There is no developer mode here, so each task is reached in order with
					// Forward.
					OpenLesson("Icon_5");

					// unjumble, letters: a letter dropped back where it lay leaves the word jumbled; each letter dragged onto the
					// place it belongs turns the row into its word
					TaskUnjumbleLettersScript letters = Forward<TaskUnjumbleLettersScript>();
					OrderLettersWronglyThenRightly(letters, ((TaskUnjumble)letters.CurrentTask).text.Split('\n'));

					// memorize_key_verse, phrase: the verse's words hide in a grid of letters; a drag over letters that make no word
					// is refused, a drag along each word in turn writes it into the verse
					TaskMemorizeKeyVersePhraseScript phrase = Forward<TaskMemorizeKeyVersePhraseScript>();
					// the grid's rows from the top, each from the left
					Func<GameObject[][]> grid = () => GridCells().GroupBy(g => Mathf.Round(g.transform.position.y)).OrderByDescending(r => r.Key)
						.Select(r => r.OrderBy(g => g.transform.position.x).ToArray()).ToArray();
					Func<GameObject, string> letter = g => g.GetComponentInChildren<ISunText>().text;
					// a word read along a row or a column (either way): its first and last letters
					DragWordsWronglyThenRightly(phrase, w =>
					{
						// Rows are listed top first, so row index grows downward. The directions
						// go right, down, left and up, in that order.
						var gr = grid();
						for (int r = 0; r < gr.Length; r++)
							for (int c = 0; c < gr[r].Length; c++)
								foreach (var d in new[] { (0, 1), (1, 0), (0, -1), (-1, 0) })
								{
									int k = 0;
									for (; k < w.Length; k++)
									{
										int rr = r + d.Item1 * k, cc = c + d.Item2 * k;
										// Bounds are checked before indexing. The comparison is
										// exact, so the grid's letters must be in the upper case
										// the words were given.
										if (rr < 0 || rr >= gr.Length || cc < 0 || cc >= gr[rr].Length || letter(gr[rr][cc]) != w[k].ToString()) break;
									}
									// The word's last cell is its start moved length - 1 steps in
									// the direction, e.g. 3 cells on for a four-letter word.
									if (k == w.Length) return new[] { gr[r][c], gr[r + d.Item1 * (k - 1)][c + d.Item2 * (k - 1)] };
								}
						// Null once no cell and direction spells the word.
						return null;
					});

					// unjumble, codelock: a tap on the lock as it stands (never one of the names: the wheels start on different lines)
					// gives nothing; each name set on the wheels (a wheel dragged a third of a turn up turns to its next part) and
					// the lock touched is written above it, and the last one ends the task
					TaskUnjumbleCodelockScript codelock = Forward<TaskUnjumbleCodelockScript>();
					// Each line is split on the brackets and empty pieces dropped, so "[A][B]"
					// gives {"A", "B"}. Each line needs at least one part per wheel.
					string[][] names = ((TaskUnjumble)codelock.CurrentTask).text.Split('\n').Select(l => l.Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
					WheelAiming[] wheels = Enumerable.Range(0, 2).Select(i => GameObject.Find("CodeLockItem" + i).GetComponent<WheelAiming>()).ToArray();
					Func<string> given = () => GameObject.Find("AnswersTextContainer").GetComponent<ISunText>().text;
					// the lock takes a touch from the start: its wheel, not the wheel's front part (its points are no buttons)
					Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(ScreenOf(wheels[0].gameObject)), out RaycastHit lockHit, 10000f));
					Assert.Equal("CodeLockItem0", lockHit.collider.name);
					Tap(wheels[0].gameObject);
					App.Run("wait 150");
					Assert.Equal("", given());
					Assert.False(codelock.isCorrectAllAnswers);
					foreach (string[] parts in names)
					{
						for (int w = 0; w < wheels.Length; w++)
						{
							// At most 3 drags of 200 pixels up for each wheel.
							for (int tries = 0; tries < 3 && wheels[w].strSelected != parts[w]; tries++)
							{
								Drag(ScreenOf(wheels[w].gameObject), ScreenOf(wheels[w].gameObject) + new Vector3(0, 200, 0));
								App.Run("wait 130");
							}
							Assert.Equal(parts[w], wheels[w].strSelected);
						}
						// This uses Contains, because the text above the lock keeps the names
						// given before.
						Assert.Contains(string.Concat(parts), given());
					}
					Assert.True(codelock.isCorrectAllAnswers);
					AssertDonePanel();

					// memorize_key_verse, arrows: the grid's cells show no letters; its arrows lead down the first column, up the next
					// and so on, and the verse's words (above, to be filled) take the cells along them in turn
					TaskMemorizeKeyVerseArrowScript arrows = Forward<TaskMemorizeKeyVerseArrowScript>();
					// Columns run left to right. Even-indexed columns are read top down and odd
					// ones bottom up. With 3 rows, cells 0-2 go down the first column and cells
					// 3-5 go up the second.
					GameObject[] path = GridCells().GroupBy(g => Mathf.Round(g.transform.position.x)).OrderBy(c => c.Key)
						.SelectMany((c, i) => i % 2 == 0 ? c.OrderByDescending(g => g.transform.position.y) : c.OrderBy(g => g.transform.position.y)).ToArray();
					int along = 0;
					// along is captured and grows with each word, so "IN" takes cells 0-1 and then
					// "THE" takes 2-4. The words must be asked for once each, in verse order.
					DragWordsWronglyThenRightly(arrows, w => { along += w.Length; return new[] { path[along - w.Length], path[along - 1] }; });

					// unjumble, traffic: a car (a Spine skeleton the content server serves) by each jumbled word; the word is ordered
					// as in the letters view
					TaskUnjumbleLettersTrafficScript traffic = Forward<TaskUnjumbleLettersTrafficScript>();
					Assert.NotNull(UnityEngine.Object.FindObjectOfType<Spine.Unity.SkeletonAnimation>());
					// Only the first word group is ordered.
					OrderLettersWronglyThenRightly(traffic, ((TaskUnjumble)traffic.CurrentTask).wordGroups[0].words);

					// unjumble, jigsaw (stickers, 2 x 2): the picture's pieces lie in the strip below the board; a piece put on the
					// board beside one it does not border joins nothing; each piece put beside the ones it borders joins them, and
					// the whole picture ends the task
					TaskUnjumbleJigsawScript jigsaw = Forward<TaskUnjumbleJigsawScript>();
					Func<int, GameObject> piece = id => GameObject.Find("jigSprite_" + id);
					Vector2 size = piece(0).GetComponent<JigsawItem>().Size;
					// The board holds 2 x 2 pieces, so the top-left piece's centre lies half a
					// piece left of and above the board's centre.
					Vector3 topLeft = GameObject.Find("GameBoard").transform.position + new Vector3(-size.x / 2f, size.y / 2f, 0);
					Action<int, int, int> put = (id, col, row) =>
					{
						// Columns move right and rows move down from the top-left centre.
						Drag(ScreenOf(piece(id)), Camera.main.WorldToScreenPoint(topLeft + new Vector3(col * size.x, -row * size.y, 0)));
						App.Run("wait 60");
					};
					put(0, 0, 0);
					put(3, 1, 0);
					// Piece 3 at the top right touches no piece it borders, so neither piece joins
					// anything.
					Assert.Equal(0, piece(0).GetComponent<JigsawItem>().ChildCount + piece(3).GetComponent<JigsawItem>().ChildCount);
					Assert.False(jigsaw.isCorrectAllAnswers);
					// The ids fill the board row by row: piece 3 belongs at column 1, row 1.
					put(3, 1, 1);
					put(1, 1, 0);
					put(2, 0, 1);
					Assert.True(jigsaw.isCorrectAllAnswers);
					AssertDonePanel();
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}
	}
}
