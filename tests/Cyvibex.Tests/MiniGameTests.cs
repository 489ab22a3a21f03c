using Friends2d;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The Friends2d mini game from lesson 2's mini_game task: the task's start button loads the level from the bundle
	// the content server serves, the player's keys and taps play it, and its end brings the lesson back with the task's
	// star. The task is reached by the lesson screen's star line, which jumps to any task in developer mode (the app's
	// rule; a child reaches it after the tasks before it).
	public class MiniGameTests
	{
		[Fact]
		public void LessonTwosMiniGameLoadsItsLevelIsPlayedWithKeysAndTapsAndItsEndBringsTheLessonBack()
		{
			// The true flag boots with the content server; the server it returns is stopped in the
			// finally block, even when an assertion fails on the way.
			var server = App.Boot("minigame", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				// write_first_letter (214, tagged level-dev: nothing here plays it) is out of a child's lesson (its star line,
				// the tasks a child plays) and in the developer's
				App.Run("tap Icon_1", "wait 300", "tap Icon_1");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 2 did not open");
				App.Run("wait 300");
				// Task 214 must be missing from the star line before developer mode and present
				// after it. This proves developer mode alone adds it.
				Assert.DoesNotContain(214, StarTasks());
				App.Run("tap btn1", "wait 400");
				App.DeveloperMode();
				App.Run("click 277 54", "wait 200");
				App.Run("tap Icon_1", "wait 300", "tap Icon_1");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 2 did not open");
				App.Run("wait 300");
				Assert.Contains(214, StarTasks());
				// Star index 5 is the mini game task's place on lesson 2's star line.
				App.Run("tap TaskLineNavigationItem(Clone)_5");
				const string start = "TaskMiniGame/workArea2/Button";
				Assert.True(App.WaitFor(() => GameObject.Find(start) != null), "the mini game task did not show its start button");
				App.Run("wait 60");
				// The start button is clicked at its screen point. The point is read after the
				// wait, once the button is found under its full path.
				Vector3 button = Camera.main.WorldToScreenPoint(GameObject.Find(start).transform.position);
				App.Run("click " + button.x + " " + button.y);
				Assert.True(App.WaitFor(() => GameObject.Find("AnimatedPlayer") != null), "the level did not load");
				App.Run("wait 120");
				Transform player = GameObject.Find("AnimatedPlayer").transform;
				// The player's x is read once the level has loaded. The walk must then move it
				// more than 2 units right.
				float x = player.position.x;
				const string score = "GameMenu/ScorePanel/ScoreText"; // the score shown
				// The score reads "0" before play, so any later points come from this run.
				Assert.Equal("0", GameObject.Find(score).GetComponent<ISunText>().text);

				// D walks right, K jumps; the apple gives health and score
				App.Run("key D 60");
				Assert.True(player.position.x > x + 2f);
				App.Run("key K 20");
				Assert.True(player.position.y > 2f);
				App.Run("wait 30", "key D 120", "wait 30");
				// Health above 100 and at least 5 points show that the second walk reached the
				// apple.
				Assert.True(HealthHandler.points > 100);
				Assert.True(ScoreHandler.points >= 5);
				// The shown score text must match ScoreHandler.points exactly.
				Assert.Equal(ScoreHandler.points.ToString(), GameObject.Find(score).GetComponent<ISunText>().text);

				// the dove speaks; its bubble tapped puts it in the inventory
				Assert.Equal(LocalizationM.Translate("dove_hello"), GameObject.Find("BubbleText/Text").GetComponent<ISunText>().text);
				App.Run("tap BubbleText", "wait 10");
				Assert.Equal("dove", Inventory.currentObjScrt.name);

				// the exit asks; Yes ends the game and the lesson comes back with the task's done panel and star
				App.Run("key D 120", "wait 30", "tap BtnYes");
				// Both conditions must hold together: the game object is gone and the done panel's
				// star text is up.
				Assert.True(App.WaitFor(() => GameObject.Find("MiniGameObj") == null && GameObject.Find("DonePanelObj/DonePanelBkgrd/RewardStar/text") != null), "the lesson did not come back");
				Assert.Equal("1", GameObject.Find("DonePanelObj/DonePanelBkgrd/RewardStar/text").GetComponent<ISunText>().text);
			}
			finally
			{
				Cyvibex.Player.Program.StopServer(server);
			}
		}

		static int[] StarTasks()
		{
			return System.Array.ConvertAll(GameObject.Find("scoreStarsArea").GetComponentsInChildren<Cyvibex.TaskScripts.Common.ItemAnim>(), star => star.taskId);
		}
	}
}
