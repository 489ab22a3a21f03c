/*
 * Holds app-wide tuning values as static fields and three string-keyed tables, all filled from the
 * "data" object of a JSON document. Init applies a caller-supplied JSON string and falls back to a
 * bundled text asset when that string is empty or cannot be applied. UpdateFromJson changes a
 * field only when its JSON value has the expected type, so absent keys keep their defaults or
 * values from an earlier call. HasFlag, GetInt and GetString look up the flags, numbers and
 * strings tables through MatchingKey, which tries platform, app-patch and locale variants of a key
 * before the plain key.
 */
using System.Collections;
using UnityEngine;
using SimpleJSON;

using Cyvibex.Utils;
using L10n = Cyvibex.L10n.Localization;


namespace Cyvibex.Common {

	public class Features {
		/// <summary>Гипотеза: если показывается блок "Выбери любимую букву", мы будем наблюдать прирост линейки</summary>
		public  static bool               showBonusPanel                = false;
		/// <summary>Гипотеза: если предлагать поделиться после раскраски на пятом уровне, юзеры будут чаще делиться</summary>
		public  static int                tapsToShareColoring           = 5;
		/// <summary>
		/// Set from the JSON number time_to_enable_activation_code, read as a float and cast to
		/// uint.
		/// </summary>
		public  static uint               timeToEnableActivationCode    = 0;
		/// <summary>Гипотеза: если предлагать поделиться по достижении 50 очков, юзеры будут чаще делиться</summary>
		public  static int                scoreToShareColoring          = 50;
		public  static string             mustUpdateVersionString       = "";
		public  static string             mustUpdateVersExactlyString   = "";
		public  static string             currentVersionString          = "";
		public  static string             currentDevVersionString       = "";
		/// <summary>
		/// Created by UpdateFromJson with length equal to difficultyLevels as it stands after
		/// level_max_age is read.
		/// </summary>
		public  static int[]              levelMaxAge;
		public  static int                difficultyLevels              = 4;
		public  static string             highlightedLessonsColor       = "#93E88F";
		public static string speakAstr = "", speakOstr = "", speakZstr = "";

		/// <summary>
		/// Counts one extra level when Settings.ShowUniversalLevel is true, e.g. 4 difficulty
		/// levels give 5.
		/// </summary>
		public static int difficultyLevelsWithUniversal {
			get {
				return difficultyLevels + (Settings.ShowUniversalLevel ? 1: 0);
			}
		}

        public static float               minGpuSpeedFor1536            = 30f;
        public static float               minGpuSpeedFor768             = 61f;
        public static float               minGpuSpeedForReadPixels      = 150f;
        public static int                 welcomeback_reward            = 100; // reward user sunbits for return back to the app

		/// <summary>
		/// Each hint array is built with difficultyLevels + 1 entries, one more than levelMaxAge.
		/// </summary>
		public static int[]               handHintCost;
		public static int[]               firstLetterHintCost;
		public static int[]				  firstLetterHintTime;

		/// <summary>
		/// flags maps each listed name to the string "true", so only key presence matters; numbers
		/// holds ints and strings holds strings. Keys may carry ".platform", ".patch" or ".locale"
		/// suffixes that MatchingKey resolves.
		/// </summary>
		public static Hashtable           flags                         = new Hashtable();
		public static Hashtable           numbers                       = new Hashtable();
		public static Hashtable           strings                       = new Hashtable();

		/// <summary>
		/// Built from the hand_show_count and hint_show_count objects, keeping only entries whose
		/// values are numbers.
		/// </summary>
		public static Hashtable           taskTypesForHand              = new Hashtable();
		public static Hashtable           taskTypesForHint              = new Hashtable();

		/// <summary>
		/// Stays null until a JSON document supplies an ab_experiments object.
		/// </summary>
		public static Hashtable           tABexperiment;

		public static int[]               outOfOrderLessons;
		public static int[]               highlightedLessons;



		/// <summary>
		/// Returns true if either the caller's JSON or the bundled JSON applied fully.
		/// </summary>
		public static bool Init(string addJsonStr = "") {
			bool isInitPreloaded = false;
			if (!string.IsNullOrEmpty(addJsonStr))
				isInitPreloaded = UpdateFromJson(addJsonStr);
			if (!isInitPreloaded) {
				// A failed first attempt may already have assigned some fields, because
				// UpdateFromJson assigns as it goes, so the bundled data is layered over any
				// partial results.
				isInitPreloaded = UpdateFromJson ( Resources.Load<TextAsset>("Preloaded/additional_data").text);
			    if (!isInitPreloaded)
			        Dbg.LogWarning("Preloaded Features init JSON Parse crashed!!!");
			}

			return isInitPreloaded;
		}

