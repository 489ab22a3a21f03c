/*
 * Base Unity component for a memorize-the-verse task. Start casts the current task, decides
 * whether the counter is shown and loads the task areas with SetAreas as the callback. SetAreas
 * reads the colors of the "work" and "work2" areas into static fields, builds a TextByLetters over
 * the work area and subscribes methods of this class to its events. Virtual hooks (colored
 * buttons, helper points, result loading, marking) are left for subclasses. The base
 * SetColoredButtonArea returns null, which decides whether SetTask is reached. Update stays idle
 * while TextByLetters reports its intro animation running.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Cyvibex.Common.TextByLetters;
using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.TaskScripts
{
    public class TaskMemorizeBaseScript : TaskScript
    {
        /// <summary>
        /// Stays -1 until TextByLetters reports a letter through SetCurrentLetterIdx, and
        /// MarkCurrentItem indexes verseLettersObjs with it, so a letter must be reported before
        /// marking.
        /// </summary>
        protected int currentLetterIndex = -1;
        protected int backspaceLetterCount = 2;

        protected List<GroupCells> groupCells = new List<GroupCells>();

        protected struct GroupCells {
            public int idMark;
            public List<int> tmpCells;
        }

        protected TaskMemorizeKeyVerse task;

        protected ItemAnim selColorItemScrt;

        /// <summary>
        /// These colors are static, so every instance of this class and its subclasses shares the
        /// values written by the latest SetAreas call.
        /// </summary>
        protected static Color verseColor, verseBlankColor, verseHighlightedColor;
        protected static Color verseTextColor, verseHighlightedTextColor;
        protected static Color playAreaElementColor, playAreaElementTextColor;
        protected static Color ItemFontEffectColor;

        protected GameObject[] verseLettersObjs;
        protected GameObject[] coloredLettersObjs;

        protected float scrollAreaUpperPosY;
        protected float scrollAreaLowerPosY;

        protected float scaleColoredButton = 1f;

        protected GameObject oButtonBackSp;
        protected GameObject selLtrObj;
        protected GameObject nextLtrObj;
        protected GameObject oHitLetter;

        protected float windowScrollAreaHeight;
        protected ScrollingHandler scroller;

        protected TaskMemorizeKeyVerseResult result;

        protected bool dragBegan = false;
        protected Vector2 posMouseWorld;
        protected Vector2 posMouseWorldLast;
        protected RaycastHit hit;

        protected int letterColumCount;
        protected int[] arrowIndxs;

        protected int iRowCount = 0;

        protected int currMarkId = 0;
        protected bool showCounter = true;

        protected char[] resultChars;

        protected float letterHeight = 0f;

        /// <summary>
        /// Keeps the TextByLetters letter animation started in OnRunTask so OnDestroyTask can stop
        /// it.
        /// </summary>
        Coroutine animationCoroutine = null;

        protected Coroutine EffectSetLetterCo;

        protected TextByLetters TextByLetters = null;

        protected CustomKeyboard customKeyboard = null;

        protected GameObject workArea = null;
        protected GameObject workArea2 = null;

        GameObject starsFlyObj = null;
        CustomParticles customParticles = null;

        void Start()
        {
            // A null task ends Start before the areas load, so none of the letter setup happens.
            task = (TaskMemorizeKeyVerse)InitCurrentTask(); if (task == null) { return; }

            // The counter is hidden when the feature flag is set or the task does not record a
            // counter.
            if (Features.HasFlag("HideCounterMemorize") || !task.recordCounter) showCounter = false;

            // The rest of the setup runs in SetAreas once the areas are loaded.
            LoadTaskAreas(SetAreas);
        }

        protected void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            Vector3 pos;
            Vector2 areaSize;
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "bubble")
                {
                    pos = areasData[i].oArea.transform.localPosition;
                    areaSize = areasData[i].oArea.GetComponent<BoxCollider>().size;
                    float h = areaSize.y / 2f;

                    continue;
                }
                else if (areasData[i].name == "work")
                {
                    workArea = areasData[i].oArea;

                    Vector3 workAreaPos = workArea.transform.localPosition;
                    workAreaPos.z = -1;

                    workArea.transform.localPosition = workAreaPos;

                    verseColor = areasData[i].itemsBgColor;
                    // A clear item background gives blank letters a preset translucent white;
                    // otherwise blanks take the item color at alpha 0.33, e.g. opaque red
                    // (1,0,0,1) becomes (1,0,0,0.33).
                    if (verseColor == Color.clear) verseBlankColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WhiteTransp];
                    else {
                        verseBlankColor = verseColor;
                        verseBlankColor.a = 0.33f;
                    }

                    verseHighlightedColor = areasData[i].selectedItemsBgColor;
                    verseTextColor = areasData[i].itemsFontColor;
                    verseHighlightedTextColor = areasData[i].selectedItemsFontColor;
                    ItemFontEffectColor = areasData[i].itemsFontEffectColor;
                    continue;
                }
                else if (areasData[i].name == "work2")
                {
                    workArea2 = areasData[i].oArea;

                    playAreaElementColor = areasData[i].itemsBgColor;
                    playAreaElementTextColor = areasData[i].itemsFontColor;
                    continue;
                }
            }

            // Runs whether or not a work area was found; the base version creates the particle
            // object that IeAnimStarFly moves.
            InitCustomPrefabs();

            if (workArea != null)
            {
                // Shown letters use the item background and blank letters the blank color.
                VColors VColorSet = new VColors
                {
                    textPhCorrectHex = verseColor,
                    textPhIncorrectHex = verseBlankColor,
                    verseHighlightedColor = verseHighlightedColor,
                    verseTextColor = verseTextColor,
                    verseHighlightedTextColor = verseHighlightedTextColor
                };


                Vector2 workAreaSize = (Vector2)workArea.GetComponent<BoxCollider>().size;
                // SetCurrentLetterIdx is the callback through which TextByLetters reports the
                // active letter.
                TextByLetters = TextByLetters.CreateInstance(workArea.transform, task.verse, true, workAreaSize, new Vector2(CyvibexController.padding, CyvibexController.padding), TaskUtils.Anchor.MiddleCenter, VColorSet, task.missingLetters, task.remainingLetters, task.view, SetCurrentLetterIdx);

                // The colored buttons come from the virtual SetColoredButtonArea and are then
                // passed to InitLettersObjs.
                coloredLettersObjs = this.SetColoredButtonArea(this.workArea2, TextByLetters.VerseFormattedStr, TextByLetters.missingLetters);
                verseLettersObjs = TextByLetters.InitLettersObjs(coloredLettersObjs, true, new Vector2(2, 4), 0.75f);

                // InitResult fetches the stored result once, lets LoadResult fill resultChars, and
                // hands resultChars to TextByLetters.
                TextByLetters.resultChars = this.InitResult();

                TextByLetters.SubscribeOnMarkLetterAsCorrect(MarkLetterAsCorrect);
                OnCreateVerseLetters();

                TextByLetters.PreProcessingLetterObjects();

                // Calls base.RunTask directly because this class's RunTask override would start
                // the letter animation again instead.
                TextByLetters.SubscribeDoRunTask(() => { base.RunTask(); });
                TextByLetters.SubscribeOnMarkCurrentItem(MarkCurrentItem);
                TextByLetters.SubscribeOnSetCharacterVisible(SetCharacterVisible);

                TextByLetters.SubscribeOnMarkId((id) => { currMarkId = id; });
                // The letter effect reaches the keyboard only when customKeyboard has been set.
                TextByLetters.SubscribeOnSetLetterEffect((cLetter) =>
                {
                    if (customKeyboard != null)
                    {
                        customKeyboard.BurstLetterColor(cLetter);
                    }
                });

                // While this flag is true, Update returns at once; TextByLetters is expected to
                // clear it.
                TextByLetters.isAnimationRun = true;
            }

            // SetTask runs only when both arrays exist; with the base SetColoredButtonArea
            // returning null, this depends on a subclass building the buttons.
            if (coloredLettersObjs != null && verseLettersObjs != null)
            {
                SetTask();
            }
        }

        /// <summary>
        /// The id argument is ignored; a negative index resets currentLetterIndex but leaves
        /// selLtrObj pointing at the last letter.
        /// </summary>
        void SetCurrentLetterIdx(int idx, int id)
        {
            currentLetterIndex = idx;

            if (idx >= 0)
                selLtrObj = verseLettersObjs[idx];
        }

        /// <summary>
        /// The result is looked up only on the first call. A finished task shows the done panel or
        /// switches the navigation bar to task mode. The returned array stays null unless
        /// LoadResult sets it.
        /// </summary>
        char[] InitResult()
        {
            if (result == null)
            {
                result = (TaskMemorizeKeyVerseResult)LessonResult.GetTaskResult(task);

                LoadResult();
            }

            if (result != null && result.status == TaskResult.Status.Done)
            {

                if (isShowDonePanelOnDone) ShowDonePanel(false, false, false);
                else CyvibexController._NavigationBar.SetTaskMode();
            }

            return resultChars;
        }

        /// <summary>
        /// Ignores isRunPlayVoiceover and does not call base.RunTask; that call comes later through
        /// the DoRunTask subscription.
        /// </summary>
        public override void RunTask(bool isRunPlayVoiceover =true)
        {
            OnRunTask();
        }

        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();

            // Stops the coroutines so they do not keep animating objects after teardown.
            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
            if (EffectSetLetterCo != null) StopCoroutine(EffectSetLetterCo);
        }

        /// <summary>
        /// Counts words as runs of letters sharing an idMark, with -1 meaning a letter outside any
        /// word, checking only the first letter of each run. Letters with -1 do not reset
        /// prevMarkId, so ids 3, -1, 3 form one word. Example: ids [-1,3,3,-1,5] with letter 1
        /// selected and letter 4 not gives 1.
        /// </summary>
        protected int GetSelectedWordCount(bool isUseMarked = false)
        {
            int selCount = 0, prevMarkId = -1, itemMarkId;
            ItemAnim itemAnim;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                itemAnim = verseLettersObjs[i].GetComponent<ItemAnim>();
                itemMarkId = itemAnim.idMark;
                if (itemMarkId != prevMarkId && itemMarkId != -1)
                {
                    prevMarkId = itemMarkId;
                    if (isUseMarked ? itemAnim.isMarked : itemAnim.isSelected) selCount++;
                }
            }

            return selCount;
        }

        /// <summary>
        /// Drops space marks and both parentheses, and drops punctuation unless it directly follows
        /// '('. Example: "a(?)", with '?' accepted by IsPunctuationMark, gives "a?"; "a, b" gives
        /// "ab".
        /// </summary>
        protected string GetFormatedString(string text)
        {
            string formatedStr = string.Empty;

            bool wasChouted = false;

            char itemChar;
            for (int i = 0; i < text.Length; i++)
            {
                itemChar = text[i];
                if (TextUtils.IsSpaceMark(itemChar)
                    || itemChar.Equals('(')
                    || itemChar.Equals(')'))
                { }
                else if (!wasChouted && TextUtils.IsPunctuationMark(itemChar))
                {
                }
                else formatedStr += itemChar.ToString();

                wasChouted = itemChar.Equals('(');
            }
            return formatedStr;
        }

        private void Update()
        {
            // Update waits for the intro animation and for InitBaseTaskUpdate, then updates
            // TextByLetters before the subclass hook.
            if (TextByLetters != null && TextByLetters.isAnimationRun) return;
            if (!InitBaseTaskUpdate()) return;

            TextByLetters.UpdateThis();
            UpdateThis();
        }

        protected virtual void UpdateThis()
        {

        }

        public override void SetPause(bool value)
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so calls
            // after destruction return here.
            if (this == null) return;

            base.SetPause(value);

            // Disabling the component also stops Update while paused.
            enabled = !value;

            if (TextByLetters != null) TextByLetters.SetPause(value);
        }

        protected void FlyStarsToPath()
        {
            // At least two helper points are needed for a flight; the base GetHelperPoints returns
            // null, so only subclasses produce one.
            List<int> helperPoints = GetHelperPoints(true);

            if (helperPoints != null && helperPoints.Count >= 2)
            {
                float[] moveDuration = new float[helperPoints.Count];
                Vector2[] vMoves = new Vector2[helperPoints.Count];

                for (int i = 0; i < helperPoints.Count; i++)
                {
                    vMoves[i] = (Vector2)this.coloredLettersObjs[helperPoints[i]].transform.position;
                    // Legs after the first take 0.2 s per 40 units of distance, e.g. 200 units
                    // gives 0.2 * 200 / 40 = 1 s; the first leg uses the fixed
                    // PERCENT_WIDTH_TO_MOVE_IN.
                    if (i > 0) moveDuration[i] = 0.2f * Vector2.Distance(vMoves[i - 1], vMoves[i]) / 40f;
                    else moveDuration[i] = PERCENT_WIDTH_TO_MOVE_IN;
                }

                StartCoroutine(IeAnimStarFly(vMoves, moveDuration));
            }
        }

        IEnumerator IeAnimStarFly(Vector2[] moves, float[] durations)
        {
            yield return new WaitForSeconds(0.1f);

            if (starsFlyObj == null) yield break;

            // Starts 50 units past the left edge of the screen, so the first leg flies in from off
            // screen.
            starsFlyObj.transform.position = new Vector3(-CyvibexController.ScreenWidth / 2 - 50, 0, -450);

            for (int i = 0; i < moves.Length; i++)
            {
                Vector2 move = moves[i];

                // Each leg is waited out before the next one starts, and the true argument turns
                // on DOTween's integer snapping.
                starsFlyObj.transform.DOMove(new Vector3(move.x, move.y, starsFlyObj.transform.position.z), durations[i], true).SetEase(Ease.InOutQuad);

                yield return new WaitForSeconds(durations[i]);
                
                // Particles start only after the first leg arrives, so the flight in from off
                // screen leaves no trail; they stop 0.1 s after the last leg.
                if (i == 0) customParticles.Play();
            }

            yield return new WaitForSeconds(0.1f);
            customParticles.Stop();
        }

        protected virtual void MarkCurrentItem(bool isDefColor)
        {
            // A clear highlight color falls back to preset white; the base version ignores
            // isDefColor.
            Color markColor = verseHighlightedColor == Color.clear ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White] : verseHighlightedColor;
            verseLettersObjs[currentLetterIndex].GetComponent<tk2dSlicedSprite>().color = markColor;
        }

        protected virtual void OnCreateVerseLetters() { }

        protected virtual List<int> GetHelperPoints(bool isStarsFly = false) { return null; }

        protected virtual void InitCustomPrefabs() {
            customParticles = CustomParticles.CreateInstance(transform, "Textures/Particle_spot");

            starsFlyObj = customParticles.gameObject;

            customParticles.PresetPointer();
        }

        protected virtual void MarkLetterAsCorrect(GameObject letterObj, Color color, bool isSetViewed = true)
        {
            
        }

        protected virtual GameObject[] SetColoredButtonArea(GameObject parentArea, string verseStrFormated, string missingLetters)
        {
            // overrideSorting lets this canvas set its own draw order rather than following a
            // parent canvas.
            parentArea.AddComponent<Canvas>().overrideSorting = true;

            return null;
        }

        protected virtual void OnRunTask()
        {
            // Without a TextByLetters no animation starts, so its events that lead to base.RunTask
            // never fire.
            if(this.TextByLetters != null) 
                animationCoroutine = StartCoroutine(this.TextByLetters.AnimLettersToColor());
        }

        protected virtual string FormatStringforColoredLetters(string taskVerse, Vector2 areaSize, Vector2 iconPaddings, Vector2 coloredLetterSize) { return taskVerse; }

        protected virtual void SetColoredExtension(GameObject parentArea, Vector2 coloredLetterSize, Vector2 iconPaddings)
        {

        }

        protected virtual void SetCharacterVisible(GameObject lettersObj, bool value, string text = "", Color charColor = new Color()) { }



        protected virtual void LoadResult()
        {

        }

        protected void FadeColor(tk2dSlicedSprite sprite, Color color)
        {
            // Tweens the sprite color through a getter/setter pair over PERCENT_WIDTH_TO_MOVE_IN
            // seconds.
            DOTween.To(() => sprite.color, x => sprite.color = x, color, PERCENT_WIDTH_TO_MOVE_IN);
        }

        protected void AddScore(int itemScore, bool isFlyShow = false, Vector3 pos = default)
        {
            // Scoring and the optional fly-in display are handled by TextByLetters.
            this.TextByLetters.AddScore(itemScore, isFlyShow, pos);
            
        }
    }
}
