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
		static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		// a new device: language, age, then Home with the level intro closed
		static void StartAtHome()
		{
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-home-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			Program.LayOutScene();
			Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			Run("tap Button", "wait 60");
			Assert.NotNull(GameObject.Find("Icon_0"));
		}

		static void ClickOn(GameObject go)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
			Run("click " + p.x + " " + p.y);
		}

		[Fact]
		public void SettingsFromHomeTurnsTheSoundOffAndKeepsIt()
		{
			StartAtHome();
			Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene"));
			Assert.Null(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));

			Run("tap Button_soundOnIcon", "wait 30");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
			Assert.Equal("0", PlayerPrefs.GetString("sound"));

			ClickOn(GameObject.Find("SettingsScene/Home"));
			Run("wait 200");
			Assert.Null(GameObject.Find("SettingsScene"));
			Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene/Buttons/Button_soundOnIcon/offLine"));
		}

		[Fact]
		public void LevelSelectorChoosesLevelOneAndRefreshesTheLessons()
		{
			StartAtHome();
			Assert.Equal(3, Settings.LevelOfDifficulty);
			GameObject icon = GameObject.Find("Icon_0");

			Run("tap LevelLabel_0", "wait 60");
			Assert.NotNull(GameObject.Find("TopBar/DifficultySelector/panelCircle"));
			Run("tap Button", "wait 200");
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
			Run("tap Button_groupIcon", "wait 60", "tap Button_userBoyIcon", "wait 200");
			Assert.NotNull(GameObject.Find("UserInfoScript/UserInfoScene/ButtonLg"));

			Run("tap ButtonLg", "wait 200");
			Assert.NotNull(GameObject.Find("SelectLangScene"));
			ClickOn(GameObject.Find("SelectLangScene/ScrollAreaObj/content/en"));
			Run("wait 60", "tap ButtonOk", "wait 700");
			Assert.Null(GameObject.Find("SelectLangScene"));
			Assert.Equal("en", Settings.Language);
			Assert.Equal("How old are you?", TextOf("UserInfoScene/Title"));

			Run("tap ButtonOk", "wait 300");
			Assert.Null(GameObject.Find("UserInfoScript"));
			Assert.Equal("Old Testament", TextOf("GroupIdx = 1/GroupName/title"));
			Assert.Equal("Level", TextOf("TopBar/DifficultySelector/Title"));
		}
	}
}
