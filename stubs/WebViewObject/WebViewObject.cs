// Stands in for unity-webview's WebViewObject: keeps its callbacks, margins, visibility and the scripts it was asked to run; a LoadURL really reads the address (file or HTTP) and calls back started/loaded or the error callbacks; nothing is shown and no JavaScript runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public partial class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string msg);

	static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

	Callback onJS, onError, onHttpError, onLoaded, onStarted, onHooked;
	bool initialized;
	bool visibility;
	int marginLeft, marginTop, marginRight, marginBottom;
	string url;
	Task<(string error, int status)> pendingLoad;
	string pendingUrl;
	readonly List<string> evaluatedScripts = new List<string>();

	public bool IsInitialized { get { return initialized; } }
	public string Url { get { return url; } }
	/// <summary>The scripts EvaluateJS was given, in order (no JavaScript engine runs them).</summary>
	public IList<string> EvaluatedScripts { get { return evaluatedScripts; } }

	/// <summary>
	/// enableWKWebView is ignored here, whereas unity-webview reads it on iOS to choose WKWebView.
	/// </summary>
	public void Init(Callback cb = null, Callback err = null, Callback httpErr = null, Callback ld = null, Callback started = null, Callback hooked = null, bool enableWKWebView = true)
	{
		onJS = cb;
		onError = err;
		onHttpError = httpErr;
		onLoaded = ld;
		onStarted = started;
		onHooked = hooked;
		initialized = true;
	}

	/// <summary>Starts reading the address; the callbacks come on a later frame: started, then loaded, or err (unreachable) / httpErr (status 400 and up).</summary>
	public void LoadURL(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		this.url = url;
		pendingUrl = url;
		pendingLoad = Fetch(url);
	}

	static async Task<(string error, int status)> Fetch(string url)
	{
		try
		{
			Uri uri = new Uri(url);
			if (uri.IsFile)
			{
				return File.Exists(uri.LocalPath) || Directory.Exists(uri.LocalPath) ? (null, 200) : ("File not found: " + uri.LocalPath, 0);
			}
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			{
				return ("Unsupported URL: " + url, 0);
			}
			using (HttpResponseMessage response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
			{
				return (null, (int)response.StatusCode);
			}
		}
		catch (Exception e)
		{
			return (e.Message, 0);
		}
	}

	void Update()
	{
		if (pendingLoad == null || !pendingLoad.IsCompleted)
		{
			return;
		}
		var result = pendingLoad.Result;
		string loadedUrl = pendingUrl;
		pendingLoad = null;
		pendingUrl = null;
		if (result.error != null)
		{
			onError?.Invoke(result.error);
			return;
		}
		onStarted?.Invoke(loadedUrl);
		if (result.status >= 400)
		{
			onHttpError?.Invoke(result.status.ToString());
			return;
		}
		onLoaded?.Invoke(loadedUrl);
	}

	public void EvaluateJS(string js)
	{
		evaluatedScripts.Add(js);
	}

	public void SetMargins(int left, int top, int right, int bottom, bool relative = false)
	{
		marginLeft = left;
		marginTop = top;
		marginRight = right;
		marginBottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		visibility = v;
	}

	public bool GetVisibility()
	{
		return visibility;
	}

	void OnDestroy()
	{
		pendingLoad = null;
		initialized = false;
	}
}
