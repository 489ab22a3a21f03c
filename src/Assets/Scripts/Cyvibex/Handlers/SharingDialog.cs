/*
 * Shows a slide-in dialog that presents a texture inside an animated envelope, with two action
 * buttons and a close button, and pauses the current lesson task while it is open. The first Show
 * call creates the GameObject. Awake runs inside AddComponent, so sizes and positions are ready
 * before Init builds the UI, and ShowPanel then tweens the panel in. Closing, a long horizontal
 * drag or Hide tweens it back off-screen to the left, then destroys it, clears instanceGO and
 * unpauses the task. Button clicks are forwarded to static events, so handlers outside the dialog
 * decide what sharing or sending does.
 */
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;

namespace Cyvibex.Handlers {
    public class SharingDialog : MonoBehaviour {
        ButtonS_UI shareMeButtonScpt; ButtonS_UI sendMeButtonScpt; ButtonS_UI closeButtonScpt;
        /// <summary>
        /// hiddenPos lies left of the screen by half the screen width plus the dialog width plus
        /// padding, so the whole panel is out of view. Both positions share the dialog's Z.
        /// </summary>
        float padding; Vector3 hiddenPos; Vector3 shownPos; Vector2 dialogSize;
        Envelope envelope;
        /// <summary>
        /// instanceGO serves as the "dialog exists" flag: Awake sets it and the slide-out
        /// completion clears it. instance is not reset here.
        /// </summary>
        public static SharingDialog instance; public static GameObject instanceGO;

        /// <summary>
        /// The events are static, so handlers stay attached across dialog instances until they
        /// remove themselves.
        /// </summary>
        public delegate void ShareMe(); public static event ShareMe OnShareFile;
        public delegate void SendMe(); public static event SendMe OnSendFile;
        public delegate void ShareCancel(); public static event ShareCancel OnShareCancel;

        SunSprite overlay;

        private void Awake() {
            instanceGO = gameObject;
            // Width is the smaller of 45% of screen height and 85% of screen width, and height is
            // 70% of screen height. At 1920x1080 that gives min(486, 1632) = 486 by 756; at
            // 1080x1920 it gives min(864, 918) = 864 by 1344.
            dialogSize = new Vector2(Mathf.Min(0.45f * CyvibexController.ScreenHeight, 0.85f * CyvibexController.ScreenWidth), 0.7f * CyvibexController.ScreenHeight);
            padding = CyvibexController.padding;
            hiddenPos = new Vector3(-CyvibexController.ScreenWidth / 2f - dialogSize.x - padding, 0f, CyvibexController.SharingDialogPosZ);
            shownPos = new Vector3(0, 0, CyvibexController.SharingDialogPosZ);
        }

        /// <summary>
        /// Only the creating call uses texture and shareFromShopMode. Later calls reuse the panel
        /// as it was built and just slide it back in.
        /// </summary>
        public static void Show(Texture2D texture, bool shareFromShopMode = false) {
            if (instanceGO == null) {
                instanceGO = new GameObject("SharingDialog");
                instance = instanceGO.AddComponent<SharingDialog>();
                instance.Init(texture, shareFromShopMode);
                instance.ShowPanel(true);
            } else {
                // Killing without completing stops a running slide-out, so its OnComplete (which
                // would destroy the object) never fires.
                instanceGO.transform.DOKill();
                instanceGO.GetComponent<SharingDialog>().ShowPanel(true);
            }

            HandHelper.AnimHelperStop();

            if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown) {
                DonePanel.Instance.HidePanel(0.02f);
            }
            // Paired with SetPauseForTask(false) at the end of the slide-out.
            SetPauseForTask(true);
        }

        /// <summary>
        /// This only starts the slide-out; destruction happens when the tween finishes. Unlike the
        /// close button, it does not raise OnShareCancel.
        /// </summary>
        public static void Hide() {
            if (instance != null && instanceGO != null) {
                instanceGO.transform.DOKill();
                instanceGO.GetComponent<SharingDialog>().ShowPanel(false);
            }
        }

        /// <summary>
        /// Does nothing when there is no lesson scene or no current task.
        /// </summary>
        private static void SetPauseForTask(bool value) {
            if (CyvibexController._LessonScene != null) {
                var task = CyvibexController._LessonScene.GetCurrentTaskScript();
                if (task != null) {
                    task.SetPause(value);
                }
            }
        }

        /// <summary>
        /// Compares only the world y with shownPos.y. After a drag, Update uses it to decide
        /// whether the panel must be slid back.
        /// </summary>
        public bool IsPositionOfShow { get { return transform.position.y == shownPos.y ? true : false; } }
        public static bool IsGameObject { get { return instanceGO != null ? true : false; } }

