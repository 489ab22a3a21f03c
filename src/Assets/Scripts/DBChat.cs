#region Header
/**
 * DBChat.cs
 * 
 * Controls realtime database operations. Provides static methods only.
 * You should execute InitDBChat() once (after firebase app initialization) - see CyvibexController.cs file.
 */
#endregion Header
using Firebase.Database;
using Firebase.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System;
using Firebase.Auth;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;

/// <summary>
/// Wraps the chat's Firebase Realtime Database access in static members, so the root reference, the
/// signed-in chat user, the open room and the live listener handlers are shared by the whole
/// process. InitDBChat must set baseRoot first; until then most methods skip their work or hand
/// their callback null or an empty array. The sign-in flows chain LoginDialog screens (login,
/// register, name) through button callbacks, and each path ends by setting currentUser and calling
/// the caller's callback. Rooms live under groups/, each user's room list and visit times under
/// users/&lt;id&gt;/groups, private-room visit times under groups_members/, and messages under
/// messages/&lt;roomId&gt;. PathToMessages adds per-user and per-locale segments by room type, and
/// listeners are kept in static fields so that a later subscribe or UnsubscribeRoomEvents can
/// detach the same delegates.
/// </summary>
public class DBChat
{
	/// <summary>
	/// Stays null until InitDBChat runs while Firebase is ready, and every database method checks
	/// it before touching the database.
	/// </summary>
	static DatabaseReference baseRoot = null;
	public static DatabaseReference BaseRoot
	{
		get { return baseRoot; }
	}

	// Common fields
	public static DBUser currentUser = null;
	/// <summary>
	/// UpdateMessage and DeleteMessage read this room instead of taking one as an argument, so it
	/// must be the room the message belongs to before they are called.
	/// </summary>
	public static DBChatRoom currentRoom = null;
	public static int defaultMessagesLimit = 25;
	/// <summary>
	/// InsertMessage and UpdateMessage trim the text and then truncate it to this many characters.
	/// </summary>
	public static int maxMessageLength = 1000;
	/// <summary>
	/// These four values are read once, when the class is first initialized. For the floats, later
	/// changes in CyvibexController are not seen here.
	/// </summary>
	static float screenWidth = CyvibexController.ScreenWidth;
	static float ScreenHeight = CyvibexController.ScreenHeight;
	static float dialogPosZ = CyvibexController.inputDialogPosZ;
	static Transform objectsTrf = CyvibexController.objectsTrf;
	/// <summary>
	/// LoginWithEmail puts this name on a newly created user when the name dialog returns an empty
	/// name.
	/// </summary>
	static string unnamedName = "Unnamed";
	/// <summary>
	/// Set by the name dialog's Back button just before sign-out. The login dialog's Cancel handler
	/// checks it, so a user who logged out on purpose is not signed in anonymously again.
	/// </summary>
	static bool wasLogout = false;
	/// <summary>
	/// Lower-cased culture name, for example "en-US" becomes "en-us". It is used as a path segment
	/// for localized room titles and descriptions and for Johnny5 message paths.
	/// </summary>
	public static string CurrentLocale
	{
		get { return Localization.currentCultureInfo.Name.ToLower(); }
	}

	// Roots for DB tables
	static string groupsRoot = "groups/";
	static string groupsMembersRoot = "groups_members/";
	static string messagesRoot = "messages/";
	static string usersRoot = "users/";

	// Firebase.Database.ChildChangedEventHandler handlers
	static EventHandler<ChildChangedEventArgs> memberAddHandler = null;
	static EventHandler<ChildChangedEventArgs> msgAddHandler = null;
	static EventHandler<ChildChangedEventArgs> msgChgHandler = null;
	static EventHandler<ChildChangedEventArgs> msgRemHandler = null;
	/// <summary>
	/// The new-message handler is attached to an ordered, limited query rather than a plain
	/// reference, so that query object is kept in order to detach from it.
	/// </summary>
	static Query msgAddQuery = null;

	// Waiting sprite stuff
	static DG.Tweening.Tween waitingTween = null;
	static SunSprite waitingSprite = null;

	/// <summary>
	/// Creates the hourglass sprite lazily on the first call and only fades it back in on later
	/// calls. A rotation is started only when none is playing, so repeated calls do not stack
	/// tweens. Each 0.5 s loop turns the sprite a further -180 degrees, because the loop type is
	/// Incremental and the loop count -1 means it never stops.
	/// </summary>
	public static void ShowWaitingSprite()
	{
		if (waitingSprite == null)
		{
			waitingSprite = SunSprite.CreateSpriteFromTexture("waiting", CyvibexController.objectsTrf,
				new Vector2(100, 100),
				"Textures/sandClock", 
				false, false, 0, 0, TaskUtils.Anchor.MiddleCenter);
			waitingSprite.transform.localPosition = new Vector3(0, CyvibexController.ScreenHeight / 4, CyvibexController.inputDialogPosZ);
			waitingSprite.Color = new Color(1, 1, 1, 0.8f);
		}
		else
			waitingSprite.DoFade(1, 0.1f);

		if (waitingTween == null || !waitingTween.IsPlaying())
		{
			waitingTween = waitingSprite.transform.DORotate(new Vector3(0, 0, -180f), 0.5f).SetLoops(-1, DG.Tweening.LoopType.Incremental).SetEase(DG.Tweening.Ease.OutSine);
		}
	}

	/// <summary>
	/// Stops the spin but keeps the sprite object for reuse. In soft mode the alpha fades to 0 over
	/// 0.2 s and the rotation is reset when the fade ends. Otherwise both happen at once.
	/// </summary>
	public static void HideWaitingSprite(bool soft = true)
	{
		if (waitingTween != null)
		{
			waitingTween.Kill();
			waitingTween = null;
		}
		if (waitingSprite != null)
		{
			if (soft)
			{
				waitingSprite.DoFade(0, 0.2f, ()=> 
				{
					if (waitingSprite != null)
					{
						waitingSprite.transform.localEulerAngles = Vector3.zero;
					}
				});
			}
			else
			{
				// Multiplying by (1,1,1,0) keeps the RGB channels and zeroes only alpha.
				waitingSprite.Color *= new Vector4(1, 1, 1, 0);
				waitingSprite.transform.localEulerAngles = Vector3.zero;
			}
		}
	}


