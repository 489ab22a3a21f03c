using System;
using System.IO;
using System.Threading.Tasks;
using Cyvibex.Common;
using Cyvibex.Player;
using Cyvibex.Utils;
using UnityEngine;
using Xunit;

namespace Cyvibex.Tests
{
	// The account and the chat as a child reaches them from the player's start: the chat switched on in the developer
	// console (the settings' hidden gesture), Home's chat button, the chat's login dialog, the rooms of the Firebase stand-in.
	public class AccountChatTests
	{
		// the Firebase project of this run: a file every player process of the run is given (CYVIBEX_FIREBASE)
		static readonly string Firebase = Path.Combine(Path.GetTempPath(), "cyvibex-firebase-" + Guid.NewGuid().ToString("N") + ".json");

		// From Home: the developer gesture, the console, its EnableChat check box (the list dragged up until it is on
		// screen), back to Home, Home's chat button.
		static readonly string[] ToChat = { "tap Button", "wait 60", "tap Button_groupIcon", "wait 60", "tap Button_gearIcon", "wait 200",
			"tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "tap MusicLabel", "wait 5", "press 277 54 150", "wait 60",
			"click 492 54", "wait 120", "drag 277 100 277 250", "wait 60", "tap EnableChatCheckBox", "wait 30",
			"tap Home", "wait 120", "tap Button_chatIcon", "wait 120" };

		// the chat list's search finds the room the Firebase stand-in holds (stubs/Firebase/Database/database.json); tapped
		static readonly string[] OpenCreation = { "click 248 25", "wait 10", "type Crea", "wait 10", "click 523 50", "wait 60", "tap ChatListItem_1", "wait 120" };

		// A new device booted to Home, the chat switched on through the console's EnableChat check box, back to Home, and
		// Home's chat button tapped: the chat list, which asks for a login (nobody is signed in).
		static void BootToChat(string name)
		{
			// The sign-in and the chat's current user and room are statics that outlive a test in
			// this process; they are cleared first so the chat asks for a login again.
			FirebaseAuthUtils.DOSignOut();
			DBChat.currentUser = null;
			DBChat.currentRoom = null;
			// Set before Boot, so this device reads the run's Firebase file. Every test of the run
			// shares that file, which is why each account gets a new email.
			Environment.SetEnvironmentVariable("CYVIBEX_FIREBASE", Firebase);
			App.Boot(name, false);
			App.FirstRun();
			App.Run(ToChat);
			Assert.True(CyvibexController.enableChat);
			// DialogMode is compared by its name.
			Assert.Equal("LogIn", LoginDialog.Instance.DialogMode.ToString());
		}

		// a message typed in the room's input field and sent
		static string[] Say(string text)
		{
			// 273 30 is the room's input field and 523 50 sends, as it does for the list's search
			// in OpenCreation.
			return new[] { "click 273 30", "wait 10", "type " + text, "wait 10", "click 523 50", "wait 60" };
		}

		// The text of the popup on screen, null when none.
		static string PopupText()
		{
			GameObject popup = GameObject.Find("Popup");
			return popup != null ? popup.GetComponentInChildren<UiText>().text : null;
		}

		// The dialog's fields filled as the child types them, OK tapped.
		static void Fill(params string[] fieldsAndTexts)
		{
			App.Run(Typed(fieldsAndTexts));
		}

		static string[] Typed(params string[] fieldsAndTexts)
		{
			var commands = new System.Collections.Generic.List<string>();
			// fieldsAndTexts comes in pairs (field name, then its text), and an odd count reads
			// past the end. Typed("LoginInput", "Reader") gives the tap, the type and their two
			// waits, then OK and its wait: six commands.
			for (int i = 0; i < fieldsAndTexts.Length; i += 2)
			{
				commands.AddRange(new[] { "tap " + fieldsAndTexts[i], "wait 10", "type " + fieldsAndTexts[i + 1], "wait 10" });
			}
			commands.AddRange(new[] { "tap ButtonOk", "wait 30" });
			return commands.ToArray();
		}

		// the popup's time runs out, the dialog under it takes taps again
		static void PopupGone()
		{
			// Waits with WaitFor's default of 400 tries; the extra 30 frames let the dialog take
			// taps again.
			Assert.True(App.WaitFor(() => PopupText() == null), "the popup stayed");
			App.Run("wait 30");
		}

		static string NewEmail()
		{
			// Eight random hex characters keep accounts apart in the shared Firebase file.
			return "reader" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
		}

