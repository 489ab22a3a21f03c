using System;
using System.IO;
using System.Threading.Tasks;
using Cyvibex.Player;
using Cyvibex.Utils;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The account, the chat and the music, from an app booted to Home as the player runs it (see StartTests).
	public class AccountChatTests
	{
		static void Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Program.Run(command);
			}
		}

		static void BootToHome(string name)
		{
			Environment.SetEnvironmentVariable("CYVIBEX_DATA", Path.Combine(Path.GetTempPath(), "cyvibex-" + name + "-" + Guid.NewGuid().ToString("N")));
			FrameLoop.Reset();
			Program.LayOutScene();
			Run("wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700", "drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300");
			Assert.NotNull(GameObject.Find("TopBar"));
		}

		// The text of the popup on screen, null when none.
		static string PopupText()
		{
			GameObject popup = GameObject.Find("Popup");
			return popup != null ? popup.GetComponentInChildren<UiText>().text : null;
		}

		// The chat's login dialog (DBChat.LoginDialogProcess, as the chat opens it) with email and password, its OK button tapped.
		static void LogIn(string email, string password)
		{
			DBChat.LoginDialogProcess(email, password, u => { });
			Run("wait 120", "tap ButtonOk", "wait 30");
		}

		[Fact]
		public void SignedUpUserLogsInWhileUnknownUserAndWrongPasswordAreRefused()
		{
			BootToHome("account");
			DBChat.InitDBChat();

			TaskStatus signUp = TaskStatus.Created;
			FirebaseAuthUtils.DoFirebaseSignIn("reader@example.org", "psalm-23", (status, user) => signUp = status);
			Run("wait 30");
			Assert.Equal(TaskStatus.RanToCompletion, signUp);
			Assert.Equal("We have sent you a email verification. Please check your mail box", PopupText());
			FirebaseAuthUtils.DOSignOut();
			Run("wait 420");

			LogIn("nobody@example.org", "psalm-23");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			Run("wait 420");

			LogIn("reader@example.org", "psalm-91");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			Run("wait 420");

			LogIn("reader@example.org", "psalm-23");
			Assert.Null(PopupText());
			Assert.Equal("reader@example.org", FirebaseAuthUtils.user.Email);
			Assert.EndsWith("reader@example.org", LoginDialog.Instance.TitleText);
		}
	}
}
