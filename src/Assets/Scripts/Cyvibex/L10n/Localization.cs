using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.IO;
using Cyvibex.IO;
using System.Globalization;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.Scenes;
using SimpleJSON;
	
namespace Cyvibex.L10n {
	public class Localization {
        public static string[] availableLangShortCodes = new string[0];
        public static string[] availableLangFullCodes = new string[0];
        public static string[] availableDevLangShortCodes = new string[0];
        public static string[] availableDevLangFullCodes = new string[0];
        public static string[] localizedLocalesNames = new string[0];
        public static string[] localizedDevLocalesNames = new string[0];

        private static SystemLanguage lastSysLanguage = SystemLanguage.Unknown;
        public static CultureInfo currentCultureInfo = null;

        private static Hashtable translations;
        private static Hashtable arrayTranslations;
        private static Hashtable keyTags;

        private static Hashtable missingTranslations = new Hashtable ();
        private static bool refreshInProgress = false;
        public static string currentAppTextsAnyString = String.Empty;
        public static string currentAppTextsLangString = string.Empty;

        public static string DefaultLanguage;
        public static string DefaultLanguageFullCode;
    
        private static void GetLangNames(out string[] avLgs, out string[] avLgsF)
        {
            avLgs = availableLangShortCodes.Concat(availableDevLangShortCodes);
            avLgsF = availableLangFullCodes.Concat(availableDevLangFullCodes);
        }

        public static string ToShortCode(string fullCode)
        {
            string[] avLgs;
            string[] avLgsF;
            
            GetLangNames(out avLgs, out avLgsF);

            int index = Array.IndexOf(avLgsF, fullCode);
            return avLgs[index < 0 || index >= avLgs.Length ? 0 : index];
        }

        public static string ToFullCode(string shortCode)
        {
            string[] avLgs;
            string[] avLgsF;
            
            GetLangNames(out avLgs, out avLgsF);
            
            int index = Array.IndexOf(avLgs, shortCode);
            return avLgsF[index < 0 || index >= avLgsF.Length ? 0 : index];
        }

        public static bool IsLanguagesInit
        {
            get { return availableLangShortCodes != null && availableLangShortCodes.Length > 0;}
        }

        public static bool IsLanguageAcceptable(string language)
        {
            return GetAvailableLangShortCodes().Contains(language);
        }

        public static string FindClosestMatchingLanguage(string language){
		    if (IsLanguageAcceptable(language))
                return language;
            return DefaultLanguage;
        }

        public static string GetBackendLanguageName(string lang)
        {
            switch(lang)
            {
            case "gb":
                return "en";
            case "at":
                return "de";
            case "ua":
                return "uk";
            }
            return lang;
        }

        public static CultureInfo GetSpecificCulture(string language)
        {
            string fullLanguage = ToFullCode(language);
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            
            foreach(CultureInfo c in cultures)
            {
                if (string.Compare(c.Name, fullLanguage, true) == 0)
                 return CultureInfo.CreateSpecificCulture(fullLanguage);
            }
            
            string over = fullLanguage.Substring(fullLanguage.IndexOf("-") + 1);
            if (!string.IsNullOrEmpty(over))
            {
                over = over.ToLower();
                foreach(CultureInfo c in cultures)
                if (c.Name.ToLower().IndexOf("-"+over) > -1)
                        return CultureInfo.CreateSpecificCulture(c.Name);
            }
            
            return CultureInfo.CreateSpecificCulture("en");
        }

        public static bool IsInitialized{
			get { return translations != null && arrayTranslations != null; }
		}

        private static Hashtable GetTable(string language, Hashtable topTable, string key)
		{
			if (topTable == null) {
				Debug.LogWarning ("Localization was not initialized properly.");
				return null;
			}
			if (!topTable.ContainsKey(language)) {
				Debug.LogWarning("Translations for `" + language + "` language not found.");
				return null;
			}
			Hashtable languageTable = (Hashtable)topTable[language];
			if (!languageTable.ContainsKey(key)) {
                if (!missingTranslations.ContainsKey(key))
                {
                    missingTranslations.Add(key, language);
				    Cyvibex.Utils.Dbg.LogDevWarning("The key `" + key + "` not found for the `" + language + "` language.", "appTxtNotTranslated", key);
                }
                return null;
			}
            return languageTable;
		}

