using System;
using System.IO;
using Cyvibex.Player;
using Cyvibex.Common;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The screens around Home, reached with taps from Home as the player does: settings, the level selector, the language.
	public class HomeScreensTests
	{
		// a new device: language, age, then Home with the level intro closed
		static void StartAtHome()
		{
			App.Boot("home", false);
			App.FirstRun();
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			App.Run("tap Button", "wait 60");
			Assert.NotNull(GameObject.Find("Icon_0"));
		}

		static void ClickOn(GameObject go)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
			App.Run("click " + p.x + " " + p.y);
		}

		[Fact]
		public void SettingsFromHomeTurnsTheSoundOffAndKeepsIt()
		{
			StartAtHome();
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene"));
			Assert.Null(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));

			App.Run("tap Button_soundOnIcon", "wait 30");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
			Assert.Equal("0", PlayerPrefs.GetString("sound"));

			ClickOn(GameObject.Find("SettingsScene/Home"));
			App.Run("wait 200");
			Assert.Null(GameObject.Find("SettingsScene"));
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
		}

		[Fact]
		public void LevelSelectorChoosesLevelOneAndRefreshesTheLessons()
		{
			StartAtHome();
			Assert.Equal(3, Settings.LevelOfDifficulty);
			GameObject icon = GameObject.Find("Icon_0");

			App.Run("tap LevelLabel_0", "wait 60");
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			App.Run("tap Button", "wait 200");
			Assert.Null(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			Assert.Equal(0, Settings.LevelOfDifficulty);
			Assert.Equal("0", PlayerPrefs.GetString("level_diff"));
			Assert.NotNull(GameObject.Find("Icon_0"));
			Assert.NotSame(icon, GameObject.Find("Icon_0"));
		}

		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		[Fact]
		public void LanguageFromHomeThroughTheAccountScreenSwitchesHomeToEnglish()
		{
			StartAtHome();
			Assert.Equal("Ветхий Завет", TextOf("GroupIdx = 1/GroupName/title"));
			App.Run("tap Button_groupIcon", "wait 60", "tap Button_userBoyIcon", "wait 200");
			Assert.NotNull(GameObject.Find("UserInfoScript/UserInfoScene/ButtonLg"));

			App.Run("tap ButtonLg", "wait 200");
			Assert.NotNull(GameObject.Find("SelectLangScene"));
			ClickOn(GameObject.Find("SelectLangScene/ScrollAreaObj/content/en"));
			App.Run("wait 60", "tap ButtonOk", "wait 700");
			Assert.Null(GameObject.Find("SelectLangScene"));
			Assert.Equal("en", Settings.Language);
			Assert.Equal("How old are you?", TextOf("UserInfoScene/Title"));

			App.Run("tap ButtonOk", "wait 300");
			Assert.Null(GameObject.Find("UserInfoScript"));
			Assert.Equal("Old Testament", TextOf("GroupIdx = 1/GroupName/title"));
			Assert.Equal("Level", TextOf("TopBar/DifficultySelector/Title"));
		}

		// the avatars screen, with the flavor that enables it (the app's flavor setting, as a build of that flavor sets it):
		// the first run starts there; the avatar turned to the front and confirmed is kept and shown at Home
		public class Avatars
		{
			[Fact]
			public void FirstRunsAvatarIsChosenKeptAndShownAtHome()
			{
				Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", "ElriRa");
				var server = App.Boot("avatars", true);
				try
				{
					const string wheel = "UserCharacterSelection/AvatarsWheel/PointsObj/";
					Assert.True(App.WaitFor(() => GameObject.Find(wheel + "Avatar_3/Item_3") != null), "the avatars screen did not show");
					App.Run("wait 60");
					Assert.Equal("Lamb", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
					// the wheel dragged by its front avatar turns the next one to the front
					Vector3 front = Camera.main.WorldToScreenPoint(GameObject.Find(wheel + "Avatar_0").transform.position);
					App.Run("drag " + (int)front.x + " " + (int)front.y + " " + (int)(front.x + 220) + " " + (int)front.y, "wait 60");
					Assert.Equal("Fish", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
					Assert.Equal("lamb", Settings.Avatar);

					App.Run("tap ButtonOk", "wait 300");
					Assert.Null(GameObject.Find("UserCharacterSelection"));
					Assert.Equal("fish", PlayerPrefs.GetString("Avatar"));
					Func<string> shown = () => GameObject.Find("Home/ScrollerViewArea/content/avatarObj/skeleton")?.GetComponent<Spine.Unity.SkeletonAnimation>().Skeleton.Data.name;
					Assert.True(App.WaitFor(() => shown() == "fish", 100), "Home does not show the avatar");

					// the user button brings the screen back with the kept avatar in front
					App.Run("tap Button_userBoyIcon", "wait 200");
					Assert.Equal("Fish", TextOf("UserCharacterSelection/Work/AnswerBubble/bubbleSprite/titleText"));
				}
				finally
				{
					Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", null);
					Program.StopServer(server);
				}
			}
		}
	}
}
