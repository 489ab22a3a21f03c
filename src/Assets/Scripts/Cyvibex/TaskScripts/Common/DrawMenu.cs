/*
 * Runs a drawing toolbar with two sliding strips, an instrument menu and a colour palette, plus
 * two selector buttons: ColorSelected shows the current colour and InstrumSel the current tool.
 * Init finds the children, fills the palette and starts with the wizard tool. Update raycasts each
 * press and release, and either opens the palette through setPanelColors, returns to the
 * instruments through setPanelInstrum, or picks a color_ or instr_ item. Those two methods set
 * ItemAnim targets and start coroutines that wait for the slides, reorder depths and unfreeze
 * AreaDrag. Painting code reads the mode through eDrawMode and the colour through picColor.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class DrawMenu : MonoBehaviour
    {
        /// <summary>
        /// Read-only view of the mode last set by SelectInst or ResetDrawMode.
        /// </summary>
        public ColorUtils.DrawMode eDrawMode
        {
            get
            {
                return drawMode;
            }
        }

        /// <summary>
        /// Sets the mode to None and slides back to the instrument view even if it is already
        /// shown, then hides every contur highlight, so no tool looks chosen until SelectInst runs
        /// again.
        /// </summary>
        public void ResetDrawMode()
        {
            drawMode = ColorUtils.DrawMode.None;
            setPanelInstrum();

            foreach (tk2dSprite tk in trInstrumMenu.GetComponentsInChildren<tk2dSprite>())
            {
                if (tk.name == "contur")
                {
                    tk.color = new Color(1f, 1f, 1f, 0f);
                }
            }

        }


        /// <summary>
        /// Name of the instr_ item released on, carried from the release raycast to the SelectInst
        /// call after it.
        /// </summary>
        string instrumName = "";
        private ColorUtils.DrawMode drawMode = ColorUtils.DrawMode.None; //intrumenty
       
        [HideInInspector] public Color picColor; //kolir
        [HideInInspector] public int picInstrum; //intrumenty
        private bool bPicColor = false; //kolor
        private bool bPicInstr = false; //intrumenty
        private bool isColorSelMouseDown = false; // Флаг на нажатие на клавиатуру выбора
        private bool isInstrSelMouseDown = false; // Флаг на нажатие на клавиатуру выбора
        private Transform trColor; //кнопка цвета
        private Transform trInsrum; //кнопка интрумента
        private Transform trInstrumMenu; //Клавиатура с интрументами
        private Transform trPalleteMenu; //Клавиатура с цветами
        private Transform tInsrumSel; //Выбранный интрумент
        /// <summary>
        /// Width of the ColorSelected tiled sprite, used as the offset from either screen edge when
        /// placing the selector and the palette.
        /// </summary>
        private float ColorSelWidth; // стартовая x-Позиция выбора
        private Transform tColorSel; //Выбранный цвет

        private float InstrumSelPosZ_default;
        private float InstrMenuPosZ_default;
        private float ColorMenuPosZ_default;
        private float ScreenWidth;
        /// <summary>
        /// Set by setPanelColors while the palette is out and cleared only at the end of
        /// SetSelected2; while set, instrument picks are ignored and the colour selector closes the
        /// palette instead of opening it.
        /// </summary>
        private bool instrFreese; //Может ли выбор интрумента отображаться выше выбора цвета
        private bool ColorSelFreese; //Может ли выбор цвета отображаться выше выбора интрумента
        private tk2dSprite[] tk2dColors;
        private Transform ccontour;
        private Boolean isColorMouseDown; // Флаг на нажатие кнопки выбора цвета
        private Boolean isInstrumMouseDown; // Флаг на нажатие кнопки выбора интрумента
        /// <summary>
        /// Latches the button-down frame so one press is handled once, until the next button-up.
        /// </summary>
        private Boolean butt0down = false;

        void Awake()
        {
            ScreenWidth = CyvibexController.ScreenWidth;
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Needs ScreenWidth from Awake. ColorSelected goes against the right edge: with a screen
        /// width of 1000 and a selector 120 wide, x = 500 - 120 = 380.
        /// </summary>
        public void Init()
        {
            tColorSel = this.transform.Find("ColorSelected");
            this.ColorSelWidth = tColorSel.GetComponent<tk2dTiledSprite>().dimensions.x;
            tColorSel.position = new Vector3(ScreenWidth / 2 - ColorSelWidth, tColorSel.position.y, tColorSel.position.z);

            tInsrumSel = this.transform.Find("InstrumSel");
            this.InstrumSelPosZ_default = tInsrumSel.localPosition.z;

            trInstrumMenu = this.transform.Find("InstrumMenu");
            trInstrumMenu.GetComponent<AreaDrag>().Init(tColorSel, true, true);
            this.InstrMenuPosZ_default = trInstrumMenu.localPosition.z;

            trPalleteMenu = this.transform.Find("PalleteMenu");
            trPalleteMenu.GetComponent<AreaDrag>().Init(tColorSel, false, false);
            this.ColorMenuPosZ_default = trPalleteMenu.localPosition.z;

            ccontour = trPalleteMenu.Find("contour");

            tk2dColors = trPalleteMenu.GetComponentsInChildren<tk2dSprite>();
            // The palette colours are assigned before the first entry is read, so picColor starts
            // as the first colour of that list.
            SetColorPallete14();

            trColor = tk2dColors[0].transform;
            picColor = trColor.GetComponent<itemColor>().uColor;
            SelectInst("instr_w"); //Инициализация выбранного инструиента на начале урока.
        }

        /// <summary>
        /// Opens the palette: slides the instrument menu left and the palette in beside it with
        /// dragging frozen on both, moves InstrumSel to the left edge holding a copy of the chosen
        /// tool, and marks the palette as out.
        /// </summary>
        void setPanelColors()
        {
            Vector3 s = trInstrumMenu.localPosition;
            s.z = this.InstrMenuPosZ_default;
            trInstrumMenu.localPosition = s;
            trInstrumMenu.GetComponent<ItemAnim>().startPosition = s;

            // Shifts the menu left by the gap from the left screen edge to the chosen tool, less
            // half its collider width; with a width of 1000, the tool at x = -200 and a collider
            // 100 wide, the shift is 300 - 50 = 250, leaving the tool's left side on the edge.
            s.x = s.x - (Mathf.Abs(-this.ScreenWidth / 2 - this.trInsrum.position.x) - this.trInsrum.GetComponent<BoxCollider>().size.x / 2);
            trInstrumMenu.GetComponent<ItemAnim>().targetPosition = s;
            trInstrumMenu.GetComponent<ItemAnim>().animToTargetLine = true;
            trInstrumMenu.GetComponent<AreaDrag>().freeze = true;

            s = trPalleteMenu.localPosition;
            s.z = this.ColorMenuPosZ_default;
            trPalleteMenu.localPosition = s;
            trPalleteMenu.GetComponent<ItemAnim>().startPosition = s;

            s.x = -this.ScreenWidth / 2 + this.ColorSelWidth;
            trPalleteMenu.GetComponent<ItemAnim>().targetPosition = s;
            trPalleteMenu.GetComponent<ItemAnim>().animToTargetLine = true;
            trPalleteMenu.GetComponent<AreaDrag>().freeze = true;

            // The copy named sprInstr shows the current tool inside InstrumSel; SetSelected2 finds
            // it by that name and destroys it.
            GameObject sprInstrum = Instantiate(this.trInsrum.gameObject, Vector3.zero, Quaternion.identity);
            sprInstrum.name = "sprInstr";
            sprInstrum.transform.parent = tInsrumSel;
            sprInstrum.transform.localPosition = new Vector3(-5, 0, -2);

            tColorSel.GetComponentInChildren<tk2dSprite>().spriteId = trColor.GetComponent<tk2dSprite>().spriteId;

            s = tColorSel.localPosition;
            // A z of 50 makes Update ignore ColorSelected presses, which only count below 50,
            // until SetSelected2 sets it to -10.
            s.z = 50;
            tColorSel.localPosition = s;

            s = tInsrumSel.localPosition;
            s.x = -this.ScreenWidth / 2 + tInsrumSel.GetComponent<BoxCollider>().size.x / 2;
            s.z = this.InstrumSelPosZ_default;
            tInsrumSel.localPosition = s;
            this.instrFreese = true;

            StartCoroutine(SetSelected(this.trPalleteMenu.GetComponent<ItemAnim>()));
        }

        /// <summary>
        /// Closes the palette by sending it back to the right edge. The instrument menu gets the
        /// same target, but its slide is not started here; SetSelected2 starts it once the palette
        /// reaches it.
        /// </summary>
        void setPanelInstrum()
        {
            Vector3 s = trPalleteMenu.localPosition;
            s.z = this.ColorMenuPosZ_default;
            trPalleteMenu.localPosition = s;
            trPalleteMenu.GetComponent<ItemAnim>().startPosition = s;

            s.x = ScreenWidth / 2 - this.ColorSelWidth;
            trPalleteMenu.GetComponent<ItemAnim>().targetPosition = s;
            trPalleteMenu.GetComponent<ItemAnim>().animToTargetLine = true;
            trPalleteMenu.GetComponent<AreaDrag>().freeze = true;

            s = trInstrumMenu.localPosition;
            s.z = this.InstrMenuPosZ_default;
            trInstrumMenu.localPosition = s;
            trInstrumMenu.GetComponent<ItemAnim>().startPosition = s;
            s.x = ScreenWidth / 2 - this.ColorSelWidth;
            trInstrumMenu.GetComponent<ItemAnim>().targetPosition = s;

            StartCoroutine(SetSelected2(trPalleteMenu.GetComponent<ItemAnim>()));
        }

        /// <summary>
        /// Follows the closing palette frame by frame, starting at speed 1700; each wait loop gives
        /// up after 30 seconds of frame time.
        /// </summary>
        private IEnumerator SetSelected2(ItemAnim animScpr)
        {
            bool stAnimInstr = false;
            animScpr.anim_speedLine = 1700f;
            yield return new WaitForSeconds(.01f);
            float elapsedTime = 0f;

            while (animScpr.animToTargetLine)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= 30)
                {
                    break;
                }

                // When the palette comes within 20 units of InstrumSel, the selector is pushed 30
                // back in z.
                if (trPalleteMenu.localPosition.x > tInsrumSel.localPosition.x - 20 && !stAnimInstr)
                {
                    Vector3 v=tInsrumSel.localPosition; v.z = this.InstrumSelPosZ_default + 30;
                    tInsrumSel.localPosition = v;
                }

                // Reaching the instrument menu starts its slide and slows the palette to 850;
                // stAnimInstr then stops both checks.
                if (trPalleteMenu.localPosition.x > trInstrumMenu.localPosition.x - 20 && !stAnimInstr)
                {
                    trInstrumMenu.GetComponent<ItemAnim>().animToTargetLine = true;
                    animScpr.anim_speedLine = 850;
                    stAnimInstr = true;
                }

                yield return null;
            }

            Transform sprInstruments = tInsrumSel.Find("sprInstr");
            if (sprInstruments != null)
            {
                Destroy(sprInstruments.gameObject);
            }

            ItemAnim instAnimScpt = trInstrumMenu.GetComponent<ItemAnim>();
            instAnimScpt.animToTargetLine = true;

            // A z below 50 makes ColorSelected respond again in Update.
            Vector3 v2 = tColorSel.localPosition; v2.z = -10;
            tColorSel.localPosition = v2;

            elapsedTime = 0f;
            while (instAnimScpt.animToTargetLine)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= 30)
                {
                    break;
                }
                yield return null;
            }

            // Only now can tools be picked and the instrument menu dragged again.
            this.instrFreese = false;
            trInstrumMenu.GetComponent<AreaDrag>().freeze = false;
        }

        /// <summary>
        /// Waits for the opening palette to arrive, or 30 seconds, then moves the instrument menu
        /// 50 back and InstrumSel 50 forward in z before the palette can be dragged.
        /// </summary>
        IEnumerator SetSelected(ItemAnim animScpr)
        {
            yield return new WaitForSeconds(0.1f);
            float elapsedTime = 0f;

            while (animScpr.animToTargetLine)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= 30)
                {
                    break;
                }
                yield return null;
            }

            Vector3 v = trInstrumMenu.localPosition;
            v.z = InstrMenuPosZ_default+50;
            trInstrumMenu.localPosition = v;

            v = tInsrumSel.localPosition;
            v.z = InstrumSelPosZ_default-50;
            tInsrumSel.localPosition = v;

            trPalleteMenu.GetComponent<AreaDrag>().freeze = false;
        }

        /// <summary>
        /// Disabling the component stops Update reading input, but coroutines already started keep
        /// running.
        /// </summary>
        public void SetPauseDraw(bool value)
        {
            this.enabled = !value;
        }

        /// <summary>
        /// The press only records which kinds of item were under the pointer; the release decides
        /// what is picked, and only if it lands on the same kind of item.
        /// </summary>
        void Update()
        {
            Vector3 pos = InputS.mousePosition;

            if (Input.GetMouseButtonDown(0) && !butt0down)
            {
                butt0down = true;

                // Every collider within 1000 units along the pointer ray is seen, so overlapping
                // items are all checked in one press.
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pos), 1000f);
                if (hits.Length != 0)
                {
                    foreach (RaycastHit hit in hits)
                    {
                        if (hit.collider.name == "InstrumSel") isInstrSelMouseDown = true;
                        else
                        {
                            if (hit.collider.name == "ColorSelected")
                            {
                                if (hit.collider.transform.localPosition.z < 50)
                                {
                                    // If the palette is already out, the else branch closes it
                                    // instead.
                                    if (!this.instrFreese)
                                    {
                                        // With ColorSelFreese set, only NoColorsSel's flash runs.
                                        // Otherwise a wizard selection, shown as MagicColor, or an
                                        // instr_s or instr_e tool is first swapped for fill, whose
                                        // SelectInst shows the current colour, and then the
                                        // palette opens.
                                        if (!this.ColorSelFreese)
                                        {
                                            if (hit.collider.GetComponentInChildren<tk2dSprite>().CurrentSprite.name == "MagicColor") SelectInst("instr_f");
                                            else if (trInsrum.name == "instr_s" || trInsrum.name == "instr_e") SelectInst("instr_f");
                                            setPanelColors();
                                        }
                                        else
                                        {
                                            StartCoroutine(NoColorsSel());
                                        }
                                    }
                                    else setPanelInstrum();
                                    isColorSelMouseDown = true;
                                    // Hits behind the colour selector are not recorded once it is
                                    // found.
                                    break;
                                }
                            }
                            else
                            {
                                // Items are recognised by a color_ or instr_ substring in their
                                // names; instrument items count only while the palette is closed.
                                if (hit.collider.name.IndexOf("color_") > -1) isColorMouseDown = true;
                                else if (hit.collider.name.IndexOf("instr_") > -1 && !this.instrFreese) isInstrumMouseDown = true;
                            }
                        }
                    }
                }
                // A colour selector press freezes dragging of the palette, and of the instruments
                // too unless the palette is out, until the release.
                if (isColorSelMouseDown)
                {
                    if (!this.instrFreese)
                    {
                        trInstrumMenu.GetComponent<AreaDrag>().freeze = true;
                    }
                    trPalleteMenu.GetComponent<AreaDrag>().freeze = true;
                }
                // Pressing InstrumSel while the palette is out closes it and ends this frame's
                // handling.
                if (isInstrSelMouseDown && instrFreese)
                {
                    setPanelInstrum();
                    return;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                butt0down = false;

                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pos), 1000f);
                if (hits.Length != 0)
                {
                    this.bPicColor = false;
                    this.bPicInstr = false;
                    foreach (RaycastHit hit in hits)
                    {
                        // A colour is taken only if the press began on a colour item, no selector
                        // was pressed and the palette is not being dragged; the contour then moves
                        // to that colour's x.
                        if (hit.collider.name.IndexOf("color_") > -1 && isColorMouseDown && !isInstrSelMouseDown && !isColorSelMouseDown && !this.trColor.parent.GetComponent<AreaDrag>().isDrag)
                        {
                            isColorMouseDown = false;
                            bPicColor = true;
                            this.trColor = hit.collider.transform;
                            Vector3 contourPos = ccontour.localPosition;
                            contourPos.x = this.trColor.localPosition.x;
                            ccontour.localPosition = contourPos;
                        }
                        else if (hit.collider.name.IndexOf("instr_") > -1 && isInstrumMouseDown && !this.trInsrum.parent.GetComponent<AreaDrag>().isDrag)
                        {
                            isInstrumMouseDown = false;
                            // With the palette out, a release on an instrument clears the press
                            // flag without picking anything.
                            if (!this.instrFreese)
                            {
                                bPicInstr = true;
                                this.instrumName = hit.collider.name;
                                this.trInsrum = hit.collider.transform;
                            }
                        }
                    }
                    if (!this.instrFreese)
                    {
                        trInstrumMenu.GetComponent<AreaDrag>().freeze = false;
                    }
                }
                // The selector flags are cleared even when the release hits nothing, so a selector
                // press never carries over to the next click.
                isInstrSelMouseDown = false;
                isColorSelMouseDown = false;

                // The picked colour becomes picColor, and its sprite is copied into ColorSelected.
                if (bPicColor && !this.trColor.parent.GetComponent<AreaDrag>().isDrag)
                {
                    this.picColor = trColor.GetComponent<itemColor>().uColor;
                    tColorSel.GetComponentInChildren<tk2dSprite>().spriteId = trColor.GetComponent<tk2dSprite>().spriteId;
                }
                // trInsrum already points at the released item, even for instr_s, which SelectInst
                // neither highlights nor turns into a mode.
                if (bPicInstr && !this.trInstrumMenu.GetComponent<AreaDrag>().isDrag)
                {
                    SelectInst(this.instrumName);
                    this.ColorSelFreese = false;
                }
            }
        }

        /// <summary>
        /// Maps an instrument name to a draw mode. Paint, PaintC and fill show the current colour
        /// in ColorSelected, wizard shows MagicColor and erase leaves the selector as it is. Every
        /// case except instr_s then makes the named item current and shows only its contur
        /// highlight.
        /// </summary>
        private void SelectInst(string instrumName)
        {
            bool sels = true;
            switch (instrumName)
            {
                case "instr_p":
                    tColorSel.GetComponentInChildren<tk2dSprite>().spriteId = trColor.GetComponent<tk2dSprite>().spriteId;
                    drawMode = ColorUtils.DrawMode.Paint;
                    break;
                case "instr_pc":
                    tColorSel.GetComponentInChildren<tk2dSprite>().spriteId = trColor.GetComponent<tk2dSprite>().spriteId;
                    drawMode = ColorUtils.DrawMode.PaintC;
                    break;
                case "instr_w":
                    tColorSel.GetComponentInChildren<tk2dSprite>().SetSprite("MagicColor");
                    drawMode = ColorUtils.DrawMode.Wizard;
                    break;
                case "instr_f":
                    tColorSel.GetComponentInChildren<tk2dSprite>().spriteId = trColor.GetComponent<tk2dSprite>().spriteId;
                    drawMode = ColorUtils.DrawMode.Fill;
                    break;
                case "instr_e":
                    drawMode = ColorUtils.DrawMode.Erase;
                    break;
                case "instr_s":
                    // instr_s leaves the mode and highlight unchanged and asks a mobilePainter
                    // under the parent, if one is found, to run PrintPerson.
                    sels = false;
                    mobilePainter mp = transform.parent.GetComponentInChildren<mobilePainter>();
                    if (mp)  mp.PrintPerson();                    
                    break;
                default:
                    break;
            }
            if (sels)
            {
                trInsrum = trInstrumMenu.Find(instrumName);
                foreach (tk2dSprite tk in trInstrumMenu.GetComponentsInChildren<tk2dSprite>())
                {
                    if (tk.name == "contur")
                    {
                        tk.color = new Color(1f, 1f, 1f, 0f);
                    }
                }
                trInsrum.Find("contur").GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Flashes the selector background white twice, 0.1 seconds per step, then restores its
        /// previous colour.
        /// </summary>
        IEnumerator NoColorsSel()
        {
            tk2dTiledSprite sprbkg = tColorSel.Find("Backgrd").GetComponent<tk2dTiledSprite>();
            Color defc = sprbkg.color;
            sprbkg.color = new Color(1f, 1f, 1f, 1f);
            yield return new WaitForSeconds(.1f);
            sprbkg.color = defc;
            yield return new WaitForSeconds(.1f);
            sprbkg.color = new Color(1f, 1f, 1f, 1f);
            yield return new WaitForSeconds(.1f);
            sprbkg.color = defc;
        }

        /// <summary>
        /// Gives each palette sprite's itemColor one of 14 colours in GetComponentsInChildren
        /// order, so the palette may hold at most 14 sprites, each with an itemColor.
        /// </summary>
        private void SetColorPallete14()
        {
            Color[] cs = {
            ColorUtils.HexToColor("F7CC1F",""),
            ColorUtils.HexToColor("EC7D23",""),
            ColorUtils.HexToColor("D04E7B",""),
            ColorUtils.HexToColor("F22705",""),
            ColorUtils.HexToColor("74CFDB",""),
            ColorUtils.HexToColor("3D93D3",""),
            ColorUtils.HexToColor("725795",""),
            ColorUtils.HexToColor("86BD5C",""),
            ColorUtils.HexToColor("638C45",""),
            ColorUtils.HexToColor("F1D2B6",""),
            ColorUtils.HexToColor("8B5E3C",""),
            ColorUtils.HexToColor("FFFFFF",""),
            ColorUtils.HexToColor("424344",""),
            ColorUtils.HexToColor("C2C2C2","")
            };
            for (int k = 0; k < tk2dColors.Length; k++)
            {
                tk2dColors[k].GetComponent<itemColor>().uColor = cs[k];
            }
        }
    }
}
