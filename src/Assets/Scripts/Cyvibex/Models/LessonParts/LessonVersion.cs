/*
 * Represents a major.minor.patch version, built from numbers or parsed from a dotted string, with
 * an equality test and an ordering check. Parsing keeps every component that succeeds and logs a
 * warning, with the optional info text, for each that fails. A bad string therefore leaves default
 * values instead of throwing.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;

namespace Cyvibex.Models.LessonParts {
    public class LessonVersion {
        public int major;
        public int minor;
        public int patch;

        /// <summary>
        /// The parameterless form defaults to 1.1.1, while the string form starts from 0.0.0, so
        /// parts missing from the string read as zero.
        /// </summary>
        public LessonVersion() {
            major = 1;
            minor = 1;
            patch = 1;
        }

        public LessonVersion(int majorVersion, int minorVersion, int patchVersion) {
            major = majorVersion;
            minor = minorVersion;
            patch = patchVersion;
        }

        public LessonVersion(string version, string info = "") {
            major = 0;
            minor = 0;
            patch = 0;
            
            UpdateFromVersionString(version, info);
        }

        /// <summary>
        /// Compares field by field and needs a non-null ver; it is an overload and does not
        /// override object.Equals.
        /// </summary>
        public bool Equals(LessonVersion ver) {
            return major == ver.major && minor == ver.minor && patch == ver.patch;
        }

        /**
          Checks if this lesson is equal to or less than the specified version. If the version specified is 1.2.2, equality check succeeds for 1.2.2, 1.2.1, 1.2.0, 1.1.0 etc, and fails for 1.2.3, 1.3.1, 2.0.0 etc.
        */
        public bool EqualsOrLessThan(LessonVersion ver) {
            // Compares in order: major decides unless the two are equal, then minor, then patch.
            // For example, 1.3.0 against 1.2.9 gives false because minor 3 is greater than 2, and
            // patch is never checked.
            bool res = false;
            if (major < ver.major) {
                res = true;
            } else {
                if (major == ver.major) {
                    if (minor < ver.minor) {
                        res = true;
                    } else if (minor == ver.minor) {
                        if (patch <= ver.patch) {
                            res = true;
                        }
                    }
                } 
            }
            return res;
        }
        
        override public string ToString() {
            return major + "." + minor + "." + patch;
        }

        // Validates a given version string conforming to a format of dot-separated
        // non-negative decimal ints.
        // For example, "2019", "2020.2.13" or "1.3.4.5.6.7" are valid version strings, "2021.1.3x", "a.b.c" or "2022.4.7.9_12" are not.
        public static bool IsVersionStringValid(string versionString) {
            if (String.IsNullOrEmpty(versionString)) {
                Debug.LogWarning("Version string is null or empty.");
                return false;
            }

            // Both ends are anchored, so there is at most one match, and a count of one means the
            // whole string is digits joined by single dots, with no leading, trailing or doubled
            // dot.
            var r = new System.Text.RegularExpressions.Regex(@"^\d+(\.\d+)*$");
            return r.Matches(versionString).Count == 1;
        }

        // Updates version info from a version string corrsponding to https://en.wikipedia.org/wiki/Software_versioning#Semantic_versioning
        // (only major, minor and patch versions are parsed)
        public void UpdateFromVersionString(string versionString, string info = "") {
            if (String.IsNullOrEmpty(versionString)) {
                Debug.LogWarning("Version string is null or empty, major, minor and patch versions will have their default values.");
                return;
            }
            string[] versionParts = versionString.Split(new char[] {'.',});
        
            try {
                // A non-numeric or out-of-range part throws; the catch keeps that field's previous
                // value, and parsing goes on to the next part.
                major = Convert.ToInt32(versionParts[0]);
            } catch (Exception ex) {
                Debug.LogWarning("Couldn’t parse lesson major version, passed version string is “" + versionString + "”, error message: “" + ex.Message + "”. " + info);
            }
            
            if (versionParts.Length > 1) {
                try {
                    minor = Convert.ToInt32(versionParts[1]);
                } catch (Exception ex) {
                    Debug.LogWarning("Couldn’t parse lesson minor version, passed version string is “" + versionString + "”, error message: “" + ex.Message + "”. " + info);
                }
                if (versionParts.Length > 2) {
                    try {
                        patch = Convert.ToInt32(versionParts[2]);
                    } catch (Exception ex) {
                        Debug.LogWarning("Couldn’t parse lesson patch version, passed version string is “" + versionString + "”, error message: “" + ex.Message + "”. " + info);
                    }                    
                }
            }
        }
    }
}
