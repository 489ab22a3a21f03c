/*
 * Extension methods for strings, chars, Unity objects and arrays; most pass straight to ColorUtils
 * and TextUtils, and the rest destroy objects, join string arrays and shuffle arrays in place.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Cyvibex.Utils {
    public static class Extensions {
        public static Color HexToColor(this string hex) {
            return ColorUtils.HexToColor(hex);
        }

        public static Color GetColorFromRGBAstr(this string rgba, string logTag = "") {
            return ColorUtils.GetColorFromRGBAstr(rgba, logTag);
        }

        public static bool IsSpaceMark(this char c) {
            return TextUtils.IsSpaceMark(c);
        }

        public static bool IsDashMark(this char c) {
            return TextUtils.IsDashMark(c);
        }

        public static bool IsPunctuationMark(this char c) {
            return TextUtils.IsPunctuationMark(c);
        }

        // Destroy while playing, DestroyImmediate in the editor
        public static void SmartDestroy(this Object obj) {
            // Unity's == also treats a destroyed object as null, so destroying twice returns here.
            if (obj == null) {
                return;
            }
            if (Application.isPlaying) {
                Object.Destroy(obj);
            } else {
                Object.DestroyImmediate(obj);
            }
        }

        // the object leaves the scene at once (hidden, moved under the "forDestroyObj" holder) and is destroyed at the frame's end
        public static void DestroyTrf(this Transform trf) {
            if (trf == null) {
                return;
            }
            trf.gameObject.SetActive(false);
            // The holder is never moved under itself, and SetParent with false keeps the local
            // position.
            if (CyvibexController.forDestroyTrf != null && trf != CyvibexController.forDestroyTrf) {
                trf.SetParent(CyvibexController.forDestroyTrf, false);
            }
            trf.gameObject.SmartDestroy();
        }

        // the items of both arrays in one new array
        public static string[] Concat(this string[] first, string[] second) {
            // Both arrays must be non-null; the items of first come first.
            var result = new string[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }

        public static void ShuffleArray<T>(this T[] array) {
            if (array == null) {
                return;
            }
            // Fisher-Yates shuffle: Random.Range with ints excludes its maximum, so j is in 0..i;
            // with three items the last swaps with one of 0..2, then the middle with one of 0..1.
            for (int i = array.Length - 1; i > 0; i--) {
                int j = Random.Range(0, i + 1);
                T t = array[i];
                array[i] = array[j];
                array[j] = t;
            }
        }
    }
}
