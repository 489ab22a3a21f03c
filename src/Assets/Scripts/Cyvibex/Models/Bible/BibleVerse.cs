/*
 * Fills a verse's id, reference, text and voiceover audio path from a JSON node. It prefers the
 * entry for the requested translation and falls back to the first element when versions is an
 * array. Text and reference both pass through TextUtils.PreprocessText, and the audio path is
 * chosen by the key CommonUtils.GetAudioFormatExtension returns.
 */
using System;

using UnityEngine;
using SimpleJSON;
using Cyvibex.Utils;

namespace Cyvibex.Models.Bible {
    public class BibleVerse {
        public int id;
        public string text;
        public string reference;
        public string audioPath;

        private void GetBibleTextAndAudioFiles(JSONNode versionObj) {
            // A version may be an object with a text field or a bare string; in the second case
            // Value gives the text directly.
            if(versionObj["text"] != null) {
                text = versionObj["text"].Value;
            } else {
                text = versionObj.Value;
            }
            if(!String.IsNullOrEmpty(text)) {
                text = TextUtils.PreprocessText(text);                        
            }

            var ext = CommonUtils.GetAudioFormatExtension();
            audioPath = versionObj["audio"]["voiceover"][ext].Value;
        }

        public void UpdateFromJson(JSONNode obj, string bibleTranslation) {
            var objId = obj["id"];
            if (objId != null) {
                id = objId.AsInt;
            }
            var objReference = obj["reference"];
            if (objReference != null && objReference["text"] != null) {
                reference = objReference["text"].Value;
            }
            if(!String.IsNullOrEmpty(reference))        {
                reference = TextUtils.PreprocessText(reference);                        
            }

            // get the bible text
            var versionsObj = obj["versions"];
            // Lookup by translation name comes first; an array of versions is used only when that
            // yields nothing, and an empty array leaves text and audio unset.
            var versionObj = versionsObj[bibleTranslation];
            if (versionObj != null && !versionObj.IsNull) {
                GetBibleTextAndAudioFiles(versionObj);
            } else if (versionsObj != null && versionsObj.IsArray) {
                    if(versionsObj.AsArray.Count > 0) {
                        GetBibleTextAndAudioFiles(versionsObj.AsArray[0]);
                    } else {
                        Dbg.Log("BibleVerse.cs: No Bible text is found for version " + bibleTranslation + " out of " + versionsObj.ToString());
                    }                    
            } else {
                Dbg.Log("BibleVerse.cs: versionObj = null  for version " + bibleTranslation, Color.yellow, false);
            }                   
        }

    }
}
