using System;

namespace Cyvibex.Utils {
    // unique ids for objects made on the device (a chat message before the database gives it one)
    public static class SunId {
        /// <summary>
        /// A random version-4 GUID in the 36-character hyphenated form. Every call gives a new
        /// value.
        /// </summary>
        public static string GetUUID() {
            return Guid.NewGuid().ToString();
        }
    }
}
