/*
 * Holds the single current user account and its backend session. Logging in sends device details
 * to start a session and stores the returned session key in Settings; synchronisation then pushes
 * profile fields to create or update the backend account. Email token calls create a verification
 * token and poll whether it was emailed. Synchronize and RefreshEmailToken retry once through
 * LogIn when the backend reports a session error. Most responses go through
 * ParseJsonAndReportError, which folds network, parse and server errors into one code and message,
 * and in-progress flags keep the token refresh and email check from overlapping.
 */
using System.Collections.Generic;

using UnityEngine;
using System;
using SimpleJSON;

using Cyvibex.Common;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.Net;

using Consolation;
using Cyvibex.L10n;
namespace Cyvibex.Models
{
	/// <summary>
	/// Reachable only through Current, since the constructor is private.
	/// </summary>
	public class Account
	{
		#region Public const's
		public enum Gender { unknown, male, female };
		public enum Role { child, parent, teacher};
		#endregion

		#region Private members.

		/// <summary>
		/// Backing store for Current; null until the first access.
		/// </summary>
		static private Account currentAccount_;
		/// <summary>
		/// Server id of the account, copied from the account node of the session start response.
		/// </summary>
		public int backendId = 0;
		/// <summary>
		/// -1 means unknown; DoSynchronize sends age only when it is 0 or more.
		/// </summary>
		public int age = -1;
		/// <summary>
		/// DoSynchronize omits gender while unknown and otherwise sends "male" or "female".
		/// </summary>
		public Gender gender = Gender.unknown;
		private Role _role = Role.child;
		public Role role {
			get {
				return _role;
			}
			set { _role = value; }
		}

		public string name;
		public string email;

		/// <summary>
		/// The session state and request flags below are runtime only and excluded from
		/// serialization.
		/// </summary>
		[NonSerialized]
		private bool sessionActive_ = false;
		[NonSerialized]
		private string sessionKey_ = null;

		/// <summary>
		/// Set while a token request is in flight so RefreshEmailToken does not start a second one.
		/// </summary>
		[NonSerialized]
		private bool refreshEmailTokenInProgress = false;

		/// <summary>
		/// Set while a check is running so CheckEmailReceived does not start another.
		/// </summary>
		[NonSerialized]
		private bool checkEmailReceivedInProgress = false;

		private Account () {}
		#endregion

		#region Public accessors
		/// <summary>
		/// Creates the account lazily on first access, with gender unknown.
		/// </summary>
		public static Account Current {
			get {
				if (currentAccount_ == null) {
					currentAccount_ = new Account ();
					currentAccount_.gender = Account.Gender.unknown;
				}
				return currentAccount_;
			}
		}

		/// <summary>
		/// Reads and writes Settings.SessionKey directly, so both always hold the same value.
		/// </summary>
		public string SessionKey {
			get { return Settings.SessionKey; }
			set { Settings.SessionKey = value; }
		}

		/// <summary>
		/// Read-only; LogIn sets it false when starting a session fails.
		/// </summary>
		public bool SessionActive {
			get { return sessionActive_; }
		}

		/// <summary>
		/// Always returns the fixed string "default".
		/// </summary>
		public string Identifier {
			get { return "default"; }
		}
		#endregion

		#region Synchronization

		/// <summary>
		/// Relative endpoint paths passed to Backend.SendPostRequest.
		/// </summary>
		private readonly string sessionStartUrl = "/api/session/start";
		private readonly string sessionEndUrl = "/api/session/end";
		private readonly string accountCreateUrl = "/api/account/create";

		private readonly string accountUpdateUrl = "/api/account/update";
		private readonly string attachmentSendUrl = "/api/result/attachment/save";
		private readonly string createNewToken = "/api/tokens/new";
		private readonly string checkTokenEmailed = "/api/tokens/check_emailed";

		/// <summary>
		/// Only the id is read from the account node.
		/// </summary>
		public void UpdateFromJson (SimpleJSON.JSONNode obj) {
			backendId = obj["id"].AsInt;
		}
			
