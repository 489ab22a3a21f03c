/*
 * Shows a reminder-time picker: a wheel of sixteen whole hours from 22:00 down to 7:00, plus an
 * "any time" entry and a "never" entry, with a confirm button and a cancel button. The SetBubbles,
 * SetImage and SetText overrides take in title bubbles, images and keyed label texts. InitScene
 * then builds the wheel from the current labels and the stored settings, creates both buttons at
 * zero scale and starts a coroutine that pops them in and plays voice-over. Update polls the
 * buttons every frame once the scene is loaded. It writes the chosen hour, or a minute of the day,
 * into Settings and closes the scene with a result tag.
 */
namespace Cyvibex.Scenes
{
    using DG.Tweening;
    using System;
    using System.Collections;
    using System.Globalization;
    using Cyvibex.Common;
    using Cyvibex.Handlers;
    using Cyvibex.Models.Tasks;
    using Cyvibex.Models.TaskParts;
    using Cyvibex.TaskScripts;
    using Cyvibex.TaskScripts.Common;
    using UnityEngine;

    public class NotifyScene : SystemScene
    {
        /// <summary>
        /// Number of whole-hour slots on the wheel. It is also the wheel index of the "any time"
        /// entry, and "never" sits at the next index, 17.
        /// </summary>
        private const int maxHoursSpan = 16;
        private WheelAiming wheel3d;
        private GameObject confirmIcon;
        private storyFrame[] movCamFrames;
        private ButtonS_UI confirmBtn;
        private ButtonS_UI cancelBtn;
        /// <summary>
        /// True when the stored UserNotifyMinute is -1. Cancel then reads "No, thanks!" and, when
        /// pressed, stores -2 to turn notifications off.
        /// </summary>
        private bool isButtonNoThanks;
        /// <summary>
        /// These defaults are replaced by SetText when a matching key arrives, so the wheel and
        /// buttons use whatever values they hold when they are built or read.
        /// </summary>
        private string confirmtxt = "Remind me";
        private string denytxt = "Don't remind";
        private string nothankstxt = "No, thanks!";
        private string canceltxt = "Cancel";
        private string anytimetxt = "At this time";
        private string nevertxt = "---";
        private string sHour = "";

        private Transform notifyTrf;
        /// <summary>
        /// Wheel index of the chosen entry: 0 to 15 are hours from 22 down to 7, 16 is any time and
        /// 17 is never.
        /// </summary>
        private int selectedHourIndex;
        /// <summary>
        /// Earliest selectable hour; it sits at the bottom hour slot, index 15.
        /// </summary>
        private const int startFromHour = 7;

        protected override void SetBubbles(Task.Area areaData, int i)
        {
            // Bubble 0 is kept as the title and bubble 2 as the subtitle; any other index is left
            // only in bubbleObj. A fully transparent shadow turns off the text shadow.
            this.bubbleObj = areaData.oArea;
            this.bubbleObj.GetComponentInChildren<ISunText>().SetShadow(new Color(0, 0, 0, 0), Vector2.zero);
            if (i == 0)
                this.titleBubbleObj = this.bubbleObj;
            if (i == 2)
                this.subTitleBubbleObj = this.bubbleObj;
        }

        protected override void SetImage(Texture2D texture, storyImage storyImg, int i)
        {
            // Image 0 is a 230-unit square near the top; image 1 is a 400-unit square lower down
            // and nearer the camera.
            Vector2 newSize = i == 0 ? new Vector2(230, 230) : new Vector2(400, 400);

            this.taskAnswerImageObjs[i] = TaskUtils.CreateSpriteQuad(texture, newSize);

            this.taskAnswerImageObjs[i].AddComponent<BoxCollider>().size = newSize;
            this.taskAnswerImageObjs[i].transform.SetParent(this.transform);
            this.taskAnswerImageObjs[i].transform.localPosition = i == 0 ? new Vector3(0, 238, -5) : new Vector3(0, -288, -150);

            if (i == 1)
            {
                this.confirmIcon = this.taskAnswerImageObjs[i];
                // Image 1 becomes the confirm icon and starts invisible at zero scale until
                // confirm grows it.
                this.confirmIcon.transform.localScale = Vector3.zero;
            }
        }