        public static int GetKeyCount(string prefix)
        {
            int i = 0;
            string key = prefix + i.ToString();
            Hashtable table = (Hashtable)translations[DefaultLanguage];
            while (table.ContainsKey(key)){
                ++i;
                key = prefix + i.ToString();
            };
            return i;
        }

        public static string GetTagForKey(string key){
			if (!keyTags.ContainsKey(key)) {
				return null;
			}
			return (string)keyTags[key];
		}

        public static string Translate(string key)
		{
            return Translate(key, Settings.Language);
        }

		public static string Translate(string key, string language)
		{
			Hashtable table = GetTable(language, translations, key);
			if (table == null) {
                    table = (Hashtable)translations[DefaultLanguage];
                    if (table == null){
                        return key;
                    }
			}
			
			string result = !string.IsNullOrEmpty((string)table[key]) ? (string)table[key] : key;
            result = Cyvibex.Utils.TextUtils.PreprocessText(result, language);
			return result;
		}
        
		public static ArrayList ArrayTranslate(string key){
            Hashtable table = GetTable(Settings.Language, arrayTranslations, key);
            ArrayList failArray = new ArrayList();
            failArray.Add(key);

			if (table != null)
                return (ArrayList)table[key];
			else
                return failArray;
		}

        public static void SafeInit(string lang, string remoteTexts = "")
        {
            string loadUrl = Localization.pathForFileDirectory + Cyvibex.L10n.Localization.AppTextsFileNameByLang(lang);
            
            if (Cyvibex.L10n.Localization.Init(lang, remoteTexts))
            {
                if (!string.IsNullOrEmpty(remoteTexts)) {
                    Cyvibex.IO.Storage.WriteString (loadUrl, remoteTexts);
                }
            }
            else{
                if (!Cyvibex.L10n.Localization.Init(lang))
                {
                    Cyvibex.IO.Storage.DeleteFile (loadUrl);
                    Cyvibex.L10n.Localization.Init(lang);
                }
                Cyvibex.L10n.Localization.SetAppTextsFileLocalTsByLang(lang, 0);
            }
        }

        public static bool Init(string language, string remoteTexts = "")
        {
            bool resultAny = false;

            if (string.IsNullOrEmpty (language)) {
                resultAny = InitByLg (null, remoteTexts);

                resultAny &= InitByLg (Settings.Language, "");
            } else {
                resultAny = InitByLg (null, "");
                resultAny &= InitByLg (language, remoteTexts);
            }
            
            return resultAny;
        }

        public static string GetSuitableTexts(string language = null, string remoteTexts = "")
        {
            string loadUrl = Localization.pathForFileDirectory + Cyvibex.L10n.Localization.AppTextsFileNameByLang(language);
            if (string.IsNullOrEmpty(remoteTexts))
                remoteTexts = Storage.FileExists(loadUrl) ? Storage.ReadString(loadUrl) : string.Empty;
                
            string textsStr = string.Empty;
            if (!string.IsNullOrEmpty(remoteTexts)){
                textsStr = remoteTexts;
            } else {
                string resPath = string.IsNullOrEmpty(language) ? "app_texts.any" : "app_texts." + Localization.ToFullCode(language);
                TextAsset bindata= Resources.Load ("Preloaded/" + resPath) as TextAsset;
                if (bindata == null || string.IsNullOrEmpty(bindata.text)){
                    bindata = Resources.Load("Preloaded/app-texts") as TextAsset;
                    textsStr = bindata != null && !string.IsNullOrEmpty(bindata.text) ? bindata.text : string.Empty;
                }
                else
                    textsStr = bindata.text;
            }

            if (string.IsNullOrEmpty(textsStr))
                Cyvibex.Utils.Dbg.LogWarning("Error: no apptexts loaded !!!");

            return textsStr;
        }

