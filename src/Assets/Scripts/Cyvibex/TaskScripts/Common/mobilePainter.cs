/*
 * Lets the pointer paint straight into a texture's raw pixel bytes. InitializePixels must run
 * first: it keeps the pixel array, the region mask and a copy of the picture as loaded. On each
 * press over the collider named like the picture, Update saves an undo snapshot and calls PaintAt,
 * which fills a whole mask region or stamps a round brush. While the button is held, brush modes
 * stamp along the way between touches. Every change goes through SetPixel, which leaves
 * non-colorable pixels alone, and ApplyPixels then uploads the whole array to the texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// Paints with the finger on the pixels of a picture (raw ARGB32 bytes of its texture): fills a colour region of
    /// the mask, or draws with a round brush, erases, undoes.
    /// </summary>
    public class mobilePainter : MonoBehaviour
    {
        /// <summary>
        /// Each snapshot is a full copy of the pixels, so a 1024×1024 picture can hold about 21 MB
        /// in undo data.
        /// </summary>
        private const int UndoSteps = 5;

        public Color32 paintColor = new Color32(255, 0, 0, 255);
        /// <summary>
        /// When set, CurrentColor picks one of 12 random hues on every call, so each stamp of a
        /// stroke may differ; it is ignored when isDrawingOnly is set.
        /// </summary>
        public bool paintColorMagic;
        /// <summary>
        /// Makes fill and wizard modes stamp the brush instead, and makes erase paint white over
        /// every region.
        /// </summary>
        public bool isDrawingOnly;
        /// <summary>
        /// None turns painting off: Update returns at once.
        /// </summary>
        public ColorUtils.DrawMode drawMode = ColorUtils.DrawMode.None;

        private string picName;
        private Texture2D texture;
        private byte[] pixels;          // a, r, g, b of each pixel
        private byte[] originPixels;    // the picture as loaded (its outlines are never painted)
        private byte[] maskPixels;      // region index of each pixel (may be null)
        /// <summary>
        /// Pixels whose loaded colour matches one of these, alpha included, are never changed.
        /// </summary>
        private Color32[] nonColorableColors;
        private pngAlfaSr alfa;
        private int slideIdx;
        private int brushSize = 16;
        private int width, height;

        private readonly List<byte[]> undoPixels = new List<byte[]>();
        private bool painting;
        /// <summary>
        /// The mask region under the press, or -1; PaintC and non-drawing erase keep the brush
        /// inside it.
        /// </summary>
        private int strokeRegion = -1;
        private Vector2 lastPixel;

        /// <summary>
        /// The pixels array is stored as given and written in place. It must hold texture.width ×
        /// texture.height × 4 bytes in the texture's raw layout, since ApplyPixels loads it back
        /// whole.
        /// </summary>
        public void InitializePixels(string picName, Texture2D texture, byte[] pixels, byte[] maskPixels,
            Color32[] nonColorableColors, pngAlfaSr alfa, int slideIdx)
        {
            this.picName = picName;
            this.texture = texture;
            this.pixels = pixels;
            this.maskPixels = maskPixels;
            this.nonColorableColors = nonColorableColors ?? new Color32[0];
            this.alfa = alfa;
            this.slideIdx = slideIdx;
            width = texture.width;
            height = texture.height;
            // Erase restores from this copy, and IsNonColorable tests it, so painting never
            // changes what they compare against.
            originPixels = (byte[])pixels.Clone();
            undoPixels.Clear();
            painting = false;
        }

        public void SetBrushSize(int size)
        {
            brushSize = Mathf.Max(1, size);
        }

        public void DoUndo()
        {
            if (undoPixels.Count == 0 || pixels == null) { return; }
            byte[] prev = undoPixels[undoPixels.Count - 1];
            undoPixels.RemoveAt(undoPixels.Count - 1);
            // Snapshots are clones of the same array, so the lengths match and the whole picture
            // is restored.
            Buffer.BlockCopy(prev, 0, pixels, 0, pixels.Length);
            ApplyPixels();
        }

        public void OnLowMemory()
        {
            // Only the undo history is dropped; the current picture stays.
            undoPixels.Clear();
        }

        /// <summary> Saves the painted picture as a png in the app's folder. </summary>
        public void PrintPerson()
        {
            if (texture == null) { return; }
            // For example, picName "cat" and slideIdx 2 give "cat_2.png".
            string path = Path.Combine(Application.persistentDataPath, (string.IsNullOrEmpty(picName) ? "picture" : picName) + "_" + slideIdx + ".png");
            File.WriteAllBytes(path, texture.EncodeToPNG());
            Debug.Log("Picture saved: " + path);
        }

        private void Update()
        {
            if (pixels == null || texture == null || drawMode == ColorUtils.DrawMode.None) { return; }

            if (InputS.GetMouseButtonDown(0))
            {
                Vector2 px;
                if (PointerPixel(out px))
                {
                    // One snapshot per press, taken before the first change, so a single undo
                    // reverts the whole stroke.
                    SaveUndo();
                    painting = true;
                    strokeRegion = RegionAt((int)px.x, (int)px.y);
                    lastPixel = px;
                    PaintAt(px, true);
                }
            }
            else if (painting && InputS.GetMouseButton(0))
            {
                Vector2 px;
                if (PointerPixel(out px) && px != lastPixel && IsBrushMode())
                {
                    // fill the way between the two touches, so quick strokes stay unbroken
                    float dist = Vector2.Distance(lastPixel, px);
                    // Stamps are spaced at most half a brush apart: brushSize 16 over a 20-pixel
                    // move gives ceil(20 / 8) = 3 stamps.
                    int steps = Mathf.Max(1, Mathf.CeilToInt(dist / Mathf.Max(1f, brushSize * 0.5f)));
                    for (int s = 1; s <= steps; s++)
                    {
                        PaintAt(lastPixel + (px - lastPixel) * ((float)s / steps), false);
                    }
                    lastPixel = px;
                }
            }
            if (painting && InputS.GetMouseButtonUp(0))
            {
                painting = false;
                strokeRegion = -1;
            }
        }

        private bool IsBrushMode()
        {
            // These modes also paint while the pointer moves; fill and wizard modes act only on
            // the press unless isDrawingOnly is set.
            return drawMode == ColorUtils.DrawMode.Paint || drawMode == ColorUtils.DrawMode.PaintC ||
                   drawMode == ColorUtils.DrawMode.Erase || drawMode == ColorUtils.DrawMode.CustomBrush ||
                   (isDrawingOnly && drawMode != ColorUtils.DrawMode.Print);
        }

        // the pixel of the picture under the finger
        private bool PointerPixel(out Vector2 px)
        {
            px = Vector2.zero;
            Camera cam = CyvibexController.mainCamera != null ? CyvibexController.mainCamera : Camera.main;
            if (cam == null) { return false; }
            foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(InputS.mousePosition), CyvibexController.RayDistance))
            {
                // Other colliders on the ray are skipped; the first one named picName decides the
                // result.
                if (hit.collider == null || hit.collider.name != picName) { continue; }
                Bounds b = hit.collider.bounds;
                if (b.size.x <= 0f || b.size.y <= 0f) { return false; }
                // The hit's world x and y are mapped to 0..1 across the bounds. For example, a
                // quarter of the way across a 512-wide picture gives pixel 128.
                float u = (hit.point.x - b.min.x) / b.size.x, v = (hit.point.y - b.min.y) / b.size.y;
                px = new Vector2(Mathf.Clamp(Mathf.FloorToInt(u * width), 0, width - 1), Mathf.Clamp(Mathf.FloorToInt(v * height), 0, height - 1));
                return true;
            }
            return false;
        }

        private void PaintAt(Vector2 px, bool isTouch)
        {
            int x = (int)px.x, y = (int)px.y;
            switch (drawMode)
            {
                case ColorUtils.DrawMode.Fill:
                case ColorUtils.DrawMode.FloodFill:
                case ColorUtils.DrawMode.Pattern:
                    // A fill acts once, on the press; a move never refills.
                    if (isTouch && !isDrawingOnly) { FillRegion(RegionAt(x, y), CurrentColor()); }
                    else if (isDrawingOnly) { Brush(x, y, CurrentColor(), -1); }
                    break;
                case ColorUtils.DrawMode.Wizard:
                    if (isTouch && !isDrawingOnly)
                    {
                        int region = RegionAt(x, y);
                        // A region with a non-transparent colour in alfa.colors gets that colour;
                        // otherwise it gets a rainbow hue picked by region modulo 12.
                        Color32 c = alfa.colors != null && region >= 0 && region < alfa.colors.Length && alfa.colors[region].a > 0
                            ? alfa.colors[region] : (Color32)ColorUtils.RainbowColor(Color.red, (region % 12) / 12f);
                        FillRegion(region, c);
                    }
                    else if (isDrawingOnly) { Brush(x, y, CurrentColor(), -1); }
                    break;
                case ColorUtils.DrawMode.Paint:
                case ColorUtils.DrawMode.CustomBrush:
                    Brush(x, y, CurrentColor(), -1);
                    break;
                case ColorUtils.DrawMode.PaintC:
                    Brush(x, y, CurrentColor(), strokeRegion);
                    break;
                case ColorUtils.DrawMode.Erase:
                    // Erase restores the loaded colours inside the stroke's region; in
                    // drawing-only mode it paints white anywhere.
                    Brush(x, y, new Color32(255, 255, 255, 255), isDrawingOnly ? -1 : strokeRegion, true);
                    break;
                default:
                    return;
            }
            // Only modes that painted reach here; the whole texture is uploaded after every stamp.
            ApplyPixels();
            TaskColorizeImageScript task = GetComponent<TaskColorizeImageScript>();
            if (task != null) { task.MarkImageAsPainted(true); }
        }

        private Color32 CurrentColor()
        {
            return paintColorMagic && !isDrawingOnly ? (Color32)ColorUtils.RainbowColor(Color.red, UnityEngine.Random.Range(0, 12) / 12f) : paintColor;
        }

        private int RegionAt(int x, int y)
        {
            // Returns -1 when there is no mask or its size does not match the picture, so fills do
            // nothing and brushes are not held to a region.
            if (maskPixels == null || maskPixels.Length != width * height) { return -1; }
            return maskPixels[y * width + x];
        }

        private bool IsNonColorable(int i)
        {
            int o = i * 4;
            foreach (Color32 c in nonColorableColors)
            {
                // Bytes are a, r, g, b, so offset 0 is alpha.
                if (originPixels[o + 1] == c.r && originPixels[o + 2] == c.g && originPixels[o + 3] == c.b && originPixels[o] == c.a)
                {
                    return true;
                }
            }
            return false;
        }

        private void SetPixel(int i, Color32 c, bool erase)
        {
            if (IsNonColorable(i)) { return; }
            int o = i * 4;
            if (erase)
            {
                // Only r, g and b are written, so each pixel's alpha stays as loaded.
                pixels[o + 1] = originPixels[o + 1]; pixels[o + 2] = originPixels[o + 2]; pixels[o + 3] = originPixels[o + 3];
                if (isDrawingOnly) { pixels[o + 1] = c.r; pixels[o + 2] = c.g; pixels[o + 3] = c.b; }
                return;
            }
            pixels[o + 1] = c.r; pixels[o + 2] = c.g; pixels[o + 3] = c.b;
        }

        private void FillRegion(int region, Color32 c)
        {
            if (region < 0) { return; }
            // Scans every mask pixel, so the whole region is filled even if it is split into
            // separate pieces.
            for (int i = 0; i < maskPixels.Length; i++)
            {
                if (maskPixels[i] == region) { SetPixel(i, c, false); }
            }
        }

        private void Brush(int cx, int cy, Color32 c, int region, bool erase = false)
        {
            // brushSize 16 gives r = 8, r2 = 64; pixels farther than 8 from the centre are
            // skipped, and the square is clipped to the picture.
            int r = Mathf.Max(1, brushSize / 2), r2 = r * r;
            for (int y = Mathf.Max(0, cy - r); y <= Mathf.Min(height - 1, cy + r); y++)
            {
                for (int x = Mathf.Max(0, cx - r); x <= Mathf.Min(width - 1, cx + r); x++)
                {
                    int dx = x - cx, dy = y - cy;
                    if (dx * dx + dy * dy > r2) { continue; }
                    if (region >= 0 && RegionAt(x, y) != region) { continue; }
                    SetPixel(y * width + x, c, erase);
                }
            }
        }

        private void SaveUndo()
        {
            undoPixels.Add((byte[])pixels.Clone());
            // Drops the oldest snapshot once more than UndoSteps are kept.
            if (undoPixels.Count > UndoSteps) { undoPixels.RemoveAt(0); }
        }

        private void ApplyPixels()
        {
            // LoadRawTextureData needs a byte count that matches the texture's size and format;
            // Apply(false) uploads it without rebuilding mipmaps.
            texture.LoadRawTextureData(pixels);
            texture.Apply(false);
        }
    }
}
