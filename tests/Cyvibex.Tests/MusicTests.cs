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
		static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		[Fact]
		public void MusicPlaysAtHomeAndTheSettingsSwitchStopsItAndKeepsItOff()
		{
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-music-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			Program.LayOutScene();
			Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
			Run("tap Button", "wait 60");
			Assert.NotNull(GameObject.Find("Icon_0"));
			Assert.True(Settings.MusicOn);
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());
			Run("wait 300");
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());

			Run("tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200");
			Assert.NotNull(GameObject.Find("SettingsScene"));
			Assert.True(CyvibexController.backgroundAudio.IsPlaying());
			Run("tap Music", "wait 30");
			Assert.False(CyvibexController.backgroundAudio.IsPlaying());
			Assert.Equal("0", PlayerPrefs.GetString("music"));
			Run("wait 100");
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
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-info-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			Program.LayOutScene();
			Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
			Run("tap Button", "wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200");
			Assert.Equal("Информация", TextOf("InfoScene/titleText"));
			Assert.Equal("Поделиться с друзьями", TextOf("InfoScene/Buttons/Share/caption"));
			Assert.Equal("Оценить приложение", TextOf("InfoScene/Buttons/Rate/caption"));

			Run("tap Rate", "wait 200");
			Assert.NotNull(GameObject.Find("InfoScene/Buttons/Rate/caption"));
		}
	}
}
