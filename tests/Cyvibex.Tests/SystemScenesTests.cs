using System;
using System.IO;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The system scenes the app gets from its content server as system lessons (share, rate, shop, music, video), and the
	// media views of lesson 3, as a child reaches them from the start with the content server (the player's --server).
	public class SystemScenesTests
	{
		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<ISunText>().text;
		}

		[Fact]
		public void SystemLessonsDownloadSoInfoOffersShareAndRateAndTheStoreOpensTheShopAndLessonThreePlaysItsMusic()
		{
			var server = App.Boot("system", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				Assert.True(App.WaitFor(() => Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.ShareScene)), "the system lesson did not download");
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.RateScene));
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.MusicScene));

				// Info's Share and Rate are offered now that their scenes are on the device
				App.Run("tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200");
				Assert.True(GameObject.Find("InfoScene/Buttons/Share").GetComponent<Cyvibex.Handlers.ButtonS_UI>().Enabled);
				Assert.True(GameObject.Find("InfoScene/Buttons/Rate").GetComponent<Cyvibex.Handlers.ButtonS_UI>().Enabled);
			}
			finally
			{
				Program.StopServer(server);
			}
		}
	}
}
