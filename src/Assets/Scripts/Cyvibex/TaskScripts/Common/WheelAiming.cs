using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Handlers;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts.Common
{
	/// <summary>
	/// A wheel (a drum) with points (texts, images or objects) around it, spun about its own y axis by dragging:
	/// it stops with a point in front, which is the one selected. The wheel's size is its diameter (x, z) and thickness (y).
	/// </summary>
	public class WheelAiming : CyvibexController
	{
		public Transform trWheelFrame;
		public string strSelected = "-";
		public bool isAnimating;

		public bool IsFadeEffect { get; set; }

		private Vector3 _scale;
		private float radius;
		private bool withLight;
		private bool withAim;
		private bool isObjMode;
		private Transform pointsRoot;
		private Transform meshTrf;
		private GameObject[] points = new GameObject[0];
		private PointButton[] pointButtons = new PointButton[0];
		public string[] _pointsString = new string[0];
		private float stepAngle = 360f;
		private float angle;             // degrees the wheel is turned by; point i is in front at angle = -i * stepAngle
		private int selectedIdx = -1;
		private bool isSelectScale;

		private bool isPaused;
		private bool isPressed;
		private bool isPointsChecked;
		private bool isDrag;
		private Vector3 pressPoint;
		private float pressAngle;
		private Tweener spinTw;

		private tk2dSlicedSprite frameSpr;
		private tk2dSlicedSprite lightSpr;
		private tk2dSlicedSprite aimSpr;
		private tk2dSlicedSprite aim1Spr;
		private Vector2 aimSize = new Vector2(15f, 23f);

		private Action<int> OnSelectItem;

		public static WheelAiming CreateNewInstance(string name, Transform parentTrf, Vector3 scale, Vector3 rotation,
			bool withLight, bool withAim, Material wheelMat, bool isObjMode)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parentTrf);
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = rotation;
			WheelAiming wheel = go.AddComponent<WheelAiming>();
			wheel.CreatePrefab(scale, withLight, withAim, wheelMat, isObjMode);
			return wheel;
		}

		/// <summary>
		/// Builds the drum, the points' parent, the drag collider, the frame and, withAim, the two
		/// side aims; radius is half the diameter scale.x.
		/// </summary>
		private void CreatePrefab(Vector3 scale, bool withLight, bool withAim, Material wheelMat, bool isObjMode)
		{
			_scale = scale;
			radius = scale.x / 2f;
			this.withLight = withLight;
			this.withAim = withAim;
			this.isObjMode = isObjMode;

			// the drum itself
			GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
			mesh.name = "WheelMeshObj";
			// Removed at once so the pointer ray meets only the box collider below and the points'
			// colliders.
			DestroyImmediate(mesh.GetComponent<Collider>());
			meshTrf = mesh.transform;
			meshTrf.SetParent(transform);
			meshTrf.localPosition = Vector3.zero;
			meshTrf.localRotation = Quaternion.identity;
			// The primitive cylinder is 2 units tall, so half of scale.y gives a thickness of
			// scale.y.
			meshTrf.localScale = new Vector3(scale.x, scale.y / 2f, scale.z);
			MeshRenderer meshRenderer = mesh.GetComponent<MeshRenderer>();
			if (wheelMat != null)
			{
				meshRenderer.material = wheelMat;
			}
			meshRenderer.enabled = wheelMat != null && !isObjMode;

			GameObject root = new GameObject("PointsObj");
			pointsRoot = root.transform;
			pointsRoot.SetParent(transform);
			pointsRoot.localPosition = Vector3.zero;
			pointsRoot.localRotation = Quaternion.identity;

			// where a drag can begin: the front of the wheel
			BoxCollider coll = gameObject.AddComponent<BoxCollider>();
			coll.size = new Vector3(scale.x, scale.y, 1f);
			// A box 1 deep centred at -radius + 0.5 has its front face at -radius, the front of
			// the drum.
			coll.center = new Vector3(0f, 0f, -radius + 0.5f);

			// the frame around the front
			GameObject frame = TaskUtils.CreateSpriteFromCollection("WheelFrame", transform, new Vector2(scale.x, scale.y), null,
				"frame_main_circle_o", 0.3f, tk2dBaseSprite.Anchor.MiddleCenter, false, false);
			trWheelFrame = frame.transform;
			trWheelFrame.localPosition = new Vector3(0f, 0f, -radius - 2f);
			trWheelFrame.localRotation = Quaternion.identity;
			frameSpr = frame.GetComponent<tk2dSlicedSprite>();
			frameSpr.dimensions = new Vector2(scale.x, scale.y);
			if (frame.GetComponent<MeshRenderer>() == null)
			{
				frame.AddComponent<MeshRenderer>();
			}
			frame.GetComponent<MeshRenderer>().enabled = !isObjMode;

			if (withAim)
			{
				aimSpr = CreateAim("Aim", -1f);
				aim1Spr = CreateAim("Aim1", 1f);
			}
		}

		private tk2dSlicedSprite CreateAim(string name, float side)
		{
			GameObject aim = TaskUtils.CreateSpriteFromCollection(name, transform, aimSize, null, "triangle_main_circle", 0f,
				tk2dBaseSprite.Anchor.MiddleCenter, false, false);
			tk2dSlicedSprite spr = aim.GetComponent<tk2dSlicedSprite>();
			spr.dimensions = aimSize;
			spr.FlipX = side > 0f;
			aim.transform.localRotation = Quaternion.identity;
			aim.transform.localPosition = new Vector3(side * (_scale.x / 2f + aimSize.x / 2f), 0f, -radius - 2f);
			return spr;
		}

		#region look

		public string WheelFrameSpriteName
		{
			set
			{
				if (frameSpr != null)
				{
					// The size is kept across the sprite change so the frame does not take the new
					// sprite's size.
					Vector2 dims = frameSpr.dimensions;
					frameSpr.SetSprite(value);
					frameSpr.dimensions = dims;
				}
			}
		}

		public Vector2 WheelFrameSize
		{
			get { return frameSpr != null ? frameSpr.dimensions : new Vector2(_scale.x, _scale.y); }
			set
			{
				if (frameSpr != null)
				{
					frameSpr.dimensions = value;
				}
			}
		}

		/// <summary>left, bottom, right, top borders of the frame's slices</summary>
		public Vector4 WheelFrameBorder
		{
			set
			{
				if (frameSpr != null)
				{
					frameSpr.SetBorder(value.x, value.y, value.z, value.w);
				}
			}
		}

		public string AimSpriteName
		{
			set { if (aimSpr != null) aimSpr.SetSprite(value); }
		}

		public string Aim1SpriteName
		{
			set { if (aim1Spr != null) aim1Spr.SetSprite(value); }
		}

		public Vector2 AimSize
		{
			get { return aimSize; }
			set
			{
				aimSize = value;
				if (aimSpr != null) aimSpr.dimensions = value;
				if (aim1Spr != null) aim1Spr.dimensions = value;
				// The aims sit just outside the frame's current left and right edges, not the
				// wheel's first size.
				if (aimSpr != null) aimSpr.transform.localPosition = new Vector3(-(WheelFrameSize.x / 2f + value.x / 2f), 0f, -radius - 2f);
				if (aim1Spr != null) aim1Spr.transform.localPosition = new Vector3(WheelFrameSize.x / 2f + value.x / 2f, 0f, -radius - 2f);
			}
		}

		#endregion

		#region points

		public GameObject[] Points
		{
			get { return points; }
		}

		public PointButton[] PointButtons
		{
			get { return pointButtons; }
		}

		public int SelectedItemIndex
		{
			get { return selectedIdx; }
		}

		public bool IsWheelDrag
		{
			get { return isDrag; }
		}

		private float CellWidth
		{
			// The arc between two neighbouring points, capped by the diameter, each at 95%: a
			// diameter of 200 with 12 points gives 100 * 30° in radians * 0.95 ≈ 49.7; with one
			// point the cap gives 190.
			get { return Mathf.Min(_scale.x * 0.95f, radius * stepAngle * Mathf.Deg2Rad * 0.95f); }
		}

		/// <summary>
		/// Puts count texts around the wheel, the texts over again when fewer (with an image each when imagesNames has one: left of the text when isImageLeft,
		/// else behind it). Each point is a button named "point_N".
		/// </summary>
		public void CreatePointsW(int count, string[] texts, Color color, float strSize = 40f, bool isHtmlMarkup = false,
			string[] imagesNames = null, float imageScale = 1f, bool isImageLeft = false)
		{
			ClearPoints();
			InitPoints(count);
			_pointsString = new string[count];
			float cellW = CellWidth;
			for (int i = 0; i < count; i++)
			{
				// Fewer texts repeat: 5 points over a, b give a, b, a, b, a; with none each point
				// shows its index.
				string text = texts != null && texts.Length > 0 ? texts[i % texts.Length] : i.ToString();
				_pointsString[i] = text;
				GameObject point = CreatePoint("point_" + i, i, cellW);

				GameObject imgGo = new GameObject("Image");
				imgGo.transform.SetParent(point.transform);
				UnityEngine.UI.Image img = imgGo.AddComponent<UnityEngine.UI.Image>();
				float imgSize = _scale.y * 0.6f * imageScale;
				bool hasImage = imagesNames != null && i < imagesNames.Length && !string.IsNullOrEmpty(imagesNames[i]);
				if (hasImage)
				{
					img.sprite = Resources.Load<Sprite>(imagesNames[i]);
				}
				img.enabled = hasImage;
				imgGo.transform.localScale = Vector3.one * imgSize;
				// A left image's centre is half its size in from the cell's left edge; the text is
				// narrowed by the image and shifted right by half of it: cellW 100, image 30 give
				// image -50..-20, text -20..50.
				imgGo.transform.localPosition = new Vector3(hasImage && isImageLeft ? -cellW / 2f + imgSize / 2f : 0f, 0f, 0.1f);

				ISunText sunText = UTextCreate.CreateUiTextGO(point, "Text");
				sunText.alignment = TextAnchor.MiddleCenter;
				sunText.TextContainerSize = new Vector2(hasImage && isImageLeft ? cellW - imgSize : cellW, _scale.y * 0.9f);
				sunText.transf.localPosition = new Vector3(hasImage && isImageLeft ? imgSize / 2f : 0f, 0f, -0.1f);
				sunText.FontSize(strSize, strSize * 0.4f);
				sunText.color = color;
				sunText.text = text;
			}
			UpdatePoints();
			// The first selection is set without calling the subscriber.
			Select(IndexAtFront(), false);
		}

		/// <summary>Puts the objects (scaled) around the wheel; isButtons: they can be clicked; isSelectScale: the one in front is larger</summary>
		public void CreatePointsObjW(int count, SunSprite[] items, float itemScale, bool isButtons, string itemName, bool isFadeEffect, bool isSelectScale)
		{
			ClearPoints();
			InitPoints(count);
			_pointsString = new string[count];
			IsFadeEffect = isFadeEffect;
			this.isSelectScale = isSelectScale;
			float cellW = CellWidth;
			for (int i = 0; i < count; i++)
			{
				_pointsString[i] = itemName + "_" + i;
				GameObject point = CreatePoint(_pointsString[i], i, cellW);
				if (!isButtons)
				{
					// Destroy takes effect only at the frame's end, so the slot is cleared now for
					// UpdatePoints to disable the collider.
					Destroy(pointButtons[i]);
					pointButtons[i] = null;
				}
				if (items != null && i < items.Length && items[i] != null)
				{
					items[i].transform.SetParent(point.transform);
					items[i].transform.localPosition = Vector3.zero;
					items[i].transform.localRotation = Quaternion.identity;
					items[i].transform.localScale = Vector3.one * itemScale;
				}
			}
			UpdatePoints();
			Select(IndexAtFront(), false);
		}

		private void InitPoints(int count)
		{
			// Zero or fewer points still give one empty slot, so stepAngle is never a division by
			// zero.
			count = Mathf.Max(1, count);
			points = new GameObject[count];
			pointButtons = new PointButton[count];
			stepAngle = 360f / count;
			angle = 0f;
			selectedIdx = -1;
		}

		private GameObject CreatePoint(string name, int idx, float cellW)
		{
			GameObject point = new GameObject(name);
			point.transform.SetParent(pointsRoot);
			point.AddComponent<BoxCollider>().size = new Vector3(cellW, _scale.y, 1f);
			pointButtons[idx] = point.AddComponent<PointButton>();
			pointButtons[idx].Id = idx;
			points[idx] = point;
			return point;
		}

		private void ClearPoints()
		{
			foreach (GameObject point in points)
			{
				if (point != null)
				{
					Destroy(point);
				}
			}
			points = new GameObject[0];
			pointButtons = new PointButton[0];
		}

		/// <summary>Places the points around the wheel as it is turned; those turned away fade (or cannot be hit)</summary>
		private void UpdatePoints()
		{
			for (int i = 0; i < points.Length; i++)
			{
				if (points[i] == null)
				{
					continue;
				}
				float a = (i * stepAngle + angle) * Mathf.Deg2Rad;
				float cos = Mathf.Cos(a);
				Transform trf = points[i].transform;
				// cos 1 is the front (negative z, the frame's side); the extra 0.5 keeps points
				// just outside the drum's surface.
				trf.localPosition = new Vector3(Mathf.Sin(a) * radius, 0f, -cos * (radius + 0.5f));
				trf.rotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
				// With the fade, visibility falls off with cos; without it, it only decides
				// whether the point can be hit, cut at cos 0.05 (about 87° from the front).
				float visible = IsFadeEffect ? Mathf.Clamp01(cos) : (cos > 0.05f ? 1f : 0f);
				// a point turned away stays (its callers reach each point's parts) but cannot be hit; nor can one that is no
				// button (CodeLock takes the buttons off its points: a tap on the lock is the wheel's, CodeLockItemN)
				points[i].GetComponent<BoxCollider>().enabled = visible > 0.01f && pointButtons[i] != null;
				// 0.7 at the sides and back, up to 1 in front.
				float sc = isSelectScale ? Mathf.Lerp(0.7f, 1f, Mathf.Clamp01(cos)) : 1f;
				trf.localScale = new Vector3(sc, sc, 1f);
				if (IsFadeEffect)
				{
					ISunText text = points[i].GetComponentInChildren<ISunText>();
					if (text != null)
					{
						Color c = text.color;
						// A point at the back keeps alpha 0.15 at least.
						c.a = Mathf.Max(0.15f, visible);
						text.color = c;
					}
				}
			}
		}

		private int IndexAtFront()
		{
			if (points.Length == 0)
			{
				return -1;
			}
			// Point i is in front at angle -i * stepAngle; C# % keeps the sign, so a negative
			// result is wrapped: 4 points at angle 90 give -1, then 3.
			int idx = Mathf.RoundToInt(-angle / stepAngle) % points.Length;
			return idx < 0 ? idx + points.Length : idx;
		}

		private void Select(int idx, bool notify)
		{
			if (idx < 0 || idx >= points.Length)
			{
				return;
			}
			selectedIdx = idx;
			strSelected = _pointsString != null && idx < _pointsString.Length ? _pointsString[idx] : idx.ToString();
			if (notify && OnSelectItem != null)
			{
				OnSelectItem(idx);
			}
		}

		#endregion

		#region turning

		public void SubscribeOnSelectItem(Action<int> callback)
		{
			// Only one subscriber is kept: a new one replaces the old.
			OnSelectItem = callback;
		}

		public void SetPauseWheel(bool value)
		{
			isPaused = value;
			if (value)
			{
				// A press held while pausing is dropped, so no snap follows its release.
				isPressed = false;
				isDrag = false;
			}
		}

		/// <summary>Turns the wheel (animated) to the point with that text</summary>
		public void SetPoint(string text)
		{
			int idx = Array.IndexOf(_pointsString, text);
			if (idx < 0)
			{
				return;
			}
			TurnTo(idx, 0.4f);
		}

		/// <summary>Turns the wheel to the next point</summary>
		public void NextPoint()
		{
			if (points.Length == 0)
			{
				return;
			}
			// With none selected (-1) this goes to point 0.
			TurnTo((selectedIdx + 1) % points.Length, 0.3f);
		}

		/// <summary>The text of the point that many places after the one selected</summary>
		public string GetNextPoint(int offset)
		{
			if (_pointsString.Length == 0)
			{
				return "-";
			}
			// The double modulo keeps negative offsets in range: selected 0, offset -1, 5 points
			// give 4.
			int idx = ((Mathf.Max(selectedIdx, 0) + offset) % _pointsString.Length + _pointsString.Length) % _pointsString.Length;
			return _pointsString[idx];
		}

		/// <summary>Turns the wheel to that point at once</summary>
		public void SetToItemIdx(int idx)
		{
			if (idx < 0 || idx >= points.Length)
			{
				return;
			}
			KillSpin();
			// No animation, but the subscriber is still called.
			angle = -idx * stepAngle;
			UpdatePoints();
			Select(idx, true);
		}

		private void TurnTo(int idx, float duration)
		{
			KillSpin();
			// the shortest way round
			float target = -idx * stepAngle;
			// diff lies in [-180, 180): from angle 0 to point 3 of 4 (target -270) gives diff 90,
			// a quarter turn instead of three.
			float diff = Mathf.Repeat(target - angle + 180f, 360f) - 180f;
			SpinTo(angle + diff, duration);
		}

		private void SpinTo(float targetAngle, float duration)
		{
			isAnimating = true;
			spinTw = DOTween.To(() => angle, a => { angle = a; UpdatePoints(); }, targetAngle, duration).SetEase(Ease.OutCubic);
			spinTw.OnComplete(() =>
			{
				spinTw = null;
				// Kept in [0, 360) so the angle does not grow over many turns; IndexAtFront
				// handles either sign.
				angle = Mathf.Repeat(angle, 360f);
				UpdatePoints();
				isAnimating = false;
				Select(IndexAtFront(), true);
			});
		}

		private void KillSpin()
		{
			if (spinTw != null)
			{
				// Killed without completing, so its OnComplete (wrap, select, notify) does not
				// run.
				spinTw.Kill(false);
				spinTw = null;
				isAnimating = false;
			}
		}

		/// <summary>Shows the user that the wheel turns: a little there and back, twice</summary>
		public IEnumerator ShowHandHelper()
		{
			for (int n = 0; n < 2; n++)
			{
				yield return new WaitForSeconds(1f);
				// this == null is Unity's check that the wheel was destroyed during the wait.
				if (isDrag || isPressed || this == null)
				{
					yield break;
				}
				float start = angle;
				isAnimating = true;
				// Kept in spinTw so a drag's KillSpin stops it too; the check below ends the
				// helper once its tween was killed or replaced.
				Tweener helperTw = spinTw = DOTween.To(() => angle, a => { angle = a; UpdatePoints(); }, start - stepAngle * 0.6f, 0.4f).SetEase(Ease.InOutSine);
				while (helperTw.IsActive()) yield return null;
				if (spinTw != helperTw || this == null)
				{
					yield break;
				}
				spinTw = DOTween.To(() => angle, a => { angle = a; UpdatePoints(); }, start, 0.4f).SetEase(Ease.InOutSine);
				while (spinTw != null && spinTw.IsActive()) yield return null;
				// The tween back may also have been killed by a drag; either way nothing spins
				// now.
				spinTw = null;
				isAnimating = false;
			}
		}

		private void Update()
		{
			// the points as their callers left them, at the first update: buttons taken off in the frame the wheel started are
			// gone only at that frame's end
			if (!isPointsChecked)
			{
				isPointsChecked = true;
				UpdatePoints();
			}
			if (isPaused || mainCamera == null || points.Length == 0)
			{
				return;
			}
			Vector3 worldPoint = mainCamera.ScreenToWorldPoint(InputS.mousePosition);

			if (InputS.GetMouseButtonDown(0))
			{
				if (IsPointerOnWheel())
				{
					isPressed = true;
					isDrag = false;
					pressPoint = worldPoint;
					pressAngle = angle;
				}
				// A press off the wheel is ignored, and the press frame itself does not turn it.
				return;
			}
			if (!isPressed)
			{
				return;
			}

			// the shift along the wheel's turning direction
			Vector3 tangent = transform.right;
			float shift = Vector3.Dot(worldPoint - pressPoint, tangent);
			if (InputS.GetMouseButton(0))
			{
				// The press becomes a drag only past half the padding, so a tap on a point does
				// not turn the wheel.
				if (!isDrag && Mathf.Abs(shift) > padding / 2f)
				{
					isDrag = true;
					KillSpin();
				}
				if (isDrag)
				{
					// shift is an arc length, so shift / radius is in radians: radius 100 and
					// shift 50 turn it 0.5 rad ≈ 28.6°.
					angle = pressAngle + shift / Mathf.Max(radius, 0.001f) * Mathf.Rad2Deg;
					UpdatePoints();
				}
				return;
			}

			// released: stop at the nearest point, before the callers read the selection (CodeLock's task 0.2 s after the release)
			isPressed = false;
			if (isDrag)
			{
				// Snaps to the nearest multiple of stepAngle; the selection and notification
				// follow in SpinTo's completion.
				float target = Mathf.Round(angle / stepAngle) * stepAngle;
				SpinTo(target, 0.15f);
			}
			isDrag = false;
		}

		private bool IsPointerOnWheel()
		{
			foreach (RaycastHit hit in Physics.RaycastAll(mainCamera.ScreenPointToRay(InputS.mousePosition), RayDistance))
			{
				// A hit on a point or any other child counts, as its parent chain reaches the
				// wheel.
				for (Transform t = hit.collider != null ? hit.collider.transform : null; t != null; t = t.parent)
				{
					if (t == transform)
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		private void OnDestroy()
		{
			// Stops a running tween from writing to a destroyed wheel.
			KillSpin();
		}
	}
}
