/*
 * Starts and tears down a mini-game. A caller either uses LoadMiniGame, which builds a root object
 * and a MainController from a prefab, or places the controller in a scene with isHierarchy set, so
 * that Awake starts it. Init stores settings in MCtrl's static fields, finds or creates the main
 * menu, and hands loading to a LoadGameController, which calls InitControl once the level exists.
 * InitControl sets up audio and the menu, and after a short delay gives the camera its tile map
 * bounds. Exit and save results are reported through single static callbacks.
 */
namespace Friends2d {
	using System.Collections;
	using System.Collections.Generic;
    using DG.Tweening;
	using UnityEngine;
	using Cyvibex;
	using Cyvibex.Common;

	public class MainController : MCtrl {
		public string miniGameName = "";
		public bool isHierarchy;
		public bool LoadFromAssetBundle;
		public bool useMainMenu;
		public bool isDebugMode;
		public bool isBgr = false;
		public bool DisableAudioListener = false;
		private const bool isNeedLeaveBoomEffectInFIeld = false;

		public float accelWizard = 1f;
		public float accelWizardDef = 1f;
		public float accelWizardExt= 3f;

		private LoadGameController loadGameController;

		public static System.Action OnSaveNewResult;
		/// <summary>
		/// Only one subscriber is kept: the Subscribe methods assign rather than add, so a second
		/// subscription replaces the first.
		/// </summary>
		private static System.Action<bool/*isSuccess*/, int/*score*/> OnExit;
	    /// <summary>
	    /// Init resets this flag and SetGameFinished sets it; its value at exit is passed to the
	    /// exit callback.
	    /// </summary>
	    public static bool isGameFinished = false;
        

        /// <summary>
        /// Entry point for callers outside the scene. Everything is created under a new MiniGameObj
        /// root, so ExitFromGame can remove the whole game by destroying that root. The
        /// MainController prefab must exist at Resources/Prefabs/MainController.
        /// </summary>
        public static void LoadMiniGame(bool LoadFromAssetBundle, bool useMainMenu, string miniGameName, string url = "", bool isDebugMode = false, int difficultyLevel = 0, System.Action<bool> callback = null) {

			miniGameObj = new GameObject ("MiniGameObj");
            GameObject mainObjPrefab =  Resources.Load<GameObject> ("Prefabs/MainController");
			var controller = Object.Instantiate (mainObjPrefab, miniGameObj.transform).GetComponent<MainController> ();
			    
			controller.Init (LoadFromAssetBundle, useMainMenu, miniGameName, isDebugMode, difficultyLevel, url, callback);
		}

		/// <summary>
		/// Sets the target frame rate to 60 and turns on auto-rotation; OnDestroy reverses the
		/// rotation and orientation-handler changes.
		/// </summary>
		void Awake() {

			Application.targetFrameRate = 60;
            CyvibexController.SetScreenAutoRotation(true);
			if (CyvibexController._OrientationHandler != null) 
				CyvibexController._OrientationHandler.isEnable = false;

			if(string.IsNullOrEmpty(CyvibexController.FontPrefabName))
				CyvibexController.InitFontPref ();

			// Only scene-placed controllers initialize here, using their inspector values;
			// instances created by LoadMiniGame are initialized by that method instead.
			if (isHierarchy) {
				Init (LoadFromAssetBundle, useMainMenu, miniGameName, isDebugMode);
			}
			
		}
		#region INIT_MINI_GAME
		void OnDestroy() {
            CyvibexController.SetScreenAutoRotation(false);
			if (CyvibexController._OrientationHandler != null)
				CyvibexController._OrientationHandler.isEnable = true;
		}

