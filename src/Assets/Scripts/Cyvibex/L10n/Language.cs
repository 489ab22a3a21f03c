namespace Cyvibex.L10n
{
    // a language of the app as the languages JSON describes it (one of its locales)
    public class Language
    {
        /// <summary>
        /// InstallLanguages uses each value as an index into three lists, so REQUEST must stay 1
        /// and DONE 2. HasFlag(NONE) is always true, so index 0 gathers every language.
        /// </summary>
        [System.Flags]
        public enum Availability
        {
            NONE = 0,
            REQUEST = 1,    // offered to all users
            DONE = 2,       // offered in developer mode only
        }

        public string localizedName;    // the language's name in itself
        public string shortCode;        // the app's code of it ("en", "gb", "ru", ...)
        public string fullCode;         // its locale ("en-US", ...)
        public string flagFileName;     // its flag picture on the server, with "?timestamp"
        public Availability Visibility;

        public Language(string localizedName, string shortCode, string fullCode, string flagFileName, Availability visibility)
        {
            this.localizedName = localizedName;
            this.shortCode = shortCode;
            this.fullCode = fullCode;
            this.flagFileName = flagFileName;
            this.Visibility = visibility;
        }
    }
}