        protected override void SetText(storyImage storyImg)
        {
            if (storyImg.key == "ANY_TIME")
                this.anytimetxt = storyImg.textContent;
            if (storyImg.key == "CONFIRM")
                this.confirmtxt = storyImg.textContent;
            if (storyImg.key == "CANCEL")
                this.canceltxt = storyImg.textContent;
            if (storyImg.key == "NO")
                this.nothankstxt = storyImg.textContent;
            if (storyImg.key == "NEVER")
                this.nevertxt = storyImg.textContent;
            if (storyImg.key == "DONT")
                this.denytxt = storyImg.textContent;
            // The title and subtitle texts only land if SetBubbles has already stored those
            // bubbles; otherwise the text is dropped.
            if (storyImg.key == keyTitle && this.titleBubbleObj != null)
            {
                this.titleBubbleObj.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(storyImg.textContent, "", Vector2.zero, false);
            }
            if (storyImg.key == keySubtitle && this.subTitleBubbleObj != null)
            {
                this.subTitleBubbleObj.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(storyImg.textContent, "", Vector2.zero, false);
                this.subTitleBubbleObj.GetComponentInChildren<ISunText>().FontSize(30f);
                this.subTitleBubbleObj.GetComponentInChildren<ISunText>().alignment = TextAnchor.LowerCenter;
            }
        }

        protected override string sceneName()
        {
            return "notify";
        }

        protected override void InitScene()
        {
            if (this.isVoiceSystemScenes)
            {
                TaskAnimatedStory temPTask = (TaskAnimatedStory)this.CurrentTask;
                if (temPTask != null)
                {
                    this.movCamFrames = new storyFrame[temPTask.FramesData.Length];
                    // The frames are kept so the voice-over coroutine can look up the title and
                    // subtitle clips by key.
                    this.movCamFrames = temPTask.FramesData;
                }
            }

            notifyTrf = new GameObject("NotifyObj").transform;
            notifyTrf.SetParent(transform);
            // The container for the wheel and buttons sits below centre, at 0.344 of the screen
            // height.
            notifyTrf.localPosition = new Vector3(0, -0.344f * CyvibexController.ScreenHeight, -10);

            // This must come after notifyTrf exists, because the wheel is parented to it.
            SetClockControl();

            this.confirmBtn = ButtonS_UI.CreateButtonS(notifyTrf, new Vector3(0f, 10f, -6f), CyvibexController.ButtonTypes.NoIcon, new Vector2(300f, 64f), CyvibexController.ButtonColors.Yellow, "", 0, 45);
            this.isButtonNoThanks = Settings.UserNotifyMinute == -1;
            string cancelBtnText = isButtonNoThanks ? this.nothankstxt : this.canceltxt;
            this.cancelBtn = ButtonS_UI.CreateButtonS(notifyTrf, new Vector3(0f, -70f, -6f), CyvibexController.ButtonTypes.NoIcon, new Vector2(270f, 64f), CyvibexController.ButtonColors.Red, cancelBtnText, 0, 45);
            // Both buttons start at zero scale so the coroutine can pop them in.
            this.confirmBtn.gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
            this.cancelBtn.gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
            // Setting this flag lets Update start polling the wheel and buttons.
            this._loaded = true;
            StartCoroutine(this.InitButtonsAndPlayVoice());
        }