        private void Init(Texture2D textureForShare, bool shareFromShopMode) {
            // Base panel
            var mainPanel = TaskUtils.CreatePanel(transform, new Vector3(0, CyvibexController.ScreenHeight * 0.1f, -0.1f), dialogSize,
                                    1f, CyvibexController.CyvibexColors.Yellow, 15, CyvibexController.CyvibexColors.White);
            // Update finds this object by the name "prot2dObj" and drags its parent's parent. The
            // name and the nesting (prot2dObj, then mainPanel, then this dialog) must stay in step
            // with Update.
            var prot2dObj = new GameObject("prot2dObj");
            prot2dObj.transform.SetParent(mainPanel.transform);
            prot2dObj.AddComponent<ClickProtection2d>().SetSize(dialogSize);

            // Title
            var titleText = UTextCreate.CreateUiTextGO(mainPanel, name: "titleText");
            titleText.TextContainerSize = new Vector2(dialogSize.x * 0.9f, dialogSize.y * 0.12f);
            titleText.FontSize(40f, 15);
            titleText.color = Color.white;
            titleText.text = shareFromShopMode ? Localization.Translate("ShareOrSaveToDisk") : Localization.Translate("ShareOrSendToContest");
            // Top-aligns the title: y = half the dialog height − padding − half the title box
            // height.
            titleText.transf.localPosition = new Vector3(0, dialogSize.y / 2 - padding - titleText.TextContainerSize.y / 2, -padding / 2);

            // Plane
            var imageForShareSize = new Vector2(textureForShare.width, textureForShare.height);
            var imageSprite = TaskUtils.CreateSpriteQuad(textureForShare, imageForShareSize, null);
            envelope = Envelope.CreateInstance("Envelope", mainPanel.transform);
            // The envelope is square, with a side of dialog height / 2.5 (756 gives 302.4).
            envelope.Size = new Vector2(dialogSize.y / 2.5f, dialogSize.y / 2.5f);
            envelope.Transf.localPosition = new Vector3(0, padding * 0.5f, -padding / 10);
            envelope.SetImage(imageSprite, imageForShareSize);
            // Attaches a mask to the envelope, half the dialog height tall, with its upper-center
            // anchor 20% of the envelope height below the envelope's center.
            TaskUtils.CreateTK2DMask("oMaskTk2dBot", envelope.Transf, new Vector2(dialogSize.x, dialogSize.y / 2),
                new Vector3(0, -envelope.Size.y * 0.2f, 0.1f), 1f, tk2dBaseSprite.Anchor.UpperCenter);

            // Buttons
            var buttonSize = new Vector2(64, 64);
            // On Android the share button uses the FileList icon; elsewhere it uses the PDF icon.
            var btnType = Application.platform == RuntimePlatform.Android ?
                            CyvibexController.ButtonTypes.FileList : CyvibexController.ButtonTypes.PDF;
            // Button: shareMe
            shareMeButtonScpt = ButtonS_UI.CreateButtonS(mainPanel.transform,
                new Vector3(-dialogSize.x / 4, -dialogSize.y / 2 + padding * 2 + buttonSize.y / 2, -padding / 5),
                btnType, CyvibexController.ButtonColors.Blue);
            // The null check keeps a click harmless when nobody has subscribed.
            shareMeButtonScpt.SubscribeOnButtonClick((int index) => {if (OnShareFile != null) OnShareFile(); });

            // Button: sendFile
            sendMeButtonScpt = ButtonS_UI.CreateButtonS(mainPanel.transform,
                            new Vector3(dialogSize.x / 4, -dialogSize.y / 2 + padding * 2 + buttonSize.y / 2, -padding / 5),
                            shareFromShopMode ? CyvibexController.ButtonTypes.SendFile : CyvibexController.ButtonTypes.Upload, CyvibexController.ButtonColors.Blue);
            sendMeButtonScpt.SubscribeOnButtonClick((int index) => { if (OnSendFile != null) OnSendFile(); });

            // Button: closeButtonScpt
            closeButtonScpt = ButtonS_UI.CreateButtonS(mainPanel.transform,
                            new Vector3(dialogSize.x / 2 - 6, dialogSize.y / 2 - 6, -padding / 5),
                            CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue);
            // Closing counts as a cancellation, so OnShareCancel fires once the panel is
            // off-screen.
            closeButtonScpt.SubscribeOnButtonClick((int index) => { ShowPanel(false, true); });

            // Texts
            // FileList (ShareMe)
            var shareMeText = Instantiate(titleText.gameObj, mainPanel.transform).GetComponent<ISunText>();
            shareMeText.TextContainerSize = new Vector2(dialogSize.x * 0.4f, dialogSize.y * 0.1f);
            shareMeText.transf.localPosition = new Vector3(shareMeButtonScpt.transform.localPosition.x,
                        shareMeButtonScpt.transform.localPosition.y + buttonSize.y / 2 + shareMeText.TextContainerSize.y / 2 + padding,
                        -padding / 2);
            shareMeText.FontSize(40f, 15);
            shareMeText.text = Localization.Translate("ShareWithFriends");
            // SendFile (SendMe)
            var sendMeText = Instantiate(titleText.gameObj, mainPanel.transform).GetComponent<ISunText>();
            sendMeText.TextContainerSize = new Vector2(dialogSize.x * 0.4f, dialogSize.y * 0.1f);
            sendMeText.transf.localPosition = new Vector3(sendMeButtonScpt.transform.localPosition.x,
                    sendMeButtonScpt.transform.localPosition.y + buttonSize.y / 2 + sendMeText.TextContainerSize.y / 2 + padding,
                    -padding / 2);
            sendMeText.FontSize(40f, 15);
            sendMeText.text = shareFromShopMode ? Localization.Translate("SaveToDisk") : Localization.Translate("SendToUs");

            // Set show position
            transform.localPosition = hiddenPos;

            if (overlay == null) {
                // The overlay is placed one unit further along z than the dialog and is faded out
                // in OnDestroy.
                overlay = TaskUtils.OverlayFadeIn(transform.parent, shownPos.z + 1f, 0.45f, 0.4f);
            }
        }