        private static bool InitByLg(string language = null, string remoteTexts = "")
        {
            try {
                string textsStr = GetSuitableTexts(language, remoteTexts);
                if (string.IsNullOrEmpty(textsStr)){
                    Cyvibex.Utils.Dbg.LogWarning("Failed InitByLg !!! language = " + (language != null ? language : "NULL") + " is remoteTexts = " + (remoteTexts.Length > 10 ? "true" : "false"));
                    return false;
                }else{
                    if (string.IsNullOrEmpty (language))
                        currentAppTextsAnyString = textsStr;
                    else
                        currentAppTextsLangString = textsStr;
                }

                if (string.IsNullOrEmpty (language)) {
                    translations = new Hashtable ();
                    arrayTranslations = new Hashtable ();
				    keyTags = new Hashtable ();
                }

                string[] lines = textsStr.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);
                int langCount = 0;
                if (lines[0].Length > 10){
                    string[] topRow = lines[0].Split(new string[]{"\t"}, StringSplitOptions.None);
                    if (topRow[0] == "language_short_id")
                    {
                        langCount = topRow.Length;
                        for (int lgI = 1; lgI < langCount; ++lgI)
                            if (!translations.ContainsKey(topRow[lgI])){
                                var languageTable = new Hashtable ();
					            translations.Add(topRow[lgI], languageTable);
                                if (!arrayTranslations.ContainsKey(topRow[lgI])){
                                    var arrLanguageTable = new Hashtable ();
					                arrayTranslations.Add(topRow[lgI], arrLanguageTable);
                                }
                            }
                    }
                }
                
                if (langCount < 1)
                    return false;
                
                string[] columns = lines[0].Split(new string[]{"\t"}, StringSplitOptions.None);
                foreach(var line in lines)
                {
                    string[] items = line.Split(new string[]{"\t"}, StringSplitOptions.None);
                    int i = 0;
                    string key = items[i];
                    string[] keyAndTag = key.Split(new string[]{"%"}, StringSplitOptions.None);
                    if (keyAndTag.Length > 1) key = keyAndTag[0];
                    
                    switch(key){
                        case "-":
                        continue;
                        case "": 
                        continue;
                        case "InfoLessonsText":
                        case "AboutLessonsText":
                        for (int lgI = 1; lgI < langCount; ++lgI)
                        {
                            Hashtable arrLanguageTable = (Hashtable)arrayTranslations[columns[lgI]];
                            if (!arrLanguageTable.ContainsKey(key)){
                                var arrayList = new ArrayList ();
					            arrLanguageTable.Add(key, arrayList);
                            }
                        }
                        for (int lgI = 1; lgI < langCount; ++lgI)
                            ((ArrayList)((Hashtable)arrayTranslations[columns[lgI]])[key]).Add(items[lgI]);
                        continue;
                    }
                    
                    for (i++; i < langCount; i++){
                        Hashtable languageTable = (Hashtable)translations[columns[i]];
                        if (!languageTable.ContainsKey(key)){
					            languageTable.Add(key, items[i]);
                        } else{
                            Dbg.LogDebug("duplicate key " + key + " in localization file!");
                        }
                    }
                    if (keyAndTag.Length > 1)
                    {
                        if (!keyTags.ContainsKey(key))
                            keyTags.Add(key, keyAndTag[1]);
                    }
                }

                currentCultureInfo = GetSpecificCulture(Settings.Language);

                return true;
            }catch (Exception e){
			    Debug.LogWarning("Error while init localization:" + e.Message);
                return false;
            }
		}

        public static string GetSystemLanguage()
        {
            SystemLanguage lang = Application.systemLanguage;
            string locale = PlatformAPIs.getLocale();
            
            if (lastSysLanguage != lang)
            {
                Debug.Log("systemLanguage is " + lang.ToString() + ", native Locale is " + locale + ": " + locale.ToLower() + " contains gb = " + (locale.ToLower().Contains("gb").ToString()));
                lastSysLanguage = lang;
            }
            
            switch(lang)
            {
                case SystemLanguage.English:
                    if (locale.ToLower().Contains("gb"))
                        return "gb";
			        return "en";
                case SystemLanguage.Russian:
                case SystemLanguage.Belarusian:
			        return "ru";
                case SystemLanguage.Ukrainian:
			        return "ua";
                case SystemLanguage.SerboCroatian:
			        return "hr";
                case SystemLanguage.Spanish:
                case SystemLanguage.Basque:
			        return "es";
                case SystemLanguage.Norwegian:
                case SystemLanguage.Swedish:
			        return "no";
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified://zh-CN
                case SystemLanguage.ChineseTraditional:
			        return "zh";
                case SystemLanguage.German:
                    if (locale.ToLower().Contains("at"))
                        return "at";
			        return "de";
                case SystemLanguage.Portuguese:
			        return "pt";
                case SystemLanguage.French:
				    return "fr";
                case SystemLanguage.Romanian:
				    return "ro";
                case SystemLanguage.Turkish:
				    return "tr";
                case SystemLanguage.Italian:
				    return "it";
                case SystemLanguage.Afrikaans:
                case SystemLanguage.Arabic:
                case SystemLanguage.Bulgarian:
                case SystemLanguage.Catalan:
                case SystemLanguage.Czech:
                    return  "cs";
                case SystemLanguage.Hindi:
                case SystemLanguage.Unknown:
				default:
					return DefaultLanguage;
            }
        }

