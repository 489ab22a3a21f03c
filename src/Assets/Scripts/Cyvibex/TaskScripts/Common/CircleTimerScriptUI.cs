/*
 * A countdown timer shown in one of two modes. In periscope mode the object swings back and forth
 * around its Y axis. In ring mode an arc is painted into a 256×256 texture shown by a RawImage.
 * SetShowMode must run first: it picks the mode and, for the ring, builds the texture and pixel
 * buffers. SetCircleTimer and SetTimerDone then arm a countdown that Update advances each frame,
 * redrawing the arc and the MM:SS text. When the countdown finishes, timDone resets the display,
 * fires the shared end event once and hands control back to the parent ButtonS_UI. UpdateProgress
 * draws a percentage arc into the same buffer, using the same sweep state as the countdown.
 */
using DG.Tweening;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// Универсальный клас для таймера
    /// </summary>
    public class CircleTimerScriptUI : MonoBehaviour
    {
        /// <summary>
        /// True swings the transform and never creates the ring texture; false draws the ring.
        /// SetShowMode sets it, and CreateCirculeTimer forces it back to false.
        /// </summary>
        bool isShowAsPeriscop;
        bool isShowText = false;
        ISunText textMesh;
        float _RedThreshold;

        private float _time;

        [HideInInspector]
        public string sTime = "";
        string sTimeStart = "";
        int minutes;
        int seconds;
        /// <summary>
        /// Starts at -1 so that the first Update frame always rewrites the text and its colour.
        /// </summary>
        int pre_sec = -1;
        int fraction;

        private Transform tCircleTimer;
        private float RadiusMaxTimer;

        bool isTimerPaused = false;
        bool isTimerRun = false;

        public delegate void TimerEnd(); 

        private Texture2D texTimer;
        private UnityEngine.UI.Image sprFonTimer;
        /// <summary>
        /// Stays fully transparent after creation and is copied into the texture to wipe the ring.
        /// </summary>
        Color32[] clear_cols;
        /// <summary>
        /// Working pixel copy of the texture. DrawCircle writes into it, and SetPixels32 pushes it
        /// to the texture.
        /// </summary>
        Color32[] drawBuffer;

        string _nameSpriteOnEnd = "";

        int texWidth, texHeight;
        ButtonS_UI parentButton;

        int timSecDef;
        float currentProgress;

        bool isInit = false;

        /// <summary>
        /// Swing direction, +1 or -1. It flips once the angle passes ±40 degrees.
        /// </summary>
        int _sign = 1;
        float anim_speed = 20f;
        float radiusMaxShift;
        float _angle;

        /// <summary>
        /// Degrees of arc per second of countdown (180 / seconds). Update divides it by 100 because
        /// current_fraction counts hundredths of a second.
        /// </summary>
        float stepTimer;
        /// <summary>
        /// Hundredths left at the previous frame. It is seeded with seconds × 100 so that the first
        /// frame's difference is the time actually elapsed.
        /// </summary>
        int fraction_last;
        /// <summary>
        /// Hundredths elapsed, summed from frame-to-frame differences. The ring is complete when it
        /// reaches timSecDef × 100.
        /// </summary>
        int current_fraction;
        /// <summary>
        /// Arc angle, in whole degrees, from the last DrawCircle call that redrew. It is shared by
        /// both overloads and by UpdateProgress.
        /// </summary>
        int angleStart_last;

        void OnEnable()
        {
            // Init is also called lazily from the public entry points, so they work even if they
            // run before OnEnable.
            if (!isInit)
            {
                Init();
            }
        }
        void Init()
        {
            // Caches the first ISunText among the children. Later code writes to textMesh without
            // null checks, so such a child must exist.
            if (textMesh == null)
            {
                textMesh = GetComponentInChildren<ISunText>();
            }
            isInit = true;
        }

        public void SetShowMode(bool _isShowAsPeriscop, bool _isShowText, float parentScale = 1, float _radiusMaxShift = 16)
        {
            if (!isInit)
            {
                Init();
            }
            radiusMaxShift = _radiusMaxShift;
            isShowAsPeriscop = _isShowAsPeriscop;
            isShowText = _isShowText;
            // Only ring mode needs the texture. Periscope mode leaves tCircleTimer null, so
            // setVisibleCircle does nothing there.
            if (!isShowAsPeriscop)
            {
                currentProgress = 0;
                CreateCirculeTimer(parentScale);
            }
          
        }

        /// <summary>
        /// timeStart must look like "MM:SS". Characters 0–1 are minutes and 3–4 are seconds, so
        /// "02:30" gives _time = 150, and a shorter string throws.
        /// </summary>
        public void SetStartTime(string timeStart, int RedThreshold)
        {
            _RedThreshold = RedThreshold;
            sTimeStart = timeStart;
            sTime = sTimeStart;
            if (isShowText)
            {
                textMesh.text = sTime;
                textMesh.color = Color.green;
            }
            else
            {
                textMesh.text = "";
            }
            _time = int.Parse(sTime.Substring(0, 2)) * 60 + int.Parse(sTime.Substring(3, 2));
        }

        /// <summary>
        /// Array.Clear sets every Color32 to 0,0,0,0, which is fully transparent black.
        /// </summary>
        void ClearBuffers()
        {

            Array.Clear(clear_cols, 0, clear_cols.Length);
            Array.Clear(drawBuffer, 0, drawBuffer.Length);
        }
        /// <summary>
        /// The texture is ARGB32 with no mipmaps. A RawImage on the same GameObject must exist to
        /// receive it.
        /// </summary>
        void CreateCirculeTimer(float parentScale)
        {
            isShowAsPeriscop = false;
            texTimer = new Texture2D(256, 256, TextureFormat.ARGB32, false);

            // GetPixels32 supplies two arrays of width × height (65536) pixels in Unity's row
            // order, starting at the bottom-left.
            clear_cols = texTimer.GetPixels32(0);
            drawBuffer = texTimer.GetPixels32(0);

            ClearBuffers();

            texHeight = texTimer.height;
            texWidth = texTimer.width;
            texTimer.SetPixels32(clear_cols);
            texTimer.Apply();
            // 128 for this texture. Every ring radius is measured inward from it.
            RadiusMaxTimer = texTimer.width / 2;


            GetComponent<RawImage>().texture = texTimer;
            tCircleTimer = transform;
        }

        /// <summary>
        /// Draws progress as a percentage. With 3.6 degrees per unit, 25 gives a 90-degree arc and
        /// 100 a full circle. The same value twice does not redraw.
        /// </summary>
        public void UpdateProgress(float progress)
        {
            if (progress >= 0 && progress <= 100)
            {
                if (currentProgress != progress)
                {
                    currentProgress = progress;
                    Array.Clear(drawBuffer, 0, drawBuffer.Length);
                    // Resetting the last angle makes the sweep start at the top again, so the
                    // whole arc is redrawn on the cleared buffer rather than continued from the
                    // previous end.
                    angleStart_last = 0;
                    if (DrawCircle(drawBuffer,
                              currentProgress, 3.6f, RadiusMaxTimer - 35, RadiusMaxTimer - radiusMaxShift, ColorUtils.HexToColor32("9a2b22", ""))
                    )
                    {
                        texTimer.SetPixels32(drawBuffer);
                        texTimer.Apply();
                    }
                }

            }
            else
            {
                // For values outside 0–100, an angle of 0 draws nothing. If the last angle was not
                // 0, the cleared buffer is still pushed, which wipes the ring. If it was already
                // 0, the texture is left untouched.
                Array.Clear(drawBuffer, 0, drawBuffer.Length);
                if (DrawCircle(
                              drawBuffer,
                              0, 3.6f, RadiusMaxTimer - 35, RadiusMaxTimer - radiusMaxShift, ColorUtils.HexToColor32("9a2b22", ""))
                    )
                {
                    texTimer.SetPixels32(drawBuffer);
                    texTimer.Apply();
                }
            }
        }

        /// <summary>
        /// Static, so callbacks registered through any instance are run, and then all removed, by
        /// whichever instance reaches timDone first.
        /// </summary>
        static public event TimerEnd _onEndTimer;
        public void OnEndTimer(TimerEnd callback)
        {
            _onEndTimer += callback;
        }


        /// <summary>
        /// Устанавливает UI таймер, параметры те же что и SetCircleTimer
        /// </summary>
        /// <param name="timeSec"></param>
        /// <param name="isTaskDone"></param>
        /// <returns></returns>
        public CircleTimerScriptUI SetCircleTimer(int timeSec, bool isTaskDone = false, string nameSpriteOnEnd = "")
        {
            if (!isInit)
                Init();

            // A negative value resets and stops the timer and moves the ring to the back. Zero
            // completes it immediately and, when isTaskDone is set, starts the parent button's
            // ping-pong.
            if (timeSec < 0)
            {
                onlyEnable();
            }
            else if (timeSec == 0)
            {
                timDone();

                parentButton = transform.parent.GetComponent<ButtonS_UI>();
                if (isTaskDone && parentButton)
                {
                    parentButton.DoPingPong(1f, -1);
                }
            }
            else
            {
                timSecDef = timeSec;
                _time = timeSec;
                fraction_last = timeSec * 100;

                // Example: 10 seconds gives 18 degrees per second. At 5 seconds elapsed,
                // current_fraction is 500 and the arc is 500 × 0.18 = 90 degrees.
                stepTimer = 180f / timSecDef;

                // Text display is switched off here, so later resets take the time from timSecDef
                // rather than from the start string.
                isShowText = false;
                textMesh.color = Color.white;
                // Resets the display and stops the timer first. The two lines below then re-arm
                // it, so the countdown starts from a clean ring.
                timDisable();
                _nameSpriteOnEnd = nameSpriteOnEnd;
                isTimerRun = true;
                isTimerPaused = false;

                if (!isShowAsPeriscop)
                    ClearBuffers();
            }

            return this;
        }
        /// <summary>
        /// Завершает во времени UI таймер
        /// </summary>
        /// <param name="timeSec">Время за котрое должен завершится</param>
        /// <returns></returns>
        public CircleTimerScriptUI SetTimerDone(int timeSec)
        {
            if (!isInit)
                Init();
            if (timeSec <= 0)
            {
                timDone();
            }
            else
            {
                timSecDef = timeSec;
                _time = timeSec;
                fraction_last = timeSec * 100;

                stepTimer = 180f / timSecDef;

                isShowText = false;
                textMesh.color = Color.white;
                // Unlike SetCircleTimer, this keeps the ring's current position and button state.
                // It only clears the arc and restarts the count.
                timResetToStart();

                isTimerRun = true;
                isTimerPaused = false;
            }

            return this;
        }

        public bool timPaused
        {
            get
            {
                return (isTimerPaused);
            }
            set
            {
                if (!isInit)
                    Init();

                isTimerPaused = value;

                // On resume in ring mode, the ring is brought forward only if the countdown has
                // already moved from its full value.
                if (isTimerRun && !isTimerPaused)
                {

                    if (!isShowAsPeriscop && _time != timSecDef)
                        setVisibleCircle(true);
                }
            }
        }
        /// <summary>
        /// Запускает конфигурированный таймер
        /// </summary>
        public void timStart()
        {
            isTimerRun = true;
            isTimerPaused = false;
        }
        /// <summary>
        /// Останавливает таймер
        /// </summary>
        public void timStop()
        {
            isTimerRun = false;
            isTimerPaused = false;
            if (isShowAsPeriscop)
            {
                // Also straightens the swinging object, since Update stops rotating it once
                // isTimerRun is false.
                _angle = 0;
                transform.eulerAngles = new Vector3(0, _angle, 0);
            }
        }

        void setVisibleCircle(bool value)
        {

            if (tCircleTimer == null)
                return;
            // The parent button is enabled only while the ring is not brought forward, so the two
            // never compete for input.
            parentButton = transform.parent.GetComponent<ButtonS_UI>();
            if (parentButton)
                parentButton.EnableButtonUI(!value);

            // The ring is shown by moving it along local Z: 0.5 when brought forward, 1.5 when
            // pushed back.
            float tmpCircleZ = 0.5f;		
            if (value) 
			{
                tmpCircleZ = 0.5f;
            } 
			else 
			{
                tmpCircleZ = 1.5f;
            }
            if (tCircleTimer)
                tCircleTimer.localPosition = new Vector3(0, 0, tmpCircleZ);
        }

        /// <summary>
        /// Деактивирует UI таймер, предварительно сбросив его в исходное положенние
        /// </summary>
        public void timDisable()
        {
            if (!isInit)
                Init();

            timResetToStart();

            isTimerRun = false;
            isTimerPaused = false;
            if (!isShowAsPeriscop)
                setVisibleCircle(true);
        }
        /// <summary>
        /// Order matters: the reset clears current_fraction and the texture before callbacks run,
        /// so a callback that restarts the timer starts from a clean state.
        /// </summary>
        void timDone()
        {
            timResetToStart();

            if (_onEndTimer != null)
            {
                _onEndTimer();
                _onEndTimer = null;
            }
            parentButton = transform.parent.GetComponent<ButtonS_UI>();
            
            // isTimerRun is cleared only when a parent ButtonS_UI exists. The optional sprite name
            // replaces the button's sprite.
            if (parentButton)
            {
                if (_nameSpriteOnEnd != "")
                {
                    parentButton.SpriteName = _nameSpriteOnEnd;
                }
                
                
                isTimerRun = false;
            }

            if (!isShowAsPeriscop)
                setVisibleCircle(false);
        }
        void onlyEnable()
        {
            timResetToStart();

            isTimerRun = false;
            isTimerPaused = false;
            if (!isShowAsPeriscop)
                setVisibleCircle(false);
        }
        void timResetToStart()
        {
            // With text shown, the time comes from the start string again. Otherwise it is
            // timSecDef, which is 0 until a countdown has been armed.
            if (isShowText)
            {
                sTime = sTimeStart;
                textMesh.text = sTime;
                _time = int.Parse(sTime.Substring(0, 2)) * 60 + int.Parse(sTime.Substring(3, 2));
            }
            else
            {
                _time = timSecDef;
            }

            if (!isShowAsPeriscop)
            {
                current_fraction = 0;
                if (texTimer)
                {
                    texTimer.SetPixels32(clear_cols);
                    texTimer.Apply();
                }
            }
        }
      

        void Update()
        {
            if (isTimerRun)
            {
                // Counting stops once _time drops below zero, but in periscope mode the swing
                // continues while isTimerRun stays true.
                if (_time >= 0 && !isTimerPaused)
                {
                    _time -= Time.deltaTime;
                    minutes = (int)(_time / 60);
                    seconds = (int)(_time % 60);
                    // Hundredths left, truncated. Example: 10 s minus a 0.016 s frame leaves
                    // 9.984, fraction 998, so current_fraction grows by 2.
                    fraction = (int)(_time * 100);

                    if (fraction != fraction_last)
                    {
                        current_fraction += (fraction_last - fraction);
                        fraction_last = fraction;

                        // Only ring mode draws or completes from here. Periscope mode never calls
                        // timDone on its own.
                        if (!isShowAsPeriscop && current_fraction >= 0)
                        {
                            // Inner radius 98 and outer 112 on this texture. DrawCircle returns
                            // false when the whole-degree angle has not changed, which avoids an
                            // Apply every frame.
                            if (DrawCircle(drawBuffer, current_fraction, stepTimer / 100, RadiusMaxTimer - 30, RadiusMaxTimer - 16, ColorUtils.HexToColor32("c1644f", "")))
                            {
                                texTimer.SetPixels32(drawBuffer);
                                texTimer.Apply();
                            }

                            if (current_fraction >= timSecDef * 100)
                            {
                                timDone();
                            }
                        }
                    }

                    // Text and colour change only when the whole second changes. Red applies once
                    // _time is at or below the threshold set by SetStartTime.
                    if (seconds != pre_sec)
                    {
                        sTime = string.Format("{0:00}:{1:00}", minutes, seconds);
                        if (isShowText)
                            textMesh.text = sTime;
                        pre_sec = seconds;
                       


                        if (isShowAsPeriscop)
                        {
                            if (_time <= _RedThreshold)
                                textMesh.color = Color.red;
                            else
                                textMesh.color = Color.green;
                        }
                        else
                        {

                            if (_time <= _RedThreshold)
                                textMesh.color = Color.red;
                            else
                                textMesh.color = Color.white;
                        }
                    }

                }
                if (isShowAsPeriscop)
                {
                    // At 20 degrees per second the object swings between about -40 and +40 degrees
                    // around Y.
                    _angle += anim_speed * Time.deltaTime * _sign;
                    if (_angle > 40)
                    {
                        _sign = -1;
                    }
                    else if (_angle < -40)
                    {
                        _sign = 1;
                    }
                    transform.eulerAngles = new Vector3(0, _angle, 0);
                }
            }
        }
        /// <summary>
        /// Same geometry as the buffer overload, but it writes through SetPixel in 0.5-degree
        /// steps. The caller must Apply the texture afterwards.
        /// </summary>
        public bool DrawCircle(Texture2D tex, float currentSec, float stepTimer, Single radiusMin, Single radiusMax, Color color)
        {
            int allAngle = (int)(currentSec * stepTimer);

            bool redraw = false;

            if (allAngle != angleStart_last)
            {
                Vector2 Resolution = new Vector2(tex.width, tex.height);
                var Center = new Vector2((int)(Resolution.x / 2), (int)(Resolution.y / 2));

                int tmp_cur_x = 0, tmp_cur_y = 0;

                float angleStart = 90 + stepTimer;

                // The sweep starts angleStart_last degrees clockwise of the top, at 90 degrees
                // plus one step, and runs allAngle degrees further clockwise. Angles fall because
                // texture Y points up.
                for (float angle = angleStart - angleStart_last; angle > -allAngle + angleStart - angleStart_last; angle -= 0.5f)
                {
                    var angleRad = (Mathf.PI / 180) * angle;
                    var cosA = Mathf.Cos(angleRad);
                    var sinA = Mathf.Sin(angleRad);

                    color.a = 0.4f;
                    tmp_cur_x = (int)(Center.x + (radiusMin + 0) * cosA);
                    tmp_cur_y = (int)(Center.y + (radiusMin + 0) * sinA);
                    tex.SetPixel(tmp_cur_x, tmp_cur_y, color);

                 

                    color.a = 0.85f;

                    tmp_cur_x = (int)(Center.x + (radiusMin + 1) * cosA);
                    tmp_cur_y = (int)(Center.y + (radiusMin + 1) * sinA);
                    tex.SetPixel(tmp_cur_x, tmp_cur_y, color);

                    color.a = 1f;
                    for (int step = 2; step < radiusMax - radiusMin; step++)
                    {
                        tmp_cur_x = (int)(Center.x + (radiusMin + step) * cosA);
                        tmp_cur_y = (int)(Center.y + (radiusMin + step) * sinA);
                        tex.SetPixel(tmp_cur_x, tmp_cur_y, color);
                    }
                }
                redraw = true;
                angleStart_last = allAngle;
            }

            return redraw;
        }


        /// <summary>
        /// The result is the truncated product of currentSec and stepTimer, in whole degrees.
        /// Nothing is drawn and false is returned when it equals angleStart_last. Each point across
        /// the ring's width is coloured: the inner edge at alpha 102, the next pixel at 216, and
        /// the rest opaque up to radiusMax - 1.
        /// </summary>
        public bool DrawCircle(Color32[] buf, float currentSec, float stepTimer, Single radiusMin, Single radiusMax, Color32 color)
        {
            int allAngle = (int)(currentSec * stepTimer);

            bool redraw = false;

            if (allAngle != angleStart_last)
            {
                // Indexes are not bounds-checked. radiusMax must stay at or below half the texture
                // size, i.e. radiusMaxShift must not be negative, or points leave the row or the
                // array.
                int cX = texWidth / 2;
                int cY = texHeight / 2;

                int tmp_cur_x = 0, tmp_cur_y = 0;
                float angleStart = 90 + stepTimer;

                // 0.2-degree steps, finer than the texture overload, so neighbouring rays at the
                // outer radius leave no gaps between pixels.
                for (float angle = angleStart - angleStart_last; angle > -allAngle + angleStart - angleStart_last; angle -= 0.2f)
                {
                    var angleRad = (Mathf.PI / 180) * angle;
                    var cosA = Mathf.Cos(angleRad);
                    var sinA = Mathf.Sin(angleRad);

                    color.a = 102;// 0.4f;
                    tmp_cur_x = (int)(cX + (radiusMin + 0) * cosA);
                    tmp_cur_y = (int)(cY + (radiusMin + 0) * sinA);
                    buf[tmp_cur_x + tmp_cur_y * texWidth] = color;



                    color.a = 216;// 0.85f;

                    tmp_cur_x = (int)(cX + (radiusMin + 1) * cosA);
                    tmp_cur_y = (int)(cY + (radiusMin + 1) * sinA);
                    buf[tmp_cur_x + tmp_cur_y * texWidth] = color;

                    color.a = 255;// 1f;
                    for (int step = 2; step < radiusMax - radiusMin; step++)
                    {
                        tmp_cur_x = (int)(cX + (radiusMin + step) * cosA);
                        tmp_cur_y = (int)(cY + (radiusMin + step) * sinA);
                        buf[tmp_cur_x + tmp_cur_y * texWidth] = color;
                    }
                }
                redraw = true;
                // Stored so that the next call can skip a redraw when the angle has not changed,
                // and so that the next sweep starts from this angle.
                angleStart_last = allAngle;
            }

            return redraw;
        }
    }
}