        public void OnShareEnd() {
            // Hides only after the envelope's finishing animation reports its end.
            envelope.FinishAnimation().OnEnd(() => Hide());
        }

        private void ShowPanel(bool value, bool isShareCancel = false) {
            if (value) {
                // Uses an overshooting 0.8 s ease. On arrival, it starts the envelope loop only if
                // the dialog still exists and the envelope isn't already animating.
                instance.transform.DOMove(shownPos, 0.8f).SetEase(Ease.OutBack)
                  .OnComplete(() => {
                      if (instance != null && instanceGO != null && !envelope.IsAnim) {
                          envelope.StartAnimation();
                      }
                  });
            } else {
                if (envelope != null) {
                    // Stops the envelope before the slide-out so no envelope animation runs during
                    // removal.
                    envelope.StopAnimation();
                }

                // On completion it raises the cancel event if requested, destroys the object and
                // clears instanceGO. Unity's null check treats the destroyed instance as null
                // afterwards.
                instance.transform.DOMove(hiddenPos, 0.8f).SetEase(Ease.OutCubic)
                  .OnComplete(() => {
                      if (instance != null && instanceGO != null) {
                          if (isShareCancel) {
                              if (OnShareCancel != null) OnShareCancel();
                          }

                          if (gameObject != null) {
                              Destroy(gameObject);
                          }
                          instanceGO = null;
                      }
                      // Runs even when the instance checks fail, so the task is never left paused
                      // by a finished slide-out.
                      SetPauseForTask(false);
                  });
            }
        }

        /// <summary>
        /// Drag state: the pointer start, the grab offset from the dragged object's position, and
        /// the current shift from the start, per axis.
        /// </summary>
        private Vector3 posMouse;
        private Vector3 posMouseWorld;
        private bool dragBegan;
        private float mouseDragShiftY;
        private float mouseDragStartedPosY;
        private float dragAreaShiftPosY;

        private float mouseDragShiftX;
        private float mouseDragStartedPosX;
        private float dragAreaShiftPosX;

        private GameObject dragObj;

        private void Update() {
            posMouse = InputS.mousePosition;
            posMouseWorld = Camera.main.ScreenToWorldPoint(posMouse);

            if (Input.GetMouseButtonDown(0)) {
                // A zero-direction 2D raycast acts as a point query under the pointer.
                RaycastHit2D rayHit = Physics2D.Raycast(new Vector2(posMouseWorld.x, posMouseWorld.y), Vector2.zero);
                if (rayHit.collider != null && rayHit.collider.name == "prot2dObj") {
                    dragObj = rayHit.collider.transform.parent.parent.gameObject;
                    // Keeps the grab offset so the panel doesn't jump to center itself on the
                    // pointer.
                    dragAreaShiftPosY = posMouseWorld.y - dragObj.transform.position.y;
                    dragAreaShiftPosX = posMouseWorld.x - dragObj.transform.position.x;
                    dragBegan = true;
                    mouseDragStartedPosY = posMouseWorld.y;
                    mouseDragStartedPosX = posMouseWorld.x;
                }
            }

            if (dragBegan && dragObj != null) {
                mouseDragShiftY = mouseDragStartedPosY - posMouseWorld.y;
                mouseDragShiftX = mouseDragStartedPosX - posMouseWorld.x;

                // Dead zone: nothing moves until the pointer has travelled more than padding/4 on
                // either axis. With padding 20 that is 5 units.
                if (Mathf.Abs(mouseDragShiftX) > padding / 4 || Mathf.Abs(mouseDragShiftY) > padding / 4) {
                    dragObj.transform.position = new Vector3(posMouseWorld.x - dragAreaShiftPosX,
                                            posMouseWorld.y - dragAreaShiftPosY, dragObj.transform.position.z);
                    // A horizontal drag beyond 3.5·padding (70 with padding 20) dismisses the
                    // dialog as a cancellation and ends the drag.
                    if (Mathf.Abs(mouseDragShiftX) > padding * 3.5f) {
                        ShowPanel(false, true);
                        dragBegan = false;
                        dragObj = null;
                    }
                }
            }

            // Releasing before dismissal slides the panel back if the drag moved it off the shown
            // y.
            if (Input.GetMouseButtonUp(0) && dragBegan && dragObj != null) {
                if (!IsPositionOfShow) ShowPanel(true);
                dragBegan = false;
                dragObj = null;
            }
        }

        private void OnDestroy() {
            TaskUtils.OverlayFadeOut(overlay, 0.2f);
        }
    }
}