        public static string[] GetAvailableLangShortCodes()
        {
            return Settings.DeveloperMode || isEnableDevLang ?
                availableLangShortCodes.Concat(availableDevLangShortCodes) : availableLangShortCodes;
        }
        
        private static string[] GetAvailableLocalizLocaleNames()
        {
            return Settings.DeveloperMode || isEnableDevLang ?
                localizedLocalesNames.Concat(localizedDevLocalesNames) : localizedLocalesNames;
        }

        public static string[] GetAvailableTranslatedLangNames()
        {
            string[] availableLangs = GetAvailableLangShortCodes();
            string[] names = new string[availableLangs.Length];
            string[] locNames = GetAvailableLocalizLocaleNames();

            for (int i = 0; i < availableLangs.Length; ++i)
            {
                names[i] = Cyvibex.L10n.Localization.Translate("language_name", availableLangs[i]);
                if (names[i] == "language_name")
                    names[i] = locNames[i];
            }

            return names;
        }

        public static string AppTextsFileNameByLang(string lang){
            return appTextsNameKey + "." + (string.IsNullOrEmpty(lang) ? "any" : Cyvibex.L10n.Localization.ToFullCode(lang)) + ".tsv";
        }

        public static long AppTextsFileTs(string lang){
            return !string.IsNullOrEmpty(lang) ? appTextsLangFileRemoteTs : appTextsAnyFileRemoteTs;
        }

        private static string appTextsLocalTs(string lang){
            return appTextsNameKey + "." + (string.IsNullOrEmpty(lang) ? "any" : Cyvibex.L10n.Localization.ToFullCode(lang)) + "_ts";
        }
        private static long GetAppTextsFileLocalTsByLang(string lang){
            string ts = PlayerPrefs.GetString(Cyvibex.L10n.Localization.appTextsLocalTs(lang));
            long ts64 = 0;
            long.TryParse(ts, out ts64);
            return ts64;
        }
        private static void SetAppTextsFileLocalTsByLang(string lang, long ts){
            PlayerPrefs.SetString(Cyvibex.L10n.Localization.appTextsLocalTs(lang), ts.ToString());
        }

        private static bool IsRefreshNeeded(string lang){
            long localTs = Cyvibex.L10n.Localization.GetAppTextsFileLocalTsByLang(lang);
            long remoteTs = Cyvibex.L10n.Localization.AppTextsFileTs(lang);
            return (localTs != remoteTs) || CommonUtils.IsWebPlatform();
        }

        public static void ResetTextsFilesLocalTs()
        {
            SetAppTextsFileLocalTsByLang(string.Empty, 0);
            Storage.DeleteFile(Localization.pathForFileDirectory + AppTextsFileNameByLang(null));
            
            foreach(string lang in availableLangShortCodes){
                Localization.SetAppTextsFileLocalTsByLang(lang, 0);
                Storage.DeleteFile(Localization.pathForFileDirectory + AppTextsFileNameByLang(lang));
            }

            currentAppTextsAnyString = currentAppTextsLangString = string.Empty;
        }

        public static void RefreshAppTextsFileMaybe(string lang, Storage.VoidCallback callback)
        {
            if (Cyvibex.L10n.Localization.refreshInProgress)
            {
                callback();
                return;
            }

            if (Cyvibex.L10n.Localization.IsRefreshNeeded(null))
            {
                Cyvibex.L10n.Localization.DownloadAppTextsAndInit(null, () => {

                    if (Cyvibex.L10n.Localization.IsRefreshNeeded(lang)){
                        Cyvibex.L10n.Localization.DownloadAppTextsAndInit(lang, callback);
                    }else{
                        callback();
                    }

                });
            }
            else if(Cyvibex.L10n.Localization.IsRefreshNeeded(lang)){
                Cyvibex.L10n.Localization.DownloadAppTextsAndInit(lang, callback);
            }
            else{
                callback();
                Dbg.Log("Not need update app texts files for " + lang + " lang", Color.green);
            }
        }
        