		#region INIT
		private void Init(bool LoadFromAssetBundle, bool useMainMenu, string miniGameName, bool isDebugMode = false, int difficultyLevel = 0, string url = "", System.Action<bool> callback = null) {
			
			mainController = this;
			MCtrl.useMainMenu = useMainMenu;
			MCtrl.isDebugMode = isDebugMode;
			MCtrl.miniGameName = miniGameName;
			// The incoming level is zero-based and shifted by one, with 5 clamped to 4, so 0
			// becomes 1 and 4 becomes 4. The coefficient uses the unshifted value: 4 gives 2, 3
			// gives 1.6, 2 gives 1.3 and anything else gives 1.
			MCtrl.difficultyLevel = difficultyLevel + 1;
			if (MCtrl.difficultyLevel == 5) MCtrl.difficultyLevel = 4;
            dificultyCoef = difficultyLevel == 4 ? 2f : (difficultyLevel == 3 ? 1.6f : (difficultyLevel == 2 ? 1.3f : 1f));

            print(yCyan("====> difficultyLevel = " + difficultyLevel));
			MCtrl.blueColor = HexToColor ("000080");
			MCtrl.defColor = HexToColor ("#8482ff");
			MCtrl.overColor = HexToColor ("#ff8000");
			MCtrl.selColor = Color.cyan;
	        isGameFinished = false;
			if (useMainMenu)
			{
				// The menu is looked up first under the root, then anywhere in the scene, and is
				// instantiated from Resources only when neither search finds it.
				Transform mmTrfContainer = miniGameObj != null ? miniGameObj.transform.Find("MainMenu") : null;
				GameObject mainMenuGO = mmTrfContainer != null ? mmTrfContainer.gameObject : GameObject.Find("MainMenu");
				if (mainMenuGO == null) {
					mainMenuGO = Object.Instantiate (Resources.Load<GameObject> ("Prefabs/MainMenu"));
				}
				if (mmTrfContainer != null) {
					mainMenuGO.transform.SetParent(mmTrfContainer);
				}

                mainMenu = mainMenuGO.GetComponent<MainMenu>();
                mainMenu.gameObject.AddComponent<MainMenuCamera>().Init();
			}
			// This check runs before any level is loaded, so only an object already in the scene
			// counts.
			var isLevelObjInHierarchy = GameObject.Find(miniGameName) != null;

			loadGameController = gameObject.AddComponent<LoadGameController> ();
			if (LoadFromAssetBundle) {
				// A URL without "http" is treated as a local folder that holds the bundle file,
				// and an empty one means StreamingAssets. Only an http URL goes through the
				// asynchronous download, whose callback arrives later.
				if (string.IsNullOrEmpty (url) || !url.Contains ("http")) {
					var isSuccsees = loadGameController.LoadFromAssetBundleLocaly (miniGameName, useMainMenu, string.IsNullOrEmpty(url) ? string.Empty : url);
					if (callback != null)
						callback(isSuccsees);
				} else {
					loadGameController.LoadFromUrl (url, miniGameName, useMainMenu, (isSucsees) => {
						if (callback != null)
							callback(isSucsees);
					});
				}

			} else {
				// Both non-bundle routes are synchronous and report true to the callback right
				// after the load call.
				if (isLevelObjInHierarchy) {
					loadGameController.LoadGameFromHierarchy (miniGameName, useMainMenu);

					if (callback != null)
						callback (true);
				} else {
					loadGameController.LoadGameFromPrefab (miniGameName, useMainMenu);

					if (callback != null)
						callback (true);
				}
			}

		}

		#endregion

		/// <summary>
		/// LoadGameController calls this after the level exists. Objects named "Friends" and
		/// "Trash" must be in the scene at this point, or their transforms cannot be read.
		/// </summary>
		public void InitControl () {
           
			audCrl = gameObject.AddComponent<AudioControl>(); //Инициюем контроллер звука на сцене
            audCrl.Init ();
			
			if (mainMenu != null)
			{
				// The menu is shown only when it was requested and the game has not started yet;
				// otherwise it is hidden.
				if (useMainMenu && !isGameStart)
					mainMenu.Show(isNeedLeaveBoomEffectInFIeld);
				else
					mainMenu.Hide();
			}
			else
			{
				// With no menu, the game starts unpaused with the follow camera enabled.
				IsGamePause = false;
				if (f_camera != null)
					f_camera.enabled = true;
			}

			FriendsTrf = GameObject.Find ("Friends").transform;
			TrashTrf = GameObject.Find ("Trash").transform;
			// An empty field, as on controllers created through LoadMiniGame, falls back to the
			// static game name set in Init.
			StartCoroutine (InitTileMap (string.IsNullOrEmpty(miniGameName) ? MCtrl.miniGameName : miniGameName));
		}

		#endregion
	
		public static void SubscribeOnSaveNewResult (System.Action callback) {
			OnSaveNewResult = callback;
		}

		public static void SubscribeOnExit (System.Action<bool, int> callback) {
			OnExit = callback;
		}

		
		public void ExitFromGame () {

			// The player's position is stored before the coroutine starts, while the player object
			// still exists.
			resultPlayerXpos = playerChSet.transform.localPosition.x;
            resultPlayerYpos = playerChSet.transform.localPosition.y;
            StartCoroutine (ExitFromGameIe ());
		}

