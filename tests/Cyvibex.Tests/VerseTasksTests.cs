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
			return Camera.main.WorldToScreenPoint(go.transform.position);
		}

		// a tap in the middle of what shows the object (its collider)
		static void Tap(GameObject go)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center);
			App.Run("click " + (int)p.x + " " + (int)p.y);
		}

		static void Drag(Vector3 from, Vector3 to)
		{
			App.Run("drag " + (int)from.x + " " + (int)from.y + " " + (int)to.x + " " + (int)to.y);
		}

		// the task of that index, as the lesson's score stars and thumbnails lead to it (their taps are the lesson screen's work, issue 11)
		static T OpenTask<T>(int taskIdx) where T : TaskScript
		{
			CyvibexController._LessonNavigation.GoToTask(taskIdx, true, true);
			Assert.True(App.WaitFor(() => UnityEngine.Object.FindObjectOfType<T>() != null && UnityEngine.Object.FindObjectOfType<T>().IsLoaded), typeof(T).Name + " did not start");
			App.Run("wait 120");
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		static void OpenLessonTwo()
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60", "tap Icon_1");
			// the first tap downloads the lesson, the next opens it
			Assert.True(App.WaitFor(() => { App.Run("tap Icon_1"); return GameObject.Find("LessonScreen") != null; }, 100), "lesson 2 did not open");
			App.Run("wait 120");
		}

		// lesson 2 with the given tasks in place of its own, parsed as the app parses a downloaded lesson
		static Lesson LessonTwoWith(params string[] tasks)
		{
			FrameLoop.Reset();
			Lesson.InitializeLessonsFromJson(Lessons.LessonJsonTests.Shipped("api/v6/lessons/en-us/level1.json"));
			JSONNode json = JSON.Parse(Lessons.LessonJsonTests.Shipped("lessons/json/2/en-us.json"));
			json["tasks"] = JSON.Parse("[" + string.Join(",", tasks) + "]");
			Lesson lesson = Lesson.GetLessonByNumber(2);
			Assert.True(lesson.UpdateFromJson(json.ToString(), Lesson.TaskParsing.FullTaskParsing));
			return lesson;
		}

		// the view of an unjumble task: its data's unjumble kind, turned to traffic or codelock by its additional data's type;
		// the stars of letters in a row of words are its words but those in braces; marked words: each bracketed word a star,
		// the colorize view by name, and a strike-out task keeps counting off whatever mode it names
		[Fact]
		public void TaskDataChoosesTheViewAndTheWordsToFind()
		{
			Lesson lesson = LessonTwoWith(
				"{\"id\":1,\"type\":\"unjumble\",\"points\":1,\"data\":{\"unjumble\":\"words\",\"text\":\"Noah built the ark\"}}",
				"{\"id\":2,\"type\":\"unjumble\",\"points\":1,\"data\":{\"unjumble\":\"letters\",\"view\":\"words\",\"text\":\"Noah {built} the ark\"}}",
				"{\"id\":3,\"type\":\"unjumble\",\"points\":1,\"additional_data\":{\"type\":\"traffic\",\"word_groups\":[{}]},\"data\":{\"unjumble\":\"letters\",\"text\":\"[ARK]\"}}",
				"{\"id\":4,\"type\":\"unjumble\",\"points\":1,\"additional_data\":{\"type\":\"codelock\"},\"data\":{\"unjumble\":\"letters\",\"text\":\"ARK\"}}",
				"{\"id\":5,\"type\":\"unjumble\",\"points\":1,\"data\":{\"unjumble\":\"jigsaw\",\"geometry_cols\":3,\"geometry_rows\":2}}",
				"{\"id\":6,\"type\":\"mark_words\",\"points\":1,\"data\":{\"text\":\"Noah took the [lions] and the [doves], not the {rocks}.\",\"mode\":\"no_count\"}}",
				"{\"id\":7,\"type\":\"mark_words\",\"points\":1,\"data\":{\"text\":\"Noah took the [lions].\",\"view\":\"colorize\",\"strike_out\":true,\"mode\":\"auto_count\"}}");

			var unjumble = Enumerable.Range(0, 5).Select(i => (TaskUnjumble)lesson.GetTaskByIndex(i)).ToArray();
			Assert.Equal(new[] { TaskUnjumble.View.Words, TaskUnjumble.View.Letters, TaskUnjumble.View.Traffic, TaskUnjumble.View.Codelock, TaskUnjumble.View.Jigsaw },
				unjumble.Select(t => t.view).ToArray());
			Assert.Equal("Noah built the ark", unjumble[0].text);
			Assert.Equal(3, unjumble[1].AnswerStarsCount);
			Assert.Equal("ARK", unjumble[2].wordGroups[0].words[0]);
			Assert.Equal(new Vector2Int(3, 2), unjumble[4].geometry);

			var marked = (TaskMarkWords)lesson.GetTaskByIndex(5);
			Assert.Equal(TaskMarkWords.View.Default, marked.view);
			Assert.Equal(3, marked.AnswerStarsCount);
			Assert.Equal("no_count", marked.mode);
			var struck = (TaskMarkWords)lesson.GetTaskByIndex(6);
			Assert.Equal(TaskMarkWords.View.Colorize, struck.view);
			Assert.Equal("no_count", struck.mode);
		}

		[Fact]
		public void MarkWordsAndUnjumbleWordsPlayWronglyThenRightly()
		{
			var server = App.Boot("verse", true);
			try
			{
				OpenLessonTwo();

				// mark_words: the distractor marked first leaves the task undone; the animal marked ends it
				TaskMarkWordsScript mark = OpenTask<TaskMarkWordsScript>(4);
				WordMark[] inks = mark.GetComponentsInChildren<WordMark>();
				Assert.Equal(2, inks.Length);
				Tap(inks.First(w => !w.isCorrect).gameObject);
				App.Run("wait 30");
				Assert.False(mark.isCorrectAllAnswers);
				Tap(inks.First(w => w.isCorrect).gameObject);
				App.Run("wait 30");
				Assert.True(mark.isCorrectAllAnswers);
				Assert.Equal(TaskResult.Status.Done, mark.CurrStatus);

				// unjumble, words: a word dropped back where it lay keeps the jumble; each word dragged before the one in its place orders the phrase
				TaskUnjumbleWordsScript unjumble = OpenTask<TaskUnjumbleWordsScript>(11);
				// a word is taken by its face, off the thin collider at its middle that finds its neighbours
				Func<GameObject, Vector3> face = w => Camera.main.WorldToScreenPoint(w.transform.position + new Vector3(w.transform.Find("faceSpr").GetComponent<tk2dSlicedSprite>().dimensions.x * w.transform.lossyScale.x / 4f, 0, 0));
				GameObject[] words = Enumerable.Range(0, 10).Select(i => GameObject.Find("word_" + i)).Where(w => w != null).ToArray();
				string[] phrase = ((TaskUnjumble)unjumble.CurrentTask).text.Split(' ');
				Assert.Equal(phrase.Length, words.Length);
				Func<string[]> shown = () => words.OrderByDescending(w => Mathf.Round(ScreenOf(w).y / 20f)).ThenBy(w => ScreenOf(w).x)
					.Select(w => w.GetComponentInChildren<ISunText>().text).ToArray();
				if (shown().SequenceEqual(phrase))
				{
					// the jumble came out in order: the last word dragged first makes it wrong
					GameObject last = words.First(w => w.GetComponentInChildren<ISunText>().text == phrase[phrase.Length - 1]);
					GameObject first = words.First(w => w.GetComponentInChildren<ISunText>().text == phrase[0]);
					Drag(face(last), Camera.main.WorldToScreenPoint(first.transform.position - new Vector3(first.transform.Find("faceSpr").GetComponent<tk2dSlicedSprite>().dimensions.x * first.transform.lossyScale.x * 0.3f, 0, 0)));
				}
				else
				{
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
					Drag(face(word), Camera.main.WorldToScreenPoint(inPlace.transform.position - new Vector3(half * 0.6f, 0, 0)));
					App.Run("wait 60");
				}
				Assert.Equal(phrase, shown());
				Assert.True(unjumble.isCorrectAllAnswers);
				Assert.Equal(TaskResult.Status.Done, unjumble.CurrStatus);
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