        internal static bool isEnableDevLang = false;

        private static bool VerifyTsvFile(string tsvStr, bool isLang)
        {
            bool isLongEnough = Settings.ProductionServer ? tsvStr.Length > AppConfig.tsvLengthThreshold : 
                tsvStr.Length > AppConfig.tsvLengthThreshold / 2f;
            bool hasEnoughText = !String.IsNullOrEmpty (tsvStr) & isLongEnough;
            bool hasHeader = tsvStr.Contains ("language_short_id");
            if (hasEnoughText && hasHeader) {
                if (!isLang)
                    return true;
                else if (tsvStr.Contains ("InputFeedBack") && tsvStr.Contains ("TaskHasChanged")) {
                    return true;
                }
            }
            return false;
        }

        public static void DownloadAppTextsAndInit(string lang, Storage.VoidCallback callback)
        {
            string checkedAppTextsFileName = string.IsNullOrEmpty(lang) ? 
                Cyvibex.L10n.Localization.appTextsAnyFileName : Cyvibex.L10n.Localization.appTextsLangFileName;
            if (string.IsNullOrEmpty(checkedAppTextsFileName))
                checkedAppTextsFileName = AppTextsFileNameByLang(lang);

            string loadUrl = Cyvibex.L10n.Localization.pathForFileDirectory + checkedAppTextsFileName;
            long remoteTs = Cyvibex.L10n.Localization.AppTextsFileTs(lang);
            string url = Storage.GetUrlFromPath(loadUrl);
            
            DownloadScript downloadScript = DownloadScript.InstantiateDownload(1);
            Cyvibex.L10n.Localization.refreshInProgress = true;
            downloadScript.StartDownloadStringAsZip(url, Storage.GetUrlSuffixForTimestamp((ulong)remoteTs), false, (tsvStr) => 
            {
                bool isNeedUpdateApptexts = false;
                if (string.IsNullOrEmpty(tsvStr) || !VerifyTsvFile(tsvStr, !string.IsNullOrEmpty(lang))) {
                    Dbg.LogDevWarning("Failed to update new app texts. Received <<" + TextUtils.Truncate4Log(tsvStr) + ">> from URL: " + url, "Failed to update new app texts", "FailedGetNewAppTexts");
                }else if((string.IsNullOrEmpty(lang) && !currentAppTextsAnyString.Equals(tsvStr)) || 
                    (!string.IsNullOrEmpty(lang) && !currentAppTextsLangString.Equals(tsvStr))){
                        Cyvibex.L10n.Localization.SetAppTextsFileLocalTsByLang(lang, remoteTs);
                        isNeedUpdateApptexts = true;
                        Dbg.Log("Got new app texts for " + (string.IsNullOrEmpty(lang) ? "any lang" : lang), Color.green);
                }else
                    Dbg.Log("Got app texts for " + (string.IsNullOrEmpty(lang) ? "any lang" : lang) + ", not need update", Color.green);

                Cyvibex.L10n.Localization.SafeInit(lang, isNeedUpdateApptexts ? tsvStr : "");

                Cyvibex.L10n.Localization.refreshInProgress = false;
                callback();
            });
        }

        public static string appTextsAnyFileName = string.Empty;
        public static string appTextsLangFileName = string.Empty;

        public static string pathForFileDirectory = "/media/app_files/";
        public static long appTextsAnyFileRemoteTs = 0;
        public static long appTextsLangFileRemoteTs = 0;

        public static string appTextsNameKey = "app_texts";

        public static string[] langugesFlagsFileNames = null;
        public static Hashtable htFlagsFileNames = null;

        public static Hashtable flagsTextures = null;

        public static string languagesTs = String.Empty;

