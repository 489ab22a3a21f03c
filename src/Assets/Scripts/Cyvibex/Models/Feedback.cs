/*
 * A single shared Feedback instance, reached through Current, holds text, rating and optional
 * lesson and task ids, and Send posts them to the backend feedback endpoint. Send first makes sure
 * a session exists. With no session key it logs in and then sends. With a key it sends, and on
 * error codes 10, 11 or 38 it clears the key, logs in again and retries once. DoSend builds the
 * form fields, reads the JSON reply, and maps an empty reply to code 90 and a parse failure to
 * code 91. The fields persist on the shared instance, so values set for one send carry over to the
 * next unless they are overwritten.
 */
using System.Collections.Generic;
using Cyvibex.Common;
using Cyvibex.Net;
using static Cyvibex.Net.Backend;
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models
{
    /// <summary>
    /// Feedback model & feedback sender class.
    /// Use only Feedback.Current.Send(..)!
    /// </summary>
    public class Feedback
    {
        /// <summary>Text feedback message.</summary>
        public string text;
        /// <summary>Rating feedback message.</summary>
        public string rating;

        /// <summary>
        /// Created lazily by Current and then reused for every send.
        /// </summary>
        private static Feedback currentFeedback_;

        private readonly string feedbackUrl = "/api/feedback";
        /// <summary>
        /// Sets lessonId for sending feedbacks with contextual informations
        /// </summary>
        public int lesson_id = -1;
        /// <summary>
        /// Sets taskId for sending feedbacks with contextual informations
        /// </summary>
        public int task_id = -1;

        /// <summary>
        /// Private so that all callers go through Current.
        /// </summary>
        private Feedback() { }

        public static Feedback Current
        {
            get
            {
                if (currentFeedback_ == null)
                {
                    // Creation of a single Feedback object.
                    currentFeedback_ = new Feedback();
                }

                return currentFeedback_;
            }
        }

        /// <summary>
        /// Sends feedback (text or rating) to the server.
        /// It has to be filled in before calling this method.
        /// </summary>
        public void Send(VoidCallback successCallback, ErrorCallback errorCallback)
        {
            Account account = Account.Current;
            // A null or empty key triggers a login first; if the login fails, the caller's
            // errorCallback gets the login error.
            if (string.IsNullOrEmpty(Settings.SessionKey))
            {
                account.LogIn(delegate
                {
                    DoSend(successCallback, errorCallback);
                },
                delegate (int errorCode, string errorMessage)
                {
                    errorCallback.Invoke(errorCode, errorMessage);
                    Debug.Log("Tried to log in while synchronizing, error message: “" + errorMessage + "”.");
                });
            }
            else
            {
                DoSend(successCallback,
                    delegate (int errorCode, string errorMessage)
                    {
                        // The retry passes the caller's own errorCallback, so a second session
                        // error is reported instead of retried again.
                        if (errorCode == 10 || errorCode == 11 || errorCode == 38)
                        {
                            // ... session was invalid, acquire it and retry:
                            Settings.SessionKey = null;
                            account.LogIn(delegate
                            {
                                DoSend(successCallback, errorCallback);
                            },
                            delegate (int errorCode_, string errorMessage_)
                            {
                                Debug.Log("Session key was invalid, failed to log in again: “" + errorMessage_ + "”.");
                                errorCallback.Invoke(errorCode_, errorMessage_);
                            });
                        }
                        else
                        {
                            Debug.Log("In Feedback.Send(), error message: “" + errorMessage + "”.");
                            errorCallback.Invoke(errorCode, errorMessage);
                        }
                    });
            }
        }

        private void DoSend(VoidCallback successCallback, ErrorCallback errorCallback)
        {
            Debug.Log("Started senf feedback.");

            Dictionary<string, string> feedbackArgs = new Dictionary<string, string>();
            feedbackArgs["session_key"] = Settings.SessionKey;
            // The type is "rating" whenever rating is non-empty, otherwise "default"; text and
            // rating can both be sent in one request.
            feedbackArgs["feedback_type"] = string.IsNullOrEmpty(rating) ? "default" : "rating";

            if (!string.IsNullOrEmpty(text))
                feedbackArgs["text"] = text;
            if (!string.IsNullOrEmpty(rating))
                feedbackArgs["ratingJson"] = rating;
            // The default of -1 leaves the id out of the request; 0 and above are sent.
            if (lesson_id > -1)
                feedbackArgs["lesson_id"] = lesson_id.ToString();
            if (task_id > -1)
                feedbackArgs["task_id"] = task_id.ToString();

            // Optional information with necessary JSON for appeal:
            feedbackArgs["userJson"] = "{\"level\":" + Settings.LevelOfDifficulty.ToString() + "}";

            feedbackArgs["language"] = Settings.Language;
            feedbackArgs["sysLanguage"] = PlatformAPIs.getLocale();

            Backend.SendPostRequest(feedbackUrl, feedbackArgs,
                delegate (string json) // on success
                {
                    string errorMessage = null;
                    int errorCode = -1;

                    if (!string.IsNullOrEmpty(json))
                    {
                        Debug.Log("Feedback response: “" + json + "”.");

                        JSONNode response = null;

                        try
                        {
                            response = JSONNode.Parse(json);
                        }
                        catch (System.Exception e)
                        {
                            errorMessage = "Cannot parse JSON: “" + e.Message + "”.";
                            errorCode = 91;
                        }

                        if (response != null)
                        {
                            // The code is read as a float and truncated. In SimpleJSON a reply
                            // without error_code reads as 0 and counts as success.
                            errorCode = (int)response["error_code"].AsFloat;

                            errorMessage = response["error_message"].Value;
                        }
                    }
                    else
                    {
                        errorCode = 90;
                        errorMessage = "No JSON received.";
                    }

                    // A message that still has no code is reported as 99.
                    if (errorMessage != null && errorCode == -1)
                        errorCode = 99;

                    // Codes of 0 or below count as success. Example: {"error_code":0} calls
                    // successCallback, while {"error_code":10} calls the error callback, which in
                    // Send leads to a new login.
                    if (errorCode > 0) // Backend error or some parse problem!
                    {
                        errorCallback.Invoke(errorCode, errorMessage);
                    }
                    else // Success with NO ERROR:
                    {
                        successCallback.Invoke();
                    }
                });
        }

        /// <summary>Sends all available feedback info (direct)</summary>
        public void SendFeedback(string feedbackText, int lessonId, int taskId, string ratingJson = "")
        {
            // All four fields are overwritten so that values from an earlier send do not leak in;
            // the empty default rating makes the type "default".
            text = feedbackText;
            rating = ratingJson;
            lesson_id = lessonId;
            task_id = taskId;
            Send(() =>
            {
                Debug.Log("Feedback sent!");
            }, (code, message) =>
            {
                Debug.LogWarning("Some error occurred while sending feeback! :" + message);
            });
        }

    }
}
