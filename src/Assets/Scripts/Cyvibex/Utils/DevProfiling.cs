using System;
using System.Collections.Generic;
using Cyvibex.Common;
using UnityEngine;

namespace Cyvibex.Utils {
    // memory use of the app as the developers watch it (mem panel, low memory warnings, auto test statistics)
    public static class DevProfiling {
        /// <summary>
        /// Starts at long.MaxValue so the first sample always becomes the minimum. Both bounds are
        /// static and last for the whole process.
        /// </summary>
        static long ramMinMb = long.MaxValue;
        static long ramMaxMb = 0;

        static long UpdateRam() {
            // Managed heap only, without forcing a collection. Integer division floors: 55,000,000
            // bytes gives 52.
            long ramMb = GC.GetTotalMemory(false) / (1024L * 1024L);
            if (ramMb < ramMinMb) {
                ramMinMb = ramMb;
            }
            if (ramMb > ramMaxMb) {
                ramMaxMb = ramMb;
            }
            return ramMb;
        }

        // "RAM 52 [48..61] of 2048 MB": now, [lowest..highest] seen, the device's memory
        public static string GetRamMaxMinShortString() {
            // Reading the string also records a sample into the min/max.
            long ramMb = UpdateRam();
            return "RAM " + ramMb + " [" + ramMinMb + ".." + ramMaxMb + "] of " + SystemInfo.systemMemorySize + " MB";
        }

        public static void SendMemStat() {
            long ramMb = UpdateRam();
            Main.SendEvent("memStat", new Dictionary<string, object> {
                { "ramMb", ramMb },
                { "ramMinMb", ramMinMb },
                { "ramMaxMb", ramMaxMb },
                { "systemMemoryMb", SystemInfo.systemMemorySize },
                { "lessonId", Main.lastActiveLesson.ToString() },
                { "taskId", Main.lastActiveTask.ToString() },
            });
        }
    }
}