		private static void SetAppTextsFileNameFromJson(JSONNode addJsonObj) {
			// Runs after the flags table is rebuilt, so the enableDevLang check sees the newly
			// loaded flags.
			L10n.Localization.isEnableDevLang = HasFlag("enableDevLang");
			L10n.Localization.ParseAppTextsFileNameFromJson(addJsonObj);
		}

		/// <summary>
		/// Fills an array of preset length and repeats the last JSON element for indices past the
		/// end of the JSON array, e.g. JSON [10,20] into a length-4 array gives 10,20,20,20. A
		/// non-array node leaves the target unchanged.
		/// </summary>
		private static void readFromJsonToArray(JSONNode arrayObj, int[] a) {
			if (arrayObj.IsArray)
				for (int i = 0; i < a.Length; i++)
					a[i] = arrayObj[Mathf.Min(i, arrayObj.AsArray.Count - 1)].AsInt;
		}

		private static void readFromJsonToArray(JSONNode arrayObj, string[] a) {
			if (arrayObj.IsArray)
				for (int i = 0; i < a.Length; i++)
					a[i] = arrayObj[Mathf.Min(i, arrayObj.AsArray.Count - 1)].Value;
		}

		/// <summary>
		/// Uses Hashtable.Add, so a duplicated name throws; the exception reaches the catch in
		/// UpdateFromJson, which then returns false.
		/// </summary>
		private static Hashtable CreateFlagsFromJsonArray(JSONNode arrayObj) {
			Hashtable h = new Hashtable();
			if (arrayObj.IsArray)
				for (int i = 0; i < arrayObj.AsArray.Count; i++)
					h.Add(arrayObj[i].Value, "true");
			return h;
		}

		/// <summary>
		/// Entries with non-number values are skipped without notice.
		/// </summary>
		private static Hashtable CreateIntsFromJsonObj(JSONNode jObj) {
			Hashtable h = new Hashtable();
			foreach (string key in jObj.AsObject.Keys)
				if (jObj[key].IsNumber)
					h.Add(key, jObj[key].AsInt);
			return h;
		}

		/// <summary>
		/// Entries with non-string values are skipped without notice.
		/// </summary>
		private static Hashtable CreateStringsFromJsonObj(JSONNode jObj) {
			Hashtable h = new Hashtable();
			foreach (string key in jObj.AsObject.Keys)
				if (jObj[key].IsString)
					h.Add(key, jObj[key].Value);
			return h;
		}

