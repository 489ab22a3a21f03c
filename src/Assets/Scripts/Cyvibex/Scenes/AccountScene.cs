/*
 * Shows an account web page inside a framed web view and saves what the page sends back into
 * PlayerPrefs. Start sizes the frame, stops audio and opens the view. DoShowWebView creates the
 * view once and routes every page message to ParseJavascript. LoadCachedPage builds a URL that
 * carries the stored profile values as query parameters, so the page opens pre-filled with what
 * earlier replies saved. A tap on the frame, or a "CloseWindow" message from the page, asks the
 * page for its data with getInfo() and then returns to the home scene. OnDestroy tears the view
 * down.
 */
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.IO;

namespace Cyvibex.Scenes
{
	/// <summary>
	/// Using this script as a main aspect of the scene is deprecated. It is used just as component in so many scenes, including account scene.
	/// </summary>

	public class AccountScene : GenericScene
	{
		string emailString;
		/// <summary>
		/// The host GameObject and the web view component on it are created together in
		/// DoShowWebView and destroyed together in OnDestroy.
		/// </summary>
		GameObject webViewObj;
		WebViewObject webView;
		string emailAddress;
		// Use this for initialization
		void Start () {
			// The frame fills the screen minus one padding on every side, so padding 10 on an
			// 800-wide screen gives a width of 780.
			var d = transform.Find("WhiteFrame").gameObject.GetComponent<WhiteFrame> ();
			d.SetDimensions(new Vector2(CyvibexController.ScreenWidth-CyvibexController.padding*2, CyvibexController.ScreenHeight-CyvibexController.padding*2), CyvibexController.padding);

			// Audio is stopped and unused assets are released before the web view opens on top of
			// the scene.
			CyvibexController.soundControl.StopAudio();
			Resources.UnloadUnusedAssets ();

			Debug.Log("AccountScene Start() called.");
			ShowWebView ();
		}

		void Update () 
		{
			if (Input.GetMouseButtonUp(0))
			{
				RaycastHit hit;
				// Only a release that lands on the object named "WhiteFrame" counts, and only
				// within RayDistance.
				if (Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance) && "WhiteFrame" == hit.collider.gameObject.name) {
					if (null != webView) {
						// The page's reply to getInfo() comes back through the Init callback into
						// ParseJavascript, so the fields can be stored even as the scene leaves.
						webView.EvaluateJS ("getInfo();");
					}
					CyvibexController.LoadHome (false);
				}
			}
		}

		void OnDestroy()
		{
			Debug.Log("AccountScene OnDestroy() called.");
			// The component and its host are destroyed only when the view was created, and the
			// host is removed as well as the component.
			if (null != webView)
			{
				Destroy(webView);
				Destroy(webViewObj);
			}
		}

		/// <summary>
		/// Shows the Web View account scene.
		/// </summary>
		protected void ShowWebView()
		{
			Debug.Log("AccountScene ShowWebView()");
			DoShowWebView();
		}

		private void DoShowWebView()
		{
			// The view is built only on the first call, and the Init callback hands each page
			// message to ParseJavascript; later calls just reactivate it and reload the page.
			if (null == webViewObj) {
				webViewObj = new GameObject ("WebView");
				webView = webViewObj.AddComponent<WebViewObject> ();
				webView.Init(cb: (msg) => { Debug.Log(string.Format("CallFromJS[{0}]", msg)); ParseJavascript(msg); });

				// Margins of twice the padding keep the page inside the white frame, which Start
				// insets by one padding.
				webView.SetMargins((int)CyvibexController.padding*2, (int)CyvibexController.padding*2, (int)CyvibexController.padding*2, (int)CyvibexController.padding*2); // checkerboxsize
				webView.SetVisibility(true);
			}
			webViewObj.SetActive(true);
			webView = webViewObj.GetComponent<WebViewObject>();
            // Android and the Apple platforms (iOS, macOS player and editor) load the same page;
            // any other platform only logs a message and shows nothing.
            if (Application.platform == RuntimePlatform.Android)
            {
                LoadCachedPage("account.html");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				LoadCachedPage("account.html");
			}
			else
				Debug.Log("Default action for ShowWebView, Application.platform: " + Application.platform);
		}

