/*
 * Resizes a texture by computing a new pixel array from the old one, then runs optional post
 * passes over it: a box blur of radius blurMode, then red damping and tinting per pixel. Bilinear
 * and Point differ only in the sampling flag they pass to the shared Scale routine. The texture is
 * resized, filled and uploaded only at the end, so all sampling reads the original pixels.
 */
using UnityEngine;

namespace Cyvibex.Utils
{
    /// <summary>
    /// Resizes a texture in place (bilinear or nearest point), optionally tinting it, blurring it and taming its reds.
    /// </summary>
    public static class TextureScale
    {
        public static void Bilinear(Texture2D tex, int newWidth, int newHeight, Color multiColor = new Color(), int blurMode = 0, bool isRedCorrect = false)
        {
            Scale(tex, newWidth, newHeight, true, multiColor, blurMode, isRedCorrect);
        }

        public static void Point(Texture2D tex, int newWidth, int newHeight, Color multiColor = new Color(), int blurMode = 0, bool isRedCorrect = false)
        {
            Scale(tex, newWidth, newHeight, false, multiColor, blurMode, isRedCorrect);
        }

        static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear, Color multiColor, int blurMode, bool isRedCorrect)
        {
            if (tex == null || tex.width <= 0 || tex.height <= 0)
                return;
            // Zero or negative sizes are raised to 1 instead of failing; GetPixels below needs a
            // readable texture.
            newWidth = Mathf.Max(1, newWidth);
            newHeight = Mathf.Max(1, newHeight);
            Color[] src = tex.GetPixels();
            int w = tex.width, h = tex.height;
            var dst = new Color[newWidth * newHeight];
            // Corners map to corners: w=4, newWidth=7 gives rx=0.5, so x=3 samples fx=1.5,
            // blending source columns 1 and 2 half and half.
            float rx = newWidth > 1 ? (float)(w - 1) / (newWidth - 1) : 0;
            float ry = newHeight > 1 ? (float)(h - 1) / (newHeight - 1) : 0;
            for (int y = 0; y < newHeight; y++)
            {
                for (int x = 0; x < newWidth; x++)
                {
                    Color c;
                    if (bilinear)
                    {
                        float fx = x * rx, fy = y * ry;
                        int x0 = (int)fx, y0 = (int)fy;
                        // Clamping x1 and y1 keeps the last row and column in range when fx or fy
                        // lands exactly on the edge.
                        int x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
                        float tx = fx - x0, ty = fy - y0;
                        Color a = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
                        Color b = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
                        c = Color.Lerp(a, b, ty);
                    }
                    else
                    {
                        // Nearest point: x*w/newWidth in integer math, clamped, so halving w=8 to
                        // 4 samples columns 0, 2, 4 and 6.
                        c = src[Mathf.Min(h - 1, y * h / newHeight) * w + Mathf.Min(w - 1, x * w / newWidth)];
                    }
                    dst[y * newWidth + x] = c;
                }
            }

            if (blurMode > 0)
                dst = Blur(dst, newWidth, newHeight, blurMode);

            // The default all-zero color means no tint, so tinting with pure transparent black is
            // impossible.
            bool tint = multiColor != new Color();
            for (int i = 0; i < dst.Length; i++)
            {
                Color c = dst[i];
                // A dominant red moves halfway to the stronger of green and blue: r 0.8, g 0.2, b
                // 0.4 gives r 0.6.
                if (isRedCorrect && c.r > c.g && c.r > c.b)
                {
                    // reds lean toward the other channels
                    c.r = Mathf.Lerp(c.r, Mathf.Max(c.g, c.b), 0.5f);
                }
                if (tint)
                {
                    Color m = new Color(c.r * multiColor.r, c.g * multiColor.g, c.b * multiColor.b, c.a);
                    // multiColor.a sets the tint strength and the pixel's alpha is kept: g 0.8
                    // with tint g 0.5 at a 0.5 gives 0.6.
                    c = Color.Lerp(c, m, multiColor.a);
                }
                dst[i] = c;
            }

            // Resize must come before SetPixels, whose array has the new size; Apply uploads the
            // result.
            tex.Resize(newWidth, newHeight);
            tex.SetPixels(dst);
            tex.Apply();
        }

        /// <summary>
        /// A box blur of radius.
        /// </summary>
        static Color[] Blur(Color[] px, int w, int h, int radius)
        {
            var res = new Color[px.Length];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float r = 0, g = 0, b = 0, a = 0;
                    int n = 0;
                    for (int dy = -radius; dy <= radius; dy++)
                    {
                        int yy = y + dy;
                        if (yy < 0 || yy >= h)
                            continue;
                        for (int dx = -radius; dx <= radius; dx++)
                        {
                            int xx = x + dx;
                            if (xx < 0 || xx >= w)
                                continue;
                            Color c = px[yy * w + xx];
                            r += c.r; g += c.g; b += c.b; a += c.a;
                            n++;
                        }
                    }
                    // Edge pixels average fewer neighbours; n is never zero because the center
                    // pixel itself always counts.
                    res[y * w + x] = new Color(r / n, g / n, b / n, a / n);
                }
            }
            return res;
        }
    }
}
