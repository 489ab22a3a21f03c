using System;
using System.IO;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The start, as the player runs it: Main boots on a new device, asks the language, then the age, then Home shows the shipped lessons.
	public class StartTests
	{
		[Fact]
		public void FirstRunAsksLanguageAndAgeThenHomeShowsTheShippedLessons()
		{
			App.Boot("start", false);
			// Main needs about 1500 frames to boot before the language scene shows.
			App.Run("wait 1500");
			Assert.NotNull(GameObject.Find("SelectLangScene"));

			App.Run("tap ru", "wait 60", "tap ButtonOk", "wait 700");
			Assert.Null(GameObject.Find("SelectLangScene"));
			Assert.NotNull(GameObject.Find("UserInfoScene"));

			// The upward drag on the age picker is made before OK confirms.
			App.Run("drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
			Assert.Null(GameObject.Find("UserInfoScene"));
			Assert.NotNull(GameObject.Find("TopBar"));
			Assert.NotNull(GameObject.Find("Icon_0"));
			Assert.NotNull(GameObject.Find("Icon_5"));
			// Six lessons are shipped, Icon_0 to Icon_5, so Icon_6 must not exist.
			Assert.Null(GameObject.Find("Icon_6"));
		}
	}
}
