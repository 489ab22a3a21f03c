/*
 * Handles pointer input for a row of sliding answer buttons in a choose-answers task. A tap on a
 * button's "Radio" part toggles its check mark or slides it out, and a horizontal drag moves the
 * button between its start and target x. UpdateAnswers runs once per frame with the pointer
 * position: a press raycasts to pick the button and records sizes and drag origin, later frames
 * turn a press into a drag past a threshold, and a release hands the finishing slide to flags on
 * AwButtonAnim. AnimHelper picks a button for a hint hand to demonstrate on and plays a scripted
 * gesture, waiting through a coroutine if the button is still moving.
 */
using System;
using UnityEngine;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
    public class AnswerButtonsInput : CyvibexController
    {
        /// <summary>
        /// UpdateAnswers sets Hidden when the pressed button sits at its start x and Showing when
        /// it sits at its target x; if neither matches exactly, the previous value is kept.
        /// </summary>
        public enum State
        {
            Hidden,
            Showing,
            Shown,
            Hiding
        }
        /// <summary>
        /// Set by SetTaskScript and read for the choice mode and answer data, so input handling
        /// relies on SetTaskScript having run first.
        /// </summary>
        TaskChooseAnswers task;

        [HideInInspector]
        public State state;

        /// <summary>
        /// The button picked by the most recent press; later frames keep using it for dragging
        /// until another press replaces it.
        /// </summary>
        Transform buttonObj;
        AwButtonAnim buttonAnim;

        /// <summary>
        /// buttonCoreDown is set when the press hit "Radio", and buttonCoreUp when the release also
        /// hit "Radio"; both are cleared on every release.
        /// </summary>
        private bool buttonCoreDown = false;
        private bool buttonCoreUp = false;

        /// <summary>
        /// Pointer x where the press or the current drag began; mouseDragShiftX is measured from it
        /// as start minus current, so a positive shift means the pointer moved left.
        /// </summary>
        float mouseDragStartedPosX;

        bool freeze;
        /// <summary>
        /// dragCan allows dragging, dragBegan marks a drag in progress, and dragEnd is raised on
        /// release so the drag block finishes the slide in that same call.
        /// </summary>
        bool dragCan;
        bool dragBegan;
        bool dragEnd;

        /// <summary>
        /// Offset between pointer x and button x at drag start, kept so the button follows the
        /// pointer without jumping onto it.
        /// </summary>
        float dragObjShiftPosX;

        float mouseDragShiftX;
        /// <summary>
        /// dragDistance is 10% of the stick width (200 gives 20) and is the threshold for both
        /// starting a drag and committing a slide; dragDistanceMax limits how far a hidden button
        /// may be dragged.
        /// </summary>
        float dragDistance;
        float dragDistanceMax;

        /// <summary>
        /// Radio transform under the press, nulled at once if its button is disabled and always
        /// cleared on release.
        /// </summary>
        Transform hitDown;

        float buttonSizeX;
        float sticksSizeX;


        private TaskChooseAnswersPositionedButtonsScript _taskScript;

        /// <summary>
        /// The cast throws if CurrentTask is not a TaskChooseAnswers.
        /// </summary>
        public void SetTaskScript(TaskChooseAnswersPositionedButtonsScript taskScript)
        {
            _taskScript = taskScript;
            task = (TaskChooseAnswers)_taskScript.CurrentTask;
        }

        /// <summary>
        /// Returns true when no drag is in progress after this frame's input, and false while a
        /// drag is still running.
        /// </summary>
        public bool UpdateAnswers(Vector3 posMouse, Vector3 posDrag)
        {
            if (InputS.GetMouseButtonDown(0)) // [Down]
            {
                Ray ray = Camera.main.ScreenPointToRay(posMouse);
                RaycastHit hit;

                Physics.Raycast(ray, out hit, RayDistance);
                if (hit.collider != null)
                {
                    if (hit.collider.name == "Radio" || hit.collider.name == "AwButton")
                    {
                        // Any touch on a button stops the task script's start-up animation before
                        // handling the press.
                        if (_taskScript != null) { _taskScript.StopAnimOnStartCo(); };
                        if (hit.collider.name == "Radio")
                        {
                            hitDown = hit.collider.transform;
                            buttonCoreDown = true;

                            // Only hitDown is cleared for a disabled button; buttonObj is still
                            // taken from the hit below.
                            if (!hitDown.parent.GetComponent<AwButtonAnim>().IsEnabled)
                                hitDown = null;

                            buttonObj = hit.collider.transform.parent;
                        }
                        else if (hit.collider.name == "AwButton")
                        {
                            buttonObj = hit.collider.transform;
                        }
                        buttonAnim = buttonObj.GetComponent<AwButtonAnim>();
                        buttonAnim.DoKillAnimEffect();
                        buttonAnim.isShown = true;

                        // Exact float comparison: the state is only updated when the button rests
                        // exactly on its start or target x.
                        if (buttonAnim.startPosition.x == buttonObj.position.x)
                            state = State.Hidden;
                        else if (buttonAnim.targetPosition.x == buttonObj.position.x)
                            state = State.Showing;

                        buttonSizeX = buttonAnim.buttonBkgWidth;
                        sticksSizeX = buttonAnim.buttonWidth;
                        dragDistance = sticksSizeX / 100 * 10;
                        dragDistanceMax = buttonSizeX - sticksSizeX;

                        // Each press copies movingSpeed into the button's line-animation speed.
                        buttonAnim.anim_speedLine = movingSpeed;

                        soundControl.PlayNewAudioOnce(soundControl.buttonClickDown);

                        // A press on "Radio" waits for movement past dragDistance before dragging,
                        // whereas a press on the button body starts the drag at once.
                        if (buttonCoreDown)
                        {
                            mouseDragStartedPosX = posMouse.x;

                            dragCan = false;
                            dragBegan = false;
                        }
                        else
                        {
                            dragEnd = false;

                            mouseDragStartedPosX = posMouse.x;
                            dragObjShiftPosX = posMouse.x - buttonObj.position.x;

                            dragCan = true;
                            dragBegan = true;
                        }
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0)) // [Up]
            {
                // Release: the hit under the pointer decides whether this counts as a tap on
                // "Radio".
                if (hitDown != null)
                { hitDown = null; }
                Ray ray = Camera.main.ScreenPointToRay(posMouse);
                RaycastHit hit;

                Physics.Raycast(ray, out hit, RayDistance);
                if (hit.collider != null)
                {
                    switch (hit.collider.name)
                    {
                        case "Radio":
                            if (buttonCoreDown)
                            {
                                buttonCoreUp = true;
                            }
                            break;
                        case "AwButton":
                            break;
                    }
                    // A tap needs press and release both on "Radio" with no drag started; any drag
                    // turns the gesture into a slide instead.
                    if (buttonCoreDown && buttonCoreUp && !dragBegan)
                    {
                        soundControl.PlayNewAudioOnce(soundControl.buttonClickUp);

                        // show mark
                        if (state == State.Showing)
                        {
                            // In single choice every other button is unchecked by itemId before
                            // the pressed one toggles, so at most one stays checked.
                            if (task.choice == TaskChooseAnswers.Choice.Single)
                            {
                                for (int i = 0; i < transform.childCount; i++)
                                {

                                    AwButtonAnim btn = transform.GetChild(i).GetComponent<AwButtonAnim>();
                                    if (buttonAnim.itemId != btn.itemId)
                                        btn.Uncheck();
                                }
                                buttonAnim.ToggleCheck();
                            }
                            else
                            {
                                buttonAnim.ToggleCheck();
                            }

                            // A new check goes through ClickUpItemEffect, which defers
                            // CheckAllCorrect to the end of this call; an uncheck calls
                            // CheckAllCorrect(false) immediately.
                            if (buttonAnim.IsChecked())
                            {
                                ClickUpItemEffect(buttonAnim.idMark);
                            }
                            else
                            {
                                _taskScript.CheckAllCorrect(false);
                            }

                        }
                        // start animation
                        if (state == State.Hidden)
                        {
                            // Tapping a hidden button slides it toward its target; tapping one in
                            // any other state only clears isShown.
                            buttonAnim.animToTargetLine = true;
                            buttonAnim.isShown = true;
                        }
                        else
                        {
                            buttonAnim.isShown = false;
                        }

                        buttonAnim.IsEnabled = true;
                    }
                }
                buttonCoreDown = false;
                buttonCoreUp = false;
                // Marks the drag as ended so the drag block below resolves it during this same
                // call.
                if (dragBegan)
                {
                    dragEnd = true;
                }
            }

            // Press on "Radio" becomes a drag once the pointer moves beyond dragDistance, e.g.
            // start 500, now 470: shift 30 exceeds 20, so the origin resets to 470 and dragging
            // begins.
            if (buttonCoreDown && !dragCan)
            {
                mouseDragShiftX = mouseDragStartedPosX - posMouse.x;

                if (Mathf.Abs(mouseDragShiftX) > dragDistance)
                {
                    dragEnd = false;

                    mouseDragStartedPosX = posMouse.x;
                    dragObjShiftPosX = posMouse.x - buttonObj.position.x;

                    dragCan = true;
                    dragBegan = true;
                }
            }

            if (dragBegan && dragCan && !freeze)
            {
                // if button moved and in available distance
                mouseDragShiftX = mouseDragStartedPosX - posMouse.x;

                // For "right" buttons the button follows the pointer when moving right while
                // Showing, or moving left while Hidden within dragDistanceMax; "left" buttons
                // mirror this.
                if (buttonAnim.text == "right")
                {
                    if (((mouseDragShiftX < 0) && (state == State.Showing)) || ((mouseDragShiftX > 0) && (state == State.Hidden) && (Mathf.Abs(mouseDragShiftX) < dragDistanceMax)))
                    {
                        buttonObj.position = new Vector3(posMouse.x - dragObjShiftPosX, buttonObj.position.y, buttonObj.position.z);
                    }
                }
                else if (buttonAnim.text == "left")
                {
                    if (((mouseDragShiftX > 0) && (state == State.Showing)) || ((mouseDragShiftX < 0) && (state == State.Hidden) && (Mathf.Abs(mouseDragShiftX) < dragDistanceMax)))
                    {
                        buttonObj.position = new Vector3(posMouse.x - dragObjShiftPosX, buttonObj.position.y, buttonObj.position.z);
                    }
                }

                if (dragEnd)
                {
                    // A drag longer than dragDistance commits by direction only: "right" buttons
                    // go to target when dragged left and to start when dragged right, "left"
                    // buttons the reverse; the state branches pick the same flag.
                    if (Mathf.Abs(mouseDragShiftX) > dragDistance)
                    {
                        soundControl.PlayNewAudioOnce(soundControl.dragSound);

                        if (buttonAnim.text == "right")
                        {
                            if (mouseDragShiftX > 0)
                            {
                                if (state == State.Showing)
                                {
                                    buttonAnim.animToTargetLine = true;
                                }
                                else if (state == State.Hidden)
                                {
                                    buttonAnim.animToTargetLine = true;
                                }
                            }
                            else
                            {
                                if (state == State.Showing)
                                {
                                    buttonAnim.animToStartLine = true;
                                }
                                else if (state == State.Hidden)
                                {
                                    buttonAnim.animToStartLine = true;
                                }
                            }
                        }
                        else if (buttonAnim.text == "left")
                        {
                            if (mouseDragShiftX > 0)
                            {
                                if (state == State.Showing)
                                {
                                    buttonAnim.animToStartLine = true;
                                }
                                else if (state == State.Hidden)
                                {
                                    buttonAnim.animToStartLine = true;
                                }
                            }
                            else
                            {
                                if (state == State.Showing)
                                {
                                    buttonAnim.animToTargetLine = true;
                                }
                                else if (state == State.Hidden)
                                {
                                    buttonAnim.animToTargetLine = true;
                                }
                            }
                        }
                        buttonAnim.IsEnabled = true;
                    }
                    else
                    {
                        // A short drag snaps back regardless of direction: a Showing button
                        // returns to its target and a Hidden button to its start.
                        if (mouseDragShiftX > 0)
                        {
                            if (state == State.Showing)
                            {
                                buttonAnim.animToTargetLine = true;
                            }
                            else if (state == State.Hidden)
                            {
                                buttonAnim.animToStartLine = true;
                            }
                        }
                        else
                        {
                            if (state == State.Showing)
                            {
                                buttonAnim.animToTargetLine = true;
                            }
                            else if (state == State.Hidden)
                            {
                                buttonAnim.animToStartLine = true;
                            }
                        }
                    }

                    // Clearing dragBegan also makes UpdateAnswers return true from this frame on.
                    dragBegan = false;
                    dragEnd = false;
                }
                buttonAnim.isShown = true;
            }
            // Set by ClickUpItemEffect during the tap branch above, so the correctness check runs
            // once after that tap is fully handled.
            if (isAnswerGiven)
            {
                _taskScript.CheckAllCorrect(false);
                isAnswerGiven = false;
            }

            return !dragBegan;
        }

        private bool isAnswerGiven = false;

        /// <summary>
        /// Plays the answer's voiceover only for a non-negative index with a non-empty sound path,
        /// but always flags the answer as given.
        /// </summary>
        protected void ClickUpItemEffect(int selectIdx)
        {
            if (selectIdx > -1
                && !string.IsNullOrEmpty(task.answers[selectIdx].imageSoundPath))
            {
                _taskScript.playVoiceover4Answer(task.answers[selectIdx].imageSoundPath);
            }
            
            isAnswerGiven = true;
        }

        /// <summary>
        /// Speed handed to each pressed button's line animation.
        /// </summary>
        float movingSpeed = 1000;
        
        
        
        
        /// <summary>
        /// With a negative targetAnswerIdx, searches btns (child order) for the first unchecked
        /// button whose itemId is among the correct indices; in multiple choice, if none is found,
        /// falls back to the first checked button whose answer at the same index is not correct.
        /// Returns false and stops the hand when nothing fits.
        /// </summary>
        public bool AnimHelper(int targetAnswerIdx)
        {
            // Correct indices come from the parent's task script component rather than from
            // _taskScript.
            int[] idxs = transform.parent.GetComponent<TaskChooseAnswersPositionedButtonsScript>().GetCorrectAnswIdxs();
            AwButtonAnim[] btns = transform.GetComponentsInChildren<AwButtonAnim>();

            int ansIdx = targetAnswerIdx;
            if (ansIdx < 0)
            {
                for (int i = 0; i < btns.Length; ++i)
                {
                    for (int k = 0; k < idxs.Length; ++k)
                    {
                        if (idxs[k] == btns[i].itemId
                            && !btns[i].IsChecked())
                        {
                            ansIdx = i;
                            break;
                        }
                    }
                    if (ansIdx != -1)
                    {
                        break;
                    }
                }
            }

            if (task.choice == TaskChooseAnswers.Choice.Multiple
                && ansIdx == -1)
            {
                for (int i = 0; i < btns.Length; ++i)
                {
                    if (!task.answers[i].isCorrect && btns[i].IsChecked())
                    {
                        ansIdx = i;
                        break;
                    }
                }
            }
            
            // Also rejects an explicit targetAnswerIdx outside the button array.
            if (ansIdx < 0 || ansIdx >= btns.Length)
            {
                HandHelper.AnimHelperStop();
                return false;
            }
            var buttonObj = btns[ansIdx];
            var buttonScpt = buttonObj.GetComponent<AwButtonAnim>();
            
            Vector3 startPos, endPos;
            GetAwButtonPos(buttonScpt, out startPos, out endPos);

            var mouseDownPos = startPos;
            // The press point is lowered by half the hand helper's height from the radio position.
            mouseDownPos.y -= HandHelper.size.y/2;


            // A button at its target gets a tap gesture, one at its start gets a drag gesture, and
            // one in between is handled after its animation finishes.
            if (buttonScpt.targetPosition.x == buttonObj.transform.position.x)
                DoAnimHelper(startPos, mouseDownPos, Vector3.zero, true);
            else if (buttonScpt.startPosition.x == buttonObj.transform.position.x)
                DoAnimHelper(startPos, endPos, mouseDownPos);
            else
                StartCoroutine(AnimHelperLatence(buttonScpt));
            return true;
        }

        private void DoAnimHelper(Vector3 move1, Vector3 move2, Vector3 move3, bool isTargetPos = false)
        {
            

            // The steps run in the listed order, each with its parenthesized value; the drag
            // script moves to move2, presses, then moves to move3 before releasing.
            var animStr = isTargetPos
                ? $"move1(1.0);click(0.2);down(0.2);upfake(0.2);move2(1.0);"
                : $"move1(1.0);click(0.5);move2(0.4);click(0.2);down(0.2);upfake(0.2);down(0.1);move3(1.0);up(0.1);";
            
            HandHelper.Instance.AnimHelper(move1, move2, move3, animStr);
        }

        /// <summary>
        /// endPos lies one text width plus half the radio collider width from the radio, e.g. 300 +
        /// 40/2 = 320, to the left for "right" buttons and to the right otherwise.
        /// </summary>
        private void GetAwButtonPos(AwButtonAnim animScpt, out Vector3 startPos, out Vector3 endPos)
        {

            var radioObj = animScpt.gameObject.transform.Find("Radio");
            var radioCldr = radioObj.GetComponent<BoxCollider>();
            startPos = radioCldr.transform.position;

            var txt = animScpt.GetComponentInChildren<ISunText>();

            var txtSz = txt.TextContainerSize.x + radioCldr.size.x / 2;

            endPos = startPos;
            endPos.x += animScpt.text == "right" ? -txtSz : txtSz;

        }
        
        /// <summary>
        /// Waits for the button's yo-yo animation to complete, giving up after 10 seconds of frame
        /// time, then always plays the drag gesture.
        /// </summary>
        System.Collections.IEnumerator AnimHelperLatence(AwButtonAnim animScpt)
        {
            float elapsedTime = 0f;
            while (!animScpt.IsYoYoComplete)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= 10)
                    break;
                yield return null;
            }
            
            Vector3 startPos, endPos;
            GetAwButtonPos(animScpt, out startPos, out endPos);
            
            var mouseDownPos = startPos;
            mouseDownPos.y -= HandHelper.size.y/2;
            
            DoAnimHelper(startPos, endPos, mouseDownPos);
        }
        
        

    }
}