		/// <summary>
		/// Makes sure a session exists before syncing. With no key it logs in first. With a key it
		/// syncs directly; if the backend reports the session expired, not found or invalid, it
		/// clears the key, logs in once and syncs again, and any other error goes straight to
		/// errorCallback. The retried sync uses the plain errorCallback, so a second session
		/// failure is not retried.
		/// </summary>
		public void Synchronize(Backend.VoidCallback successCallback, Backend.ErrorCallback errorCallback)
		{
			if(String.IsNullOrEmpty(Settings.SessionKey))//we don't have session key, login first
			{
				LogIn(
					delegate{//success
						DoSynchronize(successCallback, errorCallback);
					},
					delegate(int errorCode, string errorMessage){//failed to login
						errorCallback(errorCode,errorMessage);
						Debug.Log("Tried to log in while synchronizing, error message: “" + errorMessage + "”.");	
					}
				);
				return;
			}

			//go straight to sync, if it fails login again and then sync
			DoSynchronize(successCallback, delegate(int errorCode, string errorMessage){//failed

				//session key may be invalid, start new session and try again
				if( errorCode == Backend.API_ERROR_SESSION_EXPIRED || 
					errorCode == Backend.API_ERROR_SESSION_NOT_FOUND || 
					errorCode == Backend.API_ERROR_SESSION_INVALID)
				{
					// Both lines clear the same setting, since SessionKey wraps
					// Settings.SessionKey.
					SessionKey = null;
					Settings.SessionKey = null;
					LogIn(
						delegate{//success login
							DoSynchronize(successCallback, errorCallback);
						},
						delegate(int errorCode_, string errorMessage_){//failed to login
							Debug.Log("Session key was invalid, failed to log in again: “" + errorMessage + "”.");
							// Reports the original sync error code and message, not the login
							// failure.
							errorCallback(errorCode,errorMessage);
						}
					);
					return;
				}

				Debug.Log("In Account.Synchronize(), error message: “" + errorMessage + "”.");				
				errorCallback(errorCode,errorMessage);
			});//end sync

		}


		/// <summary>
		/// Posts device and graphics details to the session start endpoint. A parsed response
		/// without error_code stores session_key, copies the account id and forces a new email
		/// token; otherwise errorCallback gets the code and message.
		/// </summary>
		public void LogIn(Backend.VoidCallback successCallback, Backend.ErrorCallback errorCallback)
		{
			Debug.Log("Starting backend session.");

			var data = new Dictionary<string, string>();
			data["device_model"] = SystemInfo.deviceModel;
			data["device_name"] = SystemInfo.deviceName;
			data["device_id"] = SystemInfo.deviceUniqueIdentifier;
			data["device_os"] = SystemInfo.operatingSystem;

			// Maps Unity's device type to a fixed string, reporting any other value as Unknown.
			switch(SystemInfo.deviceType){
				case DeviceType.Handheld:
				{ data["device_type"] = "Handheld"; break; }
				case DeviceType.Desktop:
				{ data["device_type"] = "Desktop"; break; }
				case DeviceType.Console:
				{ data["device_type"] = "Console"; break; }
				default:
				{ data["device_type"] = "Unknown"; break; }
			}
			data["processor_type"] = SystemInfo.processorType;
			data["graphics_device_id"] = Convert.ToString(SystemInfo.graphicsDeviceID);
			data["graphics_device_name"] = SystemInfo.graphicsDeviceName;
			data["graphics_device_type"] = SystemInfo.graphicsDeviceType.ToString();
			data["graphics_device_vendor"] = SystemInfo.graphicsDeviceVendor;
			data["graphics_device_vendor_id"] = Convert.ToString(SystemInfo.graphicsDeviceVendorID);
			data["graphics_device_version"] = SystemInfo.graphicsDeviceVersion;
			data["graphics_memory_size"] = Convert.ToString(SystemInfo.graphicsMemorySize);

			Backend.SendPostRequest(sessionStartUrl, data, delegate(string json)
				{
					// Cleared before parsing, so every error path leaves Settings without a
					// session key.
					Settings.SessionKey = null;
					// -1 is the no-error default; only codes above 0 are treated as failures
					// below.
					int errorCode = -1;
					string errorMessage = null;

					if (string.IsNullOrEmpty(json)) {
						errorCode = Backend.API_ERROR_EMPTY_JSON;
						errorMessage = "Error while starting session: JSON empty.";
					} else {
						Debug.Log ("Session start response: <<" + TextUtils.Truncate4Log (json, 700) + ">>");
						SimpleJSON.JSONNode obj = null;

						try {
							obj = SimpleJSON.JSONNode.Parse(json);
						} catch (System.Exception e) {
							errorCode = Backend.API_ERROR_INVALID_JSON;
							errorMessage = "Error while parsing response JSON: “" + e.Message + "”.";
						}
						// If parsing threw, obj stays null and the error set in the catch block is
						// reported.
						if (obj != null) {
							// The presence of error_code marks a failure; it is read as a float
							// and truncated to int.
							var jsonErrorCode = obj ["error_code"];
							if (jsonErrorCode != null) {
								errorCode = (int)jsonErrorCode.AsFloat;
								errorMessage = obj ["error_message"].Value;
							} else {
								SessionKey = obj ["session_key"].Value;
								Settings.SessionKey = obj ["session_key"].Value;
								UpdateFromJson (obj["account"]);
								// Every successful login requests a fresh email token, even if one
								// is already stored.
								RefreshEmailToken(true);
							}
						}
					}
					
					if(errorCode > 0)
					{
						Debug.Log(errorMessage);
						errorCallback(errorCode,errorMessage);
						sessionActive_ = false;
						return;
					}

					successCallback();
				}
			);
		}