		/// <summary>
		/// Pauses the game and clears the registered buttons. It then destroys the whole root after
		/// another 0.1 s, and finally reports whether the game was finished, together with the
		/// current points.
		/// </summary>
		private IEnumerator ExitFromGameIe() {
			yield return new WaitForSeconds (0.1f);
			MCtrl.IsGamePause = true;
			BtnHelper.btnsList.Clear ();
			yield return new WaitForSeconds (0.1f);
			if (miniGameObj != null) {
				Destroy (miniGameObj);
			}
			if (OnExit != null) {
				OnExit (isGameFinished, ScoreHandler.points);
			}
		}
        
		public void SetGameFinished() {
            isGameFinished = true;
            followCamera.ShowExitMenu();
		}

		IEnumerator InitTileMap(string miniGameName)
		{
			// The 0.3 s delay passes before the level's child TileMap_<name> is looked up and
			// handed to the camera; that child must exist.
			yield return new WaitForSeconds (0.3f);

			var tileMap = loadGameController.gameLevelObj.transform.Find ("TileMap_" + miniGameName);
			followCamera.SetTileMapRect (tileMap.GetComponent<tk2dTileMap> ());
			audCrl.InitObjectAfterSetAssetBundle ();

			followCamera.InitObjectAfterSetAssetBundle ();

			if (mainMenu != null && mainMenu.IsShown)
				f_camera.enabled = false;
		}
			

		/// <summary>
		/// Picks the camera's orthographic size and vertical shift from the aspect ratio. Portrait
		/// uses 21 at an aspect of 0.55 or less and 19 otherwise. Landscape uses 18.8 below 1.4, 16
		/// below 1.7 and 13 from 1.7 up, so 16:9 (1.78) gives 13 and 0.1. followWidthCoef is 0.3 in
		/// every case.
		/// </summary>
		public static void GetOrfoSize(float camAspect, bool isPortrait, out float orfoSize, out float cameraShiftYcoef, out float followWidthCoef) {
			orfoSize = 18f;
            cameraShiftYcoef = 0.12f;
			if (isPortrait) {
				if (camAspect <= 0.55f) {
					orfoSize = 21f;
					cameraShiftYcoef = 0.12f;
				} else {
					orfoSize = 19f;
					cameraShiftYcoef = 0.15f;
				}
                followWidthCoef = 0.3f;
            }
			else {
                followWidthCoef = 0.3f;
                if (camAspect <= 1.2f) {
					orfoSize = 18.8f;
					cameraShiftYcoef = 0.125f;
				}
				else if (camAspect > 1.2f && camAspect < 1.4f) {
					orfoSize = 18.8f;
					cameraShiftYcoef = 0.125f;
				}
				else if (camAspect >= 1.4f && camAspect < 1.7f) {
					orfoSize = 16f;
					cameraShiftYcoef = 0.13f;
				}
				else if (camAspect >= 1.7f) {
					orfoSize = 13f;
					cameraShiftYcoef = 0.1f;
				}
			}

		}

		Coroutine StarsEffectCo;
		/// <summary>
		/// A call is ignored while an effect is running; StarsEffectCo is cleared only when the
		/// coroutine ends.
		/// </summary>
		public void StarsEffect(Transform parentTrf, Vector3 pos) {
			if (StarsEffectCo == null) {
				StarsEffectCo = StartCoroutine (StarsEffectIe (parentTrf, pos));
			}
		}

		Cyvibex.Common.CustomParticles pEmitter;
		/// <summary>
		/// Emits stars for 0.15 s and then waits 2 s more, so a new effect can start at most once
		/// every 2.15 s.
		/// </summary>
		IEnumerator StarsEffectIe(Transform parentTrf, Vector3 pos) {
			pEmitter = Cyvibex.Common.CustomParticles.CreateInstance (parentTrf, "Textures/Stars/star02");
			pEmitter.PresetFlyingStars ();
			var trfPart = pEmitter.transform;
			trfPart.localPosition = pos;
			trfPart.localScale = Vector3.one * 0.08f;
			pEmitter.Play ();
			yield return new WaitForSeconds (0.15f);
			pEmitter.Stop ();
			yield return new WaitForSeconds (2f);
			StarsEffectCo = null;
		}



	}
}
