/*
 * Drives a single on-screen hand sprite that acts out pointer input: it tweens the hand with
 * DOTween, feeds the fingertip position and button states into InputS, and raycasts to call the
 * touched object's MonoBehaviourS handlers. A playback is first built as an array of SimPoint
 * steps, either parsed from a semicolon-separated command string (SetSimPoints) or derived from a
 * list of positions (SetSimPathPoints). The DoSimulatePointActionIe coroutine then plays the
 * steps. Most state is static and shared: the lazily created instance, the sprites, and the
 * interuptAnimation flag that every wait in the coroutine checks before going on. AnimHelperStop,
 * also called from Update whenever simulation mode is off, ends a playback and fades the hand out.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Cyvibex.Utils
{
		public class HandHelper : CyvibexController
		{
				public bool isHintHelper = false;

				public delegate void StringCallback(string str);
				public delegate void VoidCallback();

				public enum PointAction
				{
						none,
						click,
						clickDown,
						clickUp,
						clickCircle,
						clickDownCircle,
						clickUpCircle,
						inputString,
						callback,
						hide
				}
				/// <summary>
				/// One playback step. A zero position means the hand does not move for this step.
				/// moveDuraton is the tween time to reach position, and afterActionDelay is a wait
				/// after the action runs. inputStr is used only by inputString steps, and cbString
				/// only by callback steps.
				/// </summary>
				public struct SimPoint
				{
						public Vector3 position;
						public float moveDuraton;
						public PointAction action;
						public float afterActionDelay;
						public string inputStr;
						public string cbString;
				}

				public static bool isClickUp = false;
				public static bool isClickDown = false;

				/// <summary>
				/// Default for click and pause delays and for the final move back to the hint
				/// button; SetSimPoints halves it when speedUpInTest is set.
				/// </summary>
				float returnDurationDefault = 0.5f;

				/// <summary>
				/// True means no playback may run: Init and the coroutine start clear it, while
				/// AnimHelperStop and DestroyGO set it. The coroutine exits after the next frame
				/// once it sees true.
				/// </summary>
				private static bool interuptAnimation = true;

				private static bool _isTaskHelper = true;

				public static bool isInAutoTest = false;
				public static bool speedUpInTest = false;

				private static HandHelper instance = null;
				/// <summary>
				/// Length of each press or release tween; the circle fade takes 1.3 times this.
				/// </summary>
				private static float circleAnimDur = 0.3f;
				private static float handClickScale = 0.8f;

				/// <summary>
				/// Hand sprite size in world units (the sprite is built at one pixel per unit),
				/// used to offset the hand from its target and to find the fingertip.
				/// </summary>
				public static Vector2 size;
				private static Vector2 fingerPointPos;
				public static Transform transf;


				/// <summary>
				/// Creates the helper on first access. Show and Init use the static sprite fields
				/// and instance that CreateGO fills in, so this getter has to be touched before
				/// them.
				/// </summary>
				public static HandHelper Instance
				{
						get
						{
								if (instance == null)
								{
										instance = CreateGO().GetComponent<HandHelper>();
								}
								return instance;
						}
				}


				public static SpriteRenderer image;
				private static GameObject helperSpriteObj;
				private static SpriteRenderer circleSprite;
				private static Transform circlesTrf;
				private static Transform helperSpriteTrf;

				private bool isStop = false;
				private static Action OnAnimFinish = null;



				/// <summary>
				/// Builds a root object under oObjects with two children. The hand sprite has a
				/// top-left pivot and a 16-unit sliced border, and the 80x80 circle sprite has a
				/// centred pivot. Both start fully transparent, and the circle is scaled to 0.3,
				/// which is the rest state HandUpAnimation returns to. The hand child sits at
				/// (-size.x/2, size.y/2) from the root, which is the offset GetFingerPointPos
				/// reproduces.
				/// </summary>
				private static GameObject CreateGO()
				{
						var go = new GameObject("oHelper");
						transf = go.transform;
						go.transform.SetParent(oObjects.transform);
						go.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
						go.AddComponent<HandHelper>();


						helperSpriteObj = new GameObject("HelperSprite", typeof(SpriteRenderer));
						var tmpTexture = (Texture2D)Resources.Load("Textures/helper");
						var tmpSprite = Sprite.Create(tmpTexture,
											new Rect(0, 0, tmpTexture.width, tmpTexture.height), new Vector2(0.0f, 1), 1.0f, 1,
											SpriteMeshType.FullRect, new Vector4(16f, 16f, 16f, 16f));
						image = helperSpriteObj.GetComponent<SpriteRenderer>();
						image.sprite = tmpSprite;

						image.drawMode = SpriteDrawMode.Sliced;
						image.size = new Vector2(tmpTexture.width, tmpTexture.height);
						image.color = new Color(1, 1, 1, 0);
						size = image.size;

						helperSpriteTrf = helperSpriteObj.transform;
						helperSpriteObj.transform.SetParent(transf);
						helperSpriteObj.transform.localPosition = new Vector3(-size.x / 2f,
								 (size.y / 2f), 0f);

						// Starts the root below the bottom edge of the screen, one sprite height
						// plus 50 units down, so the first tween slides the hand into view.
						go.transform.position = new Vector3(ScreenWidth / 2f - size.x,
										 (-size.y) - 50f, handPosZ);


						var circle1 = new GameObject("circle", typeof(SpriteRenderer));

						tmpTexture = (Texture2D)Resources.Load("Textures/hand-circles");
						tmpSprite = Sprite.Create(tmpTexture,
											new Rect(0, 0, tmpTexture.width, tmpTexture.height), new Vector2(0.5f, 0.5f), 1.0f, 1,
											SpriteMeshType.FullRect, new Vector4(0, 0, 0, 0));

						circleSprite = circle1.GetComponent<SpriteRenderer>();
						circleSprite.sprite = tmpSprite;
						circleSprite.drawMode = SpriteDrawMode.Sliced;
						circleSprite.size = new Vector2(80, 80);


						circlesTrf = circle1.transform;
						circlesTrf.SetParent(transf);
						circlesTrf.localPosition = new Vector3(-size.x / 2.7f, (size.y / 2f), 1f);

						circleSprite = circle1.GetComponent<SpriteRenderer>();
						circleSprite.color = new Color(1, 1, 1, 0);
						circlesTrf.DOScale(0.3f, 0.01f);

						return go;
				}

				/// <summary>
				/// Places the hand with Init and then fades it in over 0.3 seconds; Init alone
				/// leaves the alpha unchanged.
				/// </summary>
				public void Show(Vector3 pos, Quaternion rotation)
				{
						if (IsDisableHandHelper)
								return;

						instance.isStop = false;
						Init(pos, rotation);
						image.DOFade(1f, 0.3f);
				}


				/// <summary>
				/// Stops any running coroutines and tweens on the root before snapping it to pos,
				/// so an old playback cannot keep moving the hand after the new placement.
				/// </summary>
				public void Init(Vector3 pos, Quaternion rotation)
				{
						if (IsDisableHandHelper)
								return;

						isInAutoTest = Settings.AutoTest;

						InputS.IsSimulationMode = true;

						interuptAnimation = false;
						circleSprite.color = new Color(1, 1, 1, 0);

						StopAllCoroutines();
						transform.DOKill();
						transform.position = pos;
						transform.localRotation = rotation;
				}

				public void OnceSetAutoTest()
				{
						isInAutoTest = true;
				}

				/// <summary>
				/// Holds one listener only, so a new subscription replaces the old one. The
				/// coroutine invokes it only when it runs through every step; AnimHelperStop clears
				/// it.
				/// </summary>
				public static void SubscribeOnAnimFinishEvent(Action callback)
				{
						HandHelper.OnAnimFinish = callback;
				}

				public static void UnsubscribeOnAnimFinishEvent()
				{
						HandHelper.OnAnimFinish = null;
				}

				public static bool IsTaskHelper
				{
						get
						{
								return HandHelper._isTaskHelper;
						}
						set
						{
								HandHelper._isTaskHelper = value;
						}
				}

				/// <summary>
				/// Returns null instead of creating the helper, so callers can test for it without
				/// side effects.
				/// </summary>
				public static GameObject isGameObject
				{
						get
						{
								if (instance == null)
										return null;

								return instance.gameObject;
						}
				}


				public static bool isAnimation
				{
						get
						{
								if (isGameObject == null)
										return false;

								return !interuptAnimation;
						}
				}

				/// <summary>
				/// Rotates the offset from the root to the hand's top-left pivot by the root's z
				/// rotation. For a 100x100 sprite at rotation 0: angle -45, radius about 70.7, cos
				/// 0.707 and sin -0.707, so the result is localPosition plus (-50, +50), which is
				/// the pivot of the hand child.
				/// </summary>
				private Vector3 GetFingerPointPos()
				{
						var pos = transform.localPosition;
						var angle = transform.localRotation.eulerAngles.z - 45;
						float radius = Mathf.Sqrt((size.y / 2) * (size.y / 2) + (size.x / 2) * (size.x / 2));
						float x1 = Mathf.Cos(angle * Mathf.Deg2Rad);
						float y1 = Mathf.Sin(angle * Mathf.Deg2Rad);
						pos.x -= x1 * radius;
						pos.y -= y1 * radius;
						return pos;
				}

				/// <summary>
				/// Clears instance so the next Instance access rebuilds the whole hierarchy through
				/// CreateGO.
				/// </summary>
				public static void DestroyGO()
				{
						interuptAnimation = true;

						if (instance != null && instance.gameObject != null)
						{
								DestroyImmediate(instance.gameObject);
								instance = null;
						}
						if (circleSprite != null)
								Destroy(circleSprite.gameObject);
				}

				/// <summary>
				/// Press and release in one tween: two Yoyo loops shrink the hand to 0.8 and grow
				/// the circle to full size and opacity, then both go back.
				/// </summary>
				private static void HandClickAnimation()
				{
						if (helperSpriteTrf == null || circleSprite == null)
								return;

						helperSpriteTrf.DOScale(handClickScale, circleAnimDur).SetLoops(2, LoopType.Yoyo);
						circleSprite.DOFade(1f, circleAnimDur * 1.3f).SetLoops(2, LoopType.Yoyo);
						circlesTrf.DOScale(1, circleAnimDur).SetLoops(2, LoopType.Yoyo);
				}

				/// <summary>
				/// Press and hold: same targets as the click but without the yoyo, so the hand
				/// stays pressed until HandUpAnimation.
				/// </summary>
				private static void HandDownAnimation()
				{
						if (helperSpriteTrf == null || circleSprite == null)
								return;

						helperSpriteTrf.DOScale(handClickScale, circleAnimDur);
						circleSprite.DOFade(1f, circleAnimDur * 1.3f);
						circlesTrf.DOScale(1, circleAnimDur);
				}

				/// <summary>
				/// Returns the hand to scale 1 and the circle to transparent at scale 0.3, the
				/// state CreateGO set up.
				/// </summary>
				private static void HandUpAnimation()
				{
						if (helperSpriteTrf == null || circleSprite == null)
								return;

						helperSpriteTrf.DOScale(1f, circleAnimDur);
						circleSprite.DOFade(0f, circleAnimDur * 1.3f);
						circlesTrf.DOScale(0.3f, circleAnimDur);
				}

				/// <summary>
				/// The isStop guard limits the coroutine stop, tween handling, hand fade and
				/// unsubscribe to the first call after a playback starts. The interrupt flag,
				/// InputS.InterruptSim and the circle fade run on every call. With isImmediately
				/// the tweens are killed where they stand; otherwise DOComplete jumps them to their
				/// end positions.
				/// </summary>
				public static void AnimHelperStop(bool isImmediately = false)
				{
						if (instance != null && instance.gameObject != null && !instance.isStop)
						{
								instance.isStop = true;
								if (instance.DoSimulatePointActionCo != null)
								{
										instance.StopCoroutine(instance.DoSimulatePointActionCo);
										instance.DoSimulatePointActionCo = null;
								}
								if (isImmediately)
								{
										instance.transform.DOKill(false);
								}
								else
								{
										instance.transform.DOComplete(false);
								}
								image.DOFade(0, 0.3f);
								UnsubscribeOnAnimFinishEvent();
						}
						speedUpInTest = false;
						InputS.InterruptSim();

						interuptAnimation = true;

						if (circleSprite != null)
						{
								circleSprite.DOFade(0, .1f);
						}
				}


				/// <summary>
				/// Parses animBehaviour into steps against the three given positions, stops any
				/// playback already running and starts the new one with cb available to callback
				/// steps.
				/// </summary>
				public void AnimHelper(Vector3 move1, Vector3 move2, Vector3 move3, string animBehaviour, bool returnToStartAndStop = true, StringCallback cb = null)
				{
						if (IsDisableHandHelper)
								return;

						var path = SetSimPoints(move1, move2, move3, animBehaviour, returnToStartAndStop, cb);

						if (DoSimulatePointActionCo != null) StopCoroutine(DoSimulatePointActionCo);

						if (path != null)
						{
								DoSimulatePointActionCo = StartCoroutine(DoSimulatePointActionIe(path, cb));
						}
				}

				/// <summary>
				/// modifyPath lets the caller edit the generated step list before it is copied to
				/// an array and played.
				/// </summary>
				public void AnimHelperPath(Vector3[] moves, bool returnToStartAndHide = true, float moveDuration = 0.5f, Action<List<SimPoint>> modifyPath = null)
				{
						if (IsDisableHandHelper)
								return;

						var path = SetSimPathPoints(moves, returnToStartAndHide, moveDuration);
						if (modifyPath != null) modifyPath(path);

						if (DoSimulatePointActionCo != null) StopCoroutine(DoSimulatePointActionCo);

						if (path != null)
						{
								DoSimulatePointActionCo = StartCoroutine(DoSimulatePointActionIe(path.ToArray()));
						}
				}

				/// <summary>
				/// Worked case, moves A,B,C outside auto test: A with clickDown, B, C, then back
				/// through B to A with clickUp, then a hide step at the hint button. In auto test
				/// it is A clickDown, B, C, then a clickUp with zero position (no move) and no
				/// return. speedUpInTest turns the default 0.5 into about 0.333.
				/// </summary>
				private List<SimPoint> SetSimPathPoints(Vector3[] moves, bool returnToStartAndHide, float moveDuration)
				{
						if (instance == null) return null;

						if (speedUpInTest)
								moveDuration = moveDuration / 1.5f;

						var points = new List<SimPoint>();

						for (int i = 0; i < moves.Length; i++)
						{
								var point = new SimPoint();
								point.position = moves[i];
								point.moveDuraton = moveDuration;
								point.action = PointAction.none;

								if (i == 0)
								{
										point.action = PointAction.clickDown;
								}

								points.Add(point);

								if (isInAutoTest && i == moves.Length - 1)
								{
										point = new SimPoint();
										point.action = PointAction.clickUp;
										points.Add(point);
								}
						}

						if (!isInAutoTest)
						{
								// With a single move there is nothing to retrace, so the release
								// happens in place after half a move duration.
								if (moves.Length < 2)
								{
										var point = new SimPoint();
										point.action = PointAction.clickUp;
										point.afterActionDelay = moveDuration / 2;
										points.Add(point);

								}
								else
								{
										for (int i = moves.Length - 2; i >= 0; i--)
										{
												var point = new SimPoint();
												point.position = moves[i];
												point.moveDuraton = moveDuration;
												point.action = PointAction.none;

												if (i == 0)
												{
														point.action = PointAction.clickUp;
												}

												points.Add(point);
										}
								}

								if (returnToStartAndHide && _NavigationBar != null)
								{
										var point = new SimPoint();
										point.position = _NavigationBar.HintButtonPos;
										point.moveDuraton = moveDuration;
										point.action = PointAction.hide;
										points.Add(point);
								}
						}

						return points;

				}


				/// <summary>
				/// Each entry picks a command by its first three characters, so every entry needs
				/// at least three characters; this is why the bare release command is matched as
				/// "up(". A third character of f marks a step skipped in auto test, and r marks one
				/// skipped outside it. A value in parentheses overrides the step's duration.
				/// Unknown commands still add an empty step.
				/// </summary>
				private SimPoint[] SetSimPoints(Vector3 move1, Vector3 move2, Vector3 move3, string animBehaviour,
								bool returnToStartAndHide = true, StringCallback cb = null)
				{
						var points = new List<SimPoint>();
						float actionDuration = returnDurationDefault;

						int trajectoryIndex = 1;


						// Removing spaces first lets the fixed three-character prefixes and the
						// digit position checks work on scripts written with spacing.
						animBehaviour = animBehaviour.Replace(" ", "");
						string[] pointsString = animBehaviour.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

						for (int i = 0; i < pointsString.Length; i++)
						{
								string actionEntry = pointsString[i].Substring(0, 3);
								string actionValue = pointsString[i];

								// When there is no '(' this gives 0, and with no ')' either the
								// value comes out empty.
								int parenthPosBegin = actionValue.IndexOf('(') + 1;
								int parenthPosEnd = actionValue.IndexOf(')', parenthPosBegin);
								string parenthVal = parenthPosEnd >= parenthPosBegin ? actionValue.Substring(parenthPosBegin, parenthPosEnd - parenthPosBegin) : "";

								var point = new SimPoint();
								// Reset for every entry so a duration parsed for an earlier entry
								// does not carry over.
								actionDuration = speedUpInTest ? returnDurationDefault / 2 : returnDurationDefault;

								string eType = actionEntry.Substring(2, 1);
								bool isFast = (isInAutoTest && eType == "f") || (!isInAutoTest && eType == "r");

								switch (actionEntry)
								{
										case "mof":
										case "mor":
										case "mov":
												if (isFast)
												{
														point.action = PointAction.none;
														point.afterActionDelay = 0f;
														break;
												}

												// The trajectory digit is the character before '('
												// or, without parentheses, the last character.
												// Example: "mov2(0.4)" gives '(' at index 4, digit
												// '2', so the target is move2 and the time is 0.4
												// (0.2 under speedUpInTest). A digit other than 1 to
												// 3 leaves a zero position, so the hand does not
												// move.
												var trajectoryDigitPos = actionValue.IndexOf('(');
												if (trajectoryDigitPos > 0)
												{
														trajectoryDigitPos--;
												}
												if (trajectoryDigitPos < 0)
												{
														trajectoryDigitPos = actionValue.Length - 1;
												}

												int.TryParse(actionValue.Substring(trajectoryDigitPos, 1), out trajectoryIndex);
												// float.TryParse writes 0 when it fails, so a move
												// with no value in parentheses gets a zero move
												// duration rather than the default.
												float.TryParse(parenthVal, NumberStyles.Float, CultureInfo.InvariantCulture, out actionDuration);
												actionDuration = speedUpInTest ? actionDuration / 2 : actionDuration;

												Vector3 position = Vector3.zero;
												if (trajectoryIndex == 1)
												{
														position = move1;
												}
												else if (trajectoryIndex == 2)
												{
														position = move2;
												}
												else if (trajectoryIndex == 3)
												{
														position = move3;
												}
												point.position = position;
												point.moveDuraton = actionDuration;
												point.action = PointAction.none;
												break;
										case "clf":
										case "clr":
										case "cli":
												// Fast clicks only play the circle animation and
												// send no input. Slow clicks use the parsed delay,
												// or the default when there is none; unlike moves, a
												// parsed value here is not halved by speedUpInTest.
												point.afterActionDelay = actionDuration;
												if (isFast)
												{
														point.action = PointAction.clickCircle;
														break;
												}
												else
												{
														if (parenthVal != "")
														{
																float.TryParse(parenthVal, NumberStyles.Float, CultureInfo.InvariantCulture, out actionDuration);
														}
														point.afterActionDelay = actionDuration;
												}
												point.action = PointAction.click;
												break;
										case "dof":
										case "dor":
										case "dow":
												if (isFast)
												{
														point.action = PointAction.clickDownCircle;
														break;
												}
												else
												{
														if (parenthVal != "")
														{
																float.TryParse(parenthVal, NumberStyles.Float, CultureInfo.InvariantCulture, out actionDuration);
														}
														point.afterActionDelay = actionDuration;
												}
												point.action = PointAction.clickDown;
												break;
										case "upf":
										case "upr":
										case "up(":
												if (isFast)
												{
														point.action = PointAction.clickUpCircle;
														break;
												}
												else
												{
														if (parenthVal != "")
														{
																float.TryParse(parenthVal, NumberStyles.Float, CultureInfo.InvariantCulture, out actionDuration);
														}
														point.afterActionDelay = actionDuration;
												}
												point.action = PointAction.clickUp;
												break;
										// Pause keeps the hand where it is; without a value it
										// waits the default duration.
										case "pau":
												if (parenthVal != "")
												{
														float.TryParse(parenthVal, NumberStyles.Float, CultureInfo.InvariantCulture, out actionDuration);
												}
												point.action = PointAction.none;
												point.afterActionDelay = actionDuration;
												break;
										case "caf":
										case "car":
										case "cal":
												if (isFast)
												{
														point.action = PointAction.none;
														point.afterActionDelay = 0;
														break;
												}
												// Without a callback the step stays an empty none
												// step, so nothing tries to call a null delegate
												// later.
												if (cb == null)
												{
														break;
												}
												point.action = PointAction.callback;
												point.cbString = parenthVal;
												break;
										case "str":
												if (parenthVal != "")
												{
														point.inputStr = parenthVal;
														point.action = PointAction.inputString;
												}
												break;
								}
								points.Add(point);
						}
						// Ends the playback by moving to the navigation bar's hint button, where
						// the hide step stops the helper; auto test runs leave the hand in place.
						if (returnToStartAndHide && !isInAutoTest && _NavigationBar != null)
						{
								var point = new SimPoint();
								point.position = _NavigationBar.HintButtonPos;
								point.moveDuraton = returnDurationDefault;
								point.action = PointAction.hide;
								points.Add(point);
						}
						return points.ToArray();
				}

				/// <summary>
				/// Only accelerated auto test runs shrink times, to a fifth with a floor of 0.07 s:
				/// 0.3 becomes 0.07 (0.06 clamped) and 0.5 becomes 0.1. A zero delay also becomes
				/// 0.07, so every step waits in that mode.
				/// </summary>
				private static float LessIfTest(float x)
				{
						if (!Settings.AutoTest || !Settings.AccelerateTest)
								return x;
						return Mathf.Max(0.07f, x * 0.2f);
				}


				protected IEnumerator DoSimulatePointActionIe(SimPoint[] simPoints, StringCallback cb = null)
				{

						InputS.IsSimulationMode = true;

						instance.isStop = false;
						interuptAnimation = false;

						// Releases all simulated buttons so no state left from an interrupted
						// playback leaks into the first step.
						InputS.SetMouseButton(0, false);
						InputS.SetMouseButtonDown(0, false);
						InputS.SetMouseButtonUp(0, false);

						yield return new WaitForSeconds(LessIfTest(0.3f));

						if (!InputS.IsSimulationMode)
						{
								AnimHelperStop();
								yield break;
						}

						yield return null;

						if (instance == null) yield break;

						for (int i = 0; i < simPoints.Length; i++)
						{
								Vector3 pos = simPoints[i].position;
								PointAction action = simPoints[i].action;
								float moveDur = LessIfTest(simPoints[i].moveDuraton);
								float afDelay = LessIfTest(simPoints[i].afterActionDelay);

								if (instance == null) yield break;
								if (interuptAnimation)
								{
										yield return null;
										yield break;
								}

								// The target is offset by half the sprite width in x and minus
								// half in y, so that the fingertip, not the root, lands on pos.
								// The tween gets 0.8 of the move time (0.33 when accelerated). The
								// polling loop gives up after twice the move time.
								if (pos != Vector3.zero)
								{
										var newPos = new Vector3(pos.x + (size.x / 2), pos.y -
												 (size.x / 2), handPosZ);
										pos.z = handPosZ;

										transform.DOMove(newPos, moveDur *
												 (Settings.AccelerateTest ? 0.33f : 0.8f));
										float elt = 0;
										Vector3 prevpos = transform.position;
										int stableCnt = 0;
										while (elt < moveDur * 2)
										{
												var curPos = transform.position;
												if (curPos != prevpos)
												{
														stableCnt = 0;
												}
												else if (stableCnt++ > 2)
												{
														break;
												}

												// Sends the fingertip position to InputS every frame
												// of the move, so hover and drag handlers see the
												// pointer travel rather than jump.
												curPos = GetFingerPointPos();
												curPos.z = 0;
												InputS.SetMousePosition(curPos);
												yield return null;
												elt += Time.deltaTime;
												if (interuptAnimation)
												{
														yield return null;
														yield break;
												}
										}
								}
								yield return null;

								if (instance == null) yield break;
								if (interuptAnimation)
								{
										yield return null;
										yield break;
								}
								switch (action)
								{
										// A click raises ButtonDown for one frame and ButtonUp for
										// the next, each cleared after a frame, the way a real
										// single-frame press is reported.
										case PointAction.click:
												HandClickAnimation();

												SetMouseEvents(action);
												InputS.SetMouseButton(0, false);
												InputS.SetMouseButtonDown(0, true);
												yield return null;
												InputS.SetMouseButtonDown(0, false);
												yield return null;
												InputS.SetMouseButtonUp(0, true);
												yield return null;
												InputS.SetMouseButtonUp(0, false);
												if (interuptAnimation)
												{
														yield return null;
														yield break;
												}
												break;
										case PointAction.clickDown:
												HandDownAnimation();
												SetMouseEvents(action);
												// Holds the button until a later clickUp step
												// releases it; only the Down edge is cleared after
												// one frame.
												InputS.SetMouseButtonDown(0, true);
												InputS.SetMouseButton(0, true);
												yield return null;
												InputS.SetMouseButtonDown(0, false);
												if (interuptAnimation)
												{
														yield return null;
														yield break;
												}
												break;
										case PointAction.clickUp:
												HandUpAnimation();
												SetMouseEvents(action);
												InputS.SetMouseButton(0, false);
												InputS.SetMouseButtonUp(0, true);
												yield return null;
												InputS.SetMouseButtonUp(0, false);

												if (interuptAnimation)
												{
														yield return null;
														yield break;
												}
												break;
										case PointAction.inputString:
												// Types one character per frame with an empty string
												// in between and 0.2 s gaps. An empty string is sent
												// at the end so no character stays pending.
												for (int k = 0; k < simPoints[i].inputStr.Length; k++)
												{
														InputS.SetInputString(simPoints[i].inputStr[k].ToString());
														yield return null;
														InputS.SetInputString("");
														yield return new WaitForSeconds(0.2f);

														if (interuptAnimation)
														{
																yield return null;
																yield break;
														}
												}

												InputS.SetInputString("");
												yield return new WaitForSeconds(0.2f);
												if (interuptAnimation)
												{
														yield return null;
														yield break;
												}
												break;

										// The circle variants come from fast steps and only
										// animate; they send no input and do no raycast.
										case PointAction.clickUpCircle:
												HandUpAnimation();
												break;
										case PointAction.clickCircle:
												HandClickAnimation();
												break;
										case PointAction.clickDownCircle:
												HandDownAnimation();
												break;
										case PointAction.callback:
												cb(simPoints[i].cbString);
												break;
										// Stops the whole helper; AnimHelperStop sets the
										// interrupt flag, so the check after the delay ends the
										// coroutine.
										case PointAction.hide:
												AnimHelperStop();
												break;
										case PointAction.none: break;

								}
								if (afDelay > 0)
								{
										yield return new WaitForSeconds(afDelay);
								}

								if (interuptAnimation)
								{
										yield return null;
										yield break;
								}

								// Two frames between steps let handlers react to the released
								// button states before the next step changes them.
								yield return null;
								yield return null;

								if (!InputS.IsSimulationMode)
										yield break;
						}
						if (OnAnimFinish != null)
								OnAnimFinish.Invoke();

						DoSimulatePointActionCo = null;
				}

				RaycastHit hit;
				Collider downCollider;

				/// <summary>
				/// Raycasts from the fingertip along +z and prefers a ButtonS component over any
				/// other MonoBehaviourS on the hit collider. A release counts as a button click
				/// only when it lands on the same collider that took the last press; otherwise only
				/// SetMouseUp is sent.
				/// </summary>
				private void SetMouseEvents(PointAction pointAction)
				{
						if (Physics.Raycast(instance.GetFingerPointPos(), new Vector3(0, 0, 1), out hit,
								RayDistance))
						{
								MonoBehaviourS tmpScript = hit.collider.GetComponent<ButtonS>();
								if (tmpScript == null)
										tmpScript = hit.collider.GetComponent<MonoBehaviourS>();
								if (tmpScript != null)
								{
										switch (pointAction)
										{
												case PointAction.click:
														tmpScript.SetMouseUpAsButton();
														break;

												case PointAction.clickDown:
														tmpScript.SetMouseDown();
														downCollider = hit.collider;
														break;

												case PointAction.clickUp:
														if (downCollider != null && hit.collider == downCollider)
														{
																tmpScript.SetMouseUpAsButton();
														}
														else
														{
																tmpScript.SetMouseUp();
														}
														break;
										}
								}
						}
				}

				/// <summary>
				/// Handle of the running playback, so AnimHelper, AnimHelperPath and AnimHelperStop
				/// can stop it; the coroutine clears it when it finishes every step.
				/// </summary>
				private Coroutine DoSimulatePointActionCo = null;

				/// <summary>
				/// Runs every frame while simulation mode is off, so anything that leaves
				/// simulation mode also stops the helper.
				/// </summary>
				private void Update()
				{
						if (!InputS.IsSimulationMode)
								AnimHelperStop();
				}
		}
}
