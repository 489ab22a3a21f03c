/*
 * Keeps static Firebase sign-in state (the auth instance, the current user and a profile copy)
 * together with two values read from the realtime database: the connection flag and the server
 * clock offset. Init must run before any sign-in path uses auth. It subscribes once to auth state
 * changes and to the .info/connected and .info/serverTimeOffset references, and a component's
 * OnDestroy detaches those handlers. Log-in, account creation and email linking continue on the
 * main thread into ProcAuthTask. That method either shows an error popup and reports the failed
 * status, or stores the user and a fresh profile and reports success.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Cyvibex.Utils
{
    public class FirebaseAuthUtils : MonoBehaviour
    {
        public static FirebaseAuth      auth;
        /// <summary>
        /// Last known signed-in user, set by AuthStateChanged and ProcAuthTask and cleared by
        /// DOSignOut.
        /// </summary>
        public static FirebaseUser      user;
        /// <summary>
        /// Built only on a successful auth task; UpdateUserProfile compares against it to skip
        /// unchanged updates.
        /// </summary>
        private       static UserProfile _userProfile;
        public static UserProfile userProfile { get { return _userProfile; } }
        /// <summary>
        /// Offset in milliseconds as the database reports it; 0 after a failed conversion.
        /// </summary>
        private static long serverTimeOffset;
        public static bool HasFirebaseConnection = false;

        void OnDestroy()
        {
            // The handlers are static, so destroying one component detaches them for all users of
            // this class; auth stays set, so a later Init will not subscribe again.
            if( auth != null ) auth.StateChanged -= AuthStateChanged;
            FirebaseDatabase.DefaultInstance.GetReference(".info/connected").ValueChanged -= ConnectedChanged;
            FirebaseDatabase.DefaultInstance.GetReference(".info/serverTimeOffset").ValueChanged -= ServerTimeOffsetChanged;
        }

        public static void Init()
        {
            // Subscribing only while auth is null keeps repeated Init calls from adding duplicate
            // handlers.
            if( auth == null )
            {
                auth = FirebaseAuth.DefaultInstance;
                auth.StateChanged += AuthStateChanged;
                // Runs the handler once right away so user matches any session the SDK already
                // holds.
                AuthStateChanged(null, null);

                FirebaseDatabase.DefaultInstance.GetReference(".info/connected").ValueChanged += ConnectedChanged;
                FirebaseDatabase.DefaultInstance.GetReference(".info/serverTimeOffset").ValueChanged += ServerTimeOffsetChanged;
            }
        }

        /// <summary>
        /// One tick is 100 ns, so 250 ms becomes 2,500,000 ticks.
        /// </summary>
        public static long ServerTimeOffset { get { return serverTimeOffset * 10000; } } // from mls to ticks.

        /// <summary>
        /// Local UTC time in DateTime ticks plus the offset, which gives an estimate of the
        /// server's clock in DateTime ticks, not Unix milliseconds.
        /// </summary>
        public static long ServerTime
        {
            get
            {
                DateTime time = DateTime.Now;
                time = time.ToUniversalTime();
                return time.Ticks + ServerTimeOffset;
            }
        }

        public static void AuthStateChanged(object sender, EventArgs eventArgs)
        {
            if( auth != null && auth.CurrentUser != user )
            {
                // A change to a non-null user counts as a sign-in; a change to null from a known
                // user is logged as a sign-out.
                bool signedIn = user != auth.CurrentUser && auth.CurrentUser != null;
                if( !signedIn && user != null )
                {
                    Debug.Log("AuthStateChanged: Signed out " + user.UserId);
                }
                user = auth.CurrentUser;
                if( signedIn )
                {
                    Debug.Log("AuthStateChanged: Signed in " + user.UserId);
                }
            }
        }

        private static void ConnectedChanged(object sender, ValueChangedEventArgs e)
        {
            Debug.Log(string.Format("Firebase db connected: {0}", e.Snapshot.Value));
            // The cast assumes the snapshot holds a boolean.
            HasFirebaseConnection = (bool)e.Snapshot.Value;
        }

        private static void ServerTimeOffsetChanged(object sender, ValueChangedEventArgs e)
        {
            // Convert.ToInt64 accepts the numeric types the snapshot may hold; anything it can't
            // convert falls back to 0.
            try { serverTimeOffset = Convert.ToInt64(e.Snapshot.Value); } // from ms
            catch (Exception ex)
            {
                serverTimeOffset = 0;
                Dbg.LogWarning("Unable convert to long the object = " + e.Snapshot.Value + " \n exception:" + ex.Message);
            }
            Debug.Log(string.Format(" ServerTimeOffsetChanged Offset: {0}", serverTimeOffset));
        }

        private static void DOLogIn(Credential credential, Action<TaskStatus, FirebaseUser> callback = null)
        {
            // Continuing on the main thread lets ProcAuthTask build UI popups.
            auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task => { ProcAuthTask(task, callback); });
        }

        public static void DoFirebaseLogIn(string email = "", string pass = "", Action<TaskStatus, FirebaseUser> callback = null)
        {
            FirebaseAuthUtils.Init();
            // If either the email or the password is empty, the user signs in anonymously.
            if ( !String.IsNullOrEmpty(email) && !String.IsNullOrEmpty(pass) )
            {
                DOLogIn(EmailAuthProvider.GetCredential(email, pass), callback);
                return;
            }
            auth.SignInAnonymouslyAsync().ContinueWithOnMainThread(task => { ProcAuthTask(task, callback); });
        }

        public static void DoFirebaseSignIn(string email, string pass, Action<TaskStatus, FirebaseUser> callback = null)
        {
            FirebaseAuthUtils.Init();
            // With an empty email or password nothing is started and the callback is never called.
            if( !String.IsNullOrEmpty(email) && !String.IsNullOrEmpty(pass) )
            {
                auth.CreateUserWithEmailAndPasswordAsync(email, pass).ContinueWithOnMainThread(task =>
                {
                    ProcAuthTask(task, callback);
                    if( task.Status == TaskStatus.RanToCompletion )
                    {
                        SendEmailVerifivation();
                    }
                });
            }
        }

        public static void LinkUserEmail(string email, string pass, Action<TaskStatus, FirebaseUser> callback)
        {
            Credential credential = EmailAuthProvider.GetCredential(email, pass);

            if( auth != null )
            auth.CurrentUser.LinkWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
            {
                // On failure the error popup still shows, but the callback is dropped; a
                // verification email follows only on success.
                ProcAuthTask(task, ((task.Status == TaskStatus.RanToCompletion) ? callback : null));
                if( task.Status == TaskStatus.RanToCompletion ) SendEmailVerifivation();
            });
            else callback(TaskStatus.Faulted, user);
        }

        private static void ProcAuthTask(Task<FirebaseUser> task, Action<TaskStatus, FirebaseUser> callback)
        {
            // Cancellation reports the status with a null user and shows no popup.
            if( task.IsCanceled )
            {
                Debug.LogError("SignInAsync was canceled.");
                if( callback != null ) callback(task.Status, null);
                return;
            }
            if( task.IsFaulted )
            {
                // The first substring found in the exception text picks the message; unmatched
                // failures keep this generic text.
                string res = "Can't register a new user :(";
                if( task.Exception.ToString().Contains("already in use") ) res = "This email already in use";
                else if( task.Exception.ToString().Contains("The user may have been deleted") ) res = "Wrong email or password";
                else if( task.Exception.ToString().Contains("The password is invalid") ) res = "Wrong email or password";
                else if( task.Exception.ToString().Contains("email address is badly") ) res = "Bad email";
                else if( task.Exception.ToString().Contains("email address is already in use by another") ) res = "This email is already in use by another account";
                DialogM.CreatePopup(CyvibexController.objectsTrf, new Vector2(0.9f * CyvibexController.ScreenWidth, 100f),
                    res, 6, (bool b) => { if( callback != null ) callback(task.Status, null); });
                return;
            }

            // Success replaces the stored user and builds a new profile from its current name and
            // photo URL.
            user = task.Result;
            _userProfile = new UserProfile();
            _userProfile.DisplayName = user.DisplayName;
            _userProfile.PhotoUrl = user.PhotoUrl;
            Debug.LogFormat("Task successfully done, user: {0} ({1})", user.DisplayName, user.UserId);
            if( callback != null ) callback(task.Status, user);
        }

        static void SendEmailVerifivation()
        {
            if ( auth != null && user != null)
            {
                // Sent without waiting for the result; the popup appears either way.
                user.SendEmailVerificationAsync();
                DialogM.CreatePopup(CyvibexController.objectsTrf, new Vector2(0.9f * CyvibexController.ScreenWidth, 100f),
                    "We have sent you a email verification. Please check your mail box", 6);
            }
        }

        public static void UpdateUserProfile(string displayName, Uri photoUrl = null)
        {
            if (user != null && _userProfile != null)
            {
                // Nothing is sent when both values already match the stored profile.
                if (_userProfile.DisplayName == displayName && _userProfile.PhotoUrl == photoUrl)
                    return;

                _userProfile.DisplayName = displayName;
                _userProfile.PhotoUrl = photoUrl;

                // The shared profile is updated before the asynchronous request, which is not
                // awaited.
                user.UpdateUserProfileAsync(_userProfile);
            }
        }

        public static void DOSignOut()
        {
            // Local state is cleared even when auth was never set.
            if (auth != null) auth.SignOut();
            user = null;
            _userProfile = null;
        }
    }
}