		/// <summary>
		/// Ends the session on the server with the current key. Success needs a parsed response
		/// with success true; an empty body, a parse failure or a missing or false success calls
		/// errorCallback. The code passed is always -1. The stored key is cleared only on success.
		/// </summary>
		public void LogOut(Backend.VoidCallback successCallback, Backend.ErrorCallback errorCallback)
		{
			var data = new Dictionary<string, string>();

			data["session_key"] = this.SessionKey;

			Backend.SendPostRequest(this.sessionEndUrl, data, delegate(string json)
				{
					int errorCode = -1;
					string errorMessage = null;
					Debug.Log("Session end response: <<" + TextUtils.Truncate4Log(json, 700) + ">>");
					if (string.IsNullOrEmpty(json)) {
						errorMessage = "No JSON received.";
					} else {
						SimpleJSON.JSONNode jsonObj = null;
						try {
							jsonObj = SimpleJSON.JSONNode.Parse (json);
						} catch (System.Exception e) {
							errorMessage = "Error while parsing response JSON: “" + e.Message + "”.";
						}
						if (jsonObj != null) {
							if (jsonObj ["success"] == null || !jsonObj ["success"].AsBool) {
								errorMessage = jsonObj ["error_message"].Value;
							}
						}
					}
					
					if(errorMessage == null)
					{
						Settings.SessionKey = null;
						successCallback();

					}else{
						errorCallback(errorCode,errorMessage);
					}
				}
			);//end send request

		}
		/// <summary>
		/// Posts a test report as a multipart form to a URL built from the session key and a test
		/// key; for example, start time T and test 3 give the key T_3. data must hold
		/// test_start_time as a string and test_no as an int, or the casts throw. Byte array values
		/// become PNG file parts when a screenshot name is given, other non-null values are sent as
		/// text via ToString, and null values are dropped.
		/// </summary>
		public void SendAutoTestReport(Dictionary<String, System.Object> data, String screenShotFileName = "", Action<bool> callback = null)
		{

			// Without a session key nothing is sent and the callback gets false.
			if (SessionKey == null)
			{
				Debug.LogWarning("Cannot send AutoTestReport because session key is NULL.");
				if (callback != null) {
					callback(false);
				}
				return;
			}
			String timestamp = (String)data["test_start_time"];
			int testNum = (int)data["test_no"];

			Consolation.Console.getInstance().GetSystemInfoStr();
			string testKey = timestamp + "_" + testNum;
			string sendUrl = "/api/sessions/"+SessionKey+"/autotest/"+testKey;
			WWWForm form = new WWWForm();

			foreach (String key in data.Keys) {
				if (data[key] != null){
					if (data[key].GetType() == typeof(byte[]) && !String.IsNullOrEmpty(screenShotFileName)) {
						form.AddBinaryData (key, (byte[])(data [key]), screenShotFileName, "image/png");
					} else {
						form.AddField (key, data [key].ToString());
					}
				}

			}

			Backend.SendPostRequest (sendUrl, form, res => {
				bool success = false;
				if (res == null) {
					Debug.LogWarning ("It seems that sending failed, got NULL response.");
				} else {
					JSONNode obj = null;
					try {
						obj = SimpleJSON.JSONNode.Parse (res);
					} catch (System.Exception e) {
						Debug.LogWarning ("Exception while parsing JSON: “" + e.Message + "”.");
					}
					if (obj != null) {
						if ((bool)obj ["error_message"]) {
							Debug.LogWarning ("Got error while sending AutoTestReport: “" + (string)obj ["error_message"] + "”.");
						}
						if ((bool)obj ["success"]) {
							Dbg.Log("Autotest report sent successfully! testNum = " + testNum, Color.green);
							success = true;
						}
					}
				}
				// Called on every path after sending, with false for null, unparsable or
				// unsuccessful responses.
				if(callback != null) {
					callback(success);
				}
			
			});
		}

