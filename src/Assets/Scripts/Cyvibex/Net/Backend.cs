using UnityEngine;
using System;
using System.Collections.Generic;


namespace Cyvibex.Net {

    public class Backend {
        public const int API_ERROR_SESSION_EXPIRED = 10;
        public const int API_ERROR_SESSION_NOT_FOUND = 11;	//API doesn't know about current session id
        
        public const int API_ERROR_CANNOT_CREATE_ACCOUNT = 25;  // user has incorrect/missing data 
        public const int API_ERROR_ACCOUNT_NOT_FOUND = 26;      // user account not found, need registration
        
        public const int API_ERROR_EMPTY_JSON = 90;             // JSON response is empty
        public const int API_ERROR_INVALID_JSON = 91;           // JSON incorrect format. Some error in API response
        public const int API_ERROR_NO_SESSION_KEY_RECEIVED = 92;// API did not send us session id
        
        public const int API_ERROR_UNKNOWN = 99;
        public const int API_ERROR_SESSION_INVALID = 38;        // only for login/registration

        public static string ApiHost {
            get {
                return Cyvibex.IO.Storage.ApiHost;
            }
        }
        // POST request
        public static void SendPostRequest(string path, Dictionary<string, string> data, StringCallback callback) {
            // Each request gets its own RequestScript component, so its coroutine runs
            // independently of other requests.
            RequestScript.InstantiateRequest().StartPostRequest(UrlFromPath(path), data, callback);
        }
        public static void SendPostRequest(string path, WWWForm form, StringCallback callback) {
            RequestScript.InstantiateRequest().StartPostRequest(UrlFromPath(path), form, callback);
        }
        
        private static string UrlFromPath(string path) {
            var protocol = "https";
            if (ApiHost.IndexOf("local") >= 0 ) {
                protocol = "http";
        
            }
            return protocol + "://" + ApiHost + path;
    
        }
        
        // Callback declaration
        public delegate void StringCallback(string str);
        public delegate void VoidCallback();
        public delegate void BoolCallback(bool res);
        public delegate void ErrorCallback(int errorCode, string errorMessage);
        public delegate void ErrorCallback2(int errorCode, string errorMessage, string contextMessage);
        
    }
    
    // Empty GameObject, used to send a POST request (respects C# callbacks but not static ones)
    public class RequestScript : MonoBehaviour {
        void Start () {
        }

        public static RequestScript InstantiateRequest() {
            var go = new GameObject ();
            go.name = "Request being sent";
            // The new object is parented under CyvibexController.tempObj, which must exist before
            // any request is sent.
            go.transform.parent = CyvibexController.tempObj.transform;
            return go.AddComponent<RequestScript>();
        }
    
        public void StartPostRequest(string url, Dictionary<string, string> data, Backend.StringCallback callback) {
            StartCoroutine(DoPostRequest(url, data, callback)); //setting coroutines through string name is veeeeeery evil! If single one fails, all die.
        }
    
        public void StartPostRequest(string url, WWWForm form, Backend.StringCallback callback) {
            StartCoroutine(DoPostRequest(url, form, callback)); //setting coroutines through string name is veeeeeery evil! If single one fails, all die.
        }

        /// <summary>
        /// Copies every entry into a WWWForm and then waits for the form-based request, so both
        /// overloads share one path.
        /// </summary>
        private System.Collections.IEnumerator DoPostRequest(string url, Dictionary<string, string> data, Backend.StringCallback callback) {

            var form = new WWWForm();
            foreach(var key in data.Keys) {
                form.AddField(key, data[key]);
            }

            yield return StartCoroutine(DoPostRequest(url, form, callback));
        }

        private System.Collections.IEnumerator DoPostRequest(string url, WWWForm form, Backend.StringCallback callback) {
            var www = new WWW(url, form);
            // Suspends the coroutine until the download finishes or fails.
            yield return www;

            // callback gets the response text on success and null on error, so callers must handle
            // null.
            if (string.IsNullOrEmpty (www.error)) {
                callback(www.text);
            } else {
                Debug.Log("Error while sending request to “" + url + "”: “" + www.error + "”.");
                callback(null);
            }
    
        }
    
    }
}
