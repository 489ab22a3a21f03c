using System;
using System.IO;
using Cyvibex.Player;
using Cyvibex.Common;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The background music, as the player hears it: it plays at Home with music on (the default music), and the settings' music switch stops it.
	public class MusicTests
	{
		[Fact]
		public void MusicPlaysAtHomeAndTheSettingsSwitchStopsItAndKeepsItOff()
		{
			// False boots without the content server, so nothing here is stopped afterwards.
			App.Boot("music", false);
			App.FirstRun();
			App.Run("tap Button", "wait 60");
			Assert.NotNull(GameObject.Find("Icon_0"));
			Assert.True(Settings.MusicOn);
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());
			App.Run("wait 300");
			// The music still plays after 300 more frames, so it is not a single short play.
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());

			App.Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene"));
			// Opening Settings alone does not stop the music.
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());
			App.Run("tap Music", "wait 30");
			Assert.False(CyvibexController.backgroundAudio.IsPlaying());
			// The switch is kept as the string "0" under the "music" key of PlayerPrefs.
			Assert.Equal("0", PlayerPrefs.GetString("music"));
			App.Run("wait 100");
			// The music stays off after 100 more frames, so nothing at Home or in Settings starts
			// it again.
			Assert.False(CyvibexController.backgroundAudio.IsPlaying());
		}

		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		// Home's menu -> Info offers sharing and rating the app; offline their system lessons are not on the device, so Rate stays greyed and leaves Info open
		[Fact]
		public void InfoFromHomeMenuOffersShareAndRateWhichWaitOfflineForTheirScenes()
		{
			App.Boot("info", false);
			App.FirstRun();
			App.Run("tap Button", "wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200");
			Assert.Equal("Информация", TextOf("InfoScene/titleText"));
			Assert.Equal("Поделиться с друзьями", TextOf("InfoScene/Buttons/Share/caption"));
			Assert.Equal("Оценить приложение", TextOf("InfoScene/Buttons/Rate/caption"));

			App.Run("tap Rate", "wait 200");
			// The Rate caption is still found, so Info is still open after the tap.
			Assert.NotNull(GameObject.Find("InfoScene/Buttons/Rate/caption"));
		}
	}
}
