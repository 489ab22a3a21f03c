using System;
using Cyvibex.Common;
using Cyvibex.Player;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The gift code screen (ActivationCodeScene), reached from Settings with the flavor that enables gift codes (the app's
	// flavor setting): a code typed on its own keys that the app's rule does not accept is refused with its dialog; Try again
	// clears the code; the third refused try locks the screen out and goes back to Settings. No code is kept.
	public class ActivationCodeTests
	{
		static string TextOf(string path)
		{
			return GameObject.Find(path)?.GetComponent<ISunText>().text;
		}

		static void EnterCodeAndOk()
		{
			// KeyBtn_0 types "1": five taps make "11111", which fills symbols 0 to 4.
			for (int i = 0; i < 5; i++)
				App.Run("tap KeyBtn_0", "wait 10");
			Assert.Equal("1", TextOf("ActivationCodeScene/CodeSymbol_4/letterMesh"));
			App.Run("tap ButtonOk", "wait 60");
		}

		[Fact]
		public void AWrongGiftCodeIsRefusedAndTheThirdTryLocksOut()
		{
			// The flavor is read at boot, so it is set before Boot. It is cleared in the finally
			// block so later tests boot without it.
			Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", "ElriRa");
			var server = App.Boot("giftcode", true);
			try
			{
				Assert.True(App.WaitFor(() => GameObject.Find("UserCharacterSelection/AvatarsWheel/PointsObj/Avatar_3/Item_3") != null), "the avatars screen did not show");
				App.Run("wait 60", "tap ButtonOk", "wait 300", "tap Button_gearIcon", "wait 200");
				Assert.Equal("Gift code", TextOf("SettingsScene/Buttons/Lock/caption"));
				App.Run("tap Lock", "wait 120");
				Assert.Null(GameObject.Find("SettingsScene"));
				Assert.Equal("Enter the code", TextOf("ActivationCodeScene/Title/bubbleSprite/titleText"));

				// "11111" is none of the codes the app's rule accepts: refused, Try again clears it
				for (int tryNum = 1; tryNum <= 2; tryNum++)
				{
					EnterCodeAndOk();
					Assert.Equal("The code is incorrect", TextOf("DialogM/Description"));
					Assert.Equal("Try again", TextOf("DialogM/Buttons Container/Button_0/caption"));
					Assert.Equal(tryNum, Settings.ActivationTryCount);
					App.Run("tap Button_0", "wait 30");
					// With no CodeSymbol_0 left, the typed code has been cleared.
					Assert.Null(GameObject.Find("ActivationCodeScene/CodeSymbol_0"));
					Assert.NotNull(GameObject.Find("ActivationCodeScene/CustomKeyboard"));
				}

				// the third refused try locks out and returns to Settings
				EnterCodeAndOk();
				Assert.Equal("Too many tries. Try again later", TextOf("ActivationCodeScene/Popup/Caption"));
				// Up to 100 tries of 10 frames for the popup and the scene change.
				Assert.True(App.WaitFor(() => GameObject.Find("SettingsScene") != null && GameObject.Find("ActivationCodeScene") == null, 100), "the lock-out did not go back to Settings");
				// A refused code leaves nothing kept.
				Assert.True(string.IsNullOrEmpty(Settings.GiftCodes));
			}
			finally
			{
				Environment.SetEnvironmentVariable("CYVIBEX_FLAVOR", null);
				Program.StopServer(server);
			}
		}
	}
}
