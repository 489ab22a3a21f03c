/*
 * Moves a 2D orthographic camera after the player within the tilemap bounds, and lays out the HUD
 * panels for the current screen shape. Awake wires up the panels and handlers. SetTileMapRect and
 * InitObjectAfterSetAssetBundle must both run before the camera follows, because UpdateCamPos does
 * nothing until a target exists and the tilemap rect has width. Each FixedUpdate calls
 * UpdateCamPos, which checks the orientation, re-lays the HUD through a coroutine when it changes,
 * moves the camera and scrolls the background; it then drives the sky star toward a scene marker.
 * Saved progress is restored once, through LoadSavedState and SetPlayerPos, which also pick the
 * respawn point.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
	public class FollowCamera : MCtrl
	{
		Transform target;
		Transform svetaChetaTrf;
		/// <summary>
		/// Camera position written by the follow logic; it is kept between steps so the camera
		/// stays put while the target is inside the dead zone.
		/// </summary>
		float camPosX, camPosY;
		/// <summary>
		/// Width of the horizontal dead zone, ScreenWidth times the coeffScr from GetOrfoSize; the
		/// target can move this far around the camera centre without moving it.
		/// </summary>
		float noFollowWidth;
		/// <summary>
		/// Background collider width and its ratio to the tilemap width, both set in SetTileMapRect
		/// and used for parallax scrolling.
		/// </summary>
		float bgdWidth, bgdCoeff;
		Transform bgdTrf,
			heartPanelTrf,
			scorePanelTrf,
			heartTextTrf,
			scoreTextTrf,
			menuPanelTrf,
			skyStarTrf;
		ISunText heartText, scoreText, debugText;
		/// <summary>
		/// Fraction of screen height by which the camera sits above the target; InitScr replaces it
		/// with the value from GetOrfoSize.
		/// </summary>
		float cameraShiftYcoef = 0.12f;
		tk2dSlicedSprite inventorySpr;
		/// <summary>
		/// Tilemap bounds in world units; while the width is zero, UpdateCamPos leaves the camera
		/// where it is.
		/// </summary>
		Rect rectTileMap = new Rect(0, 0, 0, 0);
		/// <summary>
		/// Orientation the HUD was last laid out for, so a relayout runs only when it changes.
		/// </summary>
		DeviceOrientation orientationLast;
		/// <summary>
		/// Pending relayout coroutine; it is stopped before a new one starts so two layouts never
		/// run together.
		/// </summary>
		Coroutine InitCo;
		/// <summary>
		/// isInSvSheta marks that the sky star's move toward the marker has started, and
		/// isCompleteSkyStarMove that the tween finished, so the star can be pinned each step.
		/// </summary>
		bool isInSvSheta = false,
			isCompleteSkyStarMove = false;

		void Awake()
		{
			f_camera = gameObject.GetComponent<Camera>();
			followCamera = this;

            #region Destroy BackGroungChecker
            // The camera's own listener is turned off only when the main camera already has an
            // enabled listener and the controller's flag asks for it.
            if (Camera.main != null && Camera.main.GetComponent<AudioListener>() != null && Camera.main.GetComponent<AudioListener>().enabled && mainController.DisableAudioListener)
            {
                f_camera.GetComponent<AudioListener>().enabled = false;
            }

            var debugBgr = GameObject.Find("DebugBackGrd");
            if (!mainController.isBgr && debugBgr != null)
            {
                Destroy(debugBgr);
            }
            #endregion

            var menuRoot = transform.Find("GameMenu");

            bgdTrf = transform.Find("GameMenu/BackGrd");
            skyStarTrf = transform.Find("GameMenu/SkyStar");

            #region DebugText
            debugText = UTextCreate.CreateUiTextGO(menuRoot.gameObject, "DebugText", true);
            debugText.Visible = false;
            debugText.transf.localPosition = new Vector3(0, 0, -1);
            debugText.text = "";
            #endregion

            #region Inventory
            inventoryTrf = transform.Find("GameMenu/Inventory");
            inventorySpr = inventoryTrf.GetComponent<tk2dSlicedSprite>();
            #endregion

            #region ScorePanel
            scorePanelTrf = transform.Find("GameMenu/ScorePanel");
            scorePanelTrf.GetComponentInChildren<ScoreHandler>();
            // Score starts at 0 and health at 100 until LoadSavedState replaces them.
            ScoreHandler.Init(0);
            // The score, heart and menu panels share one click action: the main menu when it
            // exists and is enabled, otherwise the exit prompt.
            scorePanelTrf.gameObject.AddComponent<ClickHelper>().SubscribeOnClick(() => {
				if (mainMenu != null && useMainMenu)
				{
					mainMenu.Show(true);
				}
				else
				{
					ShowExitMenu();
				}
			});
			#endregion

			#region HealthHandler
			heartPanelTrf = transform.Find("GameMenu/HeartPanel");
			HealthHandler.Init(100);
			heartPanelTrf.gameObject.AddComponent<ClickHelper>().SubscribeOnClick(() => {
				if (mainMenu != null && useMainMenu)
				{
					mainMenu.Show(true);
				}
				else
				{
					ShowExitMenu();
				}
			});
			#endregion

			// The menu panel is optional, so its click handler and its layout in InitScr are
			// guarded by null checks.
			menuPanelTrf = transform.Find("GameMenu/MenuPanel");
			if (menuPanelTrf != null)
			{
				menuPanelTrf.gameObject.AddComponent<ClickHelper>().SubscribeOnClick(() => {
					if (mainMenu != null && useMainMenu)
					{
						mainMenu.Show(true);
					}
					else
					{
						ShowExitMenu();
					}
				});
			}

			mobileJoystick = gameObject.GetComponentInChildren<MobileJoystick>();
		}

		public void ShowExitMenu()
		{
			// Bubble button 0 exits the game, and any button press closes the bubble.
			bubbleText.ShowBubble(null, true, "Выйти из игры?", (int btnNum) => {
				if (btnNum == 0)
				{
					mainController.ExitFromGame();
				}
				bubbleText.HideBubble();
			}, 7, true);
		}

		void Start()
		{
			// The inventory starts hidden; the default sky star x read here is replaced whenever
			// InitScr lays out the HUD.
			ShowInventory(false);
			skyStarLocPosXdef = skyStarTrf.localPosition.x;
		}

		public void InitObjectAfterSetAssetBundle()
		{
			// Requires the level content to be loaded: the player, markers and angels are looked
			// up by name, and a missing AnimatedPlayer or angel throws on the following member
			// access.
			target = GameObject.Find("AnimatedPlayer").transform;

			GameObject spr_svet_cheta = GameObject.Find("spr_svet_cheta");
			if (spr_svet_cheta)
			{
				svetaChetaTrf = spr_svet_cheta.transform;
			}

			#region Angel Level Finish
			playerChSet = target.GetComponent<CharacterSettings>();
			playerStartPos = playerChSet.transform.localPosition;

			// The camera starts on the player, raised by the shift coefficient; UpdateCamPos(true)
			// forces a relayout, and because forced layouts skip the waiting loop, InitScr runs at
			// once.
			Vector3 camPosition = target.position;
			camPosX = camPosition.x;
			camPosY = camPosition.y + ScreenHeight * cameraShiftYcoef;

			UpdateCamPos(true);
			#endregion

			playerStartPos = playerChSet.transform.localPosition;

			#region PosForStart Position for Player
			// An optional PosForStart marker overrides the start position but keeps the player's z
			// layer; playerStartPos is re-read afterwards so later respawns use it.
			var posForStartGO = GameObject.Find("PosForStart");
			if (posForStartGO != null)
			{
				Vector3 newStartPos = posForStartGO.transform.localPosition;
				newStartPos.z = playerStartPos.z;
				playerChSet.transform.localPosition = newStartPos;
			}
			#endregion

			playerStartPos = playerChSet.transform.localPosition;

			#region Angels position
			// Requires one Animated_Angel<i> child for each slot in Angels; every slot is reset to
			// its scene position and marked unreached before the save is applied.
			for (int i = 0; i < Angels.Length; i++)
			{
				var angelTrf = FriendsTrf.Find("Animated_Angel" + i);
				Angels[i].pos = angelTrf.localPosition;
				Angels[i].name = angelTrf.name;
				Angels[i].isReach = false;
			}
			#endregion

			LoadSavedState();

			// Music starts only when no main menu is showing; a saved character name may supply
			// its newMusicClip, otherwise the default clip plays.
			if (mainMenu == null || !mainMenu.IsShown)
			{
				AudioClip lastLevelMusic = audCrl.defaultMusicClip;
				if (!string.IsNullOrEmpty(resultMusicStr))
				{
					AudioClip newMusicClip = FriendsTrf.Find(resultMusicStr).GetComponent<CharacterSettings>().newMusicClip;
					if (newMusicClip != null)
					{
						lastLevelMusic = newMusicClip;
					}
				}
				audCrl.PlayGameMusic(lastLevelMusic, true);
			}
		}

		void LoadSavedState()
		{
			#region Farir Collects and Angels Position
			// Collects the names of saved objects that are keys, while saved non-key objects are
			// sent to trash at once.
			List<string> SaveObjNames = new List<string>();
			if (!string.IsNullOrEmpty(resultFriendsStr))
			{
				string[] separators = new string[] { ";" };
				// resultFriendsStr is a semicolon list of child names under FriendsTrf; empty
				// entries are dropped and unknown names skipped, e.g. "a;;b" yields a and b.
				string[] saveObs = resultFriendsStr.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < saveObs.Length; i++)
				{
					var saveFriendTrf = FriendsTrf.Find(saveObs[i]);
					if (saveFriendTrf != null)
					{
						var saveFriendScrt = saveFriendTrf.GetComponent<FriendsCharacterController>();
						if (saveFriendTrf.GetComponent<CharacterSettings>().isKey)
						{
							SaveObjNames.Add(saveFriendTrf.name);
						}
						else
						{
							saveFriendScrt.DisableFriendToTrash(saveFriendTrf, saveFriendScrt);
						}
					}

					// The vifliem_star entry switches the wizard acceleration to its extended
					// value, whether or not the object was found.
					if (saveObs[i] == "vifliem_star")
					{
						mainController.accelWizard = mainController.accelWizardExt;
					}
				}
			}

			// The saved player key is looked up by name; if no child has that name, key becomes
			// null and nothing is picked up.
			if (!string.IsNullOrEmpty(resultPlayerKeyStr))
			{
				var keyTrf = FriendsTrf.Find(resultPlayerKeyStr);
				playerChSet.key = keyTrf;

				if (resultPlayerKeyStr == "vifliem_star")
				{
					mainController.accelWizard = mainController.accelWizardExt;
				}
			}

			if (playerChSet.key != null || SaveObjNames.Count > 0)
			{
				// One pass over the children unlocks each character whose key was saved and puts
				// the player's key back in the inventory.
				for (int i = 0; i < FriendsTrf.childCount; i++)
				{
					var tr = FriendsTrf.GetChild(i);
					if (SaveObjNames.Count > 0)
					{
						var saveKey = tr.GetComponent<CharacterSettings>();
						if (saveKey.key != null && SaveObjNames.Contains(saveKey.key.name))
						{
							tr.GetComponent<FriendsCharacterController>().UnLockKey(true);
						}
					}

					if (playerChSet.key != null && playerChSet.key.name == tr.name)
					{
						tr.GetComponent<FriendsCharacterController>().PickUpToInventory(true);
					}
				}
			}

			// Angels named in resultAngelStr are marked reached and take their current scene
			// position; names not matching an Angels slot are ignored.
			if (!string.IsNullOrEmpty(resultAngelStr))
			{
				string[] separators = new string[] { ";" };
				string[] activeAngels = resultAngelStr.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				if (activeAngels.Length > 0)
				{
					for (int i = 0; i < activeAngels.Length; i++)
					{
						var activeAngelName = activeAngels[i];
						var angelTrf = FriendsTrf.Find(activeAngelName);
						if (angelTrf != null)
						{
							for (int j = 0; j < Angels.Length; j++)
							{
								if (Angels[j].name == angelTrf.name)
								{
									Angels[j].pos = angelTrf.localPosition;
									Angels[j].isReach = true;
									break;
								}
							}
						}
					}
				}
			}
			#endregion

			HealthHandler.points = resultHealthPoints;
			// A saved score of zero keeps the current score, while health is always taken from the
			// save.
			if (resultScores > 0) {
				ScoreHandler.points = resultScores;
			}

			// Restoring uses the quick 0.1 s move.
			SetPlayerPos(HealthHandler.points, ScoreHandler.points, true);
		}

		/// <summary>
		/// Places the player at the saved spot, slides it to a respawn point chosen from the
		/// reached angels, and re-initialises health and score on arrival. Later checks override
		/// earlier ones: angel 6, then angel 0, then by height either the lower pair (1, 2) or the
		/// upper trio (3, 4, 5). Requires at least seven Angels entries.
		/// </summary>
		public void SetPlayerPos(int healthPoints, int scorePoints, bool showImmediately = false)
		{
			Vector3 newplayerStartPos = playerStartPos;
			Vector3 newplayerPos = playerChSet.transform.localPosition;

			// Saved coordinates apply unless both are zero, which counts as no saved position.
			if (resultPlayerXpos != 0f || resultPlayerYpos != 0f)
			{
				newplayerPos.x = resultPlayerXpos;
				newplayerPos.y = resultPlayerYpos;
			}

			// Any progress (score above 0 or health other than 100) moves the start to angel 6,
			// even when angel 6 was not reached.
			if (Angels[6].isReach || scorePoints > 0 || healthPoints != 100)
			{
				newplayerStartPos = Angels[6].pos;
			}

			if (Angels[0].isReach)
			{
				newplayerStartPos = Angels[0].pos;
			}

			// Applies when the player is more than 60 paddings below angel 0, e.g. 6 units with
			// padding 0.1; angel 2 wins only if reached and the player is left of angel 1.
			if (newplayerPos.y < Angels[0].pos.y - padding * 60)
			{
				if (Angels[2].isReach && newplayerPos.x < Angels[1].pos.x)
				{
					newplayerStartPos = Angels[2].pos;
				}
				else if (Angels[1].isReach)
				{
					newplayerStartPos = Angels[1].pos;
				}
			}

			// Above angel 3 less 20 paddings, angel 3 applies only while 4 is unreached, and a
			// reached angel 5 beats 4.
			if (newplayerPos.y > Angels[3].pos.y - padding * 20)
			{
				if (Angels[3].isReach && !Angels[4].isReach)
				{
					newplayerStartPos = Angels[3].pos;
				}
				else if (Angels[4].isReach)
				{
					newplayerStartPos = Angels[4].pos;
					if (Angels[5].isReach)
					{
						newplayerStartPos = Angels[5].pos;
					}
				}
			}

			// During the slide the player sits at z -4 and the target is raised by 1.26 units; on
			// arrival z returns to the start layer.
			newplayerStartPos.z = newplayerPos.z = -4;
			newplayerStartPos.y += 1.26f;
			playerChSet.transform.localPosition = newplayerPos;

			// Fades out over 0.2 s while travelling, then fades back in over 0.5 s after the
			// handlers are re-initialised.
			DoFade(playerChSet.GetComponent<tk2dSprite>(), 0f, 0.2f);

			playerChSet.transform.
			DOLocalMove(newplayerStartPos, showImmediately ? 0.1f : 2f).
			OnComplete(() => {
				#region HealthHandler
				HealthHandler.Init(healthPoints);
				#endregion
				#region ScorePanel
				ScoreHandler.Init(scorePoints);
				#endregion

				newplayerStartPos.z = playerStartPos.z;
				playerChSet.transform.localPosition = newplayerStartPos;
				DoFade(playerChSet.GetComponent<tk2dSprite>(), 1f, 0.5f);

			});
		}

		public void ShowInventory(bool value = true)
		{
			inventorySpr.GetComponent<Renderer>().enabled = value;
		}

		/// <summary>
		/// Runs every step through UpdateCamPos. An Unknown device orientation falls back to the
		/// camera aspect, with below 1 meaning portrait. Only Portrait and LandscapeLeft trigger a
		/// relayout, so other orientations keep the previous layout unless forced.
		/// </summary>
		void ResizeOnOrient(bool isForce = false)
		{
			DeviceOrientation orientationNew = Input.deviceOrientation;

			if (orientationNew == DeviceOrientation.Unknown)
			{
				if (f_camera.aspect < 1)
				{
					orientationNew = DeviceOrientation.Portrait;
				}
				else
				{
					orientationNew = DeviceOrientation.LandscapeLeft;
				}
			}

			if (((orientationLast != orientationNew) &&
				(orientationNew == DeviceOrientation.Portrait ||
				orientationNew == DeviceOrientation.LandscapeLeft)) || isForce)
			{
				orientationLast = orientationNew;
				if (InitCo != null)
				{
					StopCoroutine(InitCo);
				}
				InitCo = StartCoroutine(InitIE(orientationNew == DeviceOrientation.Portrait, isForce));
			}
		}

		/// <summary>
		/// Unless forced, waits up to 500 frames for the camera aspect to match the new
		/// orientation, plus one extra frame, so the layout uses the settled screen size.
		/// </summary>
		IEnumerator InitIE(bool isPortrait, bool isForce)
		{
			if (!isForce)
			{
				for (int i = 0; i < 500; i++)
				{
					yield return null;
					if (isPortrait && f_camera.aspect < 1 || !isPortrait && f_camera.aspect > 1)
					{
						yield return null;
						break;
					}
				}
			}
			InitScr(isPortrait);
			InitCo = null;
		}

		/// <summary>
		/// Bounds start at the tilemap's world position with y lowered by half a partition; width
		/// is map width times the scaled partition size less half a partition, e.g. 100 × 0.32 −
		/// 0.16 = 31.84.
		/// </summary>
		public void SetTileMapRect(tk2dTileMap tileMapScript)
		{
			float partitionSizeX = tileMapScript.partitionSizeX * unitsPerTarget;
			float partitionSizeY = tileMapScript.partitionSizeY * unitsPerTarget;
			float rowEnd = tileMapScript.width * partitionSizeX;
			float columnEndH = tileMapScript.height * partitionSizeY;
			rectTileMap = new Rect(tileMapScript.transform.position.x, tileMapScript.transform.position.y - partitionSizeX / 2, rowEnd - partitionSizeX / 2, columnEndH - partitionSizeX / 2);

			// The background ratio is its width over the tilemap width, e.g. 20 / 100 = 0.2.
			bgdWidth = bgdTrf.GetComponent<BoxCollider>().size.x;
			bgdCoeff = bgdWidth / rectTileMap.width;
		}

		/// <summary>
		/// Sizes the camera from GetOrfoSize and places the HUD panels against the screen edges,
		/// with separate offsets for landscape (aspect above 1) and portrait.
		/// </summary>
		void InitScr(bool isPortrait)
		{
			float coeffScr = 1f;
			MainController.GetOrfoSize(f_camera.aspect, isPortrait, out float orthogrSize, out cameraShiftYcoef, out coeffScr);

			f_camera.orthographicSize = orthogrSize;
			mobileJoystick.InitOnOrient(isPortrait);

			// Screen size in world units: orthographic size 5 and aspect 1.6 give height 10, width
			// 16 and padding 0.1.
			ScreenHeight = ScreenHeightUnSafe = f_camera.orthographicSize * 2f;
			ScreenWidth = ScreenHeight * f_camera.aspect;
			padding = ScreenHeight * 0.01f;

			noFollowWidth = ScreenWidth * coeffScr;

			if (f_camera.aspect > 1)
			{
				heartPanelTrf.localPosition = new Vector3(ScreenWidth / 2 - ScreenWidth / 6, ScreenHeight / 2 - padding * 0.5f, heartPanelTrf.localPosition.z);
			}
			else
			{
				heartPanelTrf.localPosition = new Vector3(ScreenWidth / 2 - padding * 0.5f, ScreenHeight / 2 - padding * 0.5f, heartPanelTrf.localPosition.z);
			}

			if (f_camera.aspect > 1)
			{
				scorePanelTrf.localPosition = new Vector3(ScreenWidth / 2 - ScreenWidth / 3, ScreenHeight / 2 - padding * 0.5f, scorePanelTrf.localPosition.z);
			}
			else
			{
				scorePanelTrf.localPosition = new Vector3(ScreenWidth / 2 - ScreenWidth / 4, ScreenHeight / 2 - padding * 0.5f, scorePanelTrf.localPosition.z);
			}

			if (f_camera.aspect > 1)
			{
				if (menuPanelTrf != null)
				{
					// In landscape the menu panel sits left of centre, e.g. width 16 gives 8 −
					// 10.67 = −2.67; in portrait it is centred at x 0.
					menuPanelTrf.localPosition = new Vector3(ScreenWidth / 2 - (ScreenWidth / 1.5f), ScreenHeight / 2 - padding * 0.5f, scorePanelTrf.localPosition.z);
				}
			}
			else
			{
				if (menuPanelTrf != null)
				{
					menuPanelTrf.localPosition = new Vector3(ScreenWidth / 2 - (ScreenWidth / 2f), ScreenHeight / 2 - padding * 0.5f, scorePanelTrf.localPosition.z);
				}
			}

			// The inventory is anchored to the top-left by half its collider size, and landscape
			// adds a sixth of the width inward.
			var inventorySize = inventoryTrf.GetComponent<BoxCollider>().size;
			if (f_camera.aspect > 1)
			{
				inventoryTrf.localPosition = new Vector3(-ScreenWidth / 2 + inventorySize.x / 2 + ScreenWidth / 6, ScreenHeight / 2 - inventorySize.y / 2 - padding * 0.5f, inventoryTrf.localPosition.z);
			}
			else
			{
				inventoryTrf.localPosition = new Vector3(-ScreenWidth / 2 + inventorySize.x / 2 + padding * 0.5f, ScreenHeight / 2 - inventorySize.y / 2 - padding * 0.5f, inventoryTrf.localPosition.z);
			}

			if (f_camera.aspect > 1)
			{
				skyStarTrf.localPosition = new Vector3(ScreenWidth / 2 - skyStarTrf.GetComponent<SpriteRenderer>().size.x / 2 - ScreenWidth / 20,
					ScreenHeight / 2 - skyStarTrf.GetComponent<SpriteRenderer>().size.y / 2, skyStarTrf.localPosition.z);
			}
			else
			{
				skyStarTrf.localPosition = new Vector3(ScreenWidth / 2 - skyStarTrf.GetComponent<SpriteRenderer>().size.x / 2 - padding,
					ScreenHeight / 2 - skyStarTrf.GetComponent<SpriteRenderer>().size.y / 2 - padding * 1.25f, skyStarTrf.localPosition.z);
			}
			// The default x is refreshed so the return tween in FixedUpdate targets the new
			// layout.
			skyStarLocPosXdef = skyStarTrf.localPosition.x;

			if (mainMenu != null)
			{
				mainMenu.ResizeScene(isPortrait, true);
			}
		}

		/// <summary>
		/// Moves the camera first so the sky star test uses this step's view. When the view's right
		/// and top edges pass the marker (the origin if there is none), the star tweens once to the
		/// marker x over 3 s and is then pinned there each step. Otherwise the flags reset and the
		/// star tweens back to its HUD x when it is off by more than padding.
		/// </summary>
		void FixedUpdate()
		{
			UpdateCamPos();

			Transform followCameraTr = followCamera.transform;
			Vector3 followCameraPos = followCameraTr.position;
			Vector3 skyStarPos = followCamera.svetaChetaTrf != null ? followCamera.svetaChetaTrf.position : Vector3.zero;

			if (followCameraPos.x + ScreenWidth * 0.5f > skyStarPos.x && followCameraPos.y + ScreenHeight * 0.5f > skyStarPos.y)
			{
				// isInSvSheta keeps the tween from restarting each step; while the tween runs,
				// neither branch moves the star.
				if (Mathf.Abs(followCamera.skyStarTrf.position.x - skyStarPos.x) > padding * 5f && !isInSvSheta)
				{
					followCamera.skyStarTrf.DOMoveX(skyStarPos.x, 3f).
					OnComplete(() => {
						isCompleteSkyStarMove = true;
					});

					isInSvSheta = true;
				}
				else
				{
					if (isCompleteSkyStarMove)
					{
						Vector3 skyStarTrfPos = followCamera.skyStarTrf.position;
						skyStarTrfPos.x = skyStarPos.x;
						followCamera.skyStarTrf.position = skyStarTrfPos;
					}
				}
			}
			else
			{
				isInSvSheta = false;
				isCompleteSkyStarMove = false;

				if (Mathf.Abs(followCamera.skyStarTrf.localPosition.x - skyStarLocPosXdef) > padding)
				{
					followCamera.skyStarTrf.DOLocalMoveX(skyStarLocPosXdef, 3f);
				}
			}
		}

		/// <summary>
		/// Horizontal follow runs only while the target, widened by half the dead zone, keeps the
		/// screen inside the tilemap. The camera then moves just enough to keep the target in the
		/// dead zone, e.g. camera 10, dead zone 4, target 13 gives camPosX 11.
		/// </summary>
		void UpdateCamPos(bool isForce = false)
		{
			ResizeOnOrient(isForce);

			if (target != null && rectTileMap.width > 0)
			{
				if (target.position.x + noFollowWidth / 2 - ScreenWidth / 2 >= rectTileMap.x &&
					target.position.x - noFollowWidth / 2 + ScreenWidth / 2 <= rectTileMap.x + rectTileMap.width)
				{
					if (target.position.x > transform.position.x + noFollowWidth / 2)
					{
						camPosX = target.position.x - noFollowWidth / 2;
					}
					else if (target.position.x < transform.position.x - noFollowWidth / 2)
					{
						camPosX = target.position.x + noFollowWidth / 2;
					}
					else
					{
						// Inside the dead zone the camera is pushed right so its left edge stays
						// at or above x 0, e.g. camPosX 5 with ScreenWidth 16 becomes 8.
						var deltaPos = camPosX - ScreenWidth / 2;
						if (deltaPos < 0)
						{
							camPosX -= deltaPos;
						}
					}
				}

				// Vertical follow runs only while a full screen height around the target fits the
				// tilemap; otherwise camPosY keeps its last value.
				if (target.position.y - ScreenHeight / 2 >= rectTileMap.y &&
					target.position.y + ScreenHeight / 2 <= rectTileMap.y + rectTileMap.height)
				{
					camPosY = target.position.y + ScreenHeight * cameraShiftYcoef;
				}

				transform.position = new Vector3(camPosX, camPosY, -50f);

				BackgrdFollowUpdate();
			}
		}

		/// <summary>
		/// Parallax: the background starts at half its width and moves left by camera x times
		/// bgdCoeff, e.g. width 20, coeff 0.2 and camera x 50 give 10 − 10 = 0.
		/// </summary>
		void BackgrdFollowUpdate()
		{
			Vector3 posBackGr = bgdTrf.localPosition;
			var deltaX = transform.position.x * bgdCoeff;
			posBackGr.x = bgdWidth / 2 - deltaX;
			bgdTrf.localPosition = posBackGr;
		}
	}
}
