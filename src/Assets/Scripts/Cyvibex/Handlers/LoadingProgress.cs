/*
 * Shows a loading screen: a lazily created singleton object that holds an optional splash
 * background, a title text and a ProgressIndicator bar. Awake sizes the layout from the main
 * orthographic camera. ShowA builds any missing parts on first use and restarts progress at 10,
 * and SetProgress forwards values to the bar. While timerEnable is on, Update advances the bar on
 * its own along a log10 curve and never moves it below the last value set. A hidden show moves the
 * object far up instead of deactivating it, so Update keeps running.
 */
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.Handlers
{
    public class LoadingProgress : MonoBehaviour
    {
        /// <summary>
        /// Starts true so a hidden request on the first show is honoured; Hide and ShowA keep it as
        /// the last hidden state.
        /// </summary>
        private bool isHiddenLast = true;
        private float padding;
        private float progressWidth;
        private ISunText titleText;
        private ISunText buttText;
        private Transform bgdTrf;
        private GameObject sprT;
        private GameObject sprB;
        private float indPosY;

        private string title = "";

        private static LoadingProgress instance = null;
        /// <summary>
        /// The first access creates a new GameObject; AddComponent runs Awake at once, which stores
        /// the component as the instance and calls Settings.
        /// </summary>
        public static LoadingProgress Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("LoadingProgress");
                    instance = go.AddComponent<LoadingProgress>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the object only if one already exists, and never creates one the way Instance
        /// does.
        /// </summary>
        public static GameObject IsInstance
        {
            get
            {
                if (instance == null)
                {
                    return null;
                }

                return instance.gameObject;
            }
        }

        private void Awake()
        {
            // A second component is destroyed immediately, so only the first stays registered and
            // configured.
            if (instance)
            {
                DestroyImmediate(base.gameObject);
            }
            else
            {
                instance = this;
                this.Settings();
            }
        }

        private void Settings()
        {
            // Derives the layout from the camera and also writes the height back to
            // CyvibexController.ScreenHeight. With orthographicSize 5: scrH 10, padding 10/2*0.025
            // = 0.125, progressWidth 4.2, indPosY -10/3.49 ≈ -2.87.
            this.scrH = CyvibexController.ScreenHeight = CyvibexController.mainCamera.orthographicSize * 2f;
            this.camAspect = CyvibexController.mainCamera.aspect;
            this.scrW = this.scrH * this.camAspect;

            this.padding = this.scrH / 2f * 0.025f;
            this.progressWidth = this.scrH * 0.42f;

            this.gameObject.transform.localPosition = new Vector3(0f, 0f, CyvibexController.loadingProgressPosZ);
            this.indPosY = -this.scrH / 3.49f;
            this.title = "";
            this.iCountProgress = 0;
        }

        private float scrH;
        private float scrW;
        private float camAspect;
        /// <summary>
        /// Sizes the splash quad to cover the whole view while keeping the image aspect, then
        /// parents it under this object.
        /// </summary>
        private void CreateSplashBackground()
        {
            Texture2D imgS = Resources.Load<Texture2D>("Textures/splash");
            float iH = imgS.height;
            float iW = imgS.width;

            Vector2 bSize = new Vector2(this.scrW, this.scrH);
            Vector2 sSize = new Vector2(iW, iH);

            float aspectS = sSize.x / sSize.y;
            float sFx = this.scrH / iH;
            float sFy = this.scrW / iW;
            Vector2 dim = bSize;   

            if (aspectS / this.camAspect != 1.0f)
            {
                // The parenthesised test is false for these constants, so an image relatively at
                // least as wide as the camera fits the height and overflows the width; otherwise
                // it fits the width. Example: scrH 10, aspect 1.5, image 2000x1000: ratio 2/1.5 ≥
                // 1, sFx 0.01, dim (21, 11). The extra unit hides edge gaps.
                if ((0 == 1 || 0 == 2 || 0 == 3) ? aspectS / this.camAspect < 1.0f : aspectS / this.camAspect >= 1.0f)
                {
                    dim = new Vector2(iW * sFx + 1.0f, bSize.y + 1.0f);
                }
                else
                {
                    dim = new Vector2(bSize.x + 1.0f, iH * sFy + 1.0f);
                }
            }

            this.bgdTrf = Cyvibex.TaskScripts.Common.TaskUtils.CreateSpriteQuad(imgS, dim).transform;
            this.bgdTrf.SetParent(this.transform);
        }

        public void Hide()
        {
            this.isHiddenLast = true;
            // Deactivating stops Update, so timer-driven progress pauses until the next ShowA.
            this.gameObject.SetActive(false);
        }

        public void Show(bool bHidden = false, bool isSimple = false, float localPos = 0f)
        {
            ShowA(bHidden, isSimple, localPos, true);
        }

        public void ShowA(bool bHidden = false, bool isSimple = false, float localPos = 0f, bool isBackGrd = false)
        {
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            Vector3 indPos = new Vector3(0f, localPos == 0f ? this.indPosY : localPos, -this.padding * 0.2f);

            // A hidden request is dropped when the previous show was visible, so a visible loader
            // is not pushed off-screen by a later hidden call; it is honoured only after Hide or
            // on the first show.
            if (bHidden)
            {
                if (!this.isHiddenLast)
                {
                    bHidden = this.isHiddenLast;
                }
            }
            this.isHiddenLast = bHidden;

            // Simple mode removes the background and sprites, starts the automatic progress and
            // sets the title anchor to 0. indPos was computed above from the old indPosY, so only
            // a title created in this call uses the new value.
            if (isSimple)
            {
                if (this.bgdTrf != null)
                {
                    Destroy(this.bgdTrf.gameObject);
                }
                if (this.sprB != null)
                {
                    Destroy(this.sprB);
                }
                if (this.sprT != null)
                {
                    Destroy(this.sprT);
                }
                this.timerEnable = true;
                this.indPosY = 0f;
            }
            else if (isBackGrd)
            {
                if (this.bgdTrf == null)
                {
                    this.CreateSplashBackground();
                }
                this.bgdTrf.gameObject.SetActive(true);
            }

            // The bar is created once; later calls with a different localPos do not move it.
            if (this.loadingIndicator == null)
            {
                this.loadingIndicator = ProgressIndicator.CreateNewObj(this.transform,
                                                                       new Vector2(this.progressWidth, 16f),
                                                                       indPos,
                                                                       new Color(0.79f, 0.79f, 0.79f, 1f),
                                                                       new Color(0.93f, 0.93f, 0.93f, 1f),
                                                                       false);
            }
            if (titleText == null)
            {
                this.titleText = UTextCreate.CreateUiTextGO(this.gameObject, "Title", true);
                this.titleText.transf.localPosition = new Vector3(0f, this.indPosY + this.padding * 2.5f, -1f);
                this.titleText.TextContainerSize = new Vector2(this.progressWidth * 0.8f, this.padding * 4f);
                this.titleText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WarmGray];
                this.titleText.FontSize(18f, 16f);
            }
            if (bHidden)
            {
                // Hidden mode keeps the object active but places it at y 2000, out of view.
                this.gameObject.transform.position = new Vector3(0f, 2000f, CyvibexController.loadingProgressPosZ);
            }
            else
            {
                this.gameObject.transform.position = new Vector3(0f, 0f, CyvibexController.loadingProgressPosZ);
            }

            if (this.titleText != null)
            {
                this.titleText.text = this.title;
            }
            // Resets the bar to 10 and the timer count so the curve restarts; the first step that
            // beats 10 is count 4 (log10 4 * 20 ≈ 12.0).
            this.SetProgress(10.0f);
            this.iCountProgress = 0;
        }

        public void SetText(string text)
        {
            if (this.titleText != null)
            {
                this.titleText.text = text;
            }
        }

        public void SetProgress(float iPercent)
        {
            // Does nothing before ShowA has created the bar. progressValue keeps the last value so
            // Update only moves the bar forward.
            if(this.loadingIndicator == null)  return;
            
            this.progressValue = (iPercent);
            this.loadingIndicator.SetProgress(iPercent);
        }

        public bool LogarithmProgress
        {
            set
            {
                this.timerEnable = value;
            }
        }

        private ProgressIndicator loadingIndicator;
        private float targetTime = 0.025f;
        private float progressValue;
        private int iCountProgress;
        private bool timerEnable = false;
        /// <summary>
        /// Every 0.1 s (the first tick after 0.025 s) the count grows and the bar gets
        /// log10(count)*20: count 10 gives 20, 100 gives 40, 1000 gives 60. Reaching 100 needs
        /// count 100000; the count then resets to 1, and because progressValue is already 100 the
        /// bar stays full.
        /// </summary>
        private void Update()
        {
            if (this.timerEnable == true)
            {
                this.targetTime -= Time.deltaTime;
                if (targetTime <= 0.0f)
                {
                    this.targetTime = 0.1f;
                    this.iCountProgress++;
                    
                    float f = Mathf.Log10(this.iCountProgress) * 20;

                    if (f > this.progressValue)
                    {
                        this.SetProgress(f);
                    }
                    if(f >= 100) this.iCountProgress = 1;
                }
            }

        }
    }
}
