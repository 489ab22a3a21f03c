/*
 * Builds translation tables for the current mini-game from a tab-separated text asset and looks up
 * strings by key and language. Init parses the asset into one table per language code listed in
 * its first row. Translate reads those tables and falls back to English, then to the key itself.
 * All state is static and is rebuilt only when Init receives a different game name.
 */
namespace Friends2d {
	using System.Collections;
	using UnityEngine;
	using Cyvibex.Common;
	public class LocalizationM {
		public static string pathForFileDirectory = "/minigame/";
		/// <summary>
		/// Maps a language code to a Hashtable of key to translated string.
		/// </summary>
		private static Hashtable translations;
		private static Hashtable arrayTranslations;
		private static Hashtable keyTags = null;
		/// <summary>
		/// Keys already reported as missing, so each missing key is warned about once per session,
		/// whatever the language.
		/// </summary>
		private static Hashtable missingTranslations = new Hashtable();
		private static string loadedMiniGameName = null;

		public static bool IsInitialized {
			get {
				return ((translations != null) && (arrayTranslations != null));
			}
		}

		/// <summary>
		/// Returns the language's table only when it contains key. A null result covers an
		/// uninitialized state, an unknown language and a missing key alike.
		/// </summary>
		private static Hashtable GetTable (string language, Hashtable topTable, string key) {
			if (topTable == null) {
				Debug.LogWarning("Friends2d Localization was not initialized properly.");
				return null;
			}
			if (!topTable.ContainsKey(language)) {
				Debug.Log("Friends2d Translations for `" + language + "` language not found.");
				return null;
			}
			Hashtable langTable = (Hashtable) topTable[language];
			if (!langTable.ContainsKey(key)) {
				if (!missingTranslations.ContainsKey(key)) {
					missingTranslations.Add(key, language);
					Debug.LogWarning("Friends2d The key `" + key + "` not found for the `" + language + "` language.");
				}
				return null;
			}
			return langTable;
		}

		public static string Translate (string key) {
			// A settings language of "ru" or "ua" resolves to Russian and anything else to
			// English. Slashes then become line breaks, so "Well/done" prints on two lines.
			return Translate(key, GetSuitableLanguage(Cyvibex.Common.Settings.Language)).Replace('/', '\n');
		}

		public static string Translate (string key, string language) {
			Hashtable langTable = GetTable(language, translations, key);
			// On any lookup miss the English table is tried; if there is none, the key is returned
			// unchanged.
			if (langTable == null)
			{
				language = "en";
				if (translations != null)
				{
					langTable = (Hashtable) translations[language];
				}

				if (langTable == null) return key;
			}
			
			// An empty cell also falls back to the key, so an untranslated row shows its key
			// instead of blank text.
			var result = (langTable != null && !string.IsNullOrEmpty((string)langTable[key]))
				? langTable[key]
				: key;
			return (string)result;
		}

		public static void Init(string miniGameName, TextAsset remoteTextsAsset) {
			// Calling Init again for the same game does nothing; a different name discards all
			// tables and rebuilds them.
			if (IsInitialized && loadedMiniGameName == miniGameName) {
				Debug.Log("Localization seems to be initialized already.");
				return;
			}
		
			loadedMiniGameName = miniGameName;
			translations = new Hashtable();
			arrayTranslations = new Hashtable();
			keyTags = new Hashtable();
			// Without a bundled asset, the text is loaded from Resources at Preloaded/<lowercased
			// name>_texts.
			remoteTextsAsset = remoteTextsAsset == null ? Resources.Load<TextAsset>("Preloaded/" + miniGameName.ToLower() + "_texts") : remoteTextsAsset;
		
			if ( remoteTextsAsset != null && remoteTextsAsset.text != null) {
				string[] lines = remoteTextsAsset.text.Split(new string[]{"\r\n", "\n"}, System.StringSplitOptions.None);
				int numLanguages = 0;
				// The header row must be longer than 10 characters and start with the column
				// "language_short_id". Each further column is a language code, so
				// "language_short_id\ten\tru" gives numLanguages 3 and tables for en and ru.
				if (lines[0].Length > 10) {
					string[] languageKeys = lines[0].Split(new string[] {"\t"}, System.StringSplitOptions.None);
					if (languageKeys[0] == "language_short_id") {
						numLanguages = languageKeys.Length;
						for (int i = 1; i < numLanguages; i++) {
							Hashtable hasht = new Hashtable();
							translations.Add(languageKeys[i], hasht);

							Hashtable hashtArr = new Hashtable();
							arrayTranslations.Add(languageKeys[i], hashtArr);
						}
					}
				}
			
				if (numLanguages < 1) {
					return;
				}	
			
			
				string[] Keys = lines[0].Split(new string[] { "\t" }, System.StringSplitOptions.None);
	
				// The header row is parsed like any other row, so "language_short_id" itself
				// becomes a key whose values are the language codes. A key written as "key%tag" is
				// stored under "key", and its tag is recorded in keyTags once.
				foreach (string line in lines) {
				
					string[] phrase;
					phrase = line.Split (new string[] { "\t" }, System.StringSplitOptions.None);
					int col = 0; 
					string keyStr = phrase [col];
					string[] kes = keyStr.Split ("%"[0]);
					if (kes.Length > 1) {
						keyStr = kes [0];
					}
					switch (keyStr)
					{
					case "-":
						continue;

					case "":
						continue;
					}
					for (int l = 1; l < numLanguages; l++) {

						Hashtable langTable = (Hashtable) translations[Keys[l]];

						// The first occurrence of a key wins; later duplicates are only logged.
						if (!langTable.ContainsKey(keyStr))
						{
							langTable.Add(keyStr, phrase[l]);
						}
						else {
							Debug.LogWarning("duplicate key " + keyStr + " in localization file!");
						}
					}
					if (kes.Length > 1 && !keyTags.ContainsKey(keyStr)) {
						keyTags.Add(keyStr, kes[1]);
					}
				}
			}
		}

		private static string GetSuitableLanguage(string lang) {
		    switch (lang)
		    {
                case "ru":
                case "ua":
                    return "ru";
                default: return "en";
		    }

		}
		
	}
}
