namespace Friends2d {
	using UnityEngine;
	using DG.Tweening;
	using Cyvibex.Utils;

	// Base of the Friends2d mini game's components: the links between the controllers of the game (static, set by each
	// controller when it starts, or found in the scene the first time they are asked for), the state of the game shared by
	// them, the result saved by the lesson (result*), the screen of the game's camera and the helpers they all call.
	public class MCtrl : MonoBehaviour {

		#region LINKS
		private static MainController _mainController;
		private static MainMenu _mainMenu;
		private static FollowCamera _followCamera;
		private static AudioControl _audCrl;
		private static BubbleText _bubbleText;

		public static GameObject miniGameObj;

		public static MainController mainController {
			get {
				// Cached; after the object is destroyed, Unity's null check makes the getter
				// search the scene again, and it stays null when none exists.
				if (_mainController == null) _mainController = FindObjectOfType<MainController>();
				return _mainController;
			}
			set { _mainController = value; }
		}

		public static MainMenu mainMenu {
			get {
				if (_mainMenu == null) _mainMenu = FindObjectOfType<MainMenu>();
				return _mainMenu;
			}
			set { _mainMenu = value; }
		}

		public static FollowCamera followCamera {
			get {
				if (_followCamera == null) _followCamera = FindObjectOfType<FollowCamera>();
				return _followCamera;
			}
			set { _followCamera = value; }
		}

		public static AudioControl audCrl {
			get {
				if (_audCrl == null) _audCrl = FindObjectOfType<AudioControl>();
				return _audCrl;
			}
			set { _audCrl = value; }
		}

		// the speech bubble of the friends (and the exit question): made on the game's camera the first time it is needed
		public static BubbleText bubbleText {
			get {
				if (_bubbleText == null && followCamera != null) {
					_bubbleText = new GameObject ("BubbleText").AddComponent<BubbleText> ();
					_bubbleText.transform.SetParent (followCamera.transform, false);
				}
				return _bubbleText;
			}
			set { _bubbleText = value; }
		}

		/// <summary>
		/// Set by FollowCamera.Awake.
		/// </summary>
		public static Camera f_camera;
		public static Camera mm_camera;
		public static CharacterSettings playerChSet;
		public static Vector3 playerStartPos;
		public static float playerHeight;
		public static Transform FriendsTrf;
		public static Transform TrashTrf;
		public static Transform inventoryTrf;
		public static MobileJoystick mobileJoystick;
		public static GameObject EnteredKey;
		public static AudioSource soundControl;
		public static AudioClips audioClips = new AudioClips ();
		#endregion

		#region STATE
		public static bool useMainMenu;
		public static bool isDebugMode;
		public static bool isDeveloperMode;
		public static bool isGameStart;
		public static string miniGameName = "";
		public static int difficultyLevel = 1;
		public static float dificultyCoef = 1f;
		public static bool IsGamePause { get; set; }

		public static Color blueColor = new Color (0f, 0f, 0.5f);
		public static Color defColor = new Color (0.518f, 0.51f, 1f);
		public static Color overColor = new Color (1f, 0.5f, 0f);
		public static Color selColor = Color.cyan;

		public struct Angel {
			public Vector3 pos;
			public string name;
			public bool isReach;
		}
		// the angels of the level (Animated_Angel0..6): where the player comes back to when reached
		public static Angel[] Angels = new Angel[7];
		#endregion

		#region RESULT
		/// <summary>
		/// Read by FollowCamera.LoadSavedState; the strings are ";"-separated object names.
		/// </summary>
		public static string resultFriendsStr = string.Empty;
		public static string resultPlayerKeyStr = string.Empty;
		public static string resultAngelStr = string.Empty;
		public static string resultMusicStr = string.Empty;
		/// <summary>
		/// 100 is full health; SetPlayerPos treats any other value as progress.
		/// </summary>
		public static int resultHealthPoints = 100;
		public static int resultScores;
		/// <summary>
		/// 0,0 means no saved position.
		/// </summary>
		public static float resultPlayerXpos;
		public static float resultPlayerYpos;

		/// <summary>
		/// Back to the values of a new game.
		/// </summary>
		public static void ResetMiniGameRes () {
			resultFriendsStr = string.Empty;
			resultPlayerKeyStr = string.Empty;
			resultAngelStr = string.Empty;
			resultMusicStr = string.Empty;
			resultHealthPoints = 100;
			resultScores = 0;
			resultPlayerXpos = 0f;
			resultPlayerYpos = 0f;
		}
		#endregion

		#region SCREEN
		// the size of the game camera's view in world units, set by FollowCamera on each orientation
		public static float ScreenWidth;
		public static float ScreenHeight;
		public static float ScreenHeightUnSafe;
		public static float padding;
		public static float skyStarLocPosXdef;
		// world units of one tile map unit (a partition of the tile map counts partitionSize tiles of 1 / partitionSize unit)
		public static float unitsPerTarget = 1f / 32f;
		#endregion

		#region AUDIO
		public class AudioClips {
			public AudioClip clip_Jump;
			public AudioClip clip_Water;
			public AudioClip clip_Ouch;
			public AudioClip clip_Select;
			public AudioClip clip_Bonus;
			public AudioClip clip_Nyam;
		}

		// plays the sound, then the next one (a friend's voice after the pick sound)
		public static void PlayOneShot (AudioClip clip, AudioClip nextClip = null) {
			if (soundControl == null || !Cyvibex.Common.Settings.SoundOn)
				return;
			if (clip != null)
				soundControl.PlayOneShot (clip);
			// The next clip waits for the first clip's length, does not repeat the same clip, and
			// needs audCrl to run the wait.
			if (nextClip != null && nextClip != clip && audCrl != null)
				audCrl.StartCoroutine (PlayOneShotIe (clip != null ? clip.length : 0f, nextClip));
		}

		static System.Collections.IEnumerator PlayOneShotIe (float delay, AudioClip clip) {
			yield return new WaitForSeconds (delay);
			// Checked again since the source may be gone after the wait.
			if (soundControl != null)
				soundControl.PlayOneShot (clip);
		}

		public static void PlayMusic (AudioClip clip, float volume = -1f) {
			if (audCrl != null)
				audCrl.PlayGameMusic (clip, true, volume);
		}
		#endregion

		#region HELPERS
		public static Color HexToColor (string hex) {
			return ColorUtils.HexToColor (hex);
		}

		public static Tweener DoFade (tk2dBaseSprite spr, float alpha, float duration) {
			if (spr == null)
				return null;
			// Only alpha changes; the colour keeps its rgb at start. Null for a null sprite, so
			// callers must check before chaining.
			return DOTween.To (() => spr.color, x => spr.color = x, new Color (spr.color.r, spr.color.g, spr.color.b, alpha), duration);
		}

		// coloured text for the log
		public static string yRed (string s) { return "<color=red>" + s + "</color>"; }
		public static string yGreen (string s) { return "<color=green>" + s + "</color>"; }
		public static string yCyan (string s) { return "<color=cyan>" + s + "</color>"; }
		public static string yYellow (string s) { return "<color=yellow>" + s + "</color>"; }
		public static string yMagenta (string s) { return "<color=magenta>" + s + "</color>"; }
		public static string yWhite (string s) { return "<color=white>" + s + "</color>"; }
		#endregion
	}
}
