/*
 * Shows a full-screen consent overlay with Reject and Accept buttons, and an embedded web view
 * that loads a page with stored profile values in its query string. The Instance property builds
 * the object lazily and lays out the overlay and buttons, and callers then register a callback and
 * call ShowWebView. Update reports the button press through the callback as true or false and
 * destroys the object, which also removes the web view. Messages from the page's JavaScript are
 * parsed into PlayerPrefs, which later page loads read back as query parameters.
 */
using DG.Tweening;
using Firebase.Auth;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using System;
using UnityEngine;

namespace Cyvibex.Scenes {
	public class PrivacyScene : GenericScene {
		GameObject webViewObj;
		WebViewObject webView;
		static PrivacyScene instance;
		/// <summary>
		/// Unity's overloaded null check treats a destroyed instance as null, so after Update
		/// destroys the scene, the next access builds a fresh object.
		/// </summary>
		public static PrivacyScene Instance {
			get {
				if ( instance == null ) {
					GameObject go = new( "PrivacyScene" );
					go.transform.SetParent( CyvibexController.objectsTrf );
					instance = go.AddComponent<PrivacyScene>();
					instance.CreateObj();
				} return instance;
			}
		}
		void CreateObj() {
			float padding = CyvibexController.padding;
			Vector2 overlaySize = new Vector2( CyvibexController.ScreenWidth+padding, CyvibexController.ScreenHeight );
			transform.localPosition= new Vector3( 0, 0, CyvibexController.dialogPosZ + padding*1.5f );
			TaskUtils.CreateOverlay( transform, overlaySize, new Color( 0, 0, 0, 0.7f ), "WebViewObj", true, true );

			Vector2 buttonSize = new Vector2( 200, 64 );
			// Both buttons sit at the bottom edge, 64 high and 200 wide, and their centre is inset
			// by padding plus half their size. Reject is on the left, Accept on the right, and
			// both are nudged slightly toward the camera.
			cancelButtonScrt = ButtonS_UI.CreateButtonS( transform, new Vector3( -CyvibexController.ScreenWidth/2 + padding + buttonSize.x/2, -CyvibexController.ScreenHeight/2 + padding + buttonSize.y/2, -padding / 10 ), CyvibexController.ButtonTypes.NoIcon, buttonSize, CyvibexController.ButtonColors.Red, Localization.Translate( "Reject" ), 0, 45 );
            doneButtonScrt = ButtonS_UI.CreateButtonS( transform, new Vector3(  CyvibexController.ScreenWidth/2 - padding - buttonSize.x/2, -CyvibexController.ScreenHeight/2 + padding + buttonSize.y/2, -padding / 10 ), CyvibexController.ButtonTypes.NoIcon, buttonSize, CyvibexController.ButtonColors.Blue, Localization.Translate( "Accept" ), 0, 45 );
        }
		ButtonS_UI cancelButtonScrt, doneButtonScrt;
		Action<bool> OnDoneEvent;
		/// <summary>
		/// This assigns the callback rather than adding to it, so only the last subscriber is
		/// called.
		/// </summary>
		public void SubscribeToDoneEvent( Action<bool> callback ) { OnDoneEvent = callback; }
		void Update() {
			// Accept is checked first, so if both buttons report a release in the same frame, only
			// true is sent.
			if ( doneButtonScrt != null && doneButtonScrt.IsUpCheckOnce ) {
				OnDoneEvent?.Invoke( true );
				Destroy( gameObject );
				return;
			}
			if ( cancelButtonScrt != null && cancelButtonScrt.IsUpCheckOnce ) {
				OnDoneEvent?.Invoke( false );
				Destroy( gameObject );
			}
		}
		void OnDestroy () {
			if ( null != webView ) {
				Destroy( webView );
				Destroy( webViewObj );
			}
		}
		public void ShowWebView( string htmlPage ) {
			Debug.Log( "TaskBehaviour.ShowWebView()" );
			DoShowWebView( htmlPage );
		}
		#region WebView
	    /// <summary>
	    /// The web view is created only once per scene object. If Init throws, the whole scene is
	    /// scheduled for destruction, but Destroy is deferred, so loading still runs and falls back
	    /// to opening the URL externally.
	    /// </summary>
	    void DoShowWebView( string htmlPage ) {
			if ( null == webViewObj ) {
				webViewObj = new( "WebView" );
				webViewObj.transform.SetParent( transform );
				webView = webViewObj.AddComponent<WebViewObject>();
			
				// WebView Unity plugin trigger SIGABRT
				// https://github.com/Unity-Technologies/uGUI/issues/28#issuecomment-568196425
				try {
					webView.Init( cb: ( msg ) => {
						Debug.Log( $"CallFromJS[{msg}]" );
						ParseJavascript( msg );
					} );
					// The cast binds before the multiplication, so the bottom margin is the
					// truncated padding times 20. A padding of 10.7 gives 10 on three sides and
					// 200 at the bottom.
					webView.SetMargins( ( int )CyvibexController.padding, ( int )CyvibexController.padding, ( int )CyvibexController.padding, ( int )CyvibexController.padding*20 );
					webView.SetVisibility( true );
					webViewObj.SetActive( true );
				} catch ( Exception e ) {
					Debug.LogError( "Error webView.Init: " + e.Message );
					if ( null != webViewObj ) {
						Destroy( webViewObj );
						webViewObj = null;
						Destroy( gameObject );
					}
				}
			} else {
				// assuming you're coming back with a newly created webview object:
				webView = webViewObj.GetComponent<WebViewObject>();
				webViewObj.SetActive( true );
			}
        	
			// Every platform loads the cached page; the default branch only adds a log line.
			switch ( Application.platform ) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					LoadCachedPage( htmlPage );
					break;
				default:
					LoadCachedPage( htmlPage );
					Debug.Log( "Default action for ShowWebView, Application.platform: "+ Application.platform );
					break;
			}
		}
        void ParseJavascript( string javascript ) {
			if ( "" == javascript ) {
				Debug.Log( "Empty response in ParseJavascript()" );
				return;
            }

			// A close message asks the page to run getInfo, then goes back home whether or not
			// that call succeeded.
			if ( "CloseWindow" == javascript ) {
				try { 
					if ( null != webView ) webView.EvaluateJS( "getInfo();" );
				} catch ( Exception e ) {
					Debug.LogError( "Error webView.EvaluateJS: " + e.Message );
					if ( null != webViewObj ) {
						Destroy( webViewObj );
						webViewObj = null;
					}
				}
				CyvibexController.LoadHome(false);
				return;
			}
        
			// The input is parsed as key=value pairs joined by '&'. For "email=a%40b&age=7", email
			// and email-results-to are set to "a@b" and age to "7". A part with no '=' is skipped,
			// and text after a second '=' is dropped.
			foreach ( string set in javascript.Split( '&' ) ) {
				// to the left of the '=' is the name of the info:
				string[] pair = set.Split( '=' );
				if ( pair.Length < 2 ) continue;
				string key = pair[0];

				// the right is the value of it:
				string value = WWW.UnEscapeURL( pair[1] );
				Debug.Log( "Saving Account Info: " + key + " = " + value );
				PlayerPrefs.SetString( key, value );

				// if this is for email, save a replica for email-results-to
				if ( "email" == key )
					PlayerPrefs.SetString( "email-results-to", value );
			}
		}
		void LoadCachedPage( string htmlPage ) {
			string url;
			string lang = WWW.EscapeURL( PlayerPrefs.GetString( "language" ) );
			string realname = WWW.EscapeURL( PlayerPrefs.GetString( "realname" ) );
			string email = WWW.EscapeURL( PlayerPrefs.GetString( "email" ) );
			string age = WWW.EscapeURL( PlayerPrefs.GetString( "age" ) );
			string country = WWW.EscapeURL( PlayerPrefs.GetString( "country" ) );

			// Only lang has no leading '&'. If lang is empty but email is set, the query is
			// "?&email=..."; if all are empty, it is just "?".
			lang = lang.Length > 0 ? "lang=" + lang : "";
			realname = realname.Length > 0 ? "&realname=" + realname : "";
			email = email.Length > 0 ? "&email=" + email : "";
			age = age.Length > 0 ? "&age=" + age : "";
			country = country.Length > 0 ? "&country=" + country : "";

			string parameters = "?" + lang + realname + email + age + country;

			// make sure starts with slash
			if ( !htmlPage.StartsWith( "/" ) ) htmlPage = "/" + htmlPage;
        
			string cacheFile = Storage.directory + htmlPage;
			Debug.Log( cacheFile );

			// A copy under the storage directory is preferred; otherwise the same path is loaded
			// from the remote site with the same parameters.
			if ( System.IO.File.Exists( cacheFile ) ) {
				url = "file://" + cacheFile + parameters;
			} else {
				url = "https://www.kids-learning.example" + htmlPage + parameters;
			}
			// If there is no web view, for instance after a failed Init, the page opens in the
			// system's browser instead.
			if ( null == webViewObj ) {
				Debug.Log( "WebView object is null!" );
				Application.OpenURL( url );
				return;
			}

			Debug.Log( "Loading this URL into webview: " + url );
			try { 
				if ( null != webView ) webView.LoadURL( url );
			} catch ( Exception e ) {
				Debug.LogError( "Error webView.LoadURL(" + url + ")" + e.Message );
				if ( null != webViewObj ) {
					Destroy( webViewObj );
					webViewObj = null;
				}
			}
		}
        #endregion
	}
}