	/// <summary>
	/// For example, lesson 7 gives "7" unless ApiServer is Staging, where it gives "7stage". This
	/// keeps staging rooms apart from the others in the same database.
	/// </summary>
	public static string ChatRoomId(int lessonNum)
	{
		return lessonNum.ToString() + (Cyvibex.Common.Settings.ApiServer == Cyvibex.Common.Settings.ApiServerEnum.Staging ? "stage" : "");
	}

	#region USER
	/// <summary>
	/// When Firebase is not ready, baseRoot stays null and the database methods do nothing, so this
	/// must be called again once Firebase is ready.
	/// </summary>
	public static void InitDBChat()
	{
		if (CyvibexController.firebaseReady)
			baseRoot = FirebaseDatabase.DefaultInstance.RootReference;
	}
	/// <summary>
	/// Resolves the chat user in four cases. With chat disabled the callback gets null. With a
	/// current user already set, or with no auth object, it gets currentUser, which may be null.
	/// With no Firebase auth user the login dialog opens. Otherwise the user's record is loaded,
	/// and if it is missing a new one is created and the name dialog opens.
	/// </summary>
	public static void GetFirebaseUser(Action<DBUser> callback)
	{
		if (CyvibexController.enableChat)
		{
			Cyvibex.Utils.FirebaseAuthUtils.Init();
			// If we do not have User in DB yet then create dialog for input user login and password.
			// Else get all info about the User from DB.
			if ((currentUser == null) && (FirebaseAuthUtils.auth != null))
			{
				if (FirebaseAuthUtils.user == null)
				{
					LoginDialogProcess("", "", (u) =>
					{
						currentUser = u;
						// Syncs the verified flag after the dialog-driven login and before the
						// caller sees the user.
						CheckCurrentVerified();
						callback(u);
					});
				}
				else
				{
					// If User alredy exists in FirebaseAuth 
					GetUser(FirebaseAuthUtils.user.UserId, (u) =>
					{
						// Get user from data base
						if (u != null)
						{
							currentUser = u;
							// The fallback name is set only on the local object and is not written
							// to the database here.
							if (String.IsNullOrEmpty(currentUser.name))
								currentUser.name = "Unnamed user";
							callback(currentUser);
						}
						else
						{
							// User didn't found in base - create:
							// 1. Create base object
							DBUser user = new DBUser(FirebaseAuthUtils.user.UserId,
								FirebaseAuthUtils.user.DisplayName,
								"",
								(String.IsNullOrEmpty(FirebaseAuthUtils.user.Email) ? DBUser.UserType.Anonymous : DBUser.UserType.Default));
							// 2. Update DB
							InsertUser(user);
							// This must be set before SetNameDialogProcess, which calls back with
							// null right away when currentUser is null.
							currentUser = user;
							// 3. Initiate name change dialog
							SetNameDialogProcess(callback);
						}
						// Runs in both branches. In the new-user branch the name dialog is still
						// open at this point.
						CheckCurrentVerified();
					});
				}
			}
			else
			{
				callback(currentUser);
			}
		}
		else
			callback(null);
	}
	/// <summary>
	/// Writes to the database only when the stored flag differs from the auth account's current
	/// email-verified state.
	/// </summary>
	static void CheckCurrentVerified()
	{
		// In case when user signIn from another device we must update verified-status locally
		if ((currentUser != null) && (currentUser.verified != FirebaseAuthUtils.user.IsEmailVerified))
		{
			currentUser.verified = FirebaseAuthUtils.user.IsEmailVerified;
			// No sense to wait for result of UpdateUser() in this method - UpdateUser() writes in database and local parameters are just flags
			UpdateUser(currentUser);
		}
	}
	// Login
	public static void LoginDialogProcess(string l, string p, Action<DBUser> callback)
	{
		if (LoginDialog.IsInstance)
			LoginDialog.Instance.SetDialogMode(LoginDialog.Mode.LogIn);
		else
			LoginDialog.Instance.CreateObj(objectsTrf,
				new Vector3(0, ScreenHeight / 3, dialogPosZ), LoginDialog.Mode.LogIn);
		LoginDialog.Instance.loginInput.Text = l;
		LoginDialog.Instance.passInput.Text = p;

		LoginDialog.Instance.SubscribeToOkButtonClick((login, pass)=> // On OK-button clicked
		{
			LoginWithEmail(login, pass, (status, fbUser) =>
			{
				// If login and pass verified
				if (status == TaskStatus.RanToCompletion)
				{
					// A null user, or one that already has a name, goes straight to the caller and
					// the dialog closes. A user without a name is sent to the name dialog, which
					// then closes the dialog and calls back itself.
					if ((fbUser == null) || !String.IsNullOrEmpty(fbUser.name))
					{
						callback(fbUser);
						LoginDialog.Instance.HideAndDestroy();
					}
					else
					{
						currentUser = fbUser;
						SetNameDialogProcess(callback);
					}
				}
				else // don't switch to Name dialog - stay on this dialog and alert the user
				{
					// The dialog stays open so the user can try again. The popup is 90% of the
					// screen width wide.
					DialogM.CreatePopup(CyvibexController.objectsTrf, new Vector2(0.9f * CyvibexController.ScreenWidth, 100), "Wrong email or password", 2);
				}
			});
		});
		LoginDialog.Instance.SubscribeToOk2ButtonClick((mode) =>
		{
			RegisterDialogProcess(callback);
		});
		LoginDialog.Instance.SubscribeToCancelButtonClick(()=>
		{
			// Не залогинены и были ANON-пользователем, и не сам вышли
			if ((currentUser == null) && (!wasLogout))
			{
				//  - если все еще не FirebaseAuthUtils.user не проинициализирован, значит это первый вход у пользователя, был отказ от ввода логина, и мы должны сделать анонимный вход 
				if (FirebaseAuthUtils.user == null)
				{
					// On success a new anonymous record is inserted and the name dialog opens. If
					// the sign-in fails, nothing more happens and the callback is not called.
					FirebaseAuthUtils.DoFirebaseLogIn("", "", (status, user) => {
						if ((status == TaskStatus.RanToCompletion) && (user != null))
						{
							DBUser userChat = new DBUser(user.UserId, "", "", DBUser.UserType.Anonymous);
							InsertUser(userChat);
							currentUser = userChat;
							// Initiate name change dialog
							SetNameDialogProcess(callback);
						}
					});
				}
				else
				{
					//  - иначе делаем то же что если бы был анонимный вход
					LoginDialog.Instance.HideAndDestroy();
					// An auth user already exists but has no chat user here, so an anonymous
					// record is inserted and returned without asking for a name.
					DBUser userChat = new DBUser(FirebaseAuthUtils.user.UserId, "", "", DBUser.UserType.Anonymous);
					InsertUser(userChat);
					currentUser = userChat;
					callback(userChat);
				}
			}
			else
			{
				// Reached when a user is already set or after a deliberate logout. The caller gets
				// currentUser, which is null after a logout.
				LoginDialog.Instance.HideAndDestroy();
				callback(currentUser);
			}
		});
	}
	/// <summary>
	/// On OK, a missing or non-anonymous current user gets a new email account and a new Default
	/// record, followed by the name dialog. An anonymous current user instead has the email
	/// credentials linked to the same auth account, so its id and stored data are kept and only its
	/// type changes to Default.
	/// </summary>
	public static void RegisterDialogProcess(Action<DBUser> callback)
	{
		if (LoginDialog.IsInstance)
			LoginDialog.Instance.SetDialogMode(LoginDialog.Mode.SignIn);
		else
			LoginDialog.Instance.CreateObj(CyvibexController.objectsTrf,
				new Vector3(0, CyvibexController.ScreenHeight / 3, CyvibexController.inputDialogPosZ), LoginDialog.Mode.SignIn);
		// On OK-button clicked
		LoginDialog.Instance.SubscribeToOkButtonClick((login, pass) =>
		{
			if ((currentUser == null) || (currentUser.type != DBUser.UserType.Anonymous))
			{
				FirebaseAuthUtils.DoFirebaseSignIn(login, pass, (status, user) =>
				{
					// If we successfully created new LoginAuth profile do:
					if (status == TaskStatus.RanToCompletion)
					{
						DBUser userChat = new DBUser(user.UserId, "", "", DBUser.UserType.Default);
						InsertUser(userChat);
						currentUser = userChat;
						// Initiate name change dialog
						SetNameDialogProcess(callback);
					}
				});
			}
			else
			{
				// Exists Anonymous user - create new LoginAuth and fill link for the new LoginAuth and LoginAuth.user
				if (currentUser.type == DBUser.UserType.Anonymous)
				{
					// For new id create new LoginAuth with credentials: login and password
					FirebaseAuthUtils.LinkUserEmail(login, pass,(status, user) =>
					{
						// The dialog closes before the status is checked. On failure the callback
						// still gets the user, who is still anonymous.
						LoginDialog.Instance.HideAndDestroy();
						if (status == TaskStatus.RanToCompletion)
						{
							currentUser.type = DBUser.UserType.Default;
							UpdateUser(currentUser);
						}
						else
							Debug.Log("Can't link credentials to current user: " + status + ". The User remain anonymous");
						callback(currentUser);
					});
				}
			}
		});
		// Back on Login
		LoginDialog.Instance.SubscribeToOk2ButtonClick((mode) =>
		{
			// Keeps the typed email when switching back to login mode and clears the password.
			LoginDialogProcess(LoginDialog.Instance.loginInput.Text, "", callback);
		});
	}
	/// <summary>
	/// Needs both currentUser and a Firebase auth user, and otherwise calls back with null at once.
	/// OK saves the name to the auth profile and the database, and Cancel keeps the user unchanged.
	/// Back sends an anonymous user to registration; for a registered user it logs out.
	/// </summary>
	public static void SetNameDialogProcess(Action<DBUser> callback)
	{
		if (currentUser == null || (FirebaseAuthUtils.user == null))
		{
			callback(null);
			return;
		}
		LoginDialog.Mode mode = (currentUser.type == DBUser.UserType.Anonymous) ? LoginDialog.Mode.AnonymName : LoginDialog.Mode.Name;
		if (LoginDialog.IsInstance)
			LoginDialog.Instance.SetDialogMode(mode);
		else
			LoginDialog.Instance.CreateObj(objectsTrf,
				new Vector3(0, ScreenHeight / 3, dialogPosZ), mode);
		// For registered users a space and the account email are appended to the dialog title.
		// Anonymous titles are left unchanged.
		LoginDialog.Instance.TitleText += (currentUser.type == DBUser.UserType.Anonymous) ? "" : " " + FirebaseAuthUtils.user.Email;
		LoginDialog.Instance.loginInput.Text = currentUser.name;

		// На OK-button clicked
		LoginDialog.Instance.SubscribeToOkButtonClick((name, p)=>
		{
			LoginDialog.Instance.HideAndDestroy();
			currentUser.name = name;
			FirebaseAuthUtils.UpdateUserProfile(name);
			UpdateUser(currentUser);
			// Unlike the other dialog flows, this method accepts a null callback.
			if (callback != null)
				callback(currentUser);
		});
		// On CancelButton clicked
		LoginDialog.Instance.SubscribeToCancelButtonClick(()=>
		{
			LoginDialog.Instance.HideAndDestroy();

			if (callback != null)
				callback(currentUser);
		});
		// On Back-button clicked
		LoginDialog.Instance.SubscribeToOk2ButtonClick((m)=>
		{
			if (mode == LoginDialog.Mode.AnonymName)
				RegisterDialogProcess(callback);
			else
			{
				LoginDialog.Instance.HideAndDestroy();
				// Logout order: listeners for all of the user's rooms are detached first, while
				// currentUser still sets the message paths. Only then is the flag set and the user
				// signed out. The callback and currentUser both get null, because
				// UnsubscribeUserMessageEvents always passes null.
				UnsubscribeUserMessageEvents(currentUser,(user)=>
				{
					wasLogout = true;
					FirebaseAuthUtils.DOSignOut();
					currentUser = user;
					if (callback != null)
						callback(user);
				});
			}
		});
	}
	/// <summary>
	/// Signs in with Firebase Auth and then loads the chat record. If the record is missing, a
	/// Default user is built with the auth verified flag and the name dialog opens. An existing
	/// record has its verified flag synced. When sign-in fails the callback gets the status and
	/// null.
	/// </summary>
	static void LoginWithEmail(string email, string pass, Action<TaskStatus, DBUser> callback)
	{
		FirebaseAuthUtils.DoFirebaseLogIn(email, pass, (status, user) => {
			// If we successfully login - get user from Chat-database
			if ((status == TaskStatus.RanToCompletion) && (user != null))
			{
				GetUser(user.UserId, (dbU) => 
				{
					// When user not found in db - should create fill and shoose name dialog
					if (dbU == null)
					{
						// This record is not inserted here. It reaches the database only through
						// UpdateUser, when the name dialog's OK is pressed.
						dbU = new DBUser(FirebaseAuthUtils.user.UserId, "", "", DBUser.UserType.Default);
						dbU.type = DBUser.UserType.Default;
						dbU.icon_path = "";
						dbU.verified = user.IsEmailVerified;
						currentUser = dbU;
						SetNameDialogProcess((u) =>
						{
							// Only an exactly empty name is replaced, and only on the local
							// object.
							if ((u != null) && (u.name == String.Empty))
								u.name = unnamedName;
							callback(status, u);
						});
					}
					else
					{
						if (dbU.verified != user.IsEmailVerified)
						{
							dbU.verified = user.IsEmailVerified;
							UpdateUser(dbU);
						}
						callback(status, dbU);
					}
				});
			}
			else
				callback(status, null);
		});
	}