		/// <summary>
		/// Uploads PNG bytes together with a fresh random uid and the session key; the response is
		/// only logged, and nothing is sent without a key.
		/// </summary>
		public void SendAttachment(byte[] bytes, String fileName)
		{
			if (SessionKey == null)
            {
                Debug.LogWarning("Cannot send attachment because session key is NULL.");
                return;
            }

			WWWForm form = new WWWForm ();

			String uid = System.Guid.NewGuid().ToString();

			form.AddField ("uid", uid);
			form.AddField ("session_key", SessionKey);
			form.AddBinaryData ("attachment", bytes, fileName, "image/png");

			Backend.SendPostRequest (attachmentSendUrl, form, res => {
				if (res == null) {
					Debug.LogWarning ("It seems that sending attachment failed, got NULL response.");
				} else {
					JSONNode obj = null;
					try {
						obj = SimpleJSON.JSONNode.Parse (res);
					} catch (System.Exception e) {
						Debug.LogWarning ("Exception while parsing JSON: “" + e.Message + "”.");
					}
					if (obj != null) {
						if ((bool)obj ["error_message"]) {
							Debug.LogWarning ("Got error while sending attachment: “" + (string)obj ["error_message"] + "”.");
						}
					}
				}
			});
		}

		private void CreateBackendAccount()
		{
		}

		/// <summary>
		/// Parses a backend response and returns its error code. It sets obj to the parsed node, or
		/// null if the input is empty or unparsable, and sets errorMessage to the server or parse
		/// message. Empty input gives API_ERROR_EMPTY_JSON, a parse exception gives
		/// API_ERROR_INVALID_JSON, and otherwise the response's error_code is used. Callers check
		/// obj and a zero code before reading fields.
		/// </summary>
		public int ParseJsonAndReportError(String json, out JSONNode obj, out String errorMessage, String ctx) {

			int errorCode = 0;

			errorMessage = null;

			obj = null;
			if (!string.IsNullOrEmpty (json)) {
				// ctx prefixes the log line so responses from different calls can be told apart.
				UnityEngine.Debug.Log (ctx + " server response: <<" + TextUtils.Truncate4Log (json, 700) + ">>");

				try {
					obj = SimpleJSON.JSONNode.Parse (json);
				} catch (System.Exception e) {
					// couldn't parse
					errorMessage = "Cannot parse JSON: “" + e.Message + "”.";
					errorCode = Backend.API_ERROR_INVALID_JSON;
				}
				if (obj != null) {
					// parsed successfully

					errorCode = (int) obj ["error_code"].AsFloat; // always sets error code, a missing node gives 0
					errorMessage = obj ["error_message"].Value;
				}
			} else {
				// no json, something wrong probably a network error
				errorCode = Backend.API_ERROR_EMPTY_JSON;
				errorMessage = "No JSON received.";
			}
			if (!string.IsNullOrEmpty(errorMessage) && errorCode == 0) {
				errorCode = Backend.API_ERROR_UNKNOWN; // we should always have an error code if we get an error message, otherwise we get confused about where there is an error
			}
			return (errorCode);
		}
		