        private static List<string> GetFlagsFileNamesFromPreloaded(){
            string jsonString = null;
            var flagTextData = Resources.Load("Preloaded/languages_data") as TextAsset;
            if (flagTextData != null)
                jsonString = flagTextData.text;

            if (string.IsNullOrEmpty(jsonString)) return null;

            List<string> tFlagsFileNames = new List<string>();

            try{
                JSONNode xmlNode = JSON.Parse(jsonString);

                if ((xmlNode != null) && xmlNode.IsObject)
                {                	
				    var xmlTopNodeLangList = xmlNode["languages"];
                    if ((xmlTopNodeLangList != null) && xmlTopNodeLangList.IsArray)
                    {
				        for (int i = 0; i < xmlTopNodeLangList.AsArray.Count; i++){
                            var langs = xmlTopNodeLangList.AsArray[i]["locales"];
                            for (int j = 0; j < langs.AsArray.Count; j++){
                                var lang = langs.AsArray[j];
				            	string nm = lang["name"].Value;
                                string clientName = lang["client_name"].Value;
                                clientName = string.IsNullOrEmpty(clientName) ? nm : clientName;
                                string flag = lang["flag"].Value;

                                string fWithTs = flag + "?" + lang["flag_ts"].AsLong.ToString();
                                fWithTs = string.IsNullOrEmpty(flag) ? "flag-" + clientName + ".png" : fWithTs;

                                tFlagsFileNames.Add(fWithTs);
                            }
                        }
                        return tFlagsFileNames;
                    }
                }
            }catch(Exception e){
                Debug.LogWarning("Error parse GetFlagsFromCurJson:" + e.Message);
            }

            return null;
        }

        public static bool UpdateLangugesJson(string langsJsonStr, bool isNeedCheckToDwnlFlags)
        {
            if (string.IsNullOrEmpty(langsJsonStr)) {
                Dbg.LogWarning("Language JSON is EMPTY !!!");
                return false;
            }

            try{
                JSONNode xmlNode = JSON.Parse(langsJsonStr);

                if ((xmlNode != null) && xmlNode.IsObject)
                {
                    Dictionary<Language, int> dictLangs = new Dictionary<Language, int> ();
                    
				    var xmlTopNodeLangList = xmlNode["languages"];
                    if ((xmlTopNodeLangList != null) && xmlTopNodeLangList.IsArray)
                    {
				        for (int i = 0; i < xmlTopNodeLangList.AsArray.Count; i++){

                            var jLg = xmlTopNodeLangList.AsArray [i];
				        	string shortCd = jLg["name"].Value;
                            string lnFlagNm = jLg["localized_full_name"].Value;
				        	int id = jLg["id"].AsInt;

                            var langs = jLg["locales"];
                            for (int j = 0; j < langs.AsArray.Count; j++){
                                var lang = langs.AsArray[j];
                                string flagNm = lang["flag_name"].Value;
                                flagNm = string.IsNullOrEmpty(flagNm) ? lnFlagNm : flagNm;
				            	string localizedName = lang["name"].Value;
				            	bool devOnly = lang["dev_only"].AsBool;
                                string clientName = lang["client_name"].Value;
                                clientName = string.IsNullOrEmpty(clientName) ? localizedName : clientName;
				            	string clientShortName = lang["client_short_name"].Value;
                                clientShortName = string.IsNullOrEmpty(clientShortName) ? shortCd : clientShortName;
                                flagNm = TextUtils.PreprocessText(flagNm, clientShortName);
                                string flag = lang["flag"].Value;

                                string fWithTs = flag + "?" + lang["flag_ts"].AsLong.ToString();
                                fWithTs = string.IsNullOrEmpty(flag) ? "flag-" + clientName + ".png?0" : fWithTs;

                                Language newL = new Language(clientName, clientShortName, flagNm, fWithTs, devOnly ? 
                                    Language.Availability.DONE : Language.Availability.REQUEST);
                                dictLangs.Add(newL, id);
				            }
                        }

                        List<Language> languages = new List<Language> ();

                        foreach (KeyValuePair<Language, int> item in dictLangs)
					    {
						    languages.Add(item.Key);
					    }
					
					    InstallLanguages(languages.ToArray(), isNeedCheckToDwnlFlags);

                        return true;
                    }
                }else
                    Dbg.LogWarning("UpdateLangugesJson failed !!!");
            }catch(Exception e){
                Debug.LogWarning("Error parse UpdateLangugesJson:" + e.Message);
            }
            return false;
        }

