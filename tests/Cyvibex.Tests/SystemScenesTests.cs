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

		static StreamingAudioSourceInterop Audio()
		{
			return CyvibexController.backgroundAudio.audioSource;
		}

		// with --server the system lesson downloads as the app downloads its system lessons; lesson 3's music view lists
		// its tracks, plays one from the content server and pauses it; back at Home, Info offers Share and Rate
		[Fact]
		public void SystemLessonsDownloadAndLessonThreesMusicPlaysAndPausesAndInfoOffersShareAndRate()
		{
			var server = App.Boot("system", true);
			try
			{
				App.FirstRun();
				App.Run("tap Button", "wait 60");
				Assert.True(App.WaitFor(() => Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.ShareScene)), "the system lesson did not download");
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.RateScene));
				Assert.True(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.MusicScene));

				// lesson 3 downloads on its first tap and opens on the second; its first task is the music view
				App.Run("tap Icon_2", "wait 300", "tap Icon_2");
				Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 3 did not open");
				App.Run("wait 120", "tap btn4");
				const string tracks = "TaskChooseAnswers/workArea/IconsConteinerObj/content/";
				Assert.True(App.WaitFor(() => GameObject.Find(tracks + "icon_0/Title") != null), "the music view did not show");
				Assert.Matches("Обещание|The promise", TextOf(tracks + "icon_0/Title"));
				Assert.Matches("Звёзды|The stars", TextOf(tracks + "icon_1/Title"));

				// a track plays from the content server, and a second tap pauses it
				App.Run("wait 120", "tap icon_0");
				Assert.True(App.WaitFor(() => Audio() != null && Audio().Url != null && Audio().Url.EndsWith("/lessons/audios/3/track1.mp3") && Audio().isPlaying, 60), "the track did not play");
				App.Run("wait 20");
				float time = Audio().time;
				Assert.True(time > 0f);
				App.Run("tap icon_0", "wait 20");
				Assert.False(Audio().isPlaying);
				Assert.True(Audio().isPausing);
				float paused = Audio().time;
				Assert.True(paused >= time);
				App.Run("wait 30");
				Assert.Equal(paused, Audio().time);

				// Home, then Info's Share and Rate are offered now that their scenes are on the device
				App.Run("tap Button_homeIcon");
				Assert.True(App.WaitFor(() => GameObject.Find("Button_groupIcon") != null, 100), "Home did not show");
				App.Run("wait 60", "tap Button_groupIcon", "wait 60", "tap Button_infoIcon", "wait 200");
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
