/*
 * Loads a mini-game level object from one of four sources: an asset bundle downloaded with
 * UnityWebRequest, an asset bundle file on disk, a Resources prefab, or an object already in the
 * scene. Every route stores the level in gameLevelObj and ends in LoadGame. LoadGame parents the
 * level under the shared mini-game root, initializes LocalizationM with the game name and an
 * optional text asset, and calls InitControl on the main controller. The download route runs as a
 * coroutine and reports through a callback. The other routes finish synchronously and only log a
 * warning when they fail.
 */
namespace Friends2d {
	using System.Collections;
	using UnityEngine.UI;
	using UnityEngine.Networking;
	using DG.Tweening;
	using UnityEngine;
	public class LoadGameController : MCtrl
	{
		public delegate  void ProgressEventDelegate (float progress);
		/// <summary>
		/// Raised every frame while a remote bundle downloads, with
		/// UnityWebRequest.downloadProgress in the range 0 to 1.
		/// </summary>
		public static event ProgressEventDelegate ProgressEvent;
		/// <summary>
		/// Each load route sets this before LoadGame runs, and MainController reads it afterwards
		/// to find the tile map.
		/// </summary>
		[HideInInspector] public GameObject gameLevelObj;

		public void LoadFromUrl(string uri, string miniGameName,bool useMainMenu, System.Action<bool> callback) {
			StartCoroutine (InstantiateObject(uri, miniGameName, useMainMenu, callback));
		}

		/// <summary>
		/// Bundle file names are this prefix, an underscore and the lowercased game name, so on
		/// Android a game named "Forest" maps to "and_forest". Platforms not listed here, such as
		/// Linux, fall back to "win".
		/// </summary>
		public static string PlatformOSPrefix {
			get {
				string platformPrefix = string.Empty;
				string osPrefix = "win";
				switch (Application.platform) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					osPrefix = "osx";
					break;

				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					osPrefix = "win";
					break;

				case RuntimePlatform.IPhonePlayer:
					osPrefix = "ios";
					break;

				case RuntimePlatform.Android:
					osPrefix = "and";
					break;

				case RuntimePlatform.WebGLPlayer:
					osPrefix = "wgl";
					break;
				}

				// platformPrefix stays empty, so the result is just the OS code.
				return osPrefix + platformPrefix;
			}
		}

		IEnumerator InstantiateObject(string uri, string miniGameName, bool useMainMenu, System.Action<bool> callback) {
			if (string.IsNullOrEmpty(uri)) {
				uri = "file:///" + Application.streamingAssetsPath + "/" + PlatformOSPrefix + "_" + miniGameName.ToLower ();
			}
			// A crc of 0 tells Unity to skip the checksum check on the bundle.
			var request = UnityWebRequestAssetBundle.GetAssetBundle (uri : uri, crc : 0);
			request.SendWebRequest ();
			float downloadProgressLast = 0f;
			int progressRepetitionsNumber = 0;
			bool isSuccess = true;
			// Stall guard: the counter resets whenever progress moves. The load is abandoned after
			// more than 1000 frames in a row with unchanged progress, which is about 17 seconds at
			// the 60 fps target that MainController sets.
			while (!request.isDone) {
				ProgressEvent (request.downloadProgress);
				Debug.Log (yGreen ("LoadAssetBundle: " + request.downloadProgress));
				if (request.downloadProgress == downloadProgressLast) {
					if (++progressRepetitionsNumber > 1000) {
						isSuccess = false;
						break;
					}
				} else {
					downloadProgressLast = request.downloadProgress;
					progressRepetitionsNumber = 0;
				}

				yield return null;
			}

			// A stall counts as a failure even if the request might have finished later; the
			// callback receives false and nothing is instantiated.
			if (request.result != UnityWebRequest.Result.Success || !isSuccess) {
				Debug.LogError ("Download AssetBundle Error: " + request.error + (isSuccess ? string.Empty : " timeout exceeded!"));
				if (callback != null)
					callback(false);
				yield break;
			}

			AssetBundle assetBundle = null;
			try {
				assetBundle = DownloadHandlerAssetBundle.GetContent (request);
			} catch (System.Exception exc) {
				Debug.LogError ("Error processing downloaded bundle, exception follows...");
				Debug.LogException (exc);

				if (callback != null)
					callback(false);

				yield break;
			}

			// The level prefab must be the first asset name and the translations text the second.
			// Unlike the local loader, this route fails when the text asset is missing.
			var assetNames = assetBundle.GetAllAssetNames();
			var gameObjectAsset = assetBundle.LoadAsset<GameObject> (assetNames [0]);
			var translatesAsset = assetNames.Length > 1 ? assetBundle.LoadAsset<TextAsset> (assetNames [1]) : null;
			if(translatesAsset == null) {
				Debug.LogWarning("Not get Translate texts from AssetBundle! name = " + (assetNames.Length > 1 ? assetNames[1] : string.Empty));
			}
			if (gameObjectAsset == null || translatesAsset == null) {
				if (callback != null)
					callback(false);
				// Unload(true) also releases every asset already loaded from the bundle, since
				// nothing was instantiated from it.
				assetBundle.Unload (true);
				yield break;
			}
			gameLevelObj = Instantiate (gameObjectAsset); 
			gameLevelObj.name = gameObjectAsset.name;
		   

			LoadGame (miniGameName, useMainMenu, translatesAsset);				

			// Unload(false) frees the bundle's own data but keeps the assets already loaded, so
			// the instantiated level and the text asset stay usable.
			assetBundle.Unload (false);

			if (callback != null)
				callback(true);
		}
			
