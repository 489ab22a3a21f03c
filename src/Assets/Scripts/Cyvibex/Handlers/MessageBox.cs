/*
 * Builds modal boxes and slide-in panels from prefabs, lays out their text and button, and tweens
 * them between a start point and a target point. CreateObj instantiates the prefab and registers
 * its GameObject in the static instances list. It sets isPanelView, which Init and ShowInstance
 * both read, then calls Init for width and name and ShowInstance to build the content.
 * ShowInstance stacks title, hint, subhint and button downward from the top by decreasing y0, then
 * sizes the background and click blocker to the total height. Update closes a box on outside
 * clicks or a button press, and HideInstance reports the close through OnClose with the mode
 * string.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.Handlers
{
    public class MessageBox : CyvibexController
    {
        public  bool IsShown
        {
            get
            {
                return this.isShown;
            }
        }
        /// <summary>
        /// Seconds for each show and hide tween.
        /// </summary>
        private const float effectDuration = 0.5f;

        /// <summary>
        /// Static, so each Init overwrites the width every box reads; ShowInstance runs right after
        /// Init, so each layout uses the width set for its own kind.
        /// </summary>
        private static float dialogWidth;
        private tk2dSlicedSprite dialogSprite;
        private ButtonS[] buttonsInp;

        private ItemAnim animScrt;
        private Vector3 startPosition;
        private Vector3 endPosition;

        private float padding2;

        /// <summary>
        /// List index at creation, used in the object name and for the z step of endPosition.
        /// </summary>
        private int intanceId;

        private int _effMode;

        private bool isShow;
        private bool isPanelView;
        private bool isShown = false;
        /// <summary>
        /// Protected boxes survive DestroyAll unless destroyProtected is true.
        /// </summary>
        private bool isProtected = false;

        /// <summary>
        /// Passed back to both callbacks and decides isPanel.
        /// </summary>
        private string _modeStr = string.Empty;

        private System.Action<string> OnClose;
        private System.Action<string> OnClickOk;

        /// <summary>
        /// Panel view: the caller supplies start and end points, and the button appears only when
        /// buttonName is not empty.
        /// </summary>
        public static MessageBox ShowAsPanel(string hint, Vector2 startPos, Vector2 endPos,
                                   string title = "", string modeStr = "",
                                   string buttonName = "", int iEffectMode = 0)
        {
            return MessageBox.CreateObj(hint, startPos, endPos, title, modeStr,
                                        iEffectMode, buttonName, true, "");
        }

        /// <summary>
        /// Modal box: the zero positions are replaced in ShowInstance (start off-screen left, end
        /// centred), and the button defaults to "OK".
        /// </summary>
        public static MessageBox Show(string hint, string title = "", int iEffectMode = 0, string subhint = "", bool isProtected = false)
        {
            Vector2 startPos = Vector2.zero;
            Vector2 endPos = Vector2.zero;

            return MessageBox.CreateObj(hint, startPos, endPos, title, "", iEffectMode, "", false, subhint, isProtected);
        }

        /// <summary>
        /// Holds every live box; OnDestroy removes entries and DestroyAll rebuilds the list.
        /// </summary>
        private static List<GameObject> instances = new List<GameObject>();

        private static MessageBox CreateObj(string hint, Vector2 startPos, Vector2 endPos,
                                                       string title = "", string modeStr = "",
                                                       int iEffectMode = 0, string buttonName = "",
                                                       bool isPanelView = false, string subhint = "",
                                                       bool isProtected = false)
        {
            GameObject prObj = (GameObject)Instantiate(Resources.Load("Prefabs/Common/" + (isPanelView ? "MessagePanel" : "MessageBox")));

            tk2dSlicedSprite mbsp = prObj.GetComponent<tk2dSlicedSprite>();
            mbsp.SetSprite(isPanelView ? "panelCircle" : "panelBorder");
            mbsp.color = Color.white;

            tk2dSlicedSprite btnHintOkSprite = prObj.transform.Find("ButtonHintOk").gameObject.GetComponent<tk2dSlicedSprite>();
            btnHintOkSprite.SetSprite("button2");
            btnHintOkSprite.color = ColorUtils.buttonColors[ButtonColors.Blue];
            
            instances.Add(prObj);
            MessageBox mbs = prObj.AddComponent<MessageBox>();
            mbs.isPanelView = isPanelView;
            // The id is the new box's list index, e.g. 0 for the first box while no others exist;
            // after removals, ids can repeat.
            mbs.Init(instances.Count - 1);
            mbs.ShowInstance(hint, startPos, endPos, title, modeStr, iEffectMode, buttonName, subhint);
            // Set after layout; ShowInstance does not read it.
            mbs.isProtected = isProtected;
            return mbs;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, after the list has been replaced with the
        /// kept boxes, so OnDestroy's Remove finds nothing for the destroyed ones.
        /// </summary>
        public static void DestroyAll(bool destroyProtected = false)
        {
            List<GameObject> iList = new List<GameObject>();
            foreach (GameObject item in instances)
            {
                if (!item.GetComponent<MessageBox>().isProtected || destroyProtected)
                {
                    Destroy(item);
                }
                else
                    iList.Add(item);
            }
            instances = iList;
        }

        /// <summary>
        /// True when a mode string was given, independent of isPanelView.
        /// </summary>
        public bool isPanel()
        {
            return _modeStr != string.Empty;
        }

        public static void HideAllPanel()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                // Destroyed objects compare equal to null, hence the check.
                if (instances[i] != null && instances[i].GetComponent<MessageBox>().isPanelView)
                {
                    instances[i].GetComponent<MessageBox>().HideInstance();
                }
            }
        }

        /// <summary>
        /// Slides back to startPosition and, once the tween ends, calls OnClose with the mode
        /// string. The object is kept, so ShowInstance(int) can bring it back. Returns early while
        /// layout has not yet set animScrt.
        /// </summary>
        public void HideInstance()
        {
            if(animScrt == null)  return;
            
            this.animScrt.DoTweenEffect(this.startPosition, _effMode, effectDuration, false)
                                        .OnEndEffect(() => {
                                            if(OnClose != null) OnClose(_modeStr);
                                        });
            isShown = false;
        }

        /// <summary>
        /// Replays the show tween with a new effect mode; it needs animScrt from a completed
        /// layout.
        /// </summary>
        public void ShowInstance(int effectMode)
        {            
            this._effMode = effectMode;
            this.animScrt.DoTweenEffect(this.endPosition, _effMode, effectDuration);
            isShown = true;
        }

        private void Init(int id)
        {
            // Parents under the shared objects root when it exists. Modal boxes are ten paddings
            // narrower than the screen and panels 1.4 paddings narrower; e.g. ScreenWidth 100 and
            // padding 2 give 80 or 97.2.
            if (CyvibexController.oObjects)
            {
                this.gameObject.transform.SetParent(CyvibexController.oObjects.transform);
            }
            this.intanceId = id;
            this.gameObject.name = (this.isPanelView ? "MessagePanel" : "MessageBox") + "_" + this.intanceId;
            this.padding2 = padding * 2;
            
            if (!this.isPanelView)
                dialogWidth = ScreenWidth - padding * 10;
            else                
                dialogWidth = ScreenWidth - padding * 1.4f;            

            this.dialogSprite = this.GetComponent<tk2dSlicedSprite>();
            Vector2 dim = this.dialogSprite.dimensions;
            dim.x = dialogWidth;
            this.dialogSprite.dimensions = dim;
        }


        private void ShowInstance(string hint, Vector2 startPos, Vector2 endPos,
                                  string title = "", string modeStr = "",
                                  int iEffectMode = 0, string buttonName = "",
                                  string subhint = "")
        {                        
            if (!this.isPanelView)
            {
                // Modal boxes start past the left screen edge: ScreenWidth 100, dialogWidth 80,
                // padding 2 give x = -50 - 80 - 2 = -132.
                startPos.x = -ScreenWidth / 2f - dialogWidth - padding;
                startPos.y = 0; 
            }

            gameObject.transform.localRotation = Quaternion.identity;

            startPosition = startPos;
            endPosition = endPos;
            gameObject.transform.position = startPosition;
            float yN = 0;
            float y0 = 0;

            this._modeStr = modeStr;

            // hint
            ISunText hintTextInp = UTextCreate.CreateUiTextGO(this.gameObject, "Hint");
            var goMessPref = hintTextInp.gameObj;
            hintTextInp.transf.localPosition = new Vector3(0, 0, -0.5f);
            hintTextInp.alignByGeometry = false;
            hintTextInp.lineSpacing = CyvibexController.defaultFontLineSpacing * 0.9f;
            hintTextInp.color = this.isPanelView ? 
                                    ColorUtils.cyvibexColors[CyvibexColors.TextDefault] : ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
            hintTextInp.Pivot = new Vector2(0.5f, 1.0f);
            hintTextInp.alignment = TextAnchor.UpperCenter;
            hintTextInp.TextContainerSize = new Vector2(dialogWidth - this.padding2 * 2, ScreenHeight/2f);
            if(this.isPanelView)
                hintTextInp.FontSize(35,10);
            else    
                hintTextInp.FontSize(35);
    
            // A hint whose last line is a number followed by "#d#" gets a diamond badge. For
            // "Buy?\n25#d#", the substring from the last newline is "\n25", which int.TryParse
            // reads as 25 because leading whitespace is allowed. The hint becomes "Buy?\n#", where
            // the '#' marks the badge spot.
            int index = hint.IndexOf("#d#");
            int diamonds = 0;
            if (index > -1)
            {
                int i1 = hint.LastIndexOf('\n');
                int.TryParse(hint.Substring(i1, index - i1), out diamonds);
                hint = hint.Substring(0, i1) + "\n#";
            }
            
            hintTextInp.text = hint;
            
            float ysize = hintTextInp.preferredHeight;
            // If the hint needs more than half the screen height, it is laid out again with 15 as
            // the second font size argument and measured anew.
            if (ysize > ScreenHeight* 0.5f)
            {
                ysize = ScreenHeight * 0.5f;
                hintTextInp.FontSize(35, 15);
                hintTextInp.text = hint;
                ysize = hintTextInp.preferredHeight;
            }

            if (diamonds > 0)
            {
                if (Settings.IsDiscountAvailable)
                {
                    // Integer division: 25 becomes 12.
                    diamonds = diamonds / 2;
                }

                GameObject iS = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefScoreDiamond"));                
                iS.name = "diamondScoreObj";
                iS.transform.SetParent(this.transform);
                
                Vector2 size = iS.GetComponent<tk2dSlicedSprite>().dimensions;
                ISunText diamondsText = UTextCreate.CreateUiTextGO(iS, "Text");
                diamondsText.transf.localPosition = new Vector3(10.4f, .9f, -0.1f);
                diamondsText.TextContainerSize = new Vector2(34, 25);
                diamondsText.FontSize(20,10);
                diamondsText.text = diamonds.ToString();
                diamondsText.ForceMeshUpdate();

                // The badge sits at the bounds of the last character, the '#' placeholder,
                // slightly lower and in front. It is scaled so its sprite height matches 1.2 times
                // the hint font size.
                int iLen = hintTextInp.GetHyphenedText().Length;
                Bounds bounds = hintTextInp.GetPhraseBounds(iLen-1, iLen-1);
                
                Vector3 pos = new Vector3(bounds.center.x, bounds.center.y - diamondsText.fontSize * 0.7f, 1);
                iS.transform.localPosition = new Vector3(pos.x, pos.y, pos.z - 2.0f);

                float iScale = hintTextInp.fontSize / size.y * 1.2f;
                var locScale = iS.transform.localScale;
                locScale *= iScale;
                iS.transform.localScale = locScale;
            }

            // title
            y0 = 0;
            if (title.Length > 0)
            {
                GameObject goTit = Instantiate(goMessPref);
                goTit.name = "Title";
                goTit.transform.SetParent(this.transform);
                ISunText titleTextInp = goTit.GetComponent<ISunText>();
                titleTextInp.TextContainerSize = new Vector2(dialogWidth - this.padding2 * 2, ScreenHeight / 2f);
                titleTextInp.FontSize(40,8);

                // Underline length: container width divided by the width of one '_', then halved;
                // e.g. 600 / 20 = 30, giving 15 underscores under the title.
                float w = titleTextInp.GetPreferredValues("_").x;
                int charCount = (int)(titleTextInp.TextContainerSize.x/ w);
                
                titleTextInp.text = title + "\n" + new string('_', charCount/2);
                yN = titleTextInp.preferredHeight;

                float y = this.isPanelView ? -CyvibexController.padding : -CyvibexController.padding * 2.6f;
                titleTextInp.rectTransform.localPosition = new Vector3(hintTextInp.rectTransform.localPosition.x, y, hintTextInp.rectTransform.localPosition.z);
                // The hint top goes below the title top by the title height plus two paddings.
                y0 = y - yN - CyvibexController.padding * 2;
            }
            else
            {
                // Without a title, the hint starts where the title would have.
                y0 = this.isPanelView ? -CyvibexController.padding : -CyvibexController.padding * 2.6f;
            }

            // dop hint
            if (subhint.Length > 0)
            {
                subhint = "(" + subhint + ")";

                GameObject subhintObj = Instantiate(goMessPref);
                subhintObj.name = "subhint";
                subhintObj.transform.SetParent(this.transform);
                ISunText subhintTextInp = subhintObj.GetComponent<ISunText>();
                subhintTextInp.FontSize(this.isPanelView ? 15 : 15);
                subhintTextInp.color = new Color(.2f, .2f, .2f);
                subhintTextInp.TextContainerSize = hintTextInp.TextContainerSize;
                subhintTextInp.FontSize(15, 7);
                subhintTextInp.text = subhint;

                float subhintHeight   = subhintTextInp.preferredHeight;
                // Placed 0.3 padding under the bottom of the hint, using the hint's measured
                // height.
                float subhintPosY = y0 - ysize - CyvibexController.padding * 0.3f;
                
                subhintTextInp.rectTransform.localPosition = new Vector3(hintTextInp.rectTransform.localPosition.x, subhintPosY, hintTextInp.rectTransform.localPosition.z);
            }            

            hintTextInp.rectTransform.localPosition = new Vector3(hintTextInp.rectTransform.localPosition.x, y0 , hintTextInp.rectTransform.localPosition.z);
            // The cursor moves below the hint plus two paddings; the button and the total height
            // are measured from here.
            y0 = y0 - ysize - padding * 2;

            // Button
            Transform buttonTrf = this.transform.Find("ButtonHintOk");
            // Modal boxes always get a button. Panels keep an empty name and hide the button
            // further down.
            if (!this.isPanelView)
            {
                buttonName = string.IsNullOrEmpty(buttonName) ? "OK" : buttonName;                
            }
            if ((buttonName != "") && buttonTrf != null)
            {
                GameObject buttonGO = this.transform.Find("ButtonHintOk").gameObject;                

                tk2dSlicedSprite bs = buttonGO.GetComponent<tk2dSlicedSprite>();

                Vector2 buttonSize = new Vector2(bs.dimensions.x * bs.scale.x, bs.dimensions.y * bs.scale.y);
                
                ISunText buttonTextInp = UTextCreate.CreateUiTextGO(buttonGO, "Label");
                buttonTextInp.Pivot = new Vector2(.5f, .5f);
                buttonTextInp.alignment = TextAnchor.MiddleCenter;
                
                buttonTextInp.transf.localPosition = new Vector3(0, -buttonSize.y / 2, -1);
                buttonTextInp.TextContainerSize = buttonSize*0.8f;
                buttonTextInp.FontSize(35, 15);
                buttonTextInp.text = buttonName;
                Vector3 p = buttonGO.transform.localPosition; p.y = y0; p.z = -1;
                buttonGO.transform.localPosition = p;
                y0 = y0 - buttonGO.GetComponent<BoxCollider>().size.y - padding * 2;
            }

            if (this.isPanelView && buttonTrf != null && buttonName == "")
            {
                buttonTrf.gameObject.SetActive(false);
            }

            buttonsInp = this.transform.GetComponentsInChildren<ButtonS>();

            // A final padding; y0 is negative, so its magnitude is the dialog height. Example: the
            // hint starts at -30 with height 20, padding 2 and collider 10: -30-20-4 = -54,
            // -54-10-4 = -68, -70 gives height 70.
            y0 = y0 - padding;
            Vector2 dim = dialogSprite.dimensions;
            dim.y = Mathf.Abs(y0);
            dialogSprite.dimensions = dim;

            
            // The click blocker matches the dialog size and is centred half its height below the
            // top pivot.
            ClickProtection2d click = this.GetComponentInChildren<ClickProtection2d>();
            click.SetSize(dim);
            click.transform.localPosition = new Vector3(0f, -dim.y / 2, 0.2f);            
            
            animScrt = this.gameObject.GetComponent<ItemAnim>();

            float ybase;
            // Modal boxes are centred vertically: the top sits half the height above start y, and
            // end y is the same offset from 0. Panels end with their bottom edge on endPos.y.
            if (!this.isPanelView)
            {
                ybase = startPos.y + dim.y / 2f; 
            }
            else
            {
                ybase = startPos.y - padding;            
            }

            this.startPosition = new Vector3(startPos.x, ybase, this.isPanelView ? donePanelPosZ : messagePosZ);
            
            gameObject.transform.localPosition = this.startPosition;
            // A zero duration snaps the box to the start before the show tween.
            animScrt.DoTweenEffect(this.startPosition, 0, 0f);

            float endYpos;
            if (!this.isPanelView)
            {
                endYpos = 0 + dim.y / 2f;
            }
            else
            {
                endYpos = endPos.y + dim.y;
            }
            
            // Each higher index is 3 units lower in z, so stacked boxes do not share a depth.
            this.endPosition = new Vector3(endPos.x, endYpos, (this.isPanelView ? donePanelPosZ : messagePosZ) - intanceId * 3.0f);

            // A negative effect mode leaves the box at the start, not shown, until
            // ShowInstance(int) is called.
            if (iEffectMode >= 0)
            {
                this._effMode = iEffectMode;
                this.animScrt.DoTweenEffect(this.endPosition, _effMode, effectDuration);
                isShown = true;
            }
        }

        private void Update()
        {
            // Each frame starts with isShow true. A click that hits any collider other than the OK
            // button, an object tagged "item2" or a ButtonS_UI of type Ru closes the box; a click
            // that hits nothing keeps it open.
            isShow = true;

            RaycastHit hit;
            if (Input.GetMouseButtonDown(0))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance)
                    && hit.collider.name != "ButtonHintOk" && hit.collider.tag != "item2")
                {                                        
                    ButtonS_UI b = hit.collider.gameObject.GetComponent<ButtonS_UI>();
                    if (b == null || b.ButtonType != ButtonTypes.Ru)
                    {
                        isShow = false;
                    }
                }
            }

            if (this.buttonsInp != null && this.buttonsInp.Length > 0)
            {                
                for (int i = 0; i < this.buttonsInp.Length; i++)
                {
                    if (this.buttonsInp[i].IsUpCheckOnce)
                    {
                        // With an OK callback, panels are hidden and the callback receives the
                        // mode string; this branch does not hide a modal box itself. Without a
                        // callback the box closes.
                        if(OnClickOk != null)
                        {
                           HideAllPanel();
                           OnClickOk(_modeStr);
                        }
                        else
                            isShow = false;
                    }
                }
            }

            if (!isShow)
            {
                HideInstance();
            }
        }

        public void SubscribeOnCloseEvent(System.Action<string> callback)
        {            
            // Replaces any earlier callback; only one is kept.
            OnClose = callback;
        }

        public void SubscribeOnClickOkEvent(System.Action<string> callback)
        {
            // Replaces any earlier callback; only one is kept.
            OnClickOk = callback;
        }
        public static int isInstances()
        {
            // Counts tracked boxes, including ones hidden but not destroyed.
            return instances.Count;
        }

        private void OnDestroy()
        {
            // Keeps the static list in step with destroyed boxes.
            MessageBox.instances.Remove(gameObject);
        }
    }
}
