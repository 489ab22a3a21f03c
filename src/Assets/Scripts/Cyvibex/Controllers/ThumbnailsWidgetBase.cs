using System;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Models;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Controllers {
	/// <summary>
	/// The thumbnails of a lesson's tasks in the navigation panel: the first screen, a thumb for each task with stars, the result.
	/// One of them is selected (the current task); the subclasses lay them out and move between them.
	/// </summary>
	public abstract class ThumbnailsWidgetBase: CyvibexController {

		/// <summary>
		/// One entry per thumb, in the same order as taskIdxs.
		/// </summary>
		public		TaskThumbnailControllerBase[]	thumbControllers;

		protected	int[]				taskIdxs;					// task index of each thumb (first screen -1, result LessonNavigation.resultScreenTaskIdx)
		protected	int					currentSelectedIdx			= 0;
		protected	bool				isEnabledInput				= true;
		protected	bool				isAnswerItems;
		protected	Vector2				thumbSize;
		protected	Transform			itemsTrf;
		protected	Tweener				animTween;

		private		Action<int, int>	OnSelectItemEvent;
		private		bool				isDragging;
		private		float				dragStartX;
		private		float				dragDistance;
		private		const float			tapMaxDistance				= 10f;

		public int						CurrentSelectedIdx			{ get { return currentSelectedIdx; } }
		public int						ThumbnailsCount				{ get { return thumbControllers != null ? thumbControllers.Length : 0; } }
		public virtual bool				IsEnabledInput				{ get { return isEnabledInput; } set { isEnabledInput = value; } }

		public AnswerItems				GetCurrAnswerItems			{
			get {
				if(thumbControllers == null || currentSelectedIdx < 0 || currentSelectedIdx >= thumbControllers.Length) { return null; }
				return thumbControllers[currentSelectedIdx].AnswerItems;
			}
		}

		public void						SubscribeOnSelectItem		(Action<int, int> callback) {
			// There is a single subscriber: each call replaces the previous callback.
			OnSelectItemEvent			= callback;
		}

		/// <summary> Makes the thumbs in itemsTrf: the first screen, the tasks that have stars, the result. </summary>
		protected void					CreateThumbnails			(Transform parentTrf, Vector2 size) {
			thumbSize					= size;
			Lesson lesson				= _LessonScene.lesson;

			int[] tmList				= _LessonNavigation.GetTasksListForThumnails();
			// Two slots more than the tasks, one for the first screen and one for the result.
			taskIdxs					= new int[tmList.Length + 2];
			taskIdxs[0]					= -1;
			for(int i = 0; i < tmList.Length; i++) {
				taskIdxs[i + 1]			= tmList[i];
			}
			taskIdxs[taskIdxs.Length - 1]	= LessonNavigation.resultScreenTaskIdx;

			thumbControllers			= new TaskThumbnailControllerBase[taskIdxs.Length];
			for(int i = 0; i < taskIdxs.Length; i++) {
				SunSprite thumbSpr		= SunSprite.CreateSpriteFromCollection("Thumb" + i, parentTrf, size, "Icon1Collection", "thumbBorder", true, false, 0f, 1f, TaskUtils.Anchor.UpperCenter);
				thumbSpr.taskIdx		= taskIdxs[i];
				thumbSpr.Color			= ColorUtils.cyvibexColors[CyvibexColors.ThumbBorder];

				var thumb				= thumbSpr.gameObject.AddComponent<TaskThumbnailControllerNew>();
				if(i == 0) {
					thumb.InitializeAsFirstScreen	(size, false, taskIdxs[i]);
				} else if(i == taskIdxs.Length - 1) {
					thumb.InitializeAsResult		(size, false, taskIdxs[i]);
				} else {
					thumb.Initialize				(size, lesson.GetTaskByIndex(taskIdxs[i]), isAnswerItems, taskIdxs[i]);
				}
				thumbControllers[i]		= thumb;
			}
			RefreshAllStatus			();
		}

		public int						GetItemIdxFromTaskIdx		(int taskIdx) {
			// Returns 0 if this is called before the thumbs exist.
			if(taskIdxs == null) { return 0; }
			int idx						= Array.IndexOf(taskIdxs, taskIdx);
			if(idx >= 0) { return idx; }
			// a task without a thumb (no stars): the thumb of the last task before it
			idx							= 0;
			// Picks the last thumb whose task index is not above taskIdx. This relies on taskIdxs
			// being in ascending order. A taskIdx below all of them gives 0.
			for(int i = 0; i < taskIdxs.Length; i++) {
				if(taskIdxs[i] <= taskIdx) { idx = i; }
			}
			return idx;
		}

		/// <summary> Selects the thumb of taskIdx at once; returns its index. </summary>
		public int						SetToTaskIdx				(int taskIdx) {
			int idx						= GetItemIdxFromTaskIdx(taskIdx);
			SelectItem					(idx, false);
			return idx;
		}

		public void						AnimToTaskIdx				(int taskIdx) {
			SelectItem					(GetItemIdxFromTaskIdx(taskIdx), true);
		}

		public void						CompleteAnimToTask			() {
			// Completing the tween jumps it to its end value. IsActive skips tweens that are
			// already killed.
			if(animTween != null && animTween.IsActive()) {
				animTween.Complete		();
			}
			animTween					= null;
		}

		public void						SetEffectForThumbBorded		(int taskIdx) {
			int idx						= GetItemIdxFromTaskIdx(taskIdx);
			for(int i = 0; thumbControllers != null && i < thumbControllers.Length; i++) {
				thumbControllers[i].EffectOnCurrentSelect(i == idx);
			}
		}

		public void						RefreshAllStatus			() {
			// Nothing is refreshed when only a single thumb exists.
			if(thumbControllers != null && thumbControllers.Length > 1) {
				TaskThumbnailControllerBase.RefreshAllThumbnailsStatus(thumbControllers);
			}
		}

		public void						SetFirstThumbIcon			(Texture2D texture) {
			if(thumbControllers != null && thumbControllers.Length > 0 && texture != null) {
				thumbControllers[0].CreateThumbnailIcon(texture, true);
			}
		}

		public void						GoToPrevItem				() {
			if(currentSelectedIdx > 0) {
				SelectItem				(currentSelectedIdx - 1, true);
			}
		}

		public void						GoToNextItem				() {
			if(thumbControllers != null && currentSelectedIdx < thumbControllers.Length - 1) {
				SelectItem				(currentSelectedIdx + 1, true);
			}
		}

		/// <summary> Makes idx the selected thumb, moving the thumbs there (animated or at once), and tells the subscriber. </summary>
		protected void					SelectItem					(int idx, bool isAnim) {
			if(thumbControllers == null || thumbControllers.Length == 0) { return; }
			// Out-of-range indexes, such as a drag rounded past the ends, go to the first or last
			// thumb.
			idx							= Mathf.Clamp(idx, 0, thumbControllers.Length - 1);
			// Ends any running move first, so two tweens never drive the positions at once.
			CompleteAnimToTask			();
			MoveToItem					(idx, isAnim);
			SetSelected					(idx);
		}

		protected void					SetSelected					(int idx) {
			// Computed before the assignment. The sound plays only on a real change, while the
			// callback fires on every selection.
			bool isChanged				= idx != currentSelectedIdx;
			currentSelectedIdx			= idx;
			for(int i = 0; i < thumbControllers.Length; i++) {
				thumbControllers[i].EffectOnCurrentSelect(i == idx);
			}
			if(isChanged && isEnabledInput && soundControl != null) {
				soundControl.PlayRandomAudio(soundControl.swipes, "swipe_");
			}
			if(OnSelectItemEvent != null) {
				// The callback receives the task index first, then the thumb index.
				OnSelectItemEvent		(taskIdxs[idx], idx);
			}
		}

		/// <summary> Index of the thumb hit at the screen point, -1 if none. </summary>
		protected int					GetItemIdxAtScreenPoint		(Vector3 screenPoint) {
			// RaycastAll also finds a thumb that lies behind another collider, such as the wheel's
			// own box. The hits are not sorted, so the first thumb found wins.
			RaycastHit[] hits			= Physics.RaycastAll(Camera.main.ScreenPointToRay(screenPoint), RayDistance);
			foreach(RaycastHit hit in hits) {
				for(int i = 0; i < thumbControllers.Length; i++) {
					// The hit collider may belong to a child of the thumb.
					if(thumbControllers[i] != null && IsUnder(hit.transform, thumbControllers[i].transform)) {
						return i;
					}
				}
			}
			return -1;
		}

		protected static bool			IsUnder						(Transform trf, Transform parentTrf) {
			for(; trf != null; trf = trf.parent) {
				if(trf == parentTrf) { return true; }
			}
			return false;
		}

		protected abstract void			MoveToItem					(int idx, bool isAnim);
		protected abstract void			BeginDrag					();					// keeps where the items are when a drag starts
		protected abstract void			DragBy						(float dx);			// moves the items by the pointer's shift since then
		protected abstract int			NearestItemIdx				();					// the item the drag left nearest the selected place

		private float					PointerX					() {
			// This is in the widget's local space, so dx is in the same units as the items' local
			// positions.
			Vector3 world				= Camera.main.ScreenToWorldPoint(InputS.mousePosition);
			return transform.InverseTransformPoint(world).x;
		}

		/// <summary> A drag moves the items; on release the nearest one (or the one tapped) is selected. </summary>
		void							Update						() {
			// Turning input off mid-drag drops the drag without selecting anything.
			if(!isEnabledInput || thumbControllers == null) {
				isDragging				= false;
				return;
			}

			if(InputS.GetMouseButtonDown(0)) {
				RaycastHit hit;
				// Only a press on this widget or its children starts a drag. Any running move is
				// completed first, so BeginDrag records final positions.
				if(Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance) && IsUnder(hit.transform, transform)) {
					CompleteAnimToTask	();
					isDragging			= true;
					dragStartX			= PointerX();
					dragDistance		= 0f;
					BeginDrag			();
				}
			} else if(isDragging && InputS.GetMouseButton(0)) {
				float dx				= PointerX() - dragStartX;
				// This keeps the farthest excursion, so dragging out and back again doesn't count
				// as a tap.
				dragDistance			= Mathf.Max(dragDistance, Mathf.Abs(dx));
				DragBy					(dx);
			} else if(isDragging && InputS.GetMouseButtonUp(0)) {
				isDragging				= false;
				int idx					= NearestItemIdx();
				// A release within 10 local units of where the drag started counts as a tap. A
				// tapped thumb then overrides the nearest one.
				if(dragDistance < tapMaxDistance) {
					int tapped			= GetItemIdxAtScreenPoint(InputS.mousePosition);
					if(tapped >= 0) { idx = tapped; }
				}
				SelectItem				(idx, true);
			}
		}

		void							OnDestroy					() {
			// Ends the tween so it doesn't go on updating a destroyed widget.
			CompleteAnimToTask			();
		}
	}
}