		/// <summary>
		/// Returns true only when every step completes. Any exception is logged and yields false,
		/// but fields assigned before the exception keep their new values.
		/// </summary>
		private static bool UpdateFromJson(string addJsonStr) {
			try {
				var  addJsonObj         = JSONNode.Parse(addJsonStr);
				var  data               = addJsonObj["data"];
				// Used as a suffix, e.g. "current_app_ver." plus this name, to let per-platform
				// keys override generic ones.
				var  platformName      = PlatformAPIs.PlatformName();

				var  jsonShowBonusPanel = data["show_bonus_panel"];
                if (jsonShowBonusPanel.IsBoolean)
                    showBonusPanel = jsonShowBonusPanel.AsBool;
                
                var  jsonTapsForShare = data["taps_to_share_coloring"];
                if (jsonTapsForShare.IsNumber)
                    tapsToShareColoring = jsonTapsForShare.AsInt;
                
                var  jsonScoreForShare = data["score_to_share_coloring"];
                if (jsonScoreForShare.IsNumber)
                    scoreToShareColoring = jsonScoreForShare.AsInt;
                
				var  jsonMustUpdateVer = data["must_update_app_ver"];
				if (jsonMustUpdateVer.IsString)
					mustUpdateVersionString = jsonMustUpdateVer.Value;
				// The platform key is read after the generic key, so it wins when both are
				// strings.
				jsonMustUpdateVer      = data["must_update_app_ver." + platformName];
                if (jsonMustUpdateVer.IsString)
                    mustUpdateVersionString = jsonMustUpdateVer.Value;
                
                var  jsonMustUpdateVerExactly = data["must_update_app_ver_exactly"];
                if (jsonMustUpdateVerExactly.IsString)
                    mustUpdateVersExactlyString = jsonMustUpdateVerExactly.Value;
                jsonMustUpdateVerExactly      = data["must_update_app_ver_exactly." + platformName];
                if (jsonMustUpdateVerExactly.IsString)
                    mustUpdateVersExactlyString = jsonMustUpdateVerExactly.Value;
				
				var  jsonCurrentVer     = data["current_app_ver"];
				if (jsonCurrentVer.IsString)
					currentVersionString = jsonCurrentVer.Value;
				jsonCurrentVer          = data["current_app_ver." + platformName];
				if (jsonCurrentVer.IsString)
					currentVersionString = jsonCurrentVer.Value;
				
				var  jsonCurrentDevVer   = data["current_dev_ver"];
				if (jsonCurrentDevVer.IsString)
					currentDevVersionString = jsonCurrentDevVer.Value;
				jsonCurrentDevVer        = data["current_dev_ver." + platformName];
				if (jsonCurrentDevVer.IsString)
					currentDevVersionString = jsonCurrentDevVer.Value;
				
				var  jsonOutOfOrder   = data["out_of_order_lessons"];
				if (jsonOutOfOrder.IsArray) {
					// The array is sized to the JSON count, so each element is copied once with no
					// repetition.
					outOfOrderLessons = new int[jsonOutOfOrder.Count];
					readFromJsonToArray(jsonOutOfOrder, outOfOrderLessons);
				}

				var  jsonHighlighted  = data["highlighted_lessons"];
				if (jsonHighlighted.IsArray) {
					highlightedLessons = new int[jsonHighlighted.Count];
					readFromJsonToArray(jsonHighlighted, highlightedLessons);
				}

				var  jsonHighlightedColor   = data["highlighted_lessons_color"];
				if (jsonHighlightedColor.IsString)
					highlightedLessonsColor = jsonHighlightedColor.Value;
				
                var jsonSpeakAstr    = data["speak_a_str"];
                if (jsonSpeakAstr.IsString)
                    speakAstr = jsonSpeakAstr.Value;

                var jsonSpeakOstr    = data["speak_o_str"];
                if (jsonSpeakOstr.IsString)
                    speakOstr = jsonSpeakOstr.Value;
                
                var jsonSpeakZstr    = data["speak_z_str"];
                if (jsonSpeakZstr.IsString)
                    speakZstr = jsonSpeakZstr.Value;
                
				// difficultyLevels changes only for arrays with two or more entries. With [5] and
				// 4 levels, it stays 4 and levelMaxAge becomes 5,5,5,5. The new count persists
				// into later calls.
				var  jsonLevelMaxAge  = data["level_max_age"];
				if (jsonLevelMaxAge.IsArray) {
					if (jsonLevelMaxAge.AsArray.Count > 1)
						difficultyLevels = jsonLevelMaxAge.AsArray.Count;
                    levelMaxAge  = new int[difficultyLevels];
					readFromJsonToArray(jsonLevelMaxAge, levelMaxAge);
                }

                // This block must follow level_max_age, because its array sizes use
                // difficultyLevels. Three ages give hint arrays of length 4.
                var  jsonHintsCost   = data["hints_cost"];
				if (jsonHintsCost.IsObject) {
					var jsonHintValues		= jsonHintsCost["hand"];
                    if (jsonHintValues.IsArray) {
                        handHintCost  = new int[difficultyLevels + 1];
						readFromJsonToArray(jsonHintValues, handHintCost);
                    }
					jsonHintValues			= jsonHintsCost["first_letter"];
					if (jsonHintValues.IsArray) {
                        firstLetterHintCost  = new int[difficultyLevels + 1];
						readFromJsonToArray(jsonHintValues, firstLetterHintCost);
					}
					jsonHintValues			= jsonHintsCost["first_letter_time"];
					if (jsonHintValues.IsArray) {
						firstLetterHintTime = new int[difficultyLevels + 1];
						readFromJsonToArray(jsonHintValues, firstLetterHintTime);
					}
                }
				
				var  jsonHandForTypeOf  = data["hand_show_count"];
				if (jsonHandForTypeOf.IsObject)
					taskTypesForHand = CreateIntsFromJsonObj(jsonHandForTypeOf);

				var  jsonHintForTypeOf  = data["hint_show_count"];
				if (jsonHintForTypeOf.IsObject)
					taskTypesForHint = CreateIntsFromJsonObj(jsonHintForTypeOf);

				var  jsonAbExperiments = data["ab_experiments"];
				if (jsonAbExperiments.IsObject)
					tABexperiment = CreateStringsFromJsonObj(jsonAbExperiments);
				
				// The log captures only the values read so far; the GPU thresholds and reward read
				// below are not included.
				string  logString =  "Got features: bonusPan=" + showBonusPanel.ToString() + "; mustVer=" + mustUpdateVersionString + "; cVer" + currentVersionString + "; dVer" + currentDevVersionString + ";";
                if (levelMaxAge != null) {
					logString += " ages=";
                    for (var i = 0; i < levelMaxAge.Length; i++) {
                        logString += levelMaxAge[i].ToString() + " ";
                    }
                }
                if (handHintCost != null && handHintCost.Length > 0 && firstLetterHintCost != null && firstLetterHintCost.Length > 0) {
                    logString += "hints[0]=" + handHintCost[0].ToString() + " " + firstLetterHintCost[0].ToString() + "; ";
				}

				var  jsonMinGpuSpeed1536 = data["min_gpu_speed_1536"];
				if (jsonMinGpuSpeed1536.IsNumber)
					minGpuSpeedFor1536 = jsonMinGpuSpeed1536.AsFloat;

				var  jsonMinGpuSpeed768 = data["min_gpu_speed_768"];
				if (jsonMinGpuSpeed768.IsNumber)
					minGpuSpeedFor768 = jsonMinGpuSpeed768.AsFloat;

                var  jsonWelcomebackReward = data["welcomeback_reward"];
                if (jsonWelcomebackReward.IsNumber)
                    welcomeback_reward = jsonWelcomebackReward.AsInt;

				var  jsonMinGpuSpeedReadPixels = data["min_gpu_speed_readpixels"];
				if (jsonMinGpuSpeedReadPixels.IsNumber)
					minGpuSpeedForReadPixels = jsonMinGpuSpeedReadPixels.AsInt;
				
				var  jsonFlags         = data["flags"];
				if (jsonFlags.IsArray)
					flags = CreateFlagsFromJsonArray(jsonFlags);
				
				var  jsonNumbers       = data["numbers"];
				if (jsonNumbers.IsObject)
					numbers = CreateIntsFromJsonObj(jsonNumbers);
				
				var  jsonStringValues  = data["strings"];
				if (jsonStringValues.IsObject)
					strings = CreateStringsFromJsonObj(jsonStringValues);
				
				// These lookups run after flags and numbers are replaced, so they report the newly
				// loaded tables.
				logString += "flags unloadAssetsAfterInit:" + HasFlag("unloadAssetsAfterInit") + "; ";
				logString += "nums minTimeToEngage:" + GetInt("minTimeToEngage", 0).ToString() + "; ";
                
                var  jsonActTimeOut = data["time_to_enable_activation_code"];
				if (jsonActTimeOut.IsNumber)
					timeToEnableActivationCode = (uint)jsonActTimeOut.AsFloat;

                Debug.Log(logString);
                
                // Receives the root object rather than "data", and runs after the flags table is
                // rebuilt so its flag check sees the new flags.
                SetAppTextsFileNameFromJson(addJsonObj);
								
				return true;
			} catch (System.Exception exc) {
				Dbg.LogDevWarning("Features init JSON Parse crashed with exception:", exc.Message, "Features init JSON Parse crashed");
			}
			return false;
		}