	/// <summary>
	/// Shows the chat-icon dialog. Button 0 starts registration, which shows a confirmation popup
	/// when it calls back, and destroys the dialog. Any other button unsubscribes the click handler
	/// and destroys the dialog.
	/// </summary>
	public static void AskToRegiser()
	{
		if (CyvibexController.enableChat) 
		{
			SunSprite logo = Cyvibex.Utils.SunSprite.CreateSpriteFromCollection("ChatIcon", CyvibexController.objectsTrf,
				new Vector2(60f, 54f),
				"ButtonIconCollection",
				"chatIcon",
				true, false, 0, 1, TaskUtils.Anchor.MiddleCenter);
			logo.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
			DialogM.Show(logo.gameObject,
				"You use the Cyvibex chat as anonymous user",
				"If you would like to restore your chat messages on the future please register",
				new string[] { "Register", "Cancel" },
				true, true);
			DialogM.SubscribeToButtonClick((n) =>
			{
				if (n == 0)
				{
					RegisterDialogProcess((u) =>
					{
						DialogM.CreatePopup(CyvibexController.objectsTrf, new Vector2(0.9f * CyvibexController.ScreenWidth, 100), "New user registred and linked", 2);
					});
					DialogM.Destroy();
				}
				else
				{
					DialogM.UnSubscribeToButtonClick();
					DialogM.Destroy();
				}
			});
		}
	}

