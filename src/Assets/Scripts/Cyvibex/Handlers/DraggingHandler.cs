/*
 * Moves its object between a hidden and a shown local position, either by tween or by a pointer
 * drag along one axis, and tracks this in a state that raises an event on every change.
 * SetDragProperties supplies the positions and limits, and DragController must be called every
 * frame with the pointer's world position. A press on an allowed collider is recorded, a move past
 * the threshold starts the drag, DragPos follows the pointer, and ReleaseDrag then picks the
 * target. All animated moves go through AnimTo, which stops any running tween and passes through
 * the moving state before reaching the final one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// Moves an object between a hidden and a shown position: animated, or dragged by the user along one axis.
    /// Raises an event on every change of its state of show.
    /// </summary>
    public class DraggingHandler : CyvibexController
    {
        /// <summary>
        /// Showing and Hiding last only while a tween runs; ChildShown is reached only when it is
        /// passed as endState to AnimToHidePanel.
        /// </summary>
        public enum StateOfShow
        {
            Hidden,
            Showing,
            Shown,
            Hiding,
            ChildShown      // hidden, while a child of it (e.g. a message box) is shown
        }

        protected Vector3 shownPos;
        protected Vector3 hiddenPos;
        protected DirectionMode directionMode = DirectionMode.Vertical;
        protected float overDrag;           // how far the object may be pulled past the shown position
        protected float dragThreshold;      // how far the pointer moves before a drag begins
        protected Vector4 switchShift;      // up, down, left, right: drag that far in that direction to switch the state (0: half the way)

        protected float animDuration = 0.5f;
        protected Ease animEase = Ease.OutQuart;

        public bool enableDragController = true;

        /// <summary>
        /// The state starts at Hidden without the object being moved there; it changes only through
        /// SetState.
        /// </summary>
        private StateOfShow state = StateOfShow.Hidden;
        private List<string> dragTransfNames = new List<string>();
        private bool isPressed;
        private bool isDragging;
        private Vector3 pressPoint;
        private Vector3 pressPos;
        /// <summary>
        /// The state at press time is kept, so the release is decided against it even if the state
        /// changes during the drag.
        /// </summary>
        private StateOfShow pressState;
        private Vector2 mouseDragShift;
        /// <summary>
        /// Not null while a tween is running; a new press is ignored during that time.
        /// </summary>
        private Tweener moveTw;

        private Action<StateOfShow> OnChangeStatePanel;
        private Action OnDragBegan;

        public StateOfShow State
        {
            get { return state; }
        }

        /// <summary>The pointer's shift since it was pressed on the object.</summary>
        public Vector2 MouseDragShift
        {
            get { return mouseDragShift; }
        }

        public bool IsDragging
        {
            get { return isDragging; }
        }

        public void SetDragProperties(Vector3 shownPos, Vector3 hiddenPos, DirectionMode directionMode,
            float overDrag = 0f, float dragThreshold = 0f, Vector4 switchShift = default(Vector4))
        {
            this.shownPos = shownPos;
            this.hiddenPos = hiddenPos;
            this.directionMode = directionMode;
            this.overDrag = overDrag;
            this.dragThreshold = dragThreshold;
            this.switchShift = switchShift;
        }

        public void SetAnimProp(float duration, Ease ease)
        {
            animDuration = duration;
            animEase = ease;
        }

        /// <summary>Names (separated by ';') of the objects a drag may begin on.</summary>
        public void SetDragTransfNames(string names)
        {
            dragTransfNames.Clear();
            foreach (string name in names.Split(';'))
            {
                if (!string.IsNullOrEmpty(name))
                {
                    dragTransfNames.Add(name);
                }
            }
        }

        public void SubscribeOnChangeStatePanelEvent(Action<StateOfShow> callback)
        {
            OnChangeStatePanel = callback;
        }

        public void UnSubscribeOnChangeStatePanelEvent()
        {
            OnChangeStatePanel = null;
        }

        public void SubscribeOnDragBeganEvent(Action callback)
        {
            OnDragBegan = callback;
        }

        /// <summary>
        /// The event fires only on a real change, so repeating a state, such as finishing Shown
        /// while already Shown, raises nothing.
        /// </summary>
        protected void SetState(StateOfShow newState)
        {
            if (state == newState)
            {
                return;
            }
            state = newState;
            if (OnChangeStatePanel != null)
            {
                OnChangeStatePanel(newState);
            }
        }

        /// <summary>Moves to the shown position; the state goes Showing, then Shown.</summary>
        public void AnimToShowPanel(float duration = 0.5f, bool fromHiddenPos = true)
        {
            // This check runs before AnimTo clears isDragging, so a panel being dragged continues
            // from where it is instead of jumping to hidden.
            if (fromHiddenPos && !isDragging)
            {
                transform.localPosition = hiddenPos;
            }
            AnimTo(shownPos, duration, StateOfShow.Showing, StateOfShow.Shown);
        }

        /// <summary>Moves to the hidden position; the state goes Hiding, then endState.</summary>
        public void AnimToHidePanel(float duration = 0.5f, StateOfShow endState = StateOfShow.Hidden)
        {
            AnimTo(hiddenPos, duration, StateOfShow.Hiding, endState);
        }

        private void AnimTo(Vector3 pos, float duration, StateOfShow moveState, StateOfShow endState)
        {
            // Kill(false) stops the old tween without completing it, so its OnComplete cannot
            // later overwrite the new end state.
            KillMove();
            isPressed = false;
            isDragging = false;
            // A zero or negative duration places the object at once, yet subscribers still see
            // both the moving state and the end state, in that order.
            if (duration <= 0f)
            {
                transform.localPosition = pos;
                SetState(moveState);
                SetState(endState);
                return;
            }
            SetState(moveState);
            moveTw = transform.DOLocalMove(pos, duration).SetEase(animEase);
            moveTw.OnComplete(() =>
            {
                moveTw = null;
                SetState(endState);
            });
        }

        private void KillMove()
        {
            if (moveTw != null)
            {
                moveTw.Kill(false);
                moveTw = null;
            }
        }

        /// <summary>
        /// Call each frame with the pointer's world position. A press on one of the drag objects (the names given,
        /// or any collider of this object when none is named) and a move along the axis drag the object;
        /// on release it goes on to the shown or the hidden position. Returns whether the object is being dragged.
        /// </summary>
        public bool DragController(Vector3 worldPoint, string dragName = "", string dragAreaName = "")
        {
            // The pointer is converted into the parent's space so its shifts can be compared with
            // localPosition.
            Vector3 point = transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;

            if (InputS.GetMouseButtonDown(0) && !isPressed)
            {
                // A press that starts during a tween, or outside the drag objects, leaves
                // isPressed false, so the rest of the gesture is ignored.
                if (enableDragController && (moveTw == null) && IsPointerOnDragObj(worldPoint, dragName, dragAreaName))
                {
                    isPressed = true;
                    isDragging = false;
                    pressPoint = point;
                    pressPos = transform.localPosition;
                    pressState = state;
                    mouseDragShift = Vector2.zero;
                }
                return false;
            }

            if (!isPressed)
            {
                return false;
            }

            mouseDragShift = new Vector2(point.x - pressPoint.x, point.y - pressPoint.y);
            bool vertical = directionMode == DirectionMode.Vertical;
            float axisShift = vertical ? mouseDragShift.y : mouseDragShift.x;
            float crossShift = vertical ? mouseDragShift.x : mouseDragShift.y;

            if (InputS.GetMouseButton(0) && !InputS.GetMouseButtonUp(0))
            {
                if (!isDragging)
                {
                    // The threshold is at least 1, and the move along the axis must be larger than
                    // the move across it. Vertically, a shift of (0.5, 3) starts a drag, while (4,
                    // 3) does not yet; the press stays recorded, so a later frame can still start
                    // the drag.
                    if (enableDragController && Mathf.Abs(axisShift) > Mathf.Max(dragThreshold, 1f) && Mathf.Abs(axisShift) > Mathf.Abs(crossShift))
                    {
                        isDragging = true;
                        if (OnDragBegan != null)
                        {
                            OnDragBegan();
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                transform.localPosition = DragPos(axisShift, vertical);
                return true;
            }

            // released
            isPressed = false;
            // A press released before the drag began leaves the position untouched and returns
            // false.
            if (!isDragging)
            {
                return false;
            }
            isDragging = false;
            ReleaseDrag(axisShift, vertical);
            return true;
        }

        /// <summary>
        /// Press position plus the pointer shift, clamped between hidden and overDrag past shown.
        /// With hidden y -300, shown 0 and overDrag 20, the range is [-300, 20]; from -300 a shift
        /// of 350 gives 50, clamped to 20. For z, t is 320/300, clamped to 1, so z equals the shown
        /// z.
        /// </summary>
        private Vector3 DragPos(float axisShift, bool vertical)
        {
            float hidden = vertical ? hiddenPos.y : hiddenPos.x;
            float shown = vertical ? shownPos.y : shownPos.x;
            float dir = Mathf.Sign(shown - hidden);
            float v = (vertical ? pressPos.y : pressPos.x) + axisShift;
            float min = Mathf.Min(hidden, shown + dir * overDrag);
            float max = Mathf.Max(hidden, shown + dir * overDrag);
            v = Mathf.Clamp(v, min, max);

            Vector3 pos = pressPos;
            if (vertical)
            {
                pos.y = v;
            }
            else
            {
                pos.x = v;
            }
            float travel = shown - hidden;
            // The guard keeps equal positions from dividing by zero; z then stays at the hidden z.
            float t = travel != 0f ? Mathf.Clamp01((v - hidden) / travel) : 0f;
            pos.z = Mathf.Lerp(hiddenPos.z, shownPos.z, t);
            return pos;
        }

        private void ReleaseDrag(float axisShift, bool vertical)
        {
            float hidden = vertical ? hiddenPos.y : hiddenPos.x;
            float shown = vertical ? shownPos.y : shownPos.x;
            float travel = Mathf.Abs(shown - hidden);
            bool wasShown = pressState == StateOfShow.Shown || pressState == StateOfShow.Showing;
            // the shift toward the other position
            float toward = wasShown ? hidden - shown : shown - hidden;
            // The shift is made positive in the direction of the other position. With hidden -300,
            // shown 0 and a press while Hidden, toward is 300; a default switchShift needs 150, so
            // dragging up 160 shows the panel, while any downward drag leaves it hidden.
            float moved = axisShift * Mathf.Sign(toward);
            // switchShift is up, down, left, right
            float need = vertical ? (toward > 0 ? switchShift.x : switchShift.y) : (toward > 0 ? switchShift.w : switchShift.z);
            if (need <= 0f)
            {
                need = travel / 2f;
            }

            bool doSwitch = moved >= need;
            bool showNow = wasShown ? !doSwitch : doSwitch;
            // Without a switch the object returns to its old position in half the animation time,
            // and no state event is raised.
            if (showNow == wasShown)
            {
                // back to where it was, no change of state
                KillMove();
                moveTw = transform.DOLocalMove(wasShown ? shownPos : hiddenPos, animDuration * 0.5f).SetEase(animEase);
                moveTw.OnComplete(() => { moveTw = null; });
                return;
            }
            if (showNow)
            {
                AnimToShowPanel(animDuration, false);
            }
            else
            {
                AnimToHidePanel(animDuration);
            }
        }

        private bool IsPointerOnDragObj(Vector3 worldPoint, string dragName, string dragAreaName)
        {
            // The list is copied so that per-call names never accumulate in dragTransfNames; an
            // empty list accepts any collider under this object.
            List<string> names = new List<string>(dragTransfNames);
            if (!string.IsNullOrEmpty(dragName))
            {
                names.Add(dragName);
            }
            if (!string.IsNullOrEmpty(dragAreaName))
            {
                names.Add(dragAreaName);
            }

            // A 2D point raycast at the world point is tried first, then 3D hits along the camera
            // ray through the raw mouse position.
            RaycastHit2D hit2d = Physics2D.Raycast(new Vector2(worldPoint.x, worldPoint.y), Vector2.zero);
            if (hit2d.collider != null && IsDragObj(hit2d.collider.transform, names))
            {
                return true;
            }
            if (mainCamera != null)
            {
                foreach (RaycastHit hit in Physics.RaycastAll(mainCamera.ScreenPointToRay(InputS.mousePosition), RayDistance))
                {
                    if (hit.collider != null && IsDragObj(hit.collider.transform, names))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsDragObj(Transform trf, List<string> names)
        {
            // Only the hit collider's own name is compared; the collider must also be this object
            // or one of its descendants.
            if (names.Count > 0 && !names.Contains(trf.name))
            {
                return false;
            }
            for (Transform t = trf; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
