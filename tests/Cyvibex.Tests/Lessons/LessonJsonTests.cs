using System;
using System.IO;
using System.Linq;
using Cyvibex.Models.Results;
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
			while (!Directory.Exists(Path.Combine(dir, "src/Assets/Resources")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return File.ReadAllText(Path.Combine(dir, "src/Assets/Resources/Preloaded/lessons-json", path));
		}

		[Fact]
		public void EveryTaskOfTheShippedLessonsGetsTheModelOfItsType()
		{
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
			TaskResult done = new TaskResult { taskId = taskId, lesson = lesson, selectedAnswCount = 4, correctAnswCount = 3 };
			done.status = TaskResult.Status.Done;
			done.a_score = 7;

			TaskResult read = new TaskResult { lesson = lesson };
			read.UpdateFromJson(done.ToJson());
			Assert.Equal(taskId, read.taskId);
			Assert.True(read.IsDone());
			Assert.Equal(7, read.a_score);
			Assert.Equal(4, read.selectedAnswCount);
			Assert.Equal(3, read.correctAnswCount);
		}
	}
}
