// Stands in for the Firebase SDK (Firebase.Auth): FirebaseAuth, a sign-in service kept in this process. It knows only
// the accounts created here (email/password or anonymous); an unknown email or a wrong password gives a faulted task
// with Firebase's error message. StateChanged is raised on the main thread when the signed-in user changes.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Firebase.Extensions;

namespace Firebase.Auth
{
	public sealed partial class FirebaseAuth
	{
		// Error codes of Firebase.Auth.AuthError used here.
		internal const int ErrorEmailAlreadyInUse = 8;
		internal const int ErrorInvalidEmail = 11;
		internal const int ErrorWrongPassword = 12;
		internal const int ErrorUserNotFound = 14;
		internal const int ErrorWeakPassword = 23;
		internal const int ErrorProviderAlreadyLinked = 16;

		static FirebaseAuth s_Default;

		readonly object m_Lock = new object();
		/// <summary>
		/// Accounts live only in this dictionary, so they are gone when the process ends, and
		/// CurrentUser starts null on every run; Firebase keeps accounts on its servers and
		/// restores the last signed-in user on the next launch.
		/// </summary>
		readonly Dictionary<string, FirebaseUser> m_UsersByEmail = new Dictionary<string, FirebaseUser>(StringComparer.OrdinalIgnoreCase);
		FirebaseUser m_CurrentUser;

		FirebaseAuth()
		{
		}

		public static FirebaseAuth DefaultInstance
		{
			get
			{
				if (s_Default == null)
					s_Default = new FirebaseAuth();
				return s_Default;
			}
		}

		public event EventHandler StateChanged;

		public FirebaseUser CurrentUser
		{
			get { lock (m_Lock) return m_CurrentUser; }
		}

		public Task<FirebaseUser> SignInAnonymouslyAsync()
		{
			// This stub makes a new anonymous user with a fresh uid on every call, even when an
			// anonymous user is already signed in; Firebase returns that signed-in anonymous user
			// instead.
			FirebaseUser user = new FirebaseUser(this, NewUid(), null, null);
			SetCurrentUser(user);
			return Task.FromResult(user);
		}

		public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
		{
			FirebaseUser user;
			lock (m_Lock)
			{
				Exception error = CheckNewAccount(email, password);
				if (error != null)
					return Task.FromException<FirebaseUser>(error);
				user = new FirebaseUser(this, NewUid(), email, password);
				m_UsersByEmail[email] = user;
			}
			SetCurrentUser(user);
			return Task.FromResult(user);
		}

		public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
		{
			FirebaseUser user;
			lock (m_Lock)
			{
				if (!m_UsersByEmail.TryGetValue(credential.Email ?? "", out user))
					return Task.FromException<FirebaseUser>(new FirebaseException(ErrorUserNotFound,
						"There is no user record corresponding to this identifier. The user may have been deleted."));
				if (user.Password != credential.Password)
					return Task.FromException<FirebaseUser>(new FirebaseException(ErrorWrongPassword,
						"The password is invalid or the user does not have a password."));
			}
			SetCurrentUser(user);
			return Task.FromResult(user);
		}

		public void SignOut()
		{
			SetCurrentUser(null);
		}

		// Null when email and password may make a new account; the Firebase error otherwise. Called under m_Lock.
		internal Exception CheckNewAccount(string email, string password)
		{
			if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				return new FirebaseException(ErrorInvalidEmail, "The email address is badly formatted.");
			if (m_UsersByEmail.ContainsKey(email))
				return new FirebaseException(ErrorEmailAlreadyInUse, "The email address is already in use by another account.");
			if (password == null || password.Length < 6)
				return new FirebaseException(ErrorWeakPassword, "The given password is invalid. [ Password should be at least 6 characters ]");
			return null;
		}

		internal Task<FirebaseUser> Link(FirebaseUser user, Credential credential)
		{
			lock (m_Lock)
			{
				if (!string.IsNullOrEmpty(user.Email))
					return Task.FromException<FirebaseUser>(new FirebaseException(ErrorProviderAlreadyLinked,
						"User has already been linked to the given provider."));
				Exception error = CheckNewAccount(credential.Email, credential.Password);
				if (error != null)
					return Task.FromException<FirebaseUser>(error);
				user.SetEmailAccount(credential.Email, credential.Password);
				m_UsersByEmail[credential.Email] = user;
			}
			return Task.FromResult(user);
		}

		void SetCurrentUser(FirebaseUser user)
		{
			lock (m_Lock)
			{
				if (m_CurrentUser == user)
					return;
				m_CurrentUser = user;
			}
			MainThreadDispatcher.Ensure();
			MainThreadDispatcher.Post(() =>
			{
				EventHandler handler = StateChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			});
		}

		static string NewUid()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 28);
		}
	}
}
