/*
 * Extension helpers for strings and GameObjects: upper-casing driven by the app's current
 * localization culture, and a name lookup through a GameObject's transform hierarchy.
 */
using System.Globalization;
using Cyvibex.L10n;
using UnityEngine;

namespace Cyvibex.Utils {
    public static class UnityExtension {
        // upper case in the app's language (Turkish i, ...), safe for null
        public static string ToUpperS(this string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            // Without a current culture the invariant culture is used, never the device's.
            CultureInfo culture = Localization.currentCultureInfo;
            return culture != null ? text.ToUpper(culture) : text.ToUpperInvariant();
        }

        // the first object of that name among the descendants (breadth first), or null
        public static GameObject GetChildByName(this GameObject parent, string name) {
            if (parent == null) {
                return null;
            }
            Transform trf = parent.transform;
            for (int i = 0; i < trf.childCount; i++) {
                Transform child = trf.GetChild(i);
                if (child.name == name) {
                    return child.gameObject;
                }
            }
            // All direct children are checked first; then each child's whole subtree is searched
            // before the next child, so a deep match under an earlier child wins over a shallower
            // one under a later child.
            for (int i = 0; i < trf.childCount; i++) {
                GameObject found = GetChildByName(trf.GetChild(i).gameObject, name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