		/// <summary>
		/// Synchronous variant: it looks for the bundle file in path, or in StreamingAssets when
		/// path is empty, and returns whether the level was instantiated. A missing second asset is
		/// allowed here, because LocalizationM.Init then falls back to a Resources text file.
		/// </summary>
		public bool LoadFromAssetBundleLocaly(string miniGameName, bool useMainMenu, string path) {
			MCtrl.useMainMenu = useMainMenu;
			path = System.IO.Path.Combine(string.IsNullOrEmpty(path) ? Application.streamingAssetsPath : path, PlatformOSPrefix + "_" + miniGameName.ToLower());
			if (!System.IO.File.Exists(path) ) {
				Debug.LogWarning("AssetBundle not exist by path:" + path);
				return false;
			}
			var assetBundle = AssetBundle.LoadFromFile (path);
			if (assetBundle == null) {
				Debug.LogWarning("Wrong AssetBundle path:" + path);
				return false;
			}

			var assetNames = assetBundle.GetAllAssetNames();
			GameObject gameObjectAsset = assetBundle.LoadAsset<GameObject> (assetNames [0]);
			TextAsset translatesAsset = assetNames.Length > 1 ? assetBundle.LoadAsset<TextAsset> (assetNames [1]) : null;
			if(gameObjectAsset == null) {
				assetBundle.Unload (true);
				return false;
			}
			gameLevelObj = gameObjectAsset;
			gameLevelObj = Instantiate (gameLevelObj); 
			gameLevelObj.name = gameObjectAsset.name;
			LoadGame (miniGameName, useMainMenu, translatesAsset);			
			assetBundle.Unload (false);
			return true;
		}

		/// <summary>
		/// The game name is used as the Resources path; when no prefab is there, only a warning is
		/// logged.
		/// </summary>
		public void LoadGameFromPrefab(string miniGameName, bool useMainMenu) {
			var prefabGo = Resources.Load<GameObject> (miniGameName);
			if (prefabGo == null) {
				Debug.LogWarning ("Theris no prefab in Resources :" + miniGameName);
				return;
			}
			gameLevelObj = Instantiate (prefabGo); 
			gameLevelObj.name = prefabGo.name;

			LoadGame (miniGameName, useMainMenu);
		}

		/// <summary>
		/// Reuses a level object already in the scene under the game's name instead of
		/// instantiating one.
		/// </summary>
		public void LoadGameFromHierarchy(string miniGameName, bool useMainMenu) {
			gameLevelObj = GameObject.Find (miniGameName);
			if (gameLevelObj == null) {
				Debug.LogWarning ("Theris no  LevelObjExistInHierarchy!");
				return;
			}
			LoadGame (miniGameName, useMainMenu);
		}

		/// <summary>
		/// Localization is set up for the game before the main controller's InitControl starts
		/// scene setup. The level is parented under the mini-game root only when that root exists.
		/// </summary>
		void LoadGame(string miniGameName, bool useMainMenu, TextAsset textsAsset = null) {
			MCtrl.useMainMenu = useMainMenu;
			if (miniGameObj != null)
				gameLevelObj.transform.SetParent(miniGameObj.transform);
			

			LocalizationM.Init(miniGameName, textsAsset);
			mainController.InitControl ();
		}
	}
}
