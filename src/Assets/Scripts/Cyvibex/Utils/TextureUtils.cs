using UnityEngine;

namespace Cyvibex.Utils
{
    public static class TextureUtils
    {
        /// <summary>
        /// The whole screen read into a new texture (call it after WaitForEndOfFrame).
        /// </summary>
        public static Texture2D GetScreenshot()
        {
            // Screen pixels, with the origin at the bottom left.
            return GetScreenshot(new Rect(0, 0, Screen.width, Screen.height));
        }

        /// <summary>
        /// The screen's pixels of rect (in screen pixels, clipped to the screen) read into a new texture.
        /// </summary>
        public static Texture2D GetScreenshot(Rect rect)
        {
            // The origin is clamped to the screen. Width and height are at least 1 and are cut to
            // what remains past the origin.
            int x = Mathf.Clamp(Mathf.RoundToInt(rect.x), 0, Screen.width);
            int y = Mathf.Clamp(Mathf.RoundToInt(rect.y), 0, Screen.height);
            int w = Mathf.Clamp(Mathf.RoundToInt(rect.width), 1, Mathf.Max(1, Screen.width - x));
            int h = Mathf.Clamp(Mathf.RoundToInt(rect.height), 1, Mathf.Max(1, Screen.height - y));
            // RGB24 drops alpha. ReadPixels copies from the active render target, which is why the
            // frame must be fully drawn first.
            var tex = new Texture2D(w, h, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(x, y, w, h), 0, 0);
            tex.Apply();
            tex.name = "Screenshot";
            return tex;
        }

        /// <summary>
        /// A copy of the texture's center cut to the proportions of dims (the biggest such part).
        /// </summary>
        public static Texture2D CropTexture(Texture2D texture, Vector2 dims)
        {
            // Null or non-positive dims return the input texture itself, not a copy.
            if (texture == null || dims.x <= 0 || dims.y <= 0)
                return texture;
            float aspect = dims.x / dims.y;
            int w = texture.width, h = texture.height;
            // A source wider than the target trims width, otherwise height. Example: 1920x1080
            // with dims (1,1) keeps 1080x1080 starting at x 420.
            if ((float)w / h > aspect)
                w = Mathf.Max(1, Mathf.RoundToInt(h * aspect));
            else
                h = Mathf.Max(1, Mathf.RoundToInt(w / aspect));
            int x = (texture.width - w) / 2, y = (texture.height - h) / 2;
            var res = new Texture2D(w, h, TextureFormat.RGBA32, false);
            res.SetPixels(texture.GetPixels(x, y, w, h));
            res.Apply();
            res.name = texture.name;
            res.wrapMode = TextureWrapMode.Clamp;
            return res;
        }
    }
}
