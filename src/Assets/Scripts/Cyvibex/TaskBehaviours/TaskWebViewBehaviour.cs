/*
 * Shows the current lesson task in an embedded web view when the behaviour starts. It builds a
 * route fragment from the lesson's language, level and number and the task id, and creates the web
 * view object on first use. On macOS, Android and iOS it loads either a local index.html from
 * storage or the web client host, then injects a script that sets up a window.Unity bridge.
 * CleanUp destroys the web view and its GameObject.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Cyvibex.Utils;
using Cyvibex.L10n;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Tasks;
namespace Cyvibex.TaskBehaviours
{
	public class TaskWebViewBehaviour : TaskBehaviour
	{

		private GameObject webViewObj;
		private WebViewObject webView;

		void Start()
		{
			Debug.Log("TaskWebViewBehaviour.Start() called.");
			this.ShowWebView();
		}

		/// <summary>
		/// Destroys anything only if the web view was ever created.
		/// </summary>
		override public void CleanUp(bool isReplaying)
		{
			if (null != webView) {
				UnityEngine.Object.Destroy (webView);
				UnityEngine.Object.Destroy (webViewObj);
			}

		}

		private void OnDestroy()
		{
			Debug.Log("TaskWebViewBehaviour.OnDestroy() called.");
			this.HideWebView();
		}


		protected void ShowWebView()
		{
			Debug.Log("TaskBehaviour.ShowWebView()");
			DoShowWebView();
		}

		private void DoShowWebView()
		{
			Lesson currentLesson = Lesson.GetCurrent();
			Models.Tasks.Task currentTask = Models.Tasks.Task.CurrentTask;
			// Without both a current lesson and a current task nothing is shown.
			if (currentLesson == null || currentTask == null) {
				return;
			}


			// For example, language en, level 2, lesson 5 and task 7 give
			// #/en/level2/lessons/5/tasks/7.
			string fragment = "#/" + currentLesson.language + "/level" + currentLesson.level.ToString () + "/lessons/" +
			                                             currentLesson.number.ToString () + "/tasks/" + currentTask.taskId.ToString ();


			// lazy init
			if (null == webViewObj) {

				this.webViewObj = new GameObject("WebView");
				this.webView = this.webViewObj.AddComponent<WebViewObject>();
				// Only messages from the page are logged; the error, load and other callbacks are
				// left null.
				this.webView.Init(
					cb: delegate(string msg)
					{
						Debug.Log(string.Format("CallFromJS[{0}]", msg));
					},
					err: null,
					httpErr: null,
					ld: null,
					started: null,
					hooked: null,
					enableWKWebView: true
				);
				StartCoroutine(FixWebViewMargins());
				// NOTE: depending on the configuration, one might want to hide the WebView for now,
				// and show it by 'SetVisibility(true)' later.
				this.webView.SetVisibility(true);

				// Left inactive here and activated just below, so first and later calls end the
				// same way.
				this.webViewObj.SetActive(false);
			}

			// always show it
			this.webViewObj.SetActive(true);
			this.webView = this.webViewObj.GetComponent<WebViewObject>();


			// Defaults to the web client host; on the platforms below, a local copy replaces it
			// when index.html exists in Storage.directory.
			string url = "http://" + Storage.webclientHost + "/" + fragment;
			

			switch (Application.platform) {
				case RuntimePlatform.OSXPlayer:
					case RuntimePlatform.OSXEditor:
					case RuntimePlatform.Android:
					case RuntimePlatform.IPhonePlayer:
					{
						// Path for webclient disk, but not available on network
						if (System.IO.File.Exists(Storage.directory + "/index.html"))
				        {
       					  	url = "file://" + Storage.directory + "/index.html" + fragment;
				        }

						if (null == this.webViewObj) {
							Debug.Log ("WebView object is null!");
						}

						Debug.Log("Loading this URL into webview: " + url);
						this.webView.LoadURL(url);
	
						// The script acts only if window.Unity is not defined yet; on page load it
						// calls window.insideWebView(true), defines Unity.call to send messages
						// through a temporary iframe with a unity: URL, and sends LOADED.
						this.webView.EvaluateJS("if (!window.Unity) {window.addEventListener('load', function() {window.insideWebView(true);window.Unity = {call:function(msg) {var iframe = document.createElement('IFRAME');iframe.setAttribute('src', 'unity:' + msg);document.documentElement.appendChild(iframe);iframe.parentNode.removeChild(iframe);iframe = null;}};window.Unity.call('LOADED');}, false);}");
						break;
					}

		
				// On other platforms the web view object is still created and activated, but no
				// URL is loaded.
				default: {

						Debug.Log("Default action for ShowWebView, Application.platform: " + Application.platform.ToString());
					break;
				}

			}

		}
		protected void HideWebView()
		{
		}
		/// <summary>
		/// Waits 1.5 seconds and then ends.
		/// </summary>
		protected IEnumerator FixWebViewMargins()
		{
			yield return new WaitForSeconds (1.5f);
		}

		/// <summary>
		/// Shows a localized "WebView disabled" message and hides the loading indicator; needs a
		/// GameObject named Main that carries a Main component.
		/// </summary>
		void ShowWebViewDisabled () {
			MessageBox.Show (
					Localization.Translate("WebView disabled"),
				"WebView",
					0,
					"",
					false
			);
			GameObject.Find("Main").GetComponent<Main>().HideLoadingIndicator();
		}
	}
}