		/// <summary>
		/// Tries suffixed keys from most to least specific: key.platform.patch, key.platform,
		/// key.patch, key.locale, then the bare key. It returns the first one present, or null.
		/// With patch 7, "minTimeToEngage.&lt;platform&gt;.7" beats "minTimeToEngage".
		/// </summary>
		private static string MatchingKey(Hashtable table, string key) {
			string keyVer;
			var    appVer  = Settings.AppVersion.patch.ToString();
			var    pltfm   = PlatformAPIs.PlatformName();
            // The locale stays "notavail" when languages are not initialized or reading
            // Settings.Language throws, so locale-specific keys are skipped.
            string locale  = "notavail";
            try {
                if (L10n.Localization.IsLanguagesInit) {
                    locale = Settings.Language;
                }
            } catch (System.Exception) {}
            keyVer         = key + "." + pltfm + "." + appVer;
			if (table.Contains(keyVer))
				return keyVer;
			keyVer         = key + "." + pltfm;
			if (table.Contains(keyVer))
				return keyVer;
			keyVer         = key + "." + appVer;
			if (table.Contains(keyVer))
				return keyVer;
			keyVer         = key + "." + locale;
			if (table.Contains(keyVer))
				return keyVer;
			keyVer         = key;
			if (table.Contains(keyVer))
				return keyVer;
			return null;
		}

		/// <summary>
		/// True when any suffix variant of the name appears in flags.
		/// </summary>
		public static bool HasFlag(string flag) {
			return null != MatchingKey(flags, flag);
		}

		/// <summary>
		/// The unboxing cast works because CreateIntsFromJsonObj stores boxed ints.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) {
			var matchingKey = MatchingKey(numbers, key);
			if (null != matchingKey)
				return (int)numbers[matchingKey];
			return defaultValue;
		}

		/// <summary>
		/// Returns defaultValue when no variant of the key is present.
		/// </summary>
		public static string GetString(string key, string defaultValue) {
			var matchingKey = MatchingKey(strings, key);
			if (null != matchingKey)
				return (string)strings[matchingKey];
			return defaultValue;
		}
		
		
		
	}; // class Features
} // namespace Cyvibex.Common