        public static void InstallLanguages(Language[] languages, bool isNeedCheckToDwnlFlags)
        {
            List<string>[] showLangs = new List<string>[3];
            List<string>[] showLangsFull = new List<string>[3];
            List<string>[] showNames = new List<string>[3];
            List<string>[] flagFileNames = new List<string>[3];
            
            htFlagsFileNames = new Hashtable();
            
            for (int i = 0; i < 3; ++i){
                showLangs[i] = new List<string>();
                showLangsFull[i] = new List<string>();
                showNames[i] = new List<string>();
                flagFileNames[i] = new List<string>();
            }

            foreach(Language language in languages)
            {
                for (int i = 0; i < 3; ++i)
                    if (language.Visibility.HasFlag((Language.Availability)i))
                    {
                	    showLangs[i].Add(language.shortCode);
                	    showLangsFull[i].Add(language.fullCode);
                	    showNames[i].Add(language.localizedName);
                        flagFileNames[i].Add(language.flagFileName);
                    }
            }
				    
            availableLangShortCodes = showLangs[1].ToArray();
            availableLangFullCodes = showLangsFull[1].ToArray();
            localizedLocalesNames = showNames[1].ToArray();
            if (availableLangShortCodes.Length > 0) { DefaultLanguage = availableLangShortCodes[0]; DefaultLanguageFullCode = availableLangFullCodes[0]; }

            availableDevLangShortCodes = showLangs[2].ToArray();
            availableDevLangFullCodes = showLangsFull[2].ToArray();
            localizedDevLocalesNames = showNames[2].ToArray();

            TryInstallFlags(flagFileNames, isNeedCheckToDwnlFlags);
        }


        private static void TryInstallFlags(List<string>[] langFlagsFileNames, bool isNeedCheckToDwnlFlags)
        {
            string[] avLgs;
            string[] avLgsF;
            
            GetLangNames(out avLgs, out avLgsF);

            string[] newFlagsFileNames = (langFlagsFileNames[1].Concat(langFlagsFileNames[2])).ToArray ();
            List<string> curFlagsFileNames = langugesFlagsFileNames != null ? langugesFlagsFileNames.ToList() : null;

            if (curFlagsFileNames == null) {
                string curFileNames = PlayerPrefs.GetString ("flags_file_names", string.Empty);
                if(!string.IsNullOrEmpty(curFileNames))
                    curFlagsFileNames = curFileNames.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries).ToList();
                
                if (curFlagsFileNames == null || curFlagsFileNames.Count <= 0)
                    curFlagsFileNames = GetFlagsFileNamesFromPreloaded();
            }

            string firstFlagFileName = newFlagsFileNames[0];
            int fvI = firstFlagFileName.LastIndexOf ('?');
            firstFlagFileName = fvI > -1 ? firstFlagFileName.Substring(0, fvI) : firstFlagFileName;

            if(!Storage.FileExists(Storage.GetLanguagesFlagsPath() + firstFlagFileName)){
                #if !UNITY_WEBGL || UNITY_EDITOR
                if(!Settings.LoadAllFromWeb)
                Storage.UnpackPreloadedLanguagesFlags();
                #endif
            }
				    
            List<string> flFileList = Storage.GetFlagFileNamesList ();
            bool isNetFlagsFilesLengthMoreLocal = flFileList.Count < curFlagsFileNames.Count;

            if (isNeedCheckToDwnlFlags | isNetFlagsFilesLengthMoreLocal | Settings.LoadAllFromWeb)
            {
                if(Settings.LoadAllFromWeb)
                    flagsTextures = new Hashtable();

                int dwnlFlagFileCnt = 0;
                int succFlagFileCnt = 0;
				bool isAllSuccess = true;
                for (int i = 0; i < newFlagsFileNames.Length; ++i)
                {
                    string flagFileName = newFlagsFileNames[i];
                    fvI = flagFileName.LastIndexOf ('?');
                    string flagF = fvI > -1 ? flagFileName.Substring(0, fvI) : flagFileName;

                    if(curFlagsFileNames == null || !curFlagsFileNames.Contains(flagFileName) || !flFileList.Contains(flagF))
                    {
                        dwnlFlagFileCnt++;
				        DownloadLangFlagFile(newFlagsFileNames[i], (bool isSuccess) => {
							if(!isSuccess)
								isAllSuccess = false;
							
		                    if (++succFlagFileCnt >= dwnlFlagFileCnt){
			                    if (isAllSuccess){
				                    if (curFlagsFileNames != null){
					                    string updateFFN = string.Empty;
					                    foreach(string fFN in newFlagsFileNames){
						                    updateFFN += fFN + ";";
					                    }
					                    PlayerPrefs.SetString ("flags_file_names", updateFFN);
				                    }
			                    }
			                    LangSelectionScene.TryRefreshScene();
							}});
                    }
                }
            }