		[Fact]
		public void SignedUpUserLogsInWhileUnknownUserAndWrongOrEmptyPasswordAreRefused()
		{
			BootToChat("account");
			string email = NewEmail();

			// not signed up yet: refused
			Fill("LoginInput", email, "PassInput", "psalm-23");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			PopupGone();

			// sign up (the email stays in its field): the email verification is sent, the name dialog follows; its
			// "logout" signs the new user out
			App.Run("tap RegisterButton", "wait 30");
			// Only the password fields are filled: the email typed for the refused login is still
			// in its field.
			Fill("PassInput", "psalm-23", "Pass2Input", "psalm-23");
			Assert.Equal("We have sent you a email verification. Please check your mail box", PopupText());
			Assert.Equal(email, FirebaseAuthUtils.user.Email);
			PopupGone();
			// On the name dialog this button is its logout.
			App.Run("tap RegisterButton", "wait 60");
			Assert.Null(FirebaseAuthUtils.user);

			// back to Home, the chat again: the login dialog
			App.Run("tap BackButton", "wait 120", "tap Button_chatIcon", "wait 120");
			// The password field is left empty, which the dialog refuses with its own message.
			Fill("LoginInput", email);
			Assert.Equal(Cyvibex.L10n.Localization.Translate("badPassword"), PopupText());
			PopupGone();
			Fill("PassInput", "psalm-91");
			Assert.Equal("Wrong email or password", PopupText());
			Assert.Null(FirebaseAuthUtils.user);
			PopupGone();
			// Eight backspaces clear "psalm-91", which is eight characters long, so the right
			// password is not appended to it.
			App.Run("tap PassInput", "wait 10");
			for (int i = 0; i < 8; i++)
			{
				App.Run("type \\b");
			}
			Fill("PassInput", "psalm-23");
			Assert.Null(PopupText());
			Assert.Equal(email, FirebaseAuthUtils.user.Email);
			// A signed-in user's address is shown at the end of the dialog's title.
			Assert.EndsWith(email, LoginDialog.Instance.TitleText);
		}

		[Fact]
		public void MessageTypedInAJoinedRoomShowsInItAndAnotherUsersMessageMarksHomesChatButton()
		{
			BootToChat("chat");
			App.Run("tap RegisterButton", "wait 30");
			// Registration fills all three fields; the next Fill reuses LoginInput on the name
			// dialog for the user's name.
			Fill("LoginInput", NewEmail(), "PassInput", "psalm-23", "Pass2Input", "psalm-23");
			PopupGone();
			Fill("LoginInput", "Reader");
			App.Run("wait 60");
			Assert.Equal("Reader", DBChat.currentUser.name);

			// the room found by the list's search, not joined yet: its header offers to join, its send box is hidden
			App.Run(OpenCreation);
			Assert.Equal("Creation", GameObject.Find("Chat/Header/Title").GetComponent<UiText>().text);
			Assert.Null(GameObject.Find("Chat/InputArea/SunInputText"));
			// The header's join offer; once joined, the room is held under group key "1", the same
			// id as ChatListItem_1.
			App.Run("click 277 681", "wait 60");
			Assert.True(DBChat.currentUser.groups.ContainsKey("1"));

			App.Run(Say("Hello from Reader"));
			GameObject view = GameObject.Find("Chat/View/content");
			UiText sent = null;
			foreach (UiText text in view.GetComponentsInChildren<UiText>())
			{
				if (text.text == "Hello from Reader")
				{
					sent = text;
				}
			}
			Assert.NotNull(sent);
			// The text sits two levels under its message object.
			Assert.StartsWith("Message_", sent.transform.parent.parent.name);

			// the room's back button: the chat list of the user's own rooms (the joined room); the list's back button: Home,
			// no new message
			App.Run("tap BackButton", "wait 120");
			Assert.Equal(Cyvibex.L10n.Localization.Translate("ChatList"), GameObject.Find("Chat/Header/Title").GetComponent<UiText>().text);
			Assert.Equal("Creation", GameObject.Find("Chat/View/content/ChatListItem_1").GetComponentInChildren<UiText>().text);
			App.Run("tap BackButton", "wait 200");
			Transform mark = GameObject.Find("Home/BottomBar/Button_chatIcon/mark").transform;
			// A chat button that is not at full scale is not marked.
			Assert.NotEqual(Vector3.one, mark.localScale);

			// another user on another device (a second player process, its own data folder, the same Firebase project)
			// joins the room and writes in it; the first device, left at Home, gets the message and marks the chat button
			var second = new System.Collections.Generic.List<string> { "wait 1500", "tap ru", "wait 60", "tap ButtonOk", "wait 700",
				"drag 277 354 277 250", "wait 200", "tap ButtonOk", "wait 300" };
			second.AddRange(ToChat);
			second.AddRange(new[] { "tap RegisterButton", "wait 30" });
			second.AddRange(Typed("LoginInput", NewEmail(), "PassInput", "psalm-23", "Pass2Input", "psalm-23"));
			second.Add("wait 400");
			second.AddRange(Typed("LoginInput", "Writer"));
			second.Add("wait 60");
			second.AddRange(OpenCreation);
			second.AddRange(new[] { "click 277 681", "wait 60" });
			second.AddRange(Say("Hello from Writer"));
			// "dump" prints the scene, so the sent text shows quoted in the process output.
			second.AddRange(new[] { "dump", "quit" });
			string data = Environment.GetEnvironmentVariable("CYVIBEX_DATA");
			string output;
			try
			{
				// The second device's data folder sits beside the first one's. The finally block
				// puts the first device's folder back even when the second run fails.
				Environment.SetEnvironmentVariable("CYVIBEX_DATA", Directory.CreateDirectory(data + "-second").FullName);
				output = LessonTests.SecondRun(second.ToArray());
			}
			finally
			{
				Environment.SetEnvironmentVariable("CYVIBEX_DATA", data);
			}
			Assert.Contains("\"Hello from Writer\"", output);
			// The first device is still running at Home; its mark grows to full scale once the
			// other user's message arrives.
			Assert.True(App.WaitFor(() => mark.localScale == Vector3.one), "Home's chat button was not marked");
		}