		// should really only be called by Synchronize
		private void DoSynchronize(Backend.VoidCallback successCallback, Backend.ErrorCallback errorCallback)
		{
			// Sends only the profile fields that are set: name and email when non-empty, age when
			// 0 or above, and gender when known. It uses the update endpoint once Settings holds a
			// positive backend account id, and the create endpoint before that. A valid reply
			// stores the returned id, so later syncs update instead of create.
			Debug.Log("Started account synchronization.");
			
			var data = new Dictionary<string, string>();

			data["session_key"] = Settings.SessionKey; // the session key is set by LogIn, or passed from the internal settings
			
			if (!String.IsNullOrEmpty (name)) {
				data ["name"] = name;
			}
			if (age > -1) {
				data ["age"] = Convert.ToString (age);
			}
			if (!String.IsNullOrEmpty (email)) {
				data ["email"] = email;
			}
			if (gender != Account.Gender.unknown) {
				// Any known gender other than male is sent as female.
				if (gender == Gender.male) {
					data ["gender"] = "male";
				} else {
					data ["gender"] = "female";
				}
			}

          
			string url = Settings.BackendAccountId > 0 ? accountUpdateUrl : this.accountCreateUrl;

            Backend.SendPostRequest(url, data, delegate(string json)
				{
					string errorMessage;
					SimpleJSON.JSONNode obj;
					int errorCode = ParseJsonAndReportError(json, out obj, out errorMessage, "AcctSync");
					// parsed should generally be true here... we expect a user to be logged in before account sync...

					if (obj != null) {
						// Fields are only checked when the server reported no error, and an
						// account object with a numeric id is required.
						if (errorCode == 0) {
							//could not parse fields
							if(!obj["account"].IsObject || !obj["account"]["id"].IsNumber)
							{
								errorMessage = "JSON doesn't have appropriate fields";
								errorCode = Backend.API_ERROR_INVALID_JSON;
							} else {
								Settings.BackendAccountId = obj["account"]["id"].AsInt;
							}
						}
					}

					// Success is decided by the message being empty, not by errorCode.
					if(String.IsNullOrEmpty(errorMessage))
					{
						successCallback();
					}else{
						Dbg.Log("Error in account syncronization: “" + errorMessage + "” (error code: " + errorCode + ")", Color.yellow);
						errorCallback(errorCode, errorMessage);
					}
				}
			);
		}

		/// <summary>
		/// Requests a new email token unless the disableEmailToken feature flag is set, a request
		/// is already running, or, without forceRefresh, a token exists whose email is not
		/// confirmed yet. On a session error it clears the key, logs in and tries once more. The
		/// outcome only updates flags and logs, and callers get no callback.
		/// </summary>
		public void RefreshEmailToken(bool forceRefresh = false)
		{
			// well, we don't want to do this at all if the server doesn't know about emails...
			if (Features.HasFlag("disableEmailToken")) {
				return;
			}
			// BackendEmailReceived of 0 means unconfirmed; once it is above 0, a new token may be
			// requested even without forceRefresh.
			if (!forceRefresh && !String.IsNullOrEmpty (Settings.BackendEmailToken) && Settings.BackendEmailReceived == 0) {
				// if we already have a token, and are not forcing a refresh, we stop here
				//don't create new token, e-mail was not confirmed yet.
				return;
			}
			if (refreshEmailTokenInProgress) {
				//we are already trying to get token.
				return;
			}
            // Cleared by onSuccess or onFailure, which every callback path below ends in.
            refreshEmailTokenInProgress = true;

			// this is the function we want to call if we succeed
			Backend.VoidCallback onSuccess = delegate () {
				refreshEmailTokenInProgress = false;
				// Resets the counter so the new token counts as not yet emailed.
				Settings.BackendEmailReceived = 0;
				Debug.Log("Got email token ok");
			};

			// this is the function we want to call if we fail
			Backend.ErrorCallback2 onFailure = delegate (int errorCode, String errorMsg, String contextMsg) {
				refreshEmailTokenInProgress = false;
				Dbg.Log(contextMsg + ": " + errorMsg + ": " + errorCode, Color.red);
			};

			// try to get a new token
			CreateNewToken(delegate () {
				// success
				onSuccess();
				}, delegate (int errorCode, String errorMessage) {
					Debug.Log("Failed to email get token");
					// didn't work, if it is because of the session ID we need to get a new one and try again.

					if (errorCode == Backend.API_ERROR_SESSION_EXPIRED || 
						errorCode == Backend.API_ERROR_SESSION_NOT_FOUND || 
						errorCode == Backend.API_ERROR_SESSION_INVALID ||
				            errorMessage == "Session invalid"            
				    )
				    {
					Settings.SessionKey = null;
					// LogIn itself calls RefreshEmailToken(true) on success, but that nested call
					// returns at once because the in-progress flag is still set, so only the retry
					// below runs.
					LogIn(
						delegate(){//success login
							CreateNewToken(delegate () {
								// success but after the session was refreshed
								onSuccess();
							}, delegate (int errorCode_, String errorMessage_) {
									// failed (even tho the session was refreshed)
									onFailure(errorCode_, errorMessage_, "Failed to get email token after refresh");
							});
						},
						delegate(int errorCode_, string errorMessage_){//failed to login
							onFailure(errorCode_, errorMessage_, "Session key was invalid, failed to log in again");
						}
					);
					return;
				}

					onFailure(errorCode, errorMessage,"Unexpected error, no network?");
            });
        }

