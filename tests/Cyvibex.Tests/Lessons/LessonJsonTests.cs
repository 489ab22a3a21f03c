using System;
using System.IO;
using System.Linq;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests.Lessons
{
	// The shipped lessons: the level list makes the lessons, and each lesson's JSON makes its tasks, one model a task type.
	public class LessonJsonTests
	{
		internal static string Shipped(string path)
		{
			string dir = AppContext.BaseDirectory;
			// Walks up from the test binary's folder to the one holding the sources; with no such
			// ancestor, dir turns null at the root and Path.Combine throws.
			while (!Directory.Exists(Path.Combine(dir, "src/Assets/Resources")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return File.ReadAllText(Path.Combine(dir, "src/Assets/Resources/Preloaded/lessons-json", path));
		}

		[Fact]
		public void EveryTaskOfTheShippedLessonsGetsTheModelOfItsType()
		{
			// The lessons live in statics, so each test resets first to start from the level list
			// alone.
			FrameLoop.Reset();
			Assert.True(Lesson.InitializeLessonsFromJson(Shipped("api/v6/lessons/en-us/level1.json")));
			foreach (int number in new[] { 1, 2, 3, 4, 5, 6 })
			{
				string json = Shipped("lessons/json/" + number + "/en-us.json");
				Lesson lesson = Lesson.GetLessonByNumber(number);
				Assert.True(lesson.UpdateFromJson(json, Lesson.TaskParsing.FullTaskParsing));
				JSONNode tasks = JSON.Parse(json)["tasks"];
				Assert.True(tasks.Count > 0);
				for (int i = 0; i < tasks.Count; i++)
				{
					// a dummy whose additional data names a type is that type (lesson 1's 117: choose_answers)
					string type = tasks[i]["additional_data"]["task_type"].Value;
					// A missing key in SimpleJSON reads as an empty Value, so a task without
					// additional data falls back to its own type.
					type = type != "" ? type : tasks[i]["type"].Value;
					// a type the app does not know (lesson 1's error task) gets the error task; some types share a model
					string model = type == "puzzle_from_the_future" ? "TaskError" : type == "fill_blanks_with_images" ? "TaskFillBlanks"
						: "Task" + string.Concat(type.Split('_').Select(w => char.ToUpper(w[0]) + w.Substring(1)));
					Assert.Equal(model, lesson.GetTaskByIndex(i).GetType().Name);
				}
			}
		}

		// a task's result is saved as JSON and read back on the next run: status, score and answer counts
		[Fact]
		public void TaskResultSurvivesItsJson()
		{
			FrameLoop.Reset();
			Lesson.InitializeLessonsFromJson(Shipped("api/v6/lessons/en-us/level1.json"));
			Lesson lesson = Lesson.GetLessonByNumber(1);
			lesson.UpdateFromJson(Shipped("lessons/json/1/en-us.json"), Lesson.TaskParsing.FullTaskParsing);
			int taskId = lesson.GetTaskByIndex(5).taskId;
			// Each number differs (4 selected, 3 correct, score 7), so fields swapped in the JSON
			// would show.
			TaskResult done = new TaskResult { taskId = taskId, lesson = lesson, selectedAnswCount = 4, correctAnswCount = 3 };
			done.status = TaskResult.Status.Done;
			done.a_score = 7;

			// Only the lesson is given, so the task id must come back from the JSON.
			TaskResult read = new TaskResult { lesson = lesson };
			read.UpdateFromJson(done.ToJson());
			Assert.Equal(taskId, read.taskId);
			Assert.True(read.IsDone());
			Assert.Equal(7, read.a_score);
			Assert.Equal(4, read.selectedAnswCount);
			Assert.Equal(3, read.correctAnswCount);
		}

		// lesson 2 with the given tasks in place of its own, parsed as the app parses a downloaded lesson
		static Lesson LessonTwoWith(params string[] tasks)
		{
			FrameLoop.Reset();
			Lesson.InitializeLessonsFromJson(Shipped("api/v6/lessons/en-us/level1.json"));
			JSONNode json = JSON.Parse(Shipped("lessons/json/2/en-us.json"));
			// The given tasks replace the lesson's own array and keep their order, so index i is
			// the i-th argument.
			json["tasks"] = JSON.Parse("[" + string.Join(",", tasks) + "]");
			Lesson lesson = Lesson.GetLessonByNumber(2);
			Assert.True(lesson.UpdateFromJson(json.ToString(), Lesson.TaskParsing.FullTaskParsing));
			return lesson;
		}

		// the view of an unjumble task: its data's unjumble kind, turned to traffic or codelock by its additional data's type;
		// the stars of letters in a row of words are its words but those in braces; marked words: each bracketed word a star,
		// the colorize view by name, and a strike-out task keeps counting off whatever mode it names; the memorize views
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
				"{\"id\":7,\"type\":\"mark_words\",\"points\":1,\"data\":{\"text\":\"Noah took the [lions].\",\"view\":\"colorize\",\"strike_out\":true,\"mode\":\"auto_count\"}}",
				"{\"id\":8,\"type\":\"memorize_key_verse\",\"points\":1,\"data\":{\"view\":\"arrows\",\"verse\":\"Keep love, even when hurt.\"}}",
				"{\"id\":9,\"type\":\"memorize_key_verse\",\"points\":1,\"data\":{\"view\":\"sea_battle\",\"verse\":\"[Noah] obeyed God!\"}}",
				"{\"id\":10,\"type\":\"memorize_key_verse\",\"points\":1,\"additional_data\":{\"type\":\"phrase\"},\"data\":{\"verse\":\"God was with Joseph\"}}");

			var unjumble = Enumerable.Range(0, 5).Select(i => (TaskUnjumble)lesson.GetTaskByIndex(i)).ToArray();
			Assert.Equal(new[] { TaskUnjumble.View.Words, TaskUnjumble.View.Letters, TaskUnjumble.View.Traffic, TaskUnjumble.View.Codelock, TaskUnjumble.View.Jigsaw },
				unjumble.Select(t => t.view).ToArray());
			Assert.Equal("Noah built the ark", unjumble[0].text);
			// "Noah {built} the ark": the words outside the braces are Noah, the and ark, so 3.
			Assert.Equal(3, unjumble[1].AnswerStarsCount);
			// The brackets of "[ARK]" are dropped from the word.
			Assert.Equal("ARK", unjumble[2].wordGroups[0].words[0]);
			// geometry_cols gives x and geometry_rows gives y.
			Assert.Equal(new Vector2Int(3, 2), unjumble[4].geometry);

			var marked = (TaskMarkWords)lesson.GetTaskByIndex(5);
			Assert.Equal(TaskMarkWords.View.Default, marked.view);
			Assert.Equal(3, marked.AnswerStarsCount);
			Assert.Equal("no_count", marked.mode);
			var struck = (TaskMarkWords)lesson.GetTaskByIndex(6);
			Assert.Equal(TaskMarkWords.View.Colorize, struck.view);
			// The data's "auto_count" still reads back as "no_count" for a strike-out task.
			Assert.Equal("no_count", struck.mode);

			// memorize_key_verse: the view by name (the additional data's type "phrase" is the gems view); a star a stretch of the
			// verse between punctuation marks, but in the sea battle a star a letter (and space) outside the brackets, the
			// punctuation left out
			var memorize = Enumerable.Range(7, 3).Select(i => (TaskMemorizeKeyVerse)lesson.GetTaskByIndex(i)).ToArray();
			Assert.Equal(new[] { TaskMemorizeKeyVerse.View.FollowArrows, TaskMemorizeKeyVerse.View.Seabattle, TaskMemorizeKeyVerse.View.Phrase },
				memorize.Select(t => t.view).ToArray());
			// "Keep love, even when hurt." splits at the comma and the full stop into two
			// stretches.
			Assert.Equal(2, memorize[0].AnswerStarsCount);
			// Outside "[Noah]" the verse is " obeyed God!"; leaving out the "!" gives 11.
			Assert.Equal(" obeyed God".Length, memorize[1].AnswerStarsCount);
			// "God was with Joseph" has no punctuation, so it is one stretch.
			Assert.Equal(1, memorize[2].AnswerStarsCount);
		}
	}
}
