/*
 * Runs the game's main menu. Init builds the title and the Start, About and Exit buttons once, and
 * the menu then switches between a main, an about and a scrolling loading screen, tracked by
 * screenType. The main screen is hidden by pushing its items to z 100 rather than deactivating
 * them. The about and loading screens are built as child objects when opened and destroyed when
 * left. While the main screen shows, coroutines spawn falling toy clones and, later, flying
 * character clones as a background demo. Show and Hide pause or resume the game and swap the
 * camera and music, while ResizeScene lays out the current screen again after a size or
 * orientation change.
 */
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Friends2d
{
    public class MainMenu : MCtrl
    {
        public AudioClip music_Menu;

        #region Buttons
        BtnHelper btnStartScrt;
        BtnHelper btnAboutScrt;
        BtnHelper btnExitScrt;
        BtnHelper btnBackScrt;
        BtnHelper btnGoScrt;
        #endregion

        #region Components
        SpriteRenderer bgrdSpr;
        SpriteRenderer cyvibexSpr;
        BoxCollider bc;
        ISunText menuTitleTextM;
        ISunText aboutTextM;
        ISunText loadingTextM;
        ISunText cyvibexTextM;
        #endregion

        bool isContinueMode;
        tk2dUIMask[] masks;

        #region Slides
        enum ScreenType { Main, About, Loading}
        ScreenType screenType;

        Transform loadingScrTrf, aboutScrTrf;
        #endregion

        #region On Scene Animation For BG
        // On Scene Animation For BG
        Coroutine DemoCo, SnowCo;
        Transform demoToyTrf, demoTrf;
        Coroutine DemoFriendsCo;
        #endregion

        bool isShown;
        bool dragging;
        Vector3 positionStart;
        Vector3 dragStart;

        /// <summary>
        /// Must run before Show, because the other methods rely on the fields set here. The
        /// collider's center is pushed to z 11, away from the buttons at z -5, so it receives
        /// pointer events over the background, which OnMouseOver and OnMouseUp use to reset button
        /// colors.
        /// </summary>
        public void Init()
        {
            MCtrl.mainMenu = this;
            bc      = gameObject.AddComponent<BoxCollider>();

            bgrdSpr     = transform.Find("mBgd").GetComponent<SpriteRenderer>();
            bc.size     = bgrdSpr.size;
            bc.center   = new Vector3(0f, 0f, 11f);
            transform.localPosition = new Vector3(0, 0, -50);

            //scene components init
            cyvibexSpr = transform.Find("CyviBexLogo").GetComponent<SpriteRenderer>();
            cyvibexSpr.gameObject.AddComponent<CyvibexLogo>();
            // The logo starts fully transparent with its click collider off. ShowAboutScreen fades
            // it in and enables the collider, and leaving About reverses both.
            cyvibexSpr.color = new Color(1f, 1f, 1f, 0f); // for animation
            cyvibexSpr.GetComponent<BoxCollider2D>().enabled = false;

            InitAllScreenComponents();
        }

        void ResizeBgrd()
        {
            float h_ratio   = MCtrl.ScreenHeight / bgrdSpr.size.y;
            Vector2 newSize = bgrdSpr.size;
            newSize *= h_ratio;
            // Fitting to the height can leave the sprite narrower than the screen, so the width
            // ratio is used instead to still cover it. Example: a 10x10 sprite on a 16x9 screen
            // becomes 9x9 by height, which is narrower than 16, so the width ratio 1.6 gives
            // 16x16.
            if (newSize.x < MCtrl.ScreenWidth) // for vertical orientation
            {
                float w_ratio = MCtrl.ScreenWidth / bgrdSpr.size.x;
                newSize       = bgrdSpr.size;
                newSize *= w_ratio;
            }

            bgrdSpr.size    = newSize;
            // The collider follows the new size so the whole background keeps catching pointer
            // events.
            bc.size         = bgrdSpr.size;
            bc.center       = new Vector3(0f, 0f, 11f); // CE
        }
        #region RESIZING
        public void ReinitCamOnOrient(bool isPortrait)
        {
            float ortSize;
            float vSize;
            float hSize;
            // Only the orthographic size is applied; the vertical and horizontal sizes are
            // computed but not used here.
            MainController.GetOrfoSize(mm_camera.aspect, isPortrait, out ortSize, out vSize, out hSize);
			
			mm_camera.orthographicSize = ortSize;
        }
        /// <summary>
        /// Lays out whichever screen is current. With isReinitCam false, which Show uses, the
        /// camera is left alone and isPortrait has no effect.
        /// </summary>
        public void ResizeScene(bool isPortrait, bool isReinitCam = true)
        {
            if (isReinitCam)
                ReinitCamOnOrient(isPortrait);
            // EVERYWHERE
            ResizeBgrd();

            // FOR EACH SCREEN

            if (screenType == ScreenType.About)
            {
                SetAboutScreen();
            }
            else if (screenType == ScreenType.Loading)
            {
                SetTitleTextPos();

                Vector2 textSize    = new Vector2(ScreenWidth * 0.8f, ScreenHeight * 0.5f);

                // for CENTER ALIGN
                textSize.y = loadingTextM.preferredHeight;
                loadingTextM.TextContainerSize = textSize;

                loadingTextM.transf.localPosition = new Vector3(0f, -ScreenHeight * 0.35f + padding * 4, -padding * 3);
                
                // Restarts the scroll from the bottom for the new screen size, so the 20 second
                // run to GoToGame begins again.
                loadingTextM.transf.DOLocalMoveY(ScreenHeight * 0.35f + textSize.y + padding * 2, 20, false).
                    SetEase(Ease.Linear).OnComplete(GoToGame);

                btnGoScrt.transform.localPosition = new Vector3(0f, -ScreenHeight / 2 + padding * 10, -padding * 11);

                #region DESTROY MASKS AND ADD NEW

                // NEED TO DESTROY MASKS ONLY BECAUSE OF BUBGS WITH MASK ON OREINT CHANGE
                foreach (tk2dUIMask mask in masks)
                {
                    Destroy(mask.gameObject);
                }

                // The new mask window spans the full width and 70% of the height, the same span as
                // the ±0.35 height range the text scrolls between.
                masks = TaskUtils.AddVerticalMaskForView(loadingScrTrf, new Vector2(ScreenWidth, ScreenHeight * 0.7f), padding * 10, false, transform);
                #endregion
            }
            else // LOADED!!!
            {
                // On the main screen the demo restarts, so toys spawn from the new top edge.
                DemoInit();
            }
        }

        #endregion

        #region LOAD SCREENS

        void InitAllScreenComponents()
        {
            #region MAIN SCREEN
            // MENU SCREENS

            menuTitleTextM  = UTextCreate.CreateUiTextGO(gameObject, "Title", true);
            Vector2 textSize = new Vector2(16f, 5f);
            // The title box is 16 by 5, with font sizes taken from its height. ShowMenuScreen
            // applies this size again because SetTitleTextPos changes it for the loading screen.
            menuTitleTextM.Init(textSize, textSize.y * 0.3f, textSize.y, Color.green, LocalizationM.Translate("Рождественская звезда"), TextAnchor.MiddleCenter);
            menuTitleTextM.transf.localPosition = new Vector3(0f, 8f, -padding * 11);

            // BTN START
            btnStartScrt                = BtnHelper.CreateBtn(transform, "BtnStart",
                                            new Vector3(0f, 1.88f, -5f), false);
            btnStartScrt.Text               = LocalizationM.Translate("Старт");
            // The first callback fires on hover and resets the other buttons' colors; the second
            // runs on click.
            btnStartScrt.SubscriberOnMouse(ResetOverBtn, ()=>
                {
                    ResetAllBtn();
                    // In continue mode the menu just closes and play resumes; otherwise the
                    // loading screen leads into a new game.
                    if (isContinueMode)
                    {
                        Hide();
                        Vector3 continuePos = GameObject.Find("PosToContiniueAfterEnd").transform.localPosition;
                        Vector3 playerPos   = playerChSet.transform.localPosition;
                        // The player is moved to the continue point only when it is left of that
                        // point and within 10 paddings of it vertically. Example: with padding 0.5
                        // and the point at y 3, a player at y 6 is moved, but one at y 9 is not. A
                        // scene object with exactly that name must exist.
                        if (playerPos.x < continuePos.x && playerPos.y < continuePos.y + padding * 10 && playerPos.y > continuePos.y - padding * 10)
                            playerChSet.transform.localPosition = continuePos;
                        mobileJoystick.DemoAnim();
                    }
                    else
                        ShowLoadingScreen();
                });

            // BTN ABOUT
            btnAboutScrt                = BtnHelper.CreateBtn(transform, "BtnAbout",
                                            new Vector3(0f, -2.31f, -5f), false);
            btnAboutScrt.Text               = LocalizationM.Translate("Об игре");
            btnAboutScrt.SubscriberOnMouse(ResetOverBtn, () => {
                ResetAllBtn();
                ShowAboutScreen();
                });

            // BTN EXIT
            btnExitScrt                 = BtnHelper.CreateBtn(transform, "BtnExit",
                                            new Vector3(0f, -6.61f, -5f), false);
            btnExitScrt.Text                = LocalizationM.Translate("Выход");
            btnExitScrt.SubscriberOnMouse(ResetOverBtn, () => { QuitFromApp();});

            // Only these three buttons take part in the hover color resets; Back and Go are not
            // listed.
            menuButtons.Add(btnStartScrt);
            menuButtons.Add(btnAboutScrt);
            menuButtons.Add(btnExitScrt);


            ShowMenuScreen(true);
            #endregion
        }
        /// <summary>
        /// Hiding moves the title and buttons to z 100 instead of deactivating them and leaves
        /// screenType for the caller to set. Showing restores the centered 16 by 5 title that
        /// SetTitleTextPos replaced and marks the main screen as current.
        /// </summary>
        void ShowMenuScreen(bool isVisible)
        {
            if (isVisible)
            {
                menuTitleTextM.TextContainerSize        = new Vector2(16f, 5f);
				menuTitleTextM.FontSize(menuTitleTextM.TextContainerSize.y, menuTitleTextM.TextContainerSize.y * 0.3f);
                menuTitleTextM.Pivot = new Vector2(0.5f, 0.5f);
                menuTitleTextM.ForceMeshUpdate();

                screenType  = ScreenType.Main;
            }

            float z = isVisible ? -5 : 100;
            // dafault z -5
            menuTitleTextM.transf.localPosition     = new Vector3(0f, 8f, z);

            btnStartScrt.transform.localPosition    = new Vector3(0f, 1.88f, z);
            btnAboutScrt.transform.localPosition    = new Vector3(0f, -2.31f, z);
            btnExitScrt.transform.localPosition     = new Vector3(0f, -6.61f, z);
        }
        /// <summary>
        /// Builds a fresh about hierarchy on every call. The Back button and Escape in Update
        /// destroy it again, so aboutTextM, cyvibexTextM and btnBackScrt must only be used while
        /// the About screen is current.
        /// </summary>
        void ShowAboutScreen()
        {
            ShowMenuScreen(false);
            screenType      = ScreenType.About;

            // CREATE SCREEN
            // also it is standart code
            aboutScrTrf     = new GameObject("aboutScrObj").transform;
            aboutScrTrf.SetParent(transform);
            aboutScrTrf.localPosition = new Vector3(0f, 0f, -padding * 11);

            // create text
            aboutTextM      = UTextCreate.CreateUiTextGO(aboutScrTrf.gameObject, "AboutTitle", true);
            aboutTextM.Init(new Vector2(MCtrl.ScreenWidth * 0.8f, MCtrl.ScreenHeight *0.5f), 1f, 1.2f, blueColor, LocalizationM.Translate("Текст об игре"), TextAnchor.MiddleCenter);
            aboutTextM.SetShadow(selColor);

            cyvibexTextM   = UTextCreate.CreateUiTextGO(aboutScrTrf.gameObject, "CyvibexText", true);
            cyvibexTextM.Init(new Vector2(MCtrl.ScreenWidth * 0.8f, MCtrl.ScreenHeight *0.4f), 1f, 1.2f, blueColor, LocalizationM.Translate("Cyvibex"), TextAnchor.MiddleCenter);
            cyvibexTextM.SetShadow(selColor);

            cyvibexSpr.DOFade(1f, 0.7f);
            cyvibexSpr.GetComponent<BoxCollider2D>().enabled = true;

            // create btn
            btnBackScrt     = BtnHelper.CreateBtn(aboutScrTrf, "BtnBack", 
                                new Vector3(0f, -ScreenHeight / 2 + padding * 5 + 1.6f, 0f), false);
            btnBackScrt.Text= LocalizationM.Translate("Назад");
            // Back returns to the main screen, removes the about hierarchy and hides the logo
            // again.
            btnBackScrt.SubscriberOnMouse(null, () =>{ShowMenuScreen(true);Destroy(aboutScrTrf.gameObject);
                cyvibexSpr.DOFade(0f, 0.1f);
                cyvibexSpr.GetComponent<BoxCollider2D>().enabled = false;});

            // need to call after creation
            SetAboutScreen();
        }

        void SetAboutScreen()
        {
            #region BIG TEXT
            aboutTextM.TextContainerSize = new Vector2(MCtrl.ScreenWidth * 0.8f, MCtrl.ScreenHeight * 0.4f);
            aboutTextM.transf.localPosition = new Vector3(0f, ScreenHeight * 0.2f, 0f);
            // This is the bottom edge of the about text, found from its center minus half its
            // preferred height.
            float textBot = aboutTextM.transf.localPosition.y - aboutTextM.preferredHeight * 0.5f;
            #endregion

            #region CYVIBEX TEXT
            cyvibexTextM.TextContainerSize = new Vector2(MCtrl.ScreenWidth * 0.8f, MCtrl.ScreenHeight * 0.4f);
            float textHeight = cyvibexTextM.preferredHeight * 0.5f;
            // The second text is stacked 2 paddings below the first. Example: with ScreenHeight
            // 20, padding 0.5, a first text 4 high and a second 2 high, textBot is 4 - 2 = 2, so
            // scTextY is 2 - 1 - 1 = 0.
            float scTextY = textBot - padding * 2 - textHeight;

            cyvibexTextM.transf.localPosition = new Vector3(0f, scTextY, 0f);
            #endregion
            #region LOGO
            float logoHeight = cyvibexSpr.GetComponent<Renderer>().bounds.size.y * 0.5f;
            // The logo goes 2 paddings under the second text, measured from the renderer's half
            // height. Continuing the example, a logo 3 high lands at 0 - 1 - 1 - 1.5 = -3.5.
            float logoPosY = scTextY - textHeight - padding * 2 - logoHeight;

            cyvibexSpr.transform.localPosition = new Vector3(0f, logoPosY, -padding * 11);
            #endregion
            #region BTN
            btnBackScrt.transform.localPosition = new Vector3(0f, -ScreenHeight / 2 + padding * 5 + 1.6f, 0f);
            #endregion
        }

        /// <summary>
        /// Used by the loading screen. The title widens to 95% of the width and 15% of the height.
        /// With the pivot at the top, placing it at ScreenHeight/2 pins its top edge there.
        /// </summary>
        void SetTitleTextPos()
        {
            menuTitleTextM.TextContainerSize = new Vector2(MCtrl.ScreenWidth * 0.95f, MCtrl.ScreenHeight * 0.15f);
            menuTitleTextM.FontSize(menuTitleTextM.TextContainerSize.y * 0.39f, menuTitleTextM.TextContainerSize.y * 0.1f);
            menuTitleTextM.Pivot = new Vector2(0.5f, 1f);
            menuTitleTextM.ForceMeshUpdate();

            menuTitleTextM.transf.localPosition = new Vector3(0f, ScreenHeight * 0.5f, 2);
        }
        /// <summary>
        /// Hides the menu, stops the demo, pins the title to the top, then builds the scrolling
        /// text, the Go button and the masks under one new parent that GoToGame destroys.
        /// </summary>
        void ShowLoadingScreen()
        {
            ShowMenuScreen(false);
            DemoStop();

            screenType  = ScreenType.Loading;

            SetTitleTextPos();
            // CREATE SCREEN
            loadingScrTrf = new GameObject("loadingScrObj").transform;
            loadingScrTrf.SetParent(transform);
            loadingScrTrf.localPosition = new Vector3(0f, 0f, 0f);

            loadingTextM    = UTextCreate.CreateUiTextGO(loadingScrTrf.gameObject, "LoadingText", true);
            Vector2 textSize = new Vector2(MCtrl.ScreenWidth * 0.8f, MCtrl.ScreenHeight * 0.5f);
            // The last argument sets the pivot to the top center, so positions below refer to the
            // text's top edge.
            loadingTextM.Init(textSize, 1f, 1.5f, blueColor, LocalizationM.Translate("Текст при загрузке"), TextAnchor.MiddleCenter, new Vector2(0.5f, 1f));
            loadingTextM.SetShadow(selColor);


            // for CENTER ALIGN
            textSize.y = loadingTextM.preferredHeight;
            loadingTextM.TextContainerSize  = textSize;

            // CENTER ALIGN
            loadingTextM.transf.localPosition = new Vector3(0f, -ScreenHeight * 0.35f + padding * 4, -padding * 3);

            // ANIMATION OF TEXT
            loadingTextM.transf.DOLocalMoveY(ScreenHeight * 0.35f + textSize.y + padding * 2, 20, false).
                SetEase(Ease.Linear).OnComplete(GoToGame);
            // BTN GO
            btnGoScrt           = BtnHelper.CreateBtn(loadingScrTrf, "BtnGo",
                                            new Vector3(0f, -ScreenHeight / 2 + padding * 10, -padding * 11), false);
            btnGoScrt.Text          = LocalizationM.Translate("Вперед");
            // Go skips the wait and calls the same GoToGame as the end of the scroll.
            btnGoScrt.SubscriberOnMouse(null, GoToGame);


            // ADD MASK
            masks = TaskUtils.AddVerticalMaskForView(loadingScrTrf, new Vector2(ScreenWidth, ScreenHeight * 0.7f), padding * 10, false, transform);
        }
        /// <summary>
        /// Sets the shared start flag, closes the menu and destroys the whole loading hierarchy,
        /// including its text and Go button.
        /// </summary>
        void GoToGame()
        {
            MCtrl.isGameStart = true;
            Hide();
            mobileJoystick.DemoAnim();
            Destroy(loadingScrTrf.gameObject);
        }
        #endregion

        #region DEMO OBJ FUNCTIONS
        /// <summary>
        /// Places the template toy above the top edge, by its own height plus 3 paddings; every
        /// snow clone starts there. Example: with ScreenHeight 20, a toy 2 high and padding 0.5, y
        /// is 10 + 2 + 1.5 = 13.5. The coroutines restart only while the object is active, because
        /// Unity cannot start coroutines on an inactive object.
        /// </summary>
        void DemoInit()
        {
            //FOR COROUTINE x
            demoTrf             = transform.Find("Demo");
            demoToyTrf          = demoTrf.Find("toy");

            Vector3 newToyPos   = demoToyTrf.localPosition;
            var bounds          = demoToyTrf.GetComponent<tk2dSlicedSprite>().GetBounds();
            newToyPos.z         = 0.5f;
            newToyPos.y         = MCtrl.ScreenHeight * 0.5f + bounds.size.y + padding * 3;
            demoToyTrf.localPosition = newToyPos;

            // STOP OLD WORK
            DemoStopAllCo();

            if (gameObject.activeSelf)
                DemoCo      = StartCoroutine(DemoIe());
        }
        /// <summary>
        /// Each handle is nulled after stopping, so repeated calls skip it.
        /// </summary>
        void DemoStopAllCo()
        {
            if (DemoCo != null)
            {
                StopCoroutine(DemoCo);
                DemoCo      = null;
            }

            if (SnowCo != null)
            {
                StopCoroutine(SnowCo);
                SnowCo      = null;
            }

            if (DemoFriendsCo != null)
            {
                StopCoroutine(DemoFriendsCo);
                DemoFriendsCo = null;
            }
        }
        /// <summary>
        /// Keeps the template toy, which DemoInit and SnowIe reuse, and destroys every spawned
        /// clone, since all clones are parented under the demo object.
        /// </summary>
        void DemoStop()
        {
            DemoStopAllCo();

            // clear all but not "toy"
            if (demoTrf != null)
            {
                foreach (Transform item in demoTrf)
                {
                    if (item.name != "toy")
                    Destroy(item.gameObject);
                }
            }
        }
        /// <summary>
        /// Snow starts after 1 second, and the flying characters join 40 seconds after that.
        /// </summary>
        IEnumerator DemoIe()
        {
            yield return new WaitForSeconds(1);
            SnowCo = StartCoroutine(SnowIe());
            yield return new WaitForSeconds(40);
            DemoFriendsCo = StartCoroutine(DemoFriendsIe());
        }
        IEnumerator SnowIe()
        {
            Vector3 newToyPos   = demoToyTrf.localPosition;

            while (true)
            {
                // Only x is randomized; y stays at the template's start above the top edge.
                newToyPos.x     = Random.Range(-MCtrl.ScreenWidth * 0.5f, MCtrl.ScreenWidth * 0.5f);
                Quaternion rot  = new Quaternion();
                Vector3 euler   = demoToyTrf.eulerAngles;
                // Integer Range excludes the upper bound, so the angle is 0 to 269 degrees.
                euler.z         = Random.Range(0, 270);
                rot.eulerAngles = euler;

                GameObject newFlyToy = Instantiate(demoToyTrf.gameObject, demoToyTrf.transform.parent);
                newFlyToy.transform.localPosition = newToyPos;

                // Each clone falls to the bottom edge in 13 to 17 whole seconds and destroys
                // itself when it arrives.
                newFlyToy.transform.DOLocalMoveY(-MCtrl.ScreenHeight * 0.5f, Random.Range(13, 18), false).SetEase(Ease.Linear)
                         .OnComplete(() => {Destroy(newFlyToy); });

                newFlyToy.transform.DOLocalRotate(euler, Random.Range(8, 12), RotateMode.Fast).SetEase(Ease.Linear);

                // The next toy spawns after a random 0.7 to 3 second gap.
                yield return new WaitForSeconds(Random.Range(0.7f, 3.0f));
            }
        }
        IEnumerator DemoFriendsIe()
        {
            // CHECK FOR FRIENDS!!!!
            while (playerChSet == null) yield return new WaitForSeconds(1);

            Transform friendTrf = playerChSet.transform;
            // x at 0.53 of the width starts the clones just right of ScreenWidth/2.
            Vector3 newToyPos   = new Vector3(MCtrl.ScreenWidth * 0.53f, 0 ,0);
            int counter         = 0;

            while (true)
            {
                newToyPos.y     = Random.Range(-MCtrl.ScreenHeight * 0.47f, MCtrl.ScreenHeight * 0.47f);

                GameObject newFlyFriend = Instantiate(friendTrf.gameObject, demoToyTrf.transform.parent);

                // Each clone gets a z 0.02 lower than the one before, so the clones sit at
                // distinct depths.
                newToyPos.z -= 0.02f;

                newFlyFriend.transform.localPosition = newToyPos;

                // DISABLE COLLIDER
                var newFlyCollider = newFlyFriend.GetComponent<BoxCollider>();
                // The collider is turned off so clones take no pointer or physics hits.
                if (newFlyCollider != null)
                {
                    newFlyCollider.enabled = false;
                }

                // FLIP
                tk2dSprite newFlySpr = newFlyFriend.GetComponent<tk2dSprite>();
                // Either sprite type may be present; whichever is found is set unflipped.
                if (newFlySpr == null)
                {
                    tk2dSlicedSprite newFlySpr2 = newFlyFriend.GetComponent<tk2dSlicedSprite>();
                    if (newFlySpr2 != null) newFlySpr2.FlipX = false;
                }
                else
                {
                    newFlySpr.FlipX = false;
                }

                //PLAY ANIM
                tk2dSpriteAnimator newFlyAnim = newFlyFriend.GetComponent<tk2dSpriteAnimator>();
                if (newFlyAnim != null) newFlyAnim.Play();
                newFlyFriend.AddComponent<DemoAnimator>().Play();

                // One clone is spawned every 10 seconds.
                yield return new WaitForSeconds(10);

                // PROTECTION
                if (demoTrf.childCount < 50) friendTrf = MCtrl.FriendsTrf.GetChild(Random.Range(0, MCtrl.FriendsTrf.childCount - 1));
                ++counter;
                // Every 20th spawn switches back to the player character and resets z, so the
                // depth offset never goes below -0.38 before it returns to 0.
                if (counter % 20 == 0)
                {
                    friendTrf = playerChSet.transform;
                    newToyPos.z = 0f;
                }
            }
        }
        #endregion

        #region Methods

        public bool IsShown { get { return isShown; } }
        /// <summary>
        /// Activates and pauses the game. isContinue changes Start's label and makes it resume play
        /// instead of loading. The resize runs only once the screen height is known, and it never
        /// reinitializes the camera.
        /// </summary>
        public void Show(bool isContinue)
        {
            gameObject.SetActive(true);

            isShown     = true;
            IsGamePause = true;

            // The game camera is off while the menu shows, and Hide turns it back on.
            if( f_camera != null)
                f_camera.enabled = false;

            ShowMenuScreen(true);

            // MENU MUSIC
            audCrl.PlayMenuMusic();

            // CE
            isContinueMode = isContinue;
            if (isContinue) btnStartScrt.Text = LocalizationM.Translate("Продолжить");

            // for resize on mainmenu show
            if (ScreenHeight > 0f)
                ResizeScene(false, false);
        }
        /// <summary>
        /// Reverses Show, and also stops and clears the background demo.
        /// </summary>
        public void Hide()
        {
            isShown = false;
            gameObject.SetActive(false);

            // DEFAULT MUSIC
            if (audCrl != null) audCrl.PlayDefMusic();

            IsGamePause = false;

            if (f_camera != null)
                f_camera.enabled = true;

            DemoStop();
        }
        #endregion

        #region UPDATE
        /// <summary>
        /// Escape on the About screen does the same as the Back button.
        /// </summary>
        void Update()
        {
            // ABOUT
            if (Input.GetKey(KeyCode.Escape) && screenType == ScreenType.About)
            {
                ShowMenuScreen(true);
                Destroy(aboutScrTrf.gameObject);
                cyvibexSpr.DOFade(0f, 0.1f);
                cyvibexSpr.GetComponent<BoxCollider2D>().enabled = false;
            }
        }
        #endregion

        #region BUTTON COLOR
        List<BtnHelper> menuButtons = new List<BtnHelper>();
        // on hover
        void OnMouseOver()
        {
            ResetAllBtn();
        }
        void OnMouseUp()
        {
            ResetAllBtn();
        }
        /// <summary>
        /// Resets every listed button except the one with the given name, so only the hovered
        /// button keeps its highlight.
        /// </summary>
        void ResetOverBtn(string name)
        {
            foreach (var item in menuButtons)
            {
                if (name != item.name)
                    item.ResetColor();
            }
        }
        void ResetAllBtn()
        {
            foreach (var item in menuButtons)
            {
                item.ResetColor();
            }
        }
        #endregion

        #region STATIC

        // SHORTCUTS
        Vector2 bounds = new Vector2(MCtrl.ScreenWidth, MCtrl.ScreenHeight * 0f);

        const string link = null;
        
        /// <summary>
        /// On Android only the URL call runs and the app stays open; on other platforms the app
        /// also quits.
        /// </summary>
        public static void QuitFromApp()
        {
            Application.OpenURL(link);

            if (Application.platform != RuntimePlatform.Android)
            {
                Application.Quit();
            }
        }
        #endregion
    }
}