		// The chat task of lesson 3 (reached by its score star in developer mode) opens the lesson's room, which the chat
		// list then holds: Home's chat button, the lesson's title in the list, the room with the task's question. The account
		// synchronized with the content server: created on the first run, saved again from the account screen in a later run
		public class LessonRoom
		{
			[Fact]
			public void TheLessonsChatTaskOpensItsRoomWhichTheChatListThenHolds()
			{
				FirebaseAuthUtils.DOSignOut();
				DBChat.currentUser = null;
				DBChat.currentRoom = null;
				StringWriter output = new StringWriter();
				TextWriter stdout = Console.Out;
				var server = App.Boot("lesson-room", true);
				try
				{
					// the first run's age, kept on the server: the session it starts, then the account synchronized (the app logs it)
					Console.SetOut(TextWriter.Synchronized(output));
					App.FirstRun();
					Assert.True(App.WaitFor(() => output.ToString().Contains("successful save on backend!")), "the account was not synchronized");
					Console.SetOut(stdout);
					string log = output.ToString();
					// The session start must come before the account create. If either line is
					// missing, IndexOf gives -1 and the range check fails.
					Assert.InRange(log.IndexOf("POST /api/session/start -> 200"), 0, log.IndexOf("POST /api/account/create -> 200"));
					Assert.True(Settings.BackendAccountId > 0);
					App.Run("tap Button", "wait 60");
					App.DeveloperMode();
					App.Run("click 492 54", "wait 120", "drag 277 100 277 250", "wait 60", "tap EnableChatCheckBox", "wait 30", "tap Home", "wait 200");
					// Icon_2 is lesson 3: the first tap downloads it, the second one opens it.
					App.Run("tap Icon_2", "wait 300", "tap Icon_2");
					Assert.True(App.WaitFor(() => GameObject.Find("LessonScreen") != null), "lesson 3 did not open");
					App.Run("wait 300", "tap TaskLineNavigationItem(Clone)_12");
					Assert.True(App.WaitFor(() => GameObject.Find("LoginDialog/panel/RegisterButton") != null), "the chat task did not ask for a login");
					App.Run("wait 60", "tap RegisterButton", "wait 30");
					Fill("LoginInput", NewEmail(), "PassInput", "psalm-23", "Pass2Input", "psalm-23");
					PopupGone();
					Fill("LoginInput", "Reader");
					Assert.True(App.WaitFor(() => GameObject.Find("ChooseItem_1") != null), "the chat's choices did not show");
					// Lesson 3's room id; the chat list names its item after it.
					string room = DBChat.ChatRoomId(3);
					Assert.Equal(room, DBChat.currentRoom.Id);

					// up twice (the pause panel), Home, the chat button: the list holds the lesson's room
					App.Run("wait 60", "tap btn2", "wait 120", "tap btn2", "wait 60", "tap btn1", "wait 400", "tap Button_chatIcon", "wait 200");
					Assert.Matches("Авраам|Abraham", GameObject.Find("ChatListItem_" + room).GetComponentInChildren<UiText>().text);
					App.Run("tap ChatListItem_" + room, "wait 200");
					Assert.Matches("Авраам|Abraham", GameObject.Find("Chat/Header/Title").GetComponent<UiText>().text);
					Assert.Contains(GameObject.Find("Chat/View/content").GetComponentsInChildren<UiText>(), t => t.text == "Кому Бог обещал сына?" || t.text == "Whom did God promise a son?");
				}
				finally
				{
					// Restored here as well, in case an assertion failed while the output was
					// redirected.
					Console.SetOut(stdout);
					Program.StopServer(server);
				}

				// the app run again on a new server (which knows no session of the last one): the age set again on the account
				// screen is synchronized: the kept session refused (error code 10), a new one started, the account saved
				string again = LessonTests.PlayerRun("--server", new[] { "wait 1500", "tap Button_groupIcon", "wait 60", "tap Button_userBoyIcon", "wait 200",
					"drag 277 354 277 300", "wait 200", "tap ButtonOk", "wait 300", "quit" });
				int refused = again.IndexOf("\"error_code\":10");
				// The refusal (error code 10) must come before the new session's start.
				Assert.InRange(refused, 0, again.IndexOf("POST /api/session/start -> 200"));
				Assert.True(again.IndexOf("successful save on backend!") > again.IndexOf("POST /api/session/start -> 200"), "the account was not saved in a new session");
			}
		}
	}
}
