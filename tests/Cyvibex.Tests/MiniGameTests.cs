using Friends2d;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The Friends2d mini game as the lesson's mini_game task loads it (MainController.LoadMiniGame from the bundle the
	// content server serves), then played with the player's keys and taps: the rules the game rests on.
	public class MiniGameTests
	{
		[Fact]
		public void TheBundleLoadsTheLevelWhosePickUpsCountHealthScoreAndInventoryAndWhoseExitEndsTheGame()
		{
			var server = App.Boot("minigame", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				bool? loaded = null;
				bool? finished = null;
				int score = -1;
				LoadGameController.ProgressEvent += progress => { };
				MainController.LoadMiniGame(true, false, "Friends2d", "http://localhost:3000/lessons/minigames/win_friends2d", false, 0, ok => loaded = ok);
				MainController.SubscribeOnExit((isFinished, points) => { finished = isFinished; score = points; });
				Assert.True(App.WaitFor(() => loaded != null) && loaded.Value, "the level's bundle did not load");
				App.Run("wait 60");
				Transform player = GameObject.Find("AnimatedPlayer").transform;
				Assert.Equal(100, HealthHandler.points);

				// D walks right, K jumps
				App.Run("key D 60");
				Assert.True(player.position.x > 7f);
				App.Run("key K 20");
				Assert.True(player.position.y > 2f);
				App.Run("wait 30");

				// the apple gives health and score; the dove speaks, and its bubble tapped puts it in the inventory
				App.Run("key D 120", "wait 30");
				Assert.Equal(110, HealthHandler.points);
				Assert.Equal(15, ScoreHandler.points);
				Assert.Equal(LocalizationM.Translate("dove_hello"), GameObject.Find("BubbleText/Text").GetComponent<ISunText>().text);
				App.Run("tap BubbleText", "wait 10");
				Assert.Equal("dove", Inventory.currentObjScrt.name);

				// the exit asks, Yes ends the game with its score
				App.Run("key D 120", "wait 30");
				Assert.True(MainController.isGameFinished);
				App.Run("tap BtnYes", "wait 30");
				Assert.True(finished);
				Assert.Equal(15, score);
			}
			finally
			{
				Cyvibex.Player.Program.StopServer(server);
			}
		}
	}
}