        private IEnumerator InitButtonsAndPlayVoice()
        {
            yield return new WaitForSeconds(0.6f);
            if (CyvibexController.soundControl)
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
            // Confirm grows first, then cancel 0.2 s later to a slightly smaller 0.89 scale.
            this.confirmBtn.gameObject.transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.2f);
            if (CyvibexController.soundControl)
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
            this.cancelBtn.gameObject.transform.DOScale(new Vector3(0.89f, 0.89f, 1f), 0.6f).SetEase(Ease.OutBack);
            if (this.isVoiceSystemScenes)
            {
                float wait = 0.0f;
                yield return new WaitForSeconds(0.2f);
                // PlayKeyAudio returns a float that sets how long to wait; the subtitle clip
                // starts that long plus 2.2 s after the title clip.
                wait = CyvibexController.voiceOverAudio.PlayKeyAudio(this.movCamFrames, keyTitle);
                yield return new WaitForSeconds(wait + 2.2f);
                CyvibexController.voiceOverAudio.PlayKeyAudio(this.movCamFrames, keySubtitle);
            }
            yield return null;
        }

        private int WheelIndexToHour(int idx)
        {
            // Wheel index to hour is 22 − idx, so index 0 is 22:00 and index 15 is 7:00.
            return 15 - idx + startFromHour;
        }

        private int HourToWheelIndex(int hour)
        {
            // Hour to wheel index is the inverse, 22 − hour, so 9:00 is index 13. Hours outside
            // 7–22 give indices outside 0–15, and the caller clamps them.
            return 15 - (hour - startFromHour);
        }

        private void SetClockControl()
        {
            // English and British users get a 12-hour clock with AM/PM; every other language gets
            // a 24-hour clock.
            string pattern = Settings.Language.Equals("en") || Settings.Language.Equals("gb") ? "h:mm tt" : "H:mm";
            string[] times = new string[18];

            for (int g = 0; g < maxHoursSpan; g++)
            {
                string strHourMins = WheelIndexToHour(g) + ":00";
                DateTime dateTimeHourMins = DateTime.MinValue;
                // If parsing fails, TryParse leaves DateTime.MinValue, so the slot shows midnight.
                if (!DateTime.TryParse(strHourMins, out dateTimeHourMins))
                    Debug.LogWarning("Cold't parse time!");

                string formated = dateTimeHourMins.ToString(pattern);

                if (Settings.Language.Equals("en") || Settings.Language.Equals("gb")) // quick-n-dirty: cuz we don't have "tt" in ja lang
                {
                    // Formatting with en-US makes "tt" produce AM/PM whatever the device culture
                    // is.
                    var ci = new CultureInfo("en-US");
                    formated = dateTimeHourMins.ToString(pattern, ci);
                }

                times[g] = formated;
            }

            // The two fixed entries fill the last slots, 16 and 17, after the sixteen hours.
            times[maxHoursSpan] = this.anytimetxt; //"Allday";
            times[17] = this.nevertxt; //"Never";

            Vector3 wheelSize = new Vector3(220, 140, 220);
            this.SetWheel(wheelSize, 10, 30, times, null);
            int userNotifyHour = Settings.UserNotifyHour;
            if (userNotifyHour >= 0)
            {
                // Clamp example: hour 23 gives −1, which becomes 16 (any time); hour 5 gives 17,
                // which is capped to 16. Hour 9 gives 13, shown as "9:00 AM" in English.
                this.selectedHourIndex = HourToWheelIndex(userNotifyHour);
                this.selectedHourIndex = this.selectedHourIndex < 0 ? maxHoursSpan : this.selectedHourIndex;
                this.selectedHourIndex = Math.Min (maxHoursSpan, selectedHourIndex);
            }
            else
            {
                // A stored −2 means never; any other negative value, such as −1, selects any time.
                this.selectedHourIndex = userNotifyHour == -2 ? 17 : maxHoursSpan;
            }
            this.sHour = times[this.selectedHourIndex];
            this.wheel3d.SetPoint(this.sHour);
            // The hand helper animation plays only when no specific hour is preselected.
            if (this.selectedHourIndex >= maxHoursSpan)
            {
                StartCoroutine(this.wheel3d.ShowHandHelper());
            }
        }

