/*
 * Keeps one Alphabet per backend language name in a static list, created on first request by
 * GetByLanguage. UpdateFromJson then fills it: it builds Letter objects, records the image zip
 * path, size and timestamp for the best resolution, and checks local storage. ImagesDownloaded and
 * NeedAssetsUpdate rescan every letter image on disk through CheckAllLocalImages whenever the
 * cached flag is false, so reading them can touch storage. remoteZipTs is static and shared by all
 * alphabets, so each UpdateFromJson overwrites it, and getRemoteZipTs falls back to remoteTs while
 * it is zero. ResetAllAlphabets clears the cached flags so the next read rescans.
 */
using System.Collections.Generic;
using Cyvibex.Common;
using Cyvibex.L10n;
using Cyvibex.IO;
using Cyvibex.Models.Alphabets;

namespace Cyvibex.Models
{
    public class Alphabet
    {
        /// <summary>
        /// Stays null until UpdateFromJson sees a "letters" array; CheckAllLocalImages treats null
        /// as images missing, and GetLetter returns null with a warning.
        /// </summary>
        public Letter[] letters;

        public string imagesZipPath;
        /// <summary>
        /// Falls back to 1048576 in UpdateFromJson when the JSON gives no size above 1.
        /// </summary>
        public long imagesZipSize;
        public string imagesPath;

        private string language;

        private bool updatedFromJson = false;

        private bool imagesDownloaded;
        private bool needAssetsUpdate = false;

        public static ulong remoteTs;
        public static ulong remoteZipTs;

        private static List<Alphabet> alphabets;

        public static ulong getRemoteZipTs()
        {
            if (remoteZipTs <= 0)
            {
                return remoteTs;
            }
            return remoteZipTs;
        }

        /// <summary>
        /// The name is normalized before lookup, so different forms that map to the same backend
        /// name share one instance. A new instance is added only when none matches, so each name
        /// appears once in the list.
        /// </summary>
        public static Alphabet GetByLanguage(string language_)
        {
            language_ = Localization.GetBackendLanguageName(language_);

            Alphabet alphabet = null;

            if (alphabets == null)
                alphabets = new List<Alphabet>();

            for (int i = 0; i < alphabets.Count; i++)
            {
                if (alphabets[i].Language == language_)
                    alphabet = alphabets[i];
            }

            if (alphabet == null)
            {
                alphabet = new Alphabet(language_);
                alphabets.Add(alphabet);
            }

            return alphabet;
        }

        /// <summary>
        /// Only flags of existing instances change; the next ImagesDownloaded read on each of them
        /// scans storage again.
        /// </summary>
        public static void ResetAllAlphabets()
        {
            if (alphabets != null)
            {
                for (int i = 0; i < alphabets.Count; i++)
                {
                    alphabets[i].ImagesDownloaded = false;
                }
            }
        }

        private Alphabet(string language_)
        {
            language = language_;
            // The resolution is read once here, so the path of an existing instance does not
            // follow a later change of Settings.BestResolution.
            imagesPath = "/lessons/alphabets/images/raster/" + Settings.BestResolution + "/";
        }

        public string Language { get { return language; } }
        public bool UpdatedFromJson { get { return updatedFromJson; } }

        /// <summary>
        /// The result is false if any image file of any letter is missing, and true when letters
        /// exist and every file is found. A letter with an empty images array counts as complete.
        /// The result is also cached in imagesDownloaded.
        /// </summary>
        public bool CheckAllLocalImages()
        {
            bool imagesExist = true;

            if (letters == null)
                imagesExist = false;
            else
            {
                for (int i = 0; i < letters.Length; i++)
                {
                    for (int j = 0; j < letters[i].images.Length; j++)
                    {
                        if (!Storage.FileExists(letters[i].images[j].imagePath))
                        {
                            imagesExist = false;
                            break;
                        }
                    }
                }
            }

            imagesDownloaded = imagesExist;

            return imagesExist;
        }

        public bool ImagesDownloaded
        {
            // Once the flag is true no scan happens; while it is false, each read scans storage
            // and updates the flag.
            get { return imagesDownloaded || CheckAllLocalImages(); }
            set { imagesDownloaded = value; }
        }

        public bool NeedAssetsUpdate
        {
            // True when an update was requested or when any image is missing; reading it may scan
            // storage through ImagesDownloaded.
            get { return needAssetsUpdate || !ImagesDownloaded; }
            set { needAssetsUpdate = value; }
        }

        public void UpdateFromJson(string json)
        {
            var alphabetObj = SimpleJSON.JSONNode.Parse(json);

            // The zip name is appended to imagesPath, so the zip path includes the resolution
            // directory.
            imagesZipPath = imagesPath + alphabetObj["multimedia"]["images"]["zip_name"].Value;

            string resolutionString = Settings.BestResolution.ToString();
            var imagesZipSizeObj = alphabetObj["multimedia"]["images"]["zip_sizes"][resolutionString];
            int imagesZipSizeInt = 0;

            if (imagesZipSizeObj.IsNumber)
                imagesZipSizeInt = imagesZipSizeObj.AsInt;

            // Example: a missing or non-numeric size gives 0, which becomes 1048576; a size of
            // exactly 1 also falls back.
            imagesZipSize = imagesZipSizeInt > 1 ? imagesZipSizeInt : 1048576;

            var imagesZipTsObj = alphabetObj["multimedia"]["images"]["zip"];

            ulong zipTsSimple = 0;
            ulong zipTsLocalized = 0;

            // Read zip ts information:
            ulong.TryParse(imagesZipTsObj["created_ts"][resolutionString].Value, out zipTsSimple);
            ulong.TryParse(imagesZipTsObj["created_ts_localized"][resolutionString].Value, out zipTsLocalized);
            
            // The localized timestamp wins when it is nonzero. A failed TryParse leaves 0, so two
            // failed parses give 0 and getRemoteZipTs then returns remoteTs.
            remoteZipTs = zipTsLocalized > 0 ? zipTsLocalized : zipTsSimple;

            var lettersArray = alphabetObj["letters"];

            if (lettersArray != null && lettersArray.IsArray)
            {
                // Letters are replaced only when the JSON has a letters array; otherwise the
                // previous array stays. Each element is reserialized and handed to Letter with
                // this alphabet as owner.
                letters = new Letter[lettersArray.AsArray.Count];

                for (int i = 0; i < lettersArray.AsArray.Count; i++)
                {
                    letters[i] = new Letter(this, lettersArray.AsArray[i].ToString());
                }
            }

            updatedFromJson = true;
            // Rechecks the local files against the letter list just built.
            CheckAllLocalImages();
        }

        /// <summary>
        /// Returns null when the letter is unknown, when letters are not loaded, or when the letter
        /// yields no random image.
        /// </summary>
        public string GetRandomTexturePathForLetter(string letter_)
        {
            string imagePath = null;
            var letter = GetLetter(letter_);
            if (letter != null)
            {
                var image = letter.RandomImage;
                if (image != null)
                    imagePath = image.imagePath;
            }

            return imagePath;
        }

        /// <summary>
        /// Linear search by exact string; if several letters match, the last one wins.
        /// </summary>
        private Letter GetLetter(string letter_)
        {
            Letter result = null;

            if (letters != null)
            {
                for (int i = 0; i < letters.Length; i++)
                {
                    if (letters[i].letter == letter_)
                        result = letters[i];
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Letters are NULL.");
            }

            return result;
        }
    }
}
