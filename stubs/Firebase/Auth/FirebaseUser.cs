// Stands in for the Firebase SDK (Firebase.Auth): FirebaseUser (an account of the stand-in FirebaseAuth), UserProfile,
// Credential and EmailAuthProvider. Email verification is never completed: no mail is sent.
using System;
using System.Threading.Tasks;

namespace Firebase.Auth
{
	public sealed partial class FirebaseUser
	{
		readonly FirebaseAuth m_Auth;
		readonly object m_Lock = new object();

		internal FirebaseUser(FirebaseAuth auth, string uid, string email, string password)
		{
			m_Auth = auth;
			UserId = uid;
			Email = email;
			Password = password;
		}

		public string UserId { get; private set; }
		public string Email { get; private set; }
		public string DisplayName { get; private set; }
		public Uri PhotoUrl { get; private set; }
		/// <summary>
		/// A fixed false here, so code that waits for the address to be verified never gets past
		/// that check; Firebase reports true once the user follows the link in the verification
		/// mail.
		/// </summary>
		public bool IsEmailVerified { get { return false; } }
		public bool IsAnonymous { get { return string.IsNullOrEmpty(Email); } }
		public string ProviderId { get { return "firebase"; } }

		internal string Password { get; private set; }

		internal void SetEmailAccount(string email, string password)
		{
			lock (m_Lock)
			{
				Email = email;
				Password = password;
			}
		}

		public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
		{
			return m_Auth.Link(this, credential);
		}

		public Task SendEmailVerificationAsync()
		{
			Console.WriteLine("[Firebase.Auth] email verification for " + Email + " (not sent: stand-in)");
			return Task.CompletedTask;
		}

		public Task UpdateUserProfileAsync(UserProfile profile)
		{
			lock (m_Lock)
			{
				if (profile.DisplayName != null)
					DisplayName = profile.DisplayName;
				if (profile.PhotoUrl != null)
					PhotoUrl = profile.PhotoUrl;
			}
			return Task.CompletedTask;
		}
	}

	public sealed partial class UserProfile
	{
		public string DisplayName { get; set; }
		public Uri PhotoUrl { get; set; }
	}

	public partial class Credential
	{
		internal Credential(string email, string password)
		{
			Email = email;
			Password = password;
		}

		internal string Email { get; private set; }
		internal string Password { get; private set; }
	}

	public static partial class EmailAuthProvider
	{
		public static Credential GetCredential(string email, string password)
		{
			return new Credential(email, password);
		}
	}
}
