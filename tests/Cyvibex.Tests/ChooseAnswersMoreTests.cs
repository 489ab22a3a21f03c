using System;
using System.Linq;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Player;
using Cyvibex.TaskScripts.Common;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The choose_answers views of lesson 3 (Abraham) played as a child plays them: the sort's star on the lesson screen's
	// star line (developer mode), then one after another by the forward button: Sort (drags), Bubble (taps and the check
	// mark), Snake (the arrow keys), Chat (the login dialog's fields and the chat's choices; on a device where the developer
	// console's EnableChat is on), AudioStory (a story opened for its diamond and played to its end). In a process of its
	// own: UserInfo (its star), then Home's store: the Shop's items.
	public class ChooseAnswersMoreTests
	{
		const string Work = "LessonScene/Task/TaskChooseAnswers/workArea";
		/// <summary>
		/// The right top-to-bottom order, one row per shipped language.
		/// </summary>
		static readonly string[][] SortOrder = {
			new[] { "Бог зовёт Аврама", "Аврам уходит из Харрана", "Аврам приходит в Ханаан" },
			new[] { "God calls Abram", "Abram leaves Haran", "Abram comes to Canaan" } };

		// the text the object of that path shows (as the player's dump reads it), null when there is none
		static string TextOf(string path)
		{
			return TextOn(GameObject.Find(path));
		}

		static string TextOn(GameObject go)
		{
			// An inactive object counts as showing no text.
			if (go == null || !go.activeInHierarchy)
			{
				return null;
			}
			foreach (Component c in go.GetComponents<Component>())
			{
				// Any component with a string property named "text" is read, and the first
				// non-empty value wins.
				var p = c.GetType().GetProperty("text", typeof(string));
				if (p != null && p.GetValue(c) is string t && t.Length > 0)
				{
					return t;
				}
			}
			return null;
		}

		static Vector3 ScreenPos(GameObject go)
		{
			return Camera.main.WorldToScreenPoint(go.transform.position);
		}

		static string Drag(Vector3 from, Vector3 to)
		{
			// The player's drag command takes whole screen coordinates.
			return "drag " + Mathf.RoundToInt(from.x) + " " + Mathf.RoundToInt(from.y) + " " + Mathf.RoundToInt(to.x) + " " + Mathf.RoundToInt(to.y);
		}

		// the done panel shown with that caption (either shipped language)
		static bool DonePanelShows(string caption)
		{
			string shown = TextOf("LessonScene/DonePanelObj/DonePanelBkgrd/Text");
			// Any caption other than "Done!" is matched to "Ой!" in Russian. The panel must also
			// be above the screen's bottom edge, not only carry the caption.
			return (shown == caption || shown == (caption == "Done!" ? "Готово!" : "Ой!")) && ScreenPos(GameObject.Find("LessonScene/DonePanelObj")).y > 0;
		}

		// the sort items from top to bottom
		static GameObject[] SortItems()
		{
			// Cells are ordered by position, not by name, because dragging reorders where they
			// sit.
			return Enumerable.Range(0, 3).Select(i => GameObject.Find(Work + "/cell_" + i)).OrderByDescending(g => g.transform.position.y).ToArray();
		}

		static string[] SortTexts()
		{
			return SortItems().Select(g => g.GetComponent<ItemAnim>().text).ToArray();
		}

		// a new device to Home, developer mode (the settings' hidden gesture: the Music label tapped thrice, Home held) and,
		// where the test asks, the chat switched on in the developer console; then lesson 3 opened from Home (the first tap
		// downloads it, a later one opens it) on its lesson screen, whose star line jumps to any task in developer mode
		static void BootToLessonThree(bool chat)
		{
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			App.DeveloperMode();
			if (chat)
			{
				// the console (the settings' gear in developer mode), its list dragged up to the EnableChat check box
				App.Run("click 492 54", "wait 120", "drag 277 100 277 250", "wait 60", "tap EnableChatCheckBox", "wait 30", "tap Home", "wait 200");
				Assert.True(CyvibexController.enableChat);
			}
			else
			{
				// 277 54 is the Home button; this leaves Settings without the console.
				App.Run("click 277 54", "wait 200");
			}
			App.Run("tap Icon_2", "wait 300", "tap Icon_2");
			Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 3 did not open");
			App.Run("wait 300");
		}

		[Fact]
		public void SortBubbleSnakeChatAndAudioStoryPlayFromTheLessonScreenToTheirEnds()
		{
			// nobody signed in (the Firebase stand-in keeps its accounts for the whole process)
			FirebaseAuthUtils.DOSignOut();
			DBChat.currentUser = null;
			DBChat.currentRoom = null;
			var server = App.Boot("choose-more", true);
			try
			{
				BootToLessonThree(true);
				// the sort's star (the tenth task), then the forward button from task to task
				App.Run("tap TaskLineNavigationItem(Clone)_9");

				// Sort: the answers show shuffled; a drop that leaves a wrong order ends nothing, the right order gets Done and its star
				Assert.True(App.WaitFor(() =>
				{
					GameObject last = GameObject.Find(Work + "/cell_2");
					ItemAnim item = last != null ? last.GetComponent<ItemAnim>() : null;
					// The sort is taken as shown once its last cell holds one of the known
					// answers.
					return item != null && SortOrder.Any(o => o.Contains(item.text));
				}), "the sort items did not show");
				App.Run("wait 60");
				// The language is picked by the set of shown texts, whatever their order.
				string[] order = SortOrder.First(o => o.OrderBy(t => t).SequenceEqual(SortTexts().OrderBy(t => t)));
				GameObject[] items = SortItems();
				// The screen slots are taken once, top to bottom; later drags go between these
				// fixed positions.
				Vector3[] slots = items.Select(ScreenPos).ToArray();
				if (SortTexts().SequenceEqual(order))
				{
					// If the shuffle happens to be right already, the first two are swapped so
					// that the next drop leaves a wrong order.
					App.Run(Drag(slots[0], slots[1]), "wait 300");
				}
				else
				{
					// A drag of a few pixels drops the top item almost where it was, so the order
					// stays wrong.
					App.Run(Drag(slots[0], slots[0] + new Vector3(3, -8, 0)), "wait 300");
				}
				Assert.False(SortTexts().SequenceEqual(order));
				Assert.False(DonePanelShows("Done!"));
				// left unfinished (forward) and opened again (back): it shows the order it was left in, and plays on
				string[] left = SortTexts();
				// (forward shows the reward panel before the next task loads)
				App.Run("tap btn4");
				// 320 is the sort's task id.
				Assert.True(App.WaitFor(() => CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask.taskId != 320 && CyvibexController._LessonScene.GetCurrentTaskScript().IsLoaded), "forward did not leave the sort");
				App.Run("wait 60", "tap btn0");
				Assert.True(App.WaitFor(() => CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask.taskId == 320 && GameObject.Find(Work + "/cell_2") != null && CyvibexController._LessonScene.GetCurrentTaskScript().IsLoaded), "the sort did not open again");
				App.Run("wait 60");
				Assert.Equal(left, SortTexts());
				// Each drag moves the wanted text from its slot j to the first wrong slot i. At
				// most three drags are tried before the order is checked.
				for (int tries = 0; tries < 3 && !SortTexts().SequenceEqual(order); tries++)
				{
					string[] texts = SortTexts();
					int i = Enumerable.Range(0, 3).First(k => texts[k] != order[k]);
					int j = Array.IndexOf(texts, order[i]);
					App.Run(Drag(slots[j], slots[i]), "wait 60");
				}
				Assert.Equal(order, SortTexts());
				Assert.True(App.WaitFor(() => DonePanelShows("Done!"), 60), "the sort did not end with its done panel");
				Assert.Equal("1", TextOf("LessonScene/ResultStar/BorderStar/Points"));

				// Bubble: the chosen answer shows in the title bubble; the check mark gives Oops for a wrong one, Done for the right one
				App.Run("wait 120", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find(Work + "/cell_3/circleSprite_3") != null), "the bubble answers did not show");
				App.Run("wait 120", "tap cell_1", "wait 60");
				Assert.Matches("Египет|Egypt", TextOf("TaskChooseAnswers/bubbleArea /BubbleUI/bubbleSprite/answText"));
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => DonePanelShows("Oops!"), 60), "a wrong answer did not get Oops");
				Assert.True(App.WaitFor(() => !DonePanelShows("Oops!"), 90), "the Oops panel did not go");
				App.Run("wait 60", "tap cell_0", "wait 60");
				Assert.Matches("Ханаан|Canaan", TextOf("TaskChooseAnswers/bubbleArea /BubbleUI/bubbleSprite/answText"));
				App.Run("tap btn4");
				Assert.True(App.WaitFor(() => DonePanelShows("Done!"), 60), "the right answer did not get Done");
				Assert.Equal("1", TextOf("LessonScene/ResultStar/BorderStar/Points"));

				// Snake: Play starts it; the arrow keys steer it round the grid (eating the letters) and into a corner its own
				// body closes, which ends the game with its record, then the done panel
				App.Run("wait 120", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("snakeGameGrid(Clone)/Head") != null), "the snake did not show");
				// its Play button (developer mode's panel holds buttons of that name too)
				Vector3 play = ScreenPos(GameObject.Find("LessonScene/Task/TaskChooseAnswers").GetComponentsInChildren<Transform>().First(t => t.name == "Button").gameObject);
				App.Run("wait 120", "click " + play.x + " " + play.y, "wait 60");
				Vector3 start = GameObject.Find("snakeGameGrid(Clone)/Head").transform.localPosition;
				App.Run("key RightArrow", "wait 4");
				Assert.True(GameObject.Find("snakeGameGrid(Clone)/Head").transform.localPosition.x > start.x);
				// The first R was already pressed above, so the lap is played from its second key.
				// Then a full lap, its first 14 keys and "LDLU" follow: 31 + 32 + 14 + 4 = 81
				// keys, 4 frames apart.
				const string lap = "RRRRULLURRULLLDDLLDDDRRRRRULLLLU";
				foreach (char k in lap.Substring(1) + lap + lap.Substring(0, 14) + "LDLU")
				{
					App.Run("key " + (k == 'R' ? "RightArrow" : k == 'L' ? "LeftArrow" : k == 'U' ? "UpArrow" : "DownArrow"), "wait 4");
				}
				Assert.True(App.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(TextOf("workArea/BestResult/CounterTrfm/Counter") ?? "", "^(New record|Новый рекорд)! [1-9]"), 30),
					"the trapped snake did not end the game: " + TextOf("workArea/BestResult/CounterTrfm/Counter") + " head at " + ScreenPos(GameObject.Find("snakeGameGrid(Clone)/Head"))
					+ " segments " + GameObject.Find("snakeGameGrid(Clone)").GetComponentsInChildren<Transform>().Count(t => t.name == "segment"));
				Assert.True(App.WaitFor(() => DonePanelShows("Done!"), 60), "the snake game did not end with its done panel");

				// Chat: the lesson's room asks for a login; the child registers (each field tapped, then typed), gives a
				// name, then chooses: a wrong answer gets the wizard's reply, the right one ends the task
				App.Run("wait 120", "tap btn4");
				Assert.True(App.WaitFor(() => GameObject.Find("LoginDialog/panel/RegisterButton") != null), "the chat did not ask for a login");
				string email = "child" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
				App.Run("wait 60", "tap RegisterButton", "wait 60", "tap LoginInput", "wait 10", "type " + email, "wait 10",
					"tap PassInput", "wait 10", "type psalm-23", "wait 10", "tap Pass2Input", "wait 10", "type psalm-23", "wait 10", "tap ButtonOk", "wait 420");
				Assert.Equal(email, FirebaseAuthUtils.user.Email);
				App.Run("tap LoginInput", "wait 10", "type Reader", "wait 10", "tap ButtonOk");
				Assert.True(App.WaitFor(() => GameObject.Find("ChooseItem_2") != null), "the chat's choices did not show");
				App.Run("wait 60", "tap ChooseItem_2", "wait 200");
				Assert.Contains(ChatTexts(), t => t == "Not quite. Try again!" || t == "Не совсем. Попробуй ещё!");
				Assert.NotEqual(TaskResult.Status.Done, CyvibexController._LessonScene.GetCurrentTaskScript().CurrStatus);
				Assert.DoesNotContain(ChatTexts(), t => t == "Correct!" || t == "Правильно!");
				App.Run("tap ChooseItem_1", "wait 200");
				Assert.Contains(ChatTexts(), t => t == "Correct!" || t == "Правильно!");
				Assert.Equal(TaskResult.Status.Done, CyvibexController._LessonScene.GetCurrentTaskScript().CurrStatus);
				// the right choice enables forward: its tap brings the done panel and the star, the next one leaves the chat
				App.Run("wait 60", "tap btn4");
				Assert.True(App.WaitFor(() => DonePanelShows("Done!"), 60), "the chat did not end with its done panel");
				Assert.Equal("1", TextOf("LessonScene/DonePanelObj/DonePanelBkgrd/RewardStar/text"));
				App.Run("wait 60", "tap btn4");

				// AudioStory: its stories show with their titles; a locked one tapped plays its free start and asks to be opened
				// for its diamond; Open (held, as a finger holds it) spends it and unlocks the story, which, tapped again, plays
				// its sound to its end: the story's play count grows by one and its icon stops
				Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_1/Title") != null), "the chat's forward did not bring the stories");
				App.Run("wait 120");
				Assert.Matches("Авраам и Исаак|Abraham and Isaac", TextOf("IconsConteinerObj/content/icon_1/Title"));
				Vector3 story = ScreenPos(GameObject.Find("IconsConteinerObj/content/icon_0"));
				// Diamonds are counted before opening, so the story's price of one can be checked.
				int diamonds = Scores.TotalAdditionalScores;
				App.Run("click " + story.x + " " + story.y, "wait 120");
				Assert.Matches("^(Открой за алмазы:|Open it for diamonds:)", TextOf("MessagePanel_0/Hint"));
				Assert.NotNull(GameObject.Find("icon_0/Frame/Score/lock"));
				Vector3 open = ScreenPos(GameObject.Find("MessagePanel_0/ButtonHintOk/Label"));
				// The third number is how long the press is held, as with DeveloperMode's 150.
				App.Run("press " + Mathf.RoundToInt(open.x) + " " + Mathf.RoundToInt(open.y) + " 5", "wait 60");
				Assert.Equal(diamonds - 1, Scores.TotalAdditionalScores);
				Assert.Null(GameObject.Find("icon_0/Frame/Score/lock"));
				MediaIcon icon = GameObject.Find("IconsConteinerObj/content/icon_0").GetComponent<MediaIcon>();
				Assert.True(App.WaitFor(() => !Playing() && icon.Status == MediaIcon.StatusA.Stop, 60), "the story's start did not stop");
				// The play count is taken after the free start, so only the full play adds one.
				int plays = MediaIcon.GetPlayCount("story1.mp3");
				App.Run("click " + story.x + " " + story.y, "wait 5");
				Assert.True(App.WaitFor(() => Playing(), 30), "the story did not play");
				Assert.True(App.WaitFor(() => !Playing() && icon.Status == MediaIcon.StatusA.Stop, 60), "the story did not play to its end");
				Assert.Equal(plays + 1, MediaIcon.GetPlayCount("story1.mp3"));
				Assert.Equal((plays + 1).ToString(), TextOf("icon_0/Frame/Counter/CounterText"));
				Assert.Equal(diamonds - 1, Scores.TotalAdditionalScores);
			}
			finally
			{
				Program.StopServer(server);
			}
		}

		static bool Playing()
		{
			// No audio source counts as not playing.
			return CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.audioSource.isPlaying;
		}

		// UserInfo and the Shop, on a device of their own (a second boot): lesson 3's audio story (forward from the chat's star) goes on by the
		// lesson's forward to the music, the video and the user info task, which asks the age on its wheel, the age released on
		// it is kept and Home comes; Home's store (the system lesson's Shop) takes taps on its items: Music opens the music
		// scene, whose tracks are free (no price: no diamond spent), back returns to the shop (the playing track's item framed
		// by its progress), Video opens the videos
		public class UserInfoAndShop
		{
			[Fact]
			public void UserInfoKeepsTheAgeAndTheShopsItemsOpenTheirScenes()
			{
				var server = App.Boot("choose-shop", true);
				try
				{
					BootToLessonThree(false);
					// the story keeps no result (result_hidden): no star; the chat's star (323), then forward
					App.Run("tap TaskLineNavigationItem(Clone)_12", "wait 120");
					Assert.True(App.WaitFor(() =>
					{
						if (GameObject.Find("IconsConteinerObj/content/icon_0/Title") != null) return true;
						// The condition taps forward each time it fails, for at most 60 tries.
						App.Run("tap btn4", "wait 60");
						return false;
					}, 60), "forward did not bring the story");
					// 340, 341 and 342 are the task ids forward brings in turn: music, video, the
					// user info task.
					foreach (int next in new[] { 340, 341, 342 })
					{
						Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_0/Title") != null, 100), "no media before " + next);
						if (next == 342)
						{
							// the video opened (its icon tapped) and played to its end, left open: the lesson's forward still goes on
							App.Run("wait 120", "tap icon_0");
							Assert.True(App.WaitFor(() => VideoScreen.Instance != null && VideoScreen.Instance.videoPlayer != null && VideoScreen.Instance.videoPlayer.isPrepared
								&& !VideoScreen.Instance.videoPlayer.isPlaying && VideoScreen.Instance.videoPlayer.frame == (long)VideoScreen.Instance.videoPlayer.frameCount - 1, 100), "the video did not play to its end");
						}
						App.Run("wait 120", "tap btn4");
						Assert.True(App.WaitFor(() => CyvibexController._LessonScene.lesson.GetCurrentTaskIndex() == CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(next), 100), "forward did not bring " + next);
					}
					Assert.True(App.WaitFor(() => GameObject.Find("TaskChooseAnswers/UserInfoScene/WheelMesh") != null), "the user info task did not show its wheel");
					App.Run("wait 120");
					Assert.Matches("Сколько тебе лет\\?|How old are you\\?", TextOf("TaskChooseAnswers/UserInfoScene/Title"));
					// the wheel turned by a drag, released on its age: the age is kept and Home comes
					App.Run("drag 277 354 277 250", "wait 200");
					Assert.True(App.WaitFor(() => GameObject.Find("Home/BottomBar/Button_storeIcon") != null, 100), "the user info did not end at Home");
					Assert.Null(GameObject.Find("UserInfoScene"));
					// The kept age is digits with an optional trailing plus.
					Assert.Matches("^[0-9]+\\+?$", Settings.UserAgeString);

					Assert.True(App.WaitFor(() => Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.Shop)), "the system lesson did not download");
					int diamonds = Scores.TotalAdditionalScores;
					App.Run("wait 60", "tap Button_storeIcon");
					Assert.True(App.WaitFor(() => GameObject.Find(Work + "/Placeholder_1/Text") != null, 100), "the shop did not show");
					App.Run("wait 120");
					Assert.Matches("Музыка|Music", TextOf(Work + "/Placeholder_0/Text"));
					// The two items are laid out apart, not stacked on each other.
					Assert.NotEqual(ScreenPos(GameObject.Find(Work + "/Placeholder_0")), ScreenPos(GameObject.Find(Work + "/Placeholder_1")));
					App.Run("tap Placeholder_0");
					Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_1/Title") != null, 100), "the shop's Music did not open the music");
					App.Run("wait 120");
					Assert.Matches("Утренняя песня|Morning song", TextOf("IconsConteinerObj/content/icon_0/Title"));
					Vector3 track = ScreenPos(GameObject.Find("IconsConteinerObj/content/icon_0"));
					App.Run("click " + track.x + " " + track.y, "wait 60");
					Assert.True(App.WaitFor(() => Playing() && CyvibexController.backgroundAudio.audioSource.Url.Contains("track1.mp3"), 60), "the track did not play");
					Assert.Equal(diamonds, Scores.TotalAdditionalScores);
					App.Run("tap Button_arrowIcon");
					Assert.True(App.WaitFor(() => GameObject.Find(Work + "/Placeholder_1/Text") != null, 100), "back did not return to the shop");
					App.Run("wait 120");
					// The playing track's item is framed by its progress timer.
					Assert.NotNull(GameObject.Find(Work + "/Placeholder_0/image").GetComponent<CircleTimerScript>());
					App.Run("tap Placeholder_1");
					Assert.True(App.WaitFor(() => GameObject.Find("IconsConteinerObj/content/icon_0/Title") != null
						&& CyvibexController._LessonScene != null && CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask.taskId == 1004, 100), "the shop's Video did not open the videos");
					Assert.Matches("Море|The sea", TextOf("IconsConteinerObj/content/icon_0/Title"));
				}
				finally
				{
					Program.StopServer(server);
				}
			}
		}

		// the texts of the chat's messages
		static string[] ChatTexts()
		{
			return GameObject.Find("TaskChooseAnswers/Chat/View/content").GetComponentsInChildren<Transform>()
				.Where(t => t.name == "Text").Select(t => TextOn(t.gameObject)).Where(t => t != null).ToArray();
		}

		static TaskChooseAnswers Parse(string data)
		{
			var task = new TaskChooseAnswers();
			task.lesson = new Lesson();
			// The view's data is wrapped in a choose_answers task with id 1.
			task.UpdateFromJson(JSON.Parse("{\"id\": 1, \"type\": \"choose_answers\", \"data\": " + data + "}"));
			return task;
		}

		// the view a task's data names, and the stars each view's choice gives
		[Fact]
		public void DataChoosesTheViewAndItsStars()
		{
			TaskChooseAnswers sort = Parse("{\"view\": \"sort\", \"choice\": \"single\", \"answers\": [{\"id\": 1, \"text\": \"a\"}, {\"id\": 2, \"text\": \"b\"}]}");
			Assert.Equal(TaskChooseAnswers.View.Sort, sort.view);
			Assert.True(sort.isAnswersItemAlwaysCorrect);
			Assert.Equal(1, sort.AnswerStarsCount);

			TaskChooseAnswers bubble = Parse("{\"view\": \"bubble\", \"choice\": \"single\", \"bubble\": {\"text\": \"Tap\", \"tail\": {\"top\": 50}}, \"answers\": [{\"id\": 1, \"is_correct\": true}]}");
			// The "bubble" view is held as View.Images.
			Assert.Equal(TaskChooseAnswers.View.Images, bubble.view);
			Assert.Equal("Tap", bubble.bubbleText);
			Assert.Equal(50f, bubble.tailTop);

			TaskChooseAnswers snake = Parse("{\"view\": \"snake\", \"geometry_width\": 3, \"geometry_height\": 40, \"alphabet\": \"AB\", \"answers\": [{\"id\": 1, \"text\": \"AB\"}]}");
			Assert.Equal(TaskChooseAnswers.View.Snake, snake.view);
			// A geometry of 3 by 40 in the data gives 6 columns and 15 rows.
			Assert.Equal(6, snake.colNum);
			Assert.Equal(15, snake.rowNum);
			Assert.Equal("AB", snake.alphabet);
		}
	}
}