	// Get user by its id WITHOUT rooms and groups arrays
	public static void GetUser(string id, Action<DBUser> callback = null)
	{
		if (baseRoot != null)
		{
			baseRoot.Child(usersRoot + id).GetValueAsync().ContinueWithOnMainThread(task =>
			{
				if (task.IsFaulted)
				{
					Debug.Log("FIREBASE.DATABASE GetUser Error: " + task.Status + " " + task.Exception);
					if (callback != null)
						callback(null);
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;
					if (callback != null)
						callback(PareseUser(snapshot));
				}
			});
		}
		else if (callback != null)
			callback(null);
	}
	// Retrieves users objects by room
	public static void GetUsersForRoom(DBChatRoom room, Action<DBUser[]> callback)
	{
		if (baseRoot != null && (room.type == DBChatRoom.ChatRoomType.Public))
		{
			baseRoot.Child(groupsRoot + room.Id + "/members").GetValueAsync().ContinueWithOnMainThread(async task =>
			{
				if ((task.Status == TaskStatus.RanToCompletion) && (task.Result != null) && (task.Result.Children != null))
				{
					List<Task<DBUser>> tasks = new List<Task<DBUser>>();
					foreach (var ds in task.Result.Children)
					{
						Task<DBUser> t = Task.Run<DBUser>(async () =>
						{
							var getUser = baseRoot.Child(usersRoot + ds.Key).GetValueAsync();
							await Task.WhenAll(getUser);
							return PareseUser(getUser.Result);
						});
						tasks.Add(t);
					}
					DBUser[] users = await Task.WhenAll(tasks);
					callback(new List<DBUser>(users).ToArray());
				}
				else
					callback(Array.Empty<DBUser>());
			});
		}
		else
		{
			callback(Array.Empty<DBUser>());
		}
	}
	/// <summary>
	/// Every field is optional. type is converted from its stored number, and verified and reg_date
	/// must be stored as bool and long. codes is a ';'-joined string, so "a;b;" gives "a" and "b"
	/// because empty entries are removed. groups maps room ids to long timestamps. Only
	/// NullReferenceException is caught, so other errors such as a failed cast are not handled
	/// here.
	/// </summary>
	private static DBUser PareseUser(DataSnapshot snapshot)
	{
		if ((snapshot != null) && (snapshot.Key != null) && (snapshot.Value != null))
		{
			try
			{
				DBUser user = new DBUser(snapshot.Key, "", "", DBUser.UserType.Default);
				object val = snapshot.Child("/name").Value;
				if (val != null)
					user.name = val.ToString();
				val = snapshot.Child("/icon_path").Value;
				if (val != null)
					user.icon_path = val.ToString();
				val = snapshot.Child("/type").Value;
				if (val != null)
					user.type = (DBUser.UserType)Enum.ToObject(typeof(DBUser.UserType), val);
				val = snapshot.Child("/verified").Value;
				if (val != null)
					user.verified = (bool)val;
				val = snapshot.Child("/reg_date").Value;
				if (val != null)
					user.reg_date = (long)val;

				val = snapshot.Child("/codes").Value;
				if (val != null)
				{
					string[] codes = val.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string c in codes)
						user.codes.Add(c);

				}
				DataSnapshot gr = snapshot.Child("/groups");
				if (gr.Value != null)
				{
					foreach (var ds in gr.Children)
					{
						if (user.groups.ContainsKey(ds.Key))
							user.groups[ds.Key] = ((ds.Value).GetType() == typeof(long)) ? (long)ds.Value : 0;
						else
							user.groups.Add(ds.Key, ((ds.Value).GetType() == typeof(long)) ? (long)ds.Value : 0);
					}
				}
				return user;
			}
			catch (NullReferenceException ex)
			{
				Dbg.LogWarning("FIREBASE.DATABASE Can't parse user object - " + ex.Message + " | snaphot.Value:" + (snapshot.GetRawJsonValue()));
				return null;
			}
		}
		else
			return null;
	}

	// Create user in database
	public static void InsertUser(DBUser user)
	{
		if (baseRoot != null)
		{
			user.reg_date = FirebaseAuthUtils.ServerTime;
			string json = JsonUtility.ToJson(user);
			// Insert basic fields
			baseRoot.Child(usersRoot + user.Id).SetRawJsonValueAsync(json);

			// Inser codes
			string sCodes = string.Empty;
			foreach (string c in user.codes)
				sCodes += c + ";";

			baseRoot.Child(usersRoot + user.Id + "/codes").SetValueAsync(sCodes);
			baseRoot.Child(usersRoot + user.Id + "/groups").UpdateChildrenAsync(user.groups);
		}
	}

	/// <summary>
	/// Sends a partial update. An empty name or icon_path is left out so it does not erase the
	/// stored value. groups is sent as a nested map, which replaces the whole groups child, while
	/// type, verified and codes are always sent. When there is no root or the Id is empty, nothing
	/// is written and the callback is not called.
	/// </summary>
	public static void UpdateUser(DBUser user, Action callback = null)
	{
		if (baseRoot != null && !String.IsNullOrEmpty(user.Id))
        {
			Dictionary<string, object> u = new Dictionary<string, object>();
			if (!String.IsNullOrEmpty(user.name))
				u["name"] = user.name;
			if (!String.IsNullOrEmpty(user.icon_path))
				u["icon_path"] = user.icon_path;
			if (user.groups != null)
			{
				Dictionary<string, object> g = new Dictionary<string, object>();
				foreach (var row in user.groups)
					g.Add(row.Key, row.Value);
				u["groups"] = g;
			}
			u["type"] = (int)user.type;
			u["verified"] = user.verified;
			string sCodes = string.Empty;
			foreach (string c in user.codes)
				sCodes += c + ";";
			u["codes"] = sCodes;

			// Update basic fields
			baseRoot.Child(usersRoot + user.Id).UpdateChildrenAsync(u).ContinueWithOnMainThread(task=>
			{
				if (callback != null) 
				    callback();
			});
		}
	}
	/// <summary>
	/// Removes only the users/&lt;id&gt; node. Room membership and messages are left as they are.
	/// </summary>
	public static void DeleteUser(string id, Action<Task> callback = null)
	{
		DeleteData(usersRoot + id, callback);
	}

	#endregion USER

	#region CHAT_ROOM
	// Get chatRoom by its id 
	public static void GetChatRoom(DBChatRoom chatRoom, Action<DBChatRoom> callback = null)
	{
		if (baseRoot != null)
		{
			baseRoot.Child(groupsRoot + chatRoom.Id).GetValueAsync().ContinueWithOnMainThread(task =>
			{
				if (task.IsFaulted)
				{
					Debug.Log("FIREBASE.DATABASE GetChatRoom Error: " + task.Status);
					if (callback != null)
						callback(null);
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;
					if (callback != null)
						callback(ParseGroup(snapshot));
				}
			});
		}
		else if (callback != null)
			callback(null);
	}
	/// <summary>
	/// Public rooms store title and description as plain strings, while other types store one child
	/// per locale. For example, with locale "en-us" a private room reads "/title/en-us".
	/// last_update and members are read only for Public rooms. A NullReferenceException returns the
	/// partly filled room, not null.
	/// </summary>
	private static DBChatRoom ParseGroup(DataSnapshot snapshot)
	{
		if ((snapshot != null) && (snapshot.Key != null) && (snapshot.Value != null))
		{
			DBChatRoom cr = new DBChatRoom(snapshot.Key);
			try
			{
				object val = snapshot.Child("/type").Value;
				if (val != null)
					cr.type = (DBChatRoom.ChatRoomType)Enum.ToObject(typeof(DBChatRoom.ChatRoomType), val);
				string keyString = "/title" + ((cr.type != DBChatRoom.ChatRoomType.Public) ? "/" + CurrentLocale : "");
				val = snapshot.Child(keyString).Value;
				if (val != null)
					cr.title = val.ToString();
				keyString = "/description" + ((cr.type != DBChatRoom.ChatRoomType.Public) ? "/" + CurrentLocale : "");
				val = snapshot.Child(keyString).Value;
				if (val != null)
					cr.description = val.ToString();
				val = snapshot.Child("/icon_path").Value;
				if (val != null)
					cr.icon_path = val.ToString();
				val = snapshot.Child("/owner").Value;
				if (val != null)
					cr.owner = val.ToString();
				val = snapshot.Child("/hidden").Value;
				if (val != null)
					cr.hidden = (bool)val;
				if (cr.type == DBChatRoom.ChatRoomType.Public)
				{
					val = snapshot.Child("/last_update").Value;
					if (val != null)
						cr.last_update = (long)val;
					DataSnapshot membersNode = snapshot.Child("/members");
					if (membersNode.Value != null)
					{
						foreach (var ds in membersNode.Children)
							cr.members.Add(ds.Key, true);
					}
				}
			}
			catch (NullReferenceException ex)
			{
				Dbg.LogWarning("FIREBASE.DATABASE Can't parse chatRoom object - " + ex.Message + " | snapshot.Value:" + (snapshot.GetRawJsonValue()));
			}
			return cr;
		}
		else
			return null;
	}
	// Set local last user visit time in DB
	public static void SetLastGroupUserMessageDate(string userId, string roomId, long date)
    {
		baseRoot.Child(groupsMembersRoot + userId + "/" + roomId).SetValueAsync(date).ContinueWithOnMainThread(task =>
		{
			if (!task.IsCompleted)
			{
				Debug.Log("FIREBASE.DATABASE SetLastGroupUserMessageDate Error: " + task.Status);
			}
		});
	}

	/// <summary>
	/// Sends a partial update that is not awaited. A key such as "title/en-us" writes the nested
	/// locale child for non-public rooms. For Public rooms the members map replaces the whole
	/// members node. owner is never written for Johnny5 rooms.
	/// </summary>
	public static void UpdateChatRoom(DBChatRoom room)
	{
		if (baseRoot != null)
		{
			Dictionary<string, object> r = new Dictionary<string, object>();
			if (!String.IsNullOrEmpty(room.icon_path))
				r["icon_path"] = room.icon_path;
			if (!String.IsNullOrEmpty(room.title))
				r["title" + ((room.type != DBChatRoom.ChatRoomType.Public) ? "/" + CurrentLocale : "")] = room.title;
			if (!String.IsNullOrEmpty(room.description))
				r["description" + ((room.type != DBChatRoom.ChatRoomType.Public) ? "/" + CurrentLocale : "")] = room.description;
			r["type"] = (int)room.type;
			// Если комнаты - групповой чат - то сразу записываем участников
			if ((room.type == DBChatRoom.ChatRoomType.Public)&&(room.members != null))
			{
				Dictionary<string, object> m = new Dictionary<string, object>();
				foreach (var row in room.members)
					m.Add(row.Key, true);
				r["members"] = m;
			}
			// Время обновления для групповой комнаты и обновляем комнату/для приватных комнат - время последнего посещенни записывается в groups_members/<userId>/<roomId>
			if ((room.type == DBChatRoom.ChatRoomType.Public) && (room.last_update > 0))
				r["last_update"] = room.last_update;
			// Кому принадлежит комната - для всех каналов, кроме Johnny5
			if (!String.IsNullOrEmpty(room.owner) && ((room.type != DBChatRoom.ChatRoomType.Johnny5)))
				r["owner"] = room.owner;
			baseRoot.Child(groupsRoot + room.Id).UpdateChildrenAsync(r);
		}
	}
	// Get any chatRoom where user has visit ever. If room not found in db - it create new
	public static void GetRoomsForUser(DBUser u, Action<DBChatRoom[]> callback, bool silent = false)
	{
		if (baseRoot != null)
		{
			if (!silent)
				ShowWaitingSprite();
			baseRoot.Child(usersRoot + u.Id + "/groups").OrderByChild("last_update").GetValueAsync().ContinueWithOnMainThread(async task =>
			{
				if ((task.Status == TaskStatus.RanToCompletion) && (task.Result != null) && (task.Result.Children != null))
				{
					List<Task<DBChatRoom>> tasks = new List<Task<DBChatRoom>>();
					foreach (var ds in task.Result.Children)
					{
						Task<DBChatRoom> t = Task.Run<DBChatRoom>(async () =>
						{
							List<Task<DataSnapshot>> chatRoom = new List<Task<DataSnapshot>>();
							chatRoom.Add(baseRoot.Child(groupsRoot + ds.Key).GetValueAsync());
							chatRoom.Add(baseRoot.Child(groupsMembersRoot + u.Id + "/" + ds.Key).GetValueAsync());
							await Task.WhenAll(chatRoom);
							DBChatRoom cr = (chatRoom[0].Result != null) ? ParseGroup(chatRoom[0].Result) : null;
							if ((cr != null) && (cr.type != DBChatRoom.ChatRoomType.Public) && (chatRoom[1].Result.Value != null))
								cr.last_update = (long)chatRoom[1].Result.Value;
							return (cr);
						});
						tasks.Add(t);
					}
					DBChatRoom[] rooms = await Task.WhenAll(tasks);
					callback(new List<DBChatRoom>(rooms).ToArray());
				}
				else
					callback(Array.Empty<DBChatRoom>());
				HideWaitingSprite();
			});
		}
		else
		{
			callback(Array.Empty<DBChatRoom>());
		}
	}

	public static void UpdateRoomLastVisitTime(DBChatRoom room)
    {
		// Only rooms already in the user's groups map are updated. Both the local map and
		// users/<id>/groups/<roomId> get the same server time.
		if ((baseRoot != null) && (currentUser != null) && (room != null) && currentUser.groups.ContainsKey(room.Id))
		{
			long date = FirebaseAuthUtils.ServerTime;
			currentUser.groups[room.Id] = date;
			baseRoot.Child(usersRoot + currentUser.Id + "/groups/" + room.Id).SetValueAsync(date);
		}
	}
	/// <summary>
	/// With room "7", user "u1" and locale "en-us", a Johnny5 room gives messages/7/u1/en-us, a
	/// Private room gives messages/7/u1 and a Public room gives messages/7. Non-public rooms need
	/// currentUser to be set.
	/// </summary>
	private static string PathToMessages(DBChatRoom room)
    {
		string pathToMessages = messagesRoot + room.Id;
		if (room.type == DBChatRoom.ChatRoomType.Johnny5)
			pathToMessages += "/" + currentUser.Id + "/" + CurrentLocale;
		else if (room.type == DBChatRoom.ChatRoomType.Private)
			pathToMessages += "/" + currentUser.Id;
		return pathToMessages;
	}
	#endregion CHAT_ROOM

	#region MESSAGES
	// Get message by its id 
	public static void GetMessage(DBChatRoom room, string messageId, Action<DBMessage> callback = null)
	{
		if (baseRoot != null)
		{
			string pathToMessages = PathToMessages(room) + "/" + messageId;
			baseRoot.Child(pathToMessages).GetValueAsync().ContinueWithOnMainThread(task =>
			{
				if (task.IsFaulted)
				{
					Debug.Log("FIREBASE.DATABASE GetMessage Error: " + task.Status);
					if (callback != null)
						callback(null);
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;
					if (callback != null)
						callback(ParseDBMessage(snapshot, room.Id));
				}
			});
		}
		else if (callback != null)
			callback(null);
	}

	// Get messages by chatRoom, Default: last defaultMessagesLimit messages
	public static void GetMessages(DBChatRoom room, int limit, long endAt= long.MaxValue, Action<DBMessage[]> callback = null, bool silent = false)
	{
		if (baseRoot != null && (room != null))
		{
			if (!silent)
				ShowWaitingSprite();
			string pathToMessages = PathToMessages(room);
			baseRoot.Child(pathToMessages).OrderByChild("created_at").EndAt(endAt).LimitToLast(limit).GetValueAsync().ContinueWithOnMainThread(task =>
			{
				if (task.IsFaulted)
				{
					Debug.Log("FIREBASE.DATABASE GetMessages Error: " + task.Status);
					if (callback != null)
						callback(null);
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;
					List<DBMessage> ucl = new List<DBMessage>();
					foreach (var ds in snapshot.Children)
					{
						DBMessage uc = ParseDBMessage(ds, room.Id);
						if (uc != null)
							ucl.Add(uc);
					}
					if (callback != null)
						callback(ucl.ToArray());
				}
				HideWaitingSprite();
			});
		}
		else if (callback != null)
			callback(Array.Empty<DBMessage>());
	}
	/// <summary>
	/// Fields that are missing keep their defaults. edited and task_id are parsed from their string
	/// form, so a non-numeric value throws FormatException, which this catch does not handle.
	/// </summary>
	private static DBMessage ParseDBMessage(DataSnapshot snapshot, string roomId)
	{
		if ((snapshot != null) && (snapshot.Key != null) && (snapshot.Value != null))
		{
			DBMessage m = new DBMessage(roomId, snapshot.Key);
			try
			{
				object val = snapshot.Child("/type").Value;
				if (val != null)
					m.type = (DBMessage.MessageType)Enum.ToObject(typeof(DBMessage.MessageType), val);
				val = snapshot.Child("/text").Value;
				if (val != null)
					m.text = val.ToString();
				val = snapshot.Child("/created_at").Value;
				if (val != null)
					m.created_at = (long)val;
				val = snapshot.Child("/updated_at").Value;
				if (val != null)
					m.updated_at = (long)val;
				val = snapshot.Child("/from").Value;
				if (val != null)
					m.from = val.ToString();
				val = snapshot.Child("/edited").Value;
				if (val != null)
					m.edited = int.Parse(val.ToString());
				val = snapshot.Child("/is_viewed").Value;
				if (val != null)
					m.is_viewed = (bool)val;
				val = snapshot.Child("/task_id").Value;
				if (val != null)
					m.task_id = int.Parse(val.ToString());
				val = snapshot.Child("/path_to_media").Value;
				if (val != null)
					m.path_to_media = val.ToString();
			}
			catch (NullReferenceException ex)
			{
				Dbg.LogWarning("FIREBASE.DATABASE Can't parse DBMessage object - " + ex.Message + " | snapshot.Value:" + (snapshot.GetRawJsonValue()));
			}
			return m;
		}
		else
			return null;
	}

	/// <summary>
	/// Returns null rather than a Task when there is no root or room, so callers must check before
	/// awaiting. from defaults to the current user's id. Public rooms get the message, the sender's
	/// membership and last_update in one multi-path update. Other rooms write their visit time
	/// separately, through SetLastGroupUserMessageDate.
	/// </summary>
	public static Task<DBMessage> InsertMessage(DBChatRoom room, string text, int taskId, string from = "", DBMessage.MessageType type = DBMessage.MessageType.Text, string pathToMedia = "")
	{
		if ((baseRoot == null) || (room == null))
			return null;
		var pathToMessages = PathToMessages(room);
		from = String.IsNullOrEmpty(from) ? currentUser.Id : from;
		text = String.IsNullOrEmpty(text) ? "" : text.Trim().Truncate(maxMessageLength);
		long createdAt = FirebaseAuthUtils.ServerTime;
		// Создаем сообщение
		Dictionary<string, object> m = new Dictionary<string, object>();
		m["type"] = (int)type;
		m["text"] = text;
		m["from"] = from;
		m["created_at"] = createdAt;
		m["updated_at"] = createdAt;
		m["is_viewed"] = false;
		m["edited"] = 0;
		m["task_id"] = taskId;
		if (type == DBMessage.MessageType.TaskMedia)
			m["path_to_media"] = pathToMedia;

		// Push().Key only generates a unique, time-ordered id on the client. Nothing is written
		// until the update below runs.
		string id = baseRoot.Child(pathToMessages).Push().Key;

		// Записываем сообщение
		Dictionary<string, object> upd = new Dictionary<string, object>();
		upd[pathToMessages + "/" + id] = m;
		if (room.type == DBChatRoom.ChatRoomType.Public)
		{
			// В любом случае добавляем/обновляем юзера
			upd[groupsRoot + room.Id + "/members/" + from] = true;
			// Обновляем время визита в комнате
			upd[groupsRoot + room.Id + "/last_update"] =  createdAt;
		}
		else
		{
			SetLastGroupUserMessageDate(from, room.Id, createdAt);
		}

		// The returned task gives the locally built message on success and null on any other
		// status.
		return baseRoot.UpdateChildrenAsync(upd).ContinueWithOnMainThread(task =>
		{
			if (task.Status == TaskStatus.RanToCompletion)
			{
				var msg = new DBMessage(room.Id, id);
				msg.type = type;
				msg.text = text;
				msg.@from = from;
				msg.created_at = createdAt;
				msg.updated_at = createdAt;
				msg.task_id = taskId;
				msg.is_viewed = false;
				msg.edited = 0;
				return msg;
			}
			else return null;
		});
	}

	/// <summary>
	/// Works on currentRoom, not on the message's own room, so currentRoom must be set. The edited
	/// value is written as given, so the caller changes it beforehand. The room timestamp is
	/// written separately from the message update and is not awaited.
	/// </summary>
	public static Task<DBMessage> UpdateMessage(DBMessage msg)
	{
		if (baseRoot == null)
			return null;

		var createdAt = FirebaseAuthUtils.ServerTime;
		msg.text = msg.text.Trim().Truncate(maxMessageLength);
		// Записываем сообщение
		Dictionary<string, object> upd = new Dictionary<string, object>();
		upd["text"] = msg.text;
		upd["updated_at"] = createdAt;
		upd["edited"] = msg.edited;
		if (currentRoom.type == DBChatRoom.ChatRoomType.Public)
            baseRoot.Child(groupsRoot + currentRoom.Id + "/last_update").SetValueAsync(createdAt);
		else
		{
			SetLastGroupUserMessageDate(msg.from, currentRoom.Id, createdAt);
		}

		return baseRoot.Child(PathToMessages(currentRoom) + "/" + msg.Id).UpdateChildrenAsync(upd).ContinueWithOnMainThread(task =>
		{
			if (task.Status == TaskStatus.RanToCompletion)
				return msg;
			else
				return null;
		});
	}

	public static void DeleteMessage(DBMessage msg, Action<Task> callback = null)
	{
		DeleteMessages(currentRoom, new DBMessage[] { msg }, callback);
	}

	/// <summary>
	/// A null value for each message id in a single update deletes all of them in one call, and a
	/// repeated id is simply the same key. After the update finishes, even when it failed, a Public
	/// room's last_update is set to server time.
	/// </summary>
	public static void DeleteMessages(DBChatRoom room, DBMessage[] msgs, Action<Task> callback = null)
    {
		if (baseRoot != null)
		{
			Dictionary<string, object> upd = new Dictionary<string, object>();
			foreach (var msg in msgs)
				upd[msg.Id] = null;
			baseRoot.Child(PathToMessages(room)).UpdateChildrenAsync(upd).ContinueWithOnMainThread(task =>
			{
				if (room.type == DBChatRoom.ChatRoomType.Public)
					baseRoot.Child(groupsRoot + room.Id + "/last_update").SetValueAsync(FirebaseAuthUtils.ServerTime);
				if (callback != null)
					callback(task);
			});
		}
		else
			if (callback != null)
			callback(null);
	}
	/// <summary>
	/// Clears the whole message path of the room. For Private and Johnny5 rooms that is only the
	/// current user's subtree. With no root the callback is not called.
	/// </summary>
	public static void DeleteAllMessages(DBChatRoom room, Action<Task> callback = null)
	{
		if (baseRoot != null)
		{
			string pathToMessages = PathToMessages(room);
			baseRoot.Child(pathToMessages).SetValueAsync(null).ContinueWithOnMainThread(task =>
			{
				if (room.type == DBChatRoom.ChatRoomType.Public)
					baseRoot.Child(groupsRoot + room.Id + "/last_update").SetValueAsync(FirebaseAuthUtils.ServerTime);
				if (callback != null)
					callback(task);
			});
		}
	}

	#endregion MESSAGES

	// Add ChildAdded EventHandler on GROUP ROOT - useful for fro get new members message: args.Snapshot.Key = User.Id
	public static void OnNewMember(DBChatRoom room, Action<DBUser> callback)
	{
		if (baseRoot != null)
		{
			memberAddHandler = (sender, args) =>
			{
				if ((args != null) && args.Snapshot.Exists)
				{
					GetUser(args.Snapshot.Key, (user) =>
					{
						callback(user);
					});
				}
			};
			baseRoot.Child(groupsRoot + room.Id + "/members").ChildAdded += memberAddHandler;
		}
	}
	// Add ChildAdded EventHandler on any ROOM - useful for fro get new message
	public static long onNewMessageEndAt = long.MaxValue;
    /// <summary>
    /// First detaches the previous new-message handler from its stored query, so that handler stops
    /// receiving events. The query has the same shape as the one in GetMessages: it first raises
    /// ChildAdded for each of the last limit messages up to endAt, then for messages that enter
    /// that window later. Every event hides the spinner.
    /// </summary>
    public static void OnNewMessage(DBChatRoom room, int limit, long endAt, Action<DBMessage> callback)
	{
		if (baseRoot != null)
		{
			string pathToMessages = PathToMessages(room);
			if (msgAddQuery != null)
				msgAddQuery.ChildAdded -= msgAddHandler;
			msgAddHandler = null;
			msgAddHandler = (sender, args) =>
			{
				HideWaitingSprite();
				if ((args != null) && args.Snapshot.Exists)
				{
					callback(ParseDBMessage(args.Snapshot, room.Id));
				}
			};
			msgAddQuery = baseRoot.Child(pathToMessages).OrderByChild("created_at").EndAt(endAt).LimitToLast(limit);
			msgAddQuery.ChildAdded += msgAddHandler;
		}
	}

	// Add ChildRemoved EventHandler on any ROOM - useful for fro get removed message
	public static void OnRemoveMessage(DBChatRoom room, Action<DBMessage> callback)
	{
		if (baseRoot != null)
		{
			string pathToMessages = PathToMessages(room);
			baseRoot.Child(pathToMessages).ChildRemoved -= msgRemHandler;
			msgRemHandler = (sender, args) =>
			{
				HideWaitingSprite();
				callback(ParseDBMessage(args.Snapshot, room.Id));
			};
			baseRoot.Child(pathToMessages).ChildRemoved += msgRemHandler;
		}
	}

	// Add ChildChanged EventHandler on any ROOM - useful for fro get changed message - is_view, like/dislike etc.
	public static void OnChangeMessage(DBChatRoom room, Action<DBMessage> callback)
	{
		if (baseRoot != null)
		{
			string pathToMessages = PathToMessages(room);
			baseRoot.Child(pathToMessages).ChildChanged -= msgChgHandler;
			msgChgHandler = (sender, args) =>
			{
				HideWaitingSprite();
				callback(ParseDBMessage(args.Snapshot, room.Id));
			};
			baseRoot.Child(pathToMessages).ChildChanged += msgChgHandler;
		}
	}
	// Remove subscriptions when we leave the room and clear room object
	public static void UnsubscribeRoomEvents(DBChatRoom room)
	{
		onNewMessageEndAt = long.MaxValue;
		if ((baseRoot != null) && (room != null))
		{
			string pathToMessages = PathToMessages(room);
			if (msgAddQuery != null)
				msgAddQuery.ChildAdded -= msgAddHandler;
			msgAddQuery = null;
			baseRoot.Child(pathToMessages).ChildRemoved -= msgRemHandler;
			baseRoot.Child(pathToMessages).ChildChanged -= msgChgHandler;
			baseRoot.Child(groupsRoot + room.Id + "/members").ChildAdded -= memberAddHandler;
		}
		msgAddHandler = null;
		msgRemHandler = null;
		msgChgHandler = null;
		memberAddHandler = null;
	}
	// Remove subscriptions when we login different user and clear user object
	// User change causes timestamptext paths change (because roomid is different now) 
	// so new subscriptionsmust be initialized
	public static void UnsubscribeUserMessageEvents(DBUser user, Action<DBUser> callback)
	{
		// Получаем список комнат для юзера
		DBChat.GetRoomsForUser(user, (rooms) =>
		{
			foreach (var row in rooms)
				UnsubscribeRoomEvents(row);
			user = null;
			callback(user);
		}, false);
	}

	/// <summary>
	/// Backs DeleteUser. The callback gets the finished task, or null when there is no root.
	/// </summary>
	private static void DeleteData(string reference, Action<Task> callback = null)
	{
		if (baseRoot != null)
		{
			baseRoot.Child(reference).SetValueAsync(null).ContinueWithOnMainThread(task =>	// null value for deleting
			{
				if (callback != null)
					callback(task);
			});
		}
		else
			if (callback != null)
			callback(null);
	}

	// Search rooms with title starting with pattern
	// Callback will called only when operation completed successfully.
	// callback: DBChatRoom[] - user found, or empty if user not found.
	public static void SearchGroups(string pattern, Action<DBChatRoom[]> callback)
	{
		if ((baseRoot != null)&&(pattern.Length > 0))
		{
			List<DBChatRoom> groups = new List<DBChatRoom>();
			baseRoot.Child("groups").OrderByChild("title").StartAt(pattern).EndAt(pattern + "\uf8ff").GetValueAsync().ContinueWithOnMainThread(task =>
			{
				if (task.IsFaulted)
				{
					Debug.Log("FIREBASE.DATABASE GetMessages Error: " + task.Status);
					if (callback != null)
						callback(new DBChatRoom[0]);
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;
					foreach (var ds in snapshot.Children)
					{
						DBChatRoom group = ParseGroup(ds);
						if ((group != null) && !group.hidden)
							groups.Add(group);
					}
					if (callback != null)
						callback(groups.ToArray());
				}
			});
		}
		else if (callback != null)
			callback(new DBChatRoom[0]);
	}


}