		/// <summary>
		/// Asks the backend for a token with token_length 7 for the current session and stores it
		/// in Settings.BackendEmailToken. An empty session key fails at once with
		/// API_ERROR_SESSION_INVALID and a null message, which RefreshEmailToken treats as a
		/// session error and retries after logging in.
		/// </summary>
		public void CreateNewToken(Backend.VoidCallback successCallback, Backend.ErrorCallback errorCallback)
		{
			var data = new Dictionary<string, string>();
			//session key must not be null here
			if (String.IsNullOrEmpty(SessionKey)) {
				errorCallback(Backend.API_ERROR_SESSION_INVALID, null);
				return;
			}
			data["session_key"] = SessionKey;
			data["token_length"] = "7";
			Dbg.Log ("getting email token", Color.green);

			Backend.SendPostRequest(createNewToken, data, delegate(string json)
				{
					string errorMessage;
					SimpleJSON.JSONNode obj;
					int errorCode = ParseJsonAndReportError(json, out obj, out errorMessage, "CreateNewToken");
					if (obj != null) {
						if (errorCode == 0) {
							//check if fields exist
							if(obj["token"] != null && obj["token"].IsString)
							{
								Settings.BackendEmailToken = (string)obj["token"];
								Dbg.Log("Email token received", Color.green);
							}
							else{
								//could not parse fields
								errorMessage = "JSON doesn't have appropriate fields";
								errorCode = Backend.API_ERROR_INVALID_JSON;
							}
						}// else we did have an error code, the code above sets it
					}

					if(String.IsNullOrEmpty(errorMessage))
					{

						successCallback();
					}else{
						errorCallback(errorCode, errorMessage);
					}
				}
			);
		}

		/// <summary>
		/// Asks whether the current token's email was received and passes the answer to
		/// respCallback, turning any error into false. It returns without calling respCallback when
		/// the feature is disabled, no token exists, the email was already confirmed, or a check is
		/// already running.
		/// </summary>
		public void CheckEmailReceived(Backend.BoolCallback respCallback)
		{
			if (Features.HasFlag("disableEmailToken")) {
				return;
			}
			if (String.IsNullOrEmpty(Settings.BackendEmailToken)) {
				//if we don't have a backend email token we should not check it
				return;
			}
			if (Settings.BackendEmailReceived > 0) {
				//don't check again, the email was already received.
				return;
			}
			if (checkEmailReceivedInProgress) {
				//we are currently checking for e-mail, don't need to check again.
				return;
			}

			checkEmailReceivedInProgress = true;

			CheckTokenEmailed(delegate(bool res) {//success
				checkEmailReceivedInProgress = false;
				Debug.Log("Email received = " + res);
				respCallback(res);
			}, delegate(int errorCode, string errorMessage) {//failed
				checkEmailReceivedInProgress = false;
				Debug.Log("Failed to get token");
				respCallback(false);
			});
		}


		/// <summary>
		/// Posts the session key and token to the check endpoint, which must answer with a boolean
		/// emailed field. Each true answer increments BackendEmailReceived, which makes later
		/// CheckEmailReceived calls return early and lets RefreshEmailToken request a fresh token.
		/// </summary>
		public void CheckTokenEmailed(Backend.BoolCallback respCallback, Backend.ErrorCallback errorCallback)
		{

			var data = new Dictionary<string, string>();
			data["session_key"] = SessionKey;
			data["token"] = Settings.BackendEmailToken;

			Backend.SendPostRequest(checkTokenEmailed, data, delegate(string json)
				{
					
					bool success = false;
					string errorMessage;
					SimpleJSON.JSONNode obj;
					int errorCode = ParseJsonAndReportError(json, out obj, out errorMessage, "CheckTokenEmailed");
					// will deserialize the json and check for errors
					if (obj != null) {
						if (errorCode == 0) {
							//check if fields exist
							if(obj["emailed"] != null && obj["emailed"].IsBoolean)
							{
								success = obj["emailed"].AsBool;
								if (success) {
									Settings.BackendEmailReceived++;
								}
								//else we haven't received it yet
								Dbg.Log("Emailed token rxd = " + success.ToString(), Color.green); 
							}
							else{
								//could not parse fields
								errorMessage = "JSON doesn't have appropriate fields";
								errorCode = Backend.API_ERROR_INVALID_JSON;
							}
						} //else we did have an error
					}

					if(String.IsNullOrEmpty(errorMessage))
					{
						respCallback(success);
					}else{
						errorCallback(errorCode, errorMessage);
					}
				}
				
				
			);

		}
		#endregion
	}
}
