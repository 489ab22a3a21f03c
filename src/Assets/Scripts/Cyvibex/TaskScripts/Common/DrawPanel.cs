/*
 * Builds a bottom row of buttons for the drawing tasks and turns taps on them into state the task
 * reads: the chosen colour or magic colour, the draw mode, and the undo and zoom flags. Init
 * parses the colours, clears the old buttons, and lays out tools, colours and the magic button
 * from left to right. It then picks the first colour and the starting tool for the mode. Update
 * handles a release over one of the panel's own buttons and updates that state; SetPauseDraw stops
 * this handling.
 */
using System.Collections.Generic;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// The panel of paints and tools at the bottom of the drawing tasks (colorize, mark words): a row of colours
    /// (the last one the magic colour) and, by the mode, the tools, the undo and the zoom buttons.
    /// </summary>
    public class DrawPanel : MonoBehaviour
    {
        public enum PanelMode { basic, drawingOnly, StrikeOut, MarkerSelection, markWordsColorize }

        private static readonly string[] defaultPaints = {
            "F7CC1F", "EC7D23", "D04E7B", "F22705", "74CFDB", "3D93D3", "725795",
            "86BD5C", "638C45", "F1D2B6", "8B5E3C", "FFFFFF", "424344", "C2C2C2" };

        public Color selectedColor = Color.red;
        public bool isMagicColor;
        public bool zoomPressed;
        public bool undoPressed;

        private ColorUtils.DrawMode drawMode = ColorUtils.DrawMode.None;
        private PanelMode mode;
        private readonly List<Color> paintColors = new List<Color>();
        private readonly List<SunSprite> colorBtns = new List<SunSprite>();
        private readonly List<SunSprite> toolBtns = new List<SunSprite>();
        private float panelHeight = 90f;
        private int brushSize = 16;
        private bool paused;

        public ColorUtils.DrawMode eDrawMode { get { return drawMode; } }
        public float PanelHeight { get { return panelHeight; } }
        public int BrushSize { get { return brushSize; } }
        public Color[] PaintColors { get { return paintColors.ToArray(); } }

        /// <param name="paints"> the colours as ColorUtils.ColorToHex gives them, each followed by ';' (empty - the default ones) </param>
        public void Init(PanelMode mode, string paints = "")
        {
            this.mode = mode;
            paintColors.Clear();
            if (!string.IsNullOrEmpty(paints))
            {
                // Each entry ends with ';', so the last split part is empty and skipped;
                // "F7CC1F;EC7D23;" gives two colours.
                foreach (string hex in paints.Split(';'))
                {
                    if (!string.IsNullOrEmpty(hex)) { paintColors.Add(ColorUtils.HexToColor(hex)); }
                }
            }
            // If no colours were given, or none parsed, the default colours are used.
            if (paintColors.Count == 0)
            {
                foreach (string hex in defaultPaints) { paintColors.Add(ColorUtils.HexToColor(hex, "")); }
            }

            // Init can be called again: the old buttons are destroyed and their lists cleared.
            foreach (Transform child in transform) { Destroy(child.gameObject); }
            colorBtns.Clear();
            toolBtns.Clear();

            List<string> tools = new List<string>();
            // Only basic and drawingOnly get tool buttons; the other modes show colours only.
            switch (mode)
            {
                case PanelMode.basic:
                    tools.AddRange(new[] { "instr_f", "instr_p", "instr_e", "undo", "zoom" });
                    break;
                case PanelMode.drawingOnly:
                    tools.AddRange(new[] { "instr_p", "instr_e", "undo", "zoom" });
                    break;
            }

            float width = CyvibexController.ScreenWidth;
            // All buttons share one square side, whether tools, colours or the magic button. With
            // the 14 default colours in basic mode there are 14 + 1 + 5 = 20 buttons; on a width
            // of 1200 the side is min(90, 60) = 60, so the row fills the width exactly.
            int count = paintColors.Count + 1 + tools.Count;
            float btnSide = Mathf.Min(panelHeight, width / count);
            // panelHeight takes the button side, so a later Init can keep or lower it but never
            // raise it back to 90.
            panelHeight = btnSide;
            transform.localPosition = new Vector3(0f, -CyvibexController.ScreenHeight / 2f + CyvibexController.NaviBarHeight + panelHeight / 2f, -10f);

            // Buttons are laid out from the left edge, each centred in its slot; with few buttons
            // the row ends short of the right edge.
            float x = -width / 2f + btnSide / 2f;
            foreach (string tool in tools)
            {
                SunSprite btn = SunSprite.CreateSpriteFromCollection(tool, transform, new Vector2(btnSide * 0.9f, btnSide * 0.9f), "ButtonIconCollection", "square16x16", true);
                btn.transform.localPosition = new Vector3(x, 0f, 0f);
                btn.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WarmBrown];
                toolBtns.Add(btn);
                x += btnSide;
            }
            for (int i = 0; i <= paintColors.Count; i++)
            {
                // The extra last button is the magic colour; it is white and has no entry in
                // paintColors.
                bool magic = i == paintColors.Count;
                SunSprite btn = SunSprite.CreateSpriteFromCollection(magic ? "color_magic" : "color_" + i, transform,
                    new Vector2(btnSide * 0.8f, btnSide * 0.8f), "ButtonIconCollection", "circleR40", true);
                btn.transform.localPosition = new Vector3(x, 0f, 0f);
                btn.Color = magic ? Color.white : paintColors[i];
                colorBtns.Add(btn);
                x += btnSide;
            }

            // the first colour and the tool each mode starts with
            SelectColor(0);
            switch (mode)
            {
                case PanelMode.basic: drawMode = ColorUtils.DrawMode.Fill; break;
                case PanelMode.drawingOnly: drawMode = ColorUtils.DrawMode.Paint; break;
                case PanelMode.StrikeOut:
                case PanelMode.MarkerSelection:
                case PanelMode.markWordsColorize: drawMode = ColorUtils.DrawMode.Paint; break;
            }
            HighlightTool();
        }

        public void SetPauseDraw(bool value)
        {
            paused = value;
        }

        private void SelectColor(int idx)
        {
            // An index past the colours means the magic colour, and selectedColor then keeps the
            // previous colour. The chosen button is drawn 1.2 times larger.
            isMagicColor = idx >= paintColors.Count;
            if (!isMagicColor) { selectedColor = paintColors[idx]; }
            for (int i = 0; i < colorBtns.Count; i++)
            {
                colorBtns[i].transform.localScale = Vector3.one * (i == idx ? 1.2f : 1f);
            }
        }

        private void HighlightTool()
        {
            foreach (SunSprite btn in toolBtns)
            {
                // A tool button is enlarged when its name matches the current draw mode; undo and
                // zoom never are.
                bool sel = (btn.name == "instr_f" && drawMode == ColorUtils.DrawMode.Fill) ||
                           (btn.name == "instr_p" && drawMode == ColorUtils.DrawMode.Paint) ||
                           (btn.name == "instr_e" && drawMode == ColorUtils.DrawMode.Erase);
                btn.transform.localScale = Vector3.one * (sel ? 1.15f : 1f);
            }
        }

        private void Update()
        {
            // Acts only on the frame the button is released, and not while paused.
            if (paused || !InputS.GetMouseButtonUp(0)) { return; }
            Camera cam = CyvibexController.mainCamera != null ? CyvibexController.mainCamera : Camera.main;
            if (cam == null) { return; }
            foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(InputS.mousePosition), CyvibexController.RayDistance))
            {
                // Only direct children of the panel count; the first one hit is handled and the
                // loop stops.
                if (hit.collider == null || hit.collider.transform.parent != transform) { continue; }
                string n = hit.collider.name;
                // "color_magic" is tested before the "color_" prefix because its suffix is not a
                // number; "color_3" selects index 3.
                if (n == "color_magic") { SelectColor(paintColors.Count); }
                else if (n.StartsWith("color_")) { SelectColor(int.Parse(n.Substring(6))); }
                else if (n == "instr_f") { drawMode = ColorUtils.DrawMode.Fill; }
                else if (n == "instr_p") { drawMode = ColorUtils.DrawMode.Paint; }
                else if (n == "instr_e") { drawMode = ColorUtils.DrawMode.Erase; }
                else if (n == "undo") { undoPressed = true; }
                else if (n == "zoom") { zoomPressed = true; }
                HighlightTool();
                break;
            }
        }
    }
}
