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
		static void BootToHome(string name)
		{
			// A new device: nobody signed in (the Firebase stand-in keeps its accounts for the whole process).
			FirebaseAuthUtils.DOSignOut();
			DBChat.currentUser = null;
			DBChat.currentRoom = null;
			App.Boot(name, false);
			App.FirstRun();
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
			App.Run("wait 120", "tap ButtonOk", "wait 30");
		}

		[Fact]
		public void SignedUpUserLogsInWhileUnknownUserAndWrongPasswordAreRefused()
		{
			BootToHome("account");
			DBChat.InitDBChat();
			string email = "reader" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";

			TaskStatus signUp = TaskStatus.Created;
			FirebaseAuthUtils.DoFirebaseSignIn(email, "psalm-23", (status, user) => signUp = status);
			App.Run("wait 30");
			Assert.Equal(TaskStatus.RanToCompletion, signUp);
			Assert.Equal("We have sent you a email verification. Please check your mail box", PopupText());
			FirebaseAuthUtils.DOSignOut();
			App.Run("wait 420");

			LogIn("nobody@example.org", "psalm-23");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			App.Run("wait 420");

			LogIn(email, "psalm-91");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			App.Run("wait 420");

			LogIn(email, "psalm-23");
			Assert.Null(PopupText());
			Assert.Equal(email, FirebaseAuthUtils.user.Email);
			Assert.EndsWith(email, LoginDialog.Instance.TitleText);
		}

		[Fact]
		public void MessageSentToTheRoomReachesItsListenerAndShowsInTheChatScreen()
		{
			BootToHome("chat");
			DBChat.InitDBChat();
			FirebaseAuthUtils.DoFirebaseSignIn("reader" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org", "psalm-23", (status, user) => { });
			App.Run("wait 30");
			DBUser reader = new DBUser(FirebaseAuthUtils.user.UserId, "Reader", "", DBUser.UserType.Default);
			reader.groups[DBChat.ChatRoomId(1)] = 0L;
			DBChat.InsertUser(reader);
			DBChat.currentUser = reader;
			DBChat.UpdateChatRoom(new DBChatRoom(DBChat.ChatRoomId(1)) { type = DBChatRoom.ChatRoomType.Public, title = "Creation" });
			App.Run("wait 420");

			CyvibexController.LoadChatList();
			App.Run("wait 60", "tap ChatListItem_" + DBChat.ChatRoomId(1), "wait 120");
			Assert.Equal("Creation", GameObject.Find("Chat/Header/Title").GetComponent<UiText>().text);

			Task<DBMessage> sent = DBChat.InsertMessage(DBChat.currentRoom, "Hello from Reader", 0);
			App.Run("wait 30");
			GameObject message = GameObject.Find("Message_" + sent.Result.Id);
			Assert.NotNull(message);
			Assert.Equal("Hello from Reader", message.transform.Find(sent.Result.Id + "/Text").GetComponent<UiText>().text);
		}
	}
}