        private void SetWheel(Vector3 wheelSize, int wheelPointsCount, int fontSize, string[] pointsText, string[] imagesNames)
        {
            Material material_Line = Resources.Load("Materials/LineMeter3") as Material;
            wheel3d = WheelAiming.CreateNewInstance("WheelMesh", notifyTrf, wheelSize, new Vector3(0f, 0f, 90f), true, true, material_Line, false);
            wheel3d.transform.localPosition = new Vector3(0, 0.21f * CyvibexController.ScreenHeight, -10);
            wheel3d.CreatePointsW(wheelPointsCount, pointsText, new Color(0.173f, 0.173f, 0.173f, 1f), fontSize, false, imagesNames, 1.2f, true);
            wheel3d.WheelFrameBorder = new Vector4(0.37f, 0.37f, 0.25f, 0.25f);
            wheel3d.WheelFrameSize *= 1.04f;
        }

        private void Update()
        {
            if (!this._loaded) return;

            if (!wheel3d.IsWheelDrag)
            {
                // The confirm caption updates only while the wheel is at rest, and changes to the
                // "don't remind" text when never is selected.
                confirmBtn.ButtonCaptionText = wheel3d.strSelected == nevertxt ? denytxt : confirmtxt;
            }

            // Cancel is checked before confirm, and each branch returns, so the scene closes at
            // most once per frame.
            if (cancelBtn.IsUpCheckOnce)
            {
                if (isButtonNoThanks)
                {
                    Settings.UserNotifyMinute = -2; // effectively disable notification
                    Debug.Log("User pressed No Thanks to notification");
                }
                CloseScene(false, isButtonNoThanks ? "nothanks" : "cancel");

                return;
            }

            if (confirmBtn.IsUpCheckOnce)
            {
                // The wheel's current selection, not the initial one, decides what is stored.
                this.selectedHourIndex = wheel3d.SelectedItemIndex;
                this.sHour = wheel3d.strSelected;

                var notifyTime = ""; // !! must use '.' instead of ':' otherwise Crashlytics will rise an exception
                // A real hour stores UserNotifyHour; notifyTime becomes, for example, "9.00".
                if (selectedHourIndex < maxHoursSpan)
                {
                    var selectedHour = WheelIndexToHour(this.selectedHourIndex);
                    Settings.UserNotifyHour = selectedHour;
                    notifyTime = selectedHour + ".00";
                }
                else
                {
                    // Any time and Never
                    DateTime dt = DateTime.Now;
                    int h = dt.Hour;
                    int m = dt.Minute;
                    int totalminutes = h * 60 + m;
                    // "Any time" stores the current minute of the day; for example, 14:05 gives 14
                    // × 60 + 5 = 845 and notifyTime "14.05". "Never" stores −2 and notifyTime
                    // "NEVER".
                    Settings.UserNotifyMinute = selectedHourIndex == maxHoursSpan ? totalminutes : -2;
                    notifyTime = selectedHourIndex == maxHoursSpan ? (h + "." + (m < 10 ? "0" : "") + m) : "NEVER";
                }

                Debug.Log("Notify at " + notifyTime + "; user selected " + sHour);
                // The alarm-clock achievement unlocks for any choice except never.
                if (wheel3d.strSelected != this.nevertxt)
                {
                    if (PlayGamesScript.signedIn)
                        PlayGamesScript.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
                    CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.AlarmClock, PlayGamesScript.signedIn);
                }
                if (this.confirmIcon != null)
                {
                    // The icon grows from zero while it fades out, and the scene closes only when
                    // the 0.85 s fade completes; without an icon, it closes at once.
                    this.confirmIcon.GetComponent<MeshRenderer>().material.DOFade(0.0f, 0.85f).OnComplete(() =>
                    {
                        this.CloseScene(true, "timeSet", notifyTime);
                    });
                    this.confirmIcon.transform.DOScale(new Vector3(1f, 1f, 1f), 0.7f);
                }
                else
                    this.CloseScene(true, "timeSet", notifyTime);
                return;
            }
        }
    }
}
