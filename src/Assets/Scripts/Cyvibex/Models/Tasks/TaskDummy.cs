/*
 * Holds keyed resource references for a task that awards no stars, split by kind into text, audio,
 * image and binary dictionaries. UpdateFromJson walks data.files and routes each entry by its type
 * string into the matching dictionary. It then sets the star count to 0, with every answer item
 * counted as correct. GetFileByKey and GetFilesByType read those dictionaries afterwards, choosing
 * one by the FileTypes value.
 */
using System;
using Cyvibex.Utils;
using System.Collections.Generic;

namespace Cyvibex.Models.Tasks
{
    using JSONNode = SimpleJSON.JSONNode;

    [Serializable]
    public class TaskDummy : TaskWithResult
    {
        /// <summary>
        /// The text dictionary stores the preprocessed text itself, while the other three store the
        /// string read from their own JSON field.
        /// </summary>
        public Dictionary<string, string> dummyTexts = new Dictionary<string, string>();
        public Dictionary<string, string> dummyAudios = new Dictionary<string, string>();
        public Dictionary<string, string> dummyImages = new Dictionary<string, string>();
        public Dictionary<string, string> dummyBynaries = new Dictionary<string, string>();

        /// <summary>
        /// Selector for the lookup methods; the JSON type string "binary" fills the bynary
        /// dictionary.
        /// </summary>
        public enum FileTypes : int
        {
            text,
            audio,
            image,
            bynary
        }

        private FileTypes fileTypes;


        public string GetFileByKey(FileTypes fileTypes, string key)
        {
            // Stays empty when fileTypes matches none of the four values.
            string filename = "";
            if (fileTypes == FileTypes.text)
            {
                // Dictionary indexing throws KeyNotFoundException when the key was never loaded
                // for this type.
                filename = dummyTexts[key];
            }
            else if (fileTypes == FileTypes.audio)
            {
                filename = dummyAudios[key];
            }
            else if (fileTypes == FileTypes.image)
            {
                filename = dummyImages[key];
            }
            else if (fileTypes == FileTypes.bynary)
            {
                filename = dummyBynaries[key];
            }
            return filename;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes a caller makes are seen by the task;
        /// returns null for a value outside the four types.
        /// </summary>
        public Dictionary<string, string> GetFilesByType(FileTypes fileTypes)
        {
            if (fileTypes == FileTypes.text)
            {
                return dummyTexts;
            }
            else if (fileTypes == FileTypes.audio)
            {
                return dummyAudios;
            }
            else if (fileTypes == FileTypes.image)
            {
                return dummyImages;
            }
            else if (fileTypes == FileTypes.bynary)
            {
                return dummyBynaries;
            }

            return null;
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            JSONNode dataObj = obj["data"];
            if (dataObj != null)
            {
                JSONNode filesObj = dataObj["files"];
                if (filesObj.IsArray)
                {
                    for (int i = 0; i < filesObj.AsArray.Count; i++)
                    {
                        JSONNode file = filesObj.AsArray[i];
                        string type = file["type"].Value;
                        string key = file["key"].Value;
                        string filename = string.Empty;

                        // Entries whose type string matches no case are skipped.
                        switch (type)
                        {
                            case "text":
                                filename = TextUtils.PreprocessText(file["text"].Value);
                                // A repeated key keeps its first value; later entries with the
                                // same key and type are ignored.
                                if (!dummyTexts.ContainsKey(key))
                                {
                                    dummyTexts.Add(key, filename);
                                }
                                break;
                            case "audio":
                                filename = file["audio"].Value;
                                if (!dummyAudios.ContainsKey(key))
                                {
                                    dummyAudios.Add(key, filename);
                                }
                                break;
                            case "image":
                                filename = file["image"].Value;
                                if (!dummyImages.ContainsKey(key))
                                {
                                    dummyImages.Add(key, filename);
                                }
                                break;
                            case "binary":
                                filename = file["binary_file_url"].Value;
                                if (!dummyBynaries.ContainsKey(key))
                                {
                                    dummyBynaries.Add(key, filename);
                                }
                                break;
                        }
                    }
                }
               
                // These result flags are set only when a data object exists.
                isAnswersItemAlwaysCorrect = true;
                AnswerStarsCount = 0;
            }
        }
    }
}
