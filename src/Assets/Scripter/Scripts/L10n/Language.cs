using System;

namespace Cyvibex.L10n {
    /// <summary> One language of the app as the languages json lists it (see Localization.UpdateLanguagesJson). </summary>
    public class Language {
        /// <summary> Where a language is shown: bit 1 - in the list for all users, bit 2 - in the developers' list. </summary>
        [Flags]
        public enum Availability {
            DONE = 2,       // dev only
            REQUEST = 3     // all users (and developers)
        }

        public string fullCode;
        public string shortCode;
        public string localizedName;
        public string flagFileName;
        public Availability Visibility;

        public Language(string fullCode, string shortCode, string localizedName, string flagFileName, Availability visibility)
        {
            this.fullCode = fullCode;
            this.shortCode = shortCode;
            this.localizedName = localizedName;
            this.flagFileName = flagFileName;
            Visibility = visibility;
        }
    }
}
