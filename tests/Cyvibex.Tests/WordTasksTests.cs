using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// Word and letter tasks (issue 13), played with the player's taps and typed text from lesson 1's screen.
	public class WordTasksTests
	{
		// lesson 1 from Home, then the task of that id as the lesson's navigation opens it (as its thumbnail does)
		static void OpenTask(int taskId)
		{
			int idx = CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(taskId);
			CyvibexController._LessonNavigation.GoToTask(idx, true, false, CyvibexController.TransitionMode.Norm, true);
			App.Run("wait 200");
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

				// crossword: a horizontal and a vertical word crossing at their first letter (cell 0_0)
				OpenTask(110);
				bool ru = Settings.Language == "ru";
				const string grid = "TaskCrossword/workArea/GridArea/";
				Assert.NotNull(GameObject.Find(grid + "cell_0_0/ltr"));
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
				Assert.True(App.WaitFor(() => GameObject.Find("DonePanelObj") != null), "the crossword did not end");
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