		/// <summary>
		/// Expects either "CloseWindow" or URL-style pairs such as
		/// "realname=A%20B&amp;email=a%40b". Each value is unescaped and stored in PlayerPrefs
		/// under its key.
		/// </summary>
		private void ParseJavascript(string javascript)
		{
			if (javascript == "")
			{
				Debug.Log("Empty response in ParseJavascript()");
				return;
			}

			// Get account information from webview javascript
			// This information is used to populate Profile window in-game
			if  ( javascript.Equals("CloseWindow") )
			{
				webView.EvaluateJS ("getInfo();");
				CyvibexController.LoadHome (false);
				return;
			}

			// For "realname=A%20B&email=a%40b" this stores realname "A B" and email "a@b", and it
			// also stores "a@b" under "email-results-to".
			var parms = javascript.Split('&');
			foreach (var parm in parms)
			{
				var keyValue = parm.Split('=');
				var key = keyValue[0];
				var value = WWW.UnEscapeURL(keyValue[1]);
				Debug.Log("Saving Account Info: " + key + " = " + value);

				PlayerPrefs.SetString(key, value);
				if (key == "email")
					PlayerPrefs.SetString ("email-results-to", value);
			}
		}

		/// <summary>
		/// Loads the cached page.
		/// </summary>
		/// <param name="htmlPage">Html page.</param>
		private void LoadCachedPage(string htmlPage)
		{
			// we will need to escape the language string in some cases
			// like if it is a schottish dialect (gla)
			var lang = WWW.EscapeURL(PlayerPrefs.GetString("language"));
			// Each stored profile value is escaped so that spaces, '@' and '&' cannot break the
			// query string.
			var realname = WWW.EscapeURL(PlayerPrefs.GetString("realname"));
			var email = WWW.EscapeURL(PlayerPrefs.GetString("email"));
			var age = WWW.EscapeURL(PlayerPrefs.GetString("age"));
			var country = WWW.EscapeURL(PlayerPrefs.GetString("country"));

            // Only non-empty values are added; lang comes first and has no '&'. For example, lang
            // "en" and email "a@b" give "?lang=en&email=a%40b", and with every value empty the
            // query is just "?".
            lang = (lang.Length>0) ?  ("lang="+lang) : "";
            realname = (realname.Length>0) ? "&realname="+realname : "";
            email = (email.Length>0) ? "&email="+email : "";
            age = (age.Length>0) ? "&age="+age : "";
            country = (country.Length>0) ? "&country="+country : "";
            
			var parms = "?" + lang + realname + email + age + country; 
            // Adding a leading slash lets the same path join both Storage.directory and the remote
            // host.
            if(!htmlPage.StartsWith("/")) htmlPage = "/" + htmlPage;
			var fullFilePath = Storage.directory + htmlPage;
			Debug.Log(fullFilePath);
			string url;

			// A copy cached under Storage.directory is preferred; otherwise the page is fetched
			// from the remote site with the same path and parameters.
			if (System.IO.File.Exists(fullFilePath)) {
				url = "file://" + fullFilePath + parms;
			} else {
				url = "https://www.learning-portal.example" + htmlPage + parms;
			}

			// LoadURL needs the component, so the method stops here if the host object was never
			// created.
			if (null == webViewObj) {
				Debug.Log("WebView object is null!");
				return;
			}

			Debug.Log("Loading this URL into webview: "+ url);

			webView.LoadURL(url);
		}

		/// <summary>
		/// Shows the web view that was disabled.
		/// </summary>
		private void ShowWebViewDisabled()
		{
			// Shows a localized notice, hides the loading indicator and logs the stored profile
			// fields.
			MessageBox.Show ("WebView", Localization.Translate("WebView disabled"), 0, "", false);
			CyvibexController.mainScript.HideLoadingIndicator ();
			Debug.Log(PlayerPrefs.GetString("realname"));
			Debug.Log(PlayerPrefs.GetString("email"));
			Debug.Log(PlayerPrefs.GetString("age"));
			Debug.Log(PlayerPrefs.GetString("country"));
		}

		private void SaveEmail()
		{
			// Asks the page for its data; the reply is stored by ParseJavascript through the Init
			// callback.
			webView.EvaluateJS ("getInfo();");
		}
	}
}