            langugesFlagsFileNames = newFlagsFileNames;

            string[] avLangs = availableLangShortCodes.Concat(availableDevLangShortCodes);
            for (int i = 0; i < langugesFlagsFileNames.Length; ++i)
            {
                if (i < avLangs.Length)
                {
                    string flagFileName = langugesFlagsFileNames[i];
                    fvI = flagFileName.LastIndexOf ('?');
                    flagFileName = fvI > -1 ? flagFileName.Substring(0, fvI) : flagFileName;

                    string lang = avLangs[i];
                    if (htFlagsFileNames.ContainsKey(lang))
                        lang = lang + i.ToString ();
                    htFlagsFileNames.Add(lang, flagFileName);
                }
            }
        }
		
		public static void DownloadLangFlagFile(string flagFileName, Action<bool> callback)
		{
            string url = Storage.GetUrlFromPath(Storage.GetLanguagesFlagsPath() + flagFileName);
            DownloadScript.InstantiateDownload(3).StartDownloadBytes(url, flagBytes => {
                string path = Storage.GetPathFromUrl(url);
                if (flagBytes != null)
                    Storage.WriteBytes(path, flagBytes);

                if(Settings.LoadAllFromWeb && flagsTextures != null){
                    string pathName = Path.GetFileName(path);
                    Texture2D texture = Storage.GetTextureFromByte(flagBytes, path);
                    flagsTextures.Add(pathName, texture);
                }

                callback(flagBytes != null);
            });
		}
        
        public static void ParseAppTextsFileNameFromJson(JSONNode obj){

            appTextsAnyFileName = string.Empty;
            appTextsAnyFileRemoteTs = 0;

            languagesTs = string.Empty;

            try{
				
				languagesTs = obj["languages_ts"].Value;
                string dPath = obj["app_files_path"].Value;
                var xmlTopNodeAppFilesList = obj["app_files"];

                if ((xmlTopNodeAppFilesList != null) && xmlTopNodeAppFilesList.IsArray && xmlTopNodeAppFilesList.AsArray.Count > 0)
                {
                    for (int i = 0; i < xmlTopNodeAppFilesList.AsArray.Count; i++){
                        var appFile = xmlTopNodeAppFilesList.AsArray[i];
                        string file = appFile["file"].Value;
                        long remoteTs;
                        long.TryParse(appFile["ts"].Value, out remoteTs);
                        
                        if (!string.IsNullOrEmpty(dPath) && remoteTs > 0)
                        {
                            int bInd = file.IndexOf('.') + 1;
                            int eInd = file.LastIndexOf('.');

                            string shortCode = eInd > bInd ? file.Substring(bInd, eInd - bInd) : string.Empty; 

                            if (file.IndexOf(".any.", StringComparison.Ordinal) > -1) {
                                appTextsAnyFileName = file;
                                appTextsAnyFileRemoteTs = remoteTs;
                                appTextsNameKey = file.Substring(0, file.IndexOf('.'));
                                pathForFileDirectory = dPath;
                            } else if (!string.IsNullOrEmpty(shortCode) && Settings.Language == ToClientShortCode(shortCode)) {
                                appTextsLangFileName = file;
                                appTextsLangFileRemoteTs = remoteTs;
                            }
                        }
                    }
                }
			}catch (Exception e){
				Debug.LogWarning("Error while init localization:" + e.Message);
			}
		}

        public static string ToClientShortCode(string lgFullCode, string shortCode = ""){
            string lang = lgFullCode.Split('-')[0];
            string resCode = string.IsNullOrEmpty(shortCode) ? lang : shortCode;
            switch(lgFullCode){
                case "en-us": return "en";
                case "en-gb": return "gb";
                case "de-de": return "de";
                case "de-at": return "at";
                case "uk-ua": return "ua";
            }
            return resCode;
        }
	}
}
