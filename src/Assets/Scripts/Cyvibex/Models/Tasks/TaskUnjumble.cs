/*
 * Parses an unjumble task into a View, a LineView and the data each view needs. UpdateFromJson
 * reads additional_data first, which sets additionalType, the jigsaw settings, the word groups and
 * the spine frames. It then reads the data section, whose unjumble string combines with
 * additionalType to pick the view. Results are built in locals and written to view and lineView
 * only at the end. Star counts depend on the view: words without braces, the words array, or
 * bracketed words in the traffic groups via SetWordGroups, which needs both text and wordGroups
 * parsed first.
 */
using SimpleJSON;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using System;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Cyvibex.Models.Tasks
{
    public class TaskUnjumble : TaskWithResult
    {
        /// <summary>
        /// Set only from additional_data: "traffic" or "codelock" from its type, then "jigsaw" from
        /// its unjumble key, which overrides either.
        /// </summary>
        private string additionalType = "";
        public enum View { Letters = 0, Words, Images, Traffic, Codelock, Jigsaw }
        public enum LineView { Words = 0, Inline }
        public View view;
        public LineView lineView;
        public string[] words;
        public string text;
        public string jumbledText;
        public FbImage[] fbImages;
        public bool autoForward = false;
        public animFrame[] animFrames;
        public bool notScaleSpine = false;
        public wordGroup[] wordGroups;
        public bool keepAnswersOrder = false;
        public bool gameMode = false;
        public bool verticalMode = false;
        public bool cleanDuplicates = false;
        /// <summary>
        /// Jigsaw grid, with x as columns and y as rows; the data section's geometry_cols and
        /// geometry_rows override the additional_data width and height when present.
        /// </summary>
        public Vector2Int geometry;
        /// <summary>
        /// Jigsaw mode; a mode from additional_data wins, and data.view fills it only while it is
        /// still empty.
        /// </summary>
        public string mode = string.Empty;
        public bool forceLevelDifficulty;

        public struct wGroups
        {
            public GameObject[] wordObjs;
            public string[] words;
            public string[] wordsUnjuble;
            public string[] colors;
        }

        /// <summary>
        /// Maps viewStr to a thumbnail alias; "traffic" and any other unlisted value fall back to
        /// the letters thumbnail.
        /// </summary>
        public override string ThumbnailAlias
        {
            get
            {
                string alias = "tn_unjumble_letters";
                if (!string.IsNullOrEmpty(viewStr))
                {
                    switch (viewStr)
                    {
                        case "letters": alias = "tn_unjumble_letters"; break;
                        case "words": alias = "tn_unjumble_words"; break;
                        case "images": alias = "tn_unjumble_pic"; break;
                        case "codelock": alias = "tn_unjumble_codelock"; break;
                        case "jigsaw": alias = "tn_unjumble_jigsaw"; break;
                        default: alias = "tn_unjumble_letters"; break;
                    }
                }
                return alias;
            }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var data = obj["additional_data"];
            if (data != null)
            {
                if (data["auto_forward"] != null)
                {
                    autoForward = data["auto_forward"].AsBool;
                }

                if (!data["type"].IsNull && data["type"].Value == "traffic")
                {
                    additionalType = "traffic";
                }
                else if (!data["type"].IsNull && data["type"].Value == "codelock")
                {
                    additionalType = "codelock";
                }

                if (!data["unjumble"].IsNull && data["unjumble"].Value == "jigsaw")
                {
                    additionalType = "jigsaw";
                    if (!data["geometry"].IsNull)
                    {
                        geometry.x = data["geometry"]["width"].AsInt;
                        geometry.y = data["geometry"]["height"].AsInt;
                    }
                    if (!data["mode"].IsNull)
                    {
                        mode = data["mode"].Value;
                    }
                    if (!data["force_level_difficulty"].IsNull)
                    {
                        forceLevelDifficulty = data["force_level_difficulty"].AsBool;
                    }
                }

                if (!data["scale"].IsNull && data["scale"].Value == "notscale")
                {
                    notScaleSpine = true;
                }

                var wordGroupsJSON = data["word_groups"];
                if (wordGroupsJSON != null && wordGroupsJSON.IsArray)
                {
                    wordGroups = new wordGroup[wordGroupsJSON.AsArray.Count];
                    for (int i = 0; i < wordGroups.Length; i++)
                    {
                        wordGroups[i] = new wordGroup(wordGroupsJSON.AsArray[i]);
                    }
                }

                // Each spine skeleton entry becomes an animFrame, in array order.
                var skeletonsJSON = data["spine"]["skeletons"];
                if (skeletonsJSON != null && skeletonsJSON.IsArray)
                {
                    animFrames = new animFrame[skeletonsJSON.AsArray.Count];
                    for(int i = 0; i < animFrames.Length; i++)
                    {
                        animFrames[i] = new animFrame(skeletonsJSON.AsArray[i]);
                    }
                }
            }

            // These defaults stand when data.unjumble is not a string: the letters view and the
            // words line view, and additionalType then has no effect on the view.
            View _view = View.Letters;
            LineView _lineView = LineView.Words;
            viewStr = "letters";

            var dataData = obj["data"];
            var unjuble = dataData["unjumble"];
            if (!unjuble.IsNull && unjuble.IsString)
            {
                viewStr = unjuble.Value;
                if (viewStr == "words")
                {
                    _view = View.Words;
                }
                else if (viewStr == "letters")
                {
                    // Traffic is reachable only through a letters unjumble combined with a traffic
                    // additional type; viewStr is rewritten so that the view string matches.
                    if (additionalType == "traffic")
                    {
                        _view = View.Traffic;
                        viewStr = "traffic";
                    }
                    else
                    {
                        _view = View.Letters;
                    }
                }
                else if (viewStr == "images")
                {
                    _view = View.Images;
                }

                // Codelock overrides the view picked above but leaves viewStr as data.unjumble
                // gave it unless that was already "codelock", and the thumbnail follows viewStr.
                // keep_answers_order only counts when it is a JSON boolean.
                if (additionalType == "codelock" || viewStr == "codelock")
                {
                    _view = View.Codelock;
                    var keepAnswersOrderJSON = dataData["keep_answers_order"];
                    if (!keepAnswersOrderJSON.IsNull && keepAnswersOrderJSON.IsBoolean)
                    {
                        keepAnswersOrder = keepAnswersOrderJSON.AsBool;
                    }
                }
                // This is checked after codelock, so jigsaw wins when both apply. viewStr is
                // forced to "jigsaw" for the thumbnail, and when a jigsaw image is present it
                // replaces the inherited imagePath.
                if (additionalType == "jigsaw" || viewStr == "jigsaw")
                {
                    _view = View.Jigsaw;
                    viewStr = "jigsaw";
                    if (dataData["geometry_cols"] != null)
                    {
                        geometry.x = dataData["geometry_cols"].AsInt;
                    }
                    if (dataData["geometry_rows"] != null)
                    {
                        geometry.y = dataData["geometry_rows"].AsInt;
                    }
                    if (mode == string.Empty && dataData["view"] != null)
                    {
                        mode = dataData["view"].Value;
                    }
                    if (dataData["force_difficulty_level"] != null)
                    {
                        forceLevelDifficulty = dataData["force_difficulty_level"].AsBool;
                    }
                    if (dataData["jigsaw_image"] != null)
                    {
                        imagePath = lesson.rasterImagesPath + dataData["jigsaw_image"].Value;
                    }
                }
            }

            // Any string view other than "words" gives the inline line view, for example "inline"
            // or a jigsaw mode name, since the same key feeds mode above.
            var viewJson = dataData["view"];
            if (!viewJson.IsNull && viewJson.IsString)
            {
                if (viewJson.Value == "words")
                {
                    _lineView = LineView.Words;
                }
                else
                {
                    _lineView = LineView.Inline;
                }
            }
            var gameModeJSON = dataData["game_mode"];
            if (!gameModeJSON.IsNull && gameModeJSON.IsBoolean)
            {
                gameMode = gameModeJSON.AsBool;
            };
            var verticalJSON = dataData["vertical_mode"];
            if (!verticalJSON.IsNull && verticalJSON.IsBoolean)
            {
                verticalMode = verticalJSON.AsBool;
            };
            // Sets the inherited minAnswerCount whenever the key is present.
            var correctJSON = dataData["min_correct_answers"];
            if (correctJSON != null)
            {
                minAnswerCount = correctJSON.AsInt;
            };
            var cleanDuplicatesJSON = dataData["remove_duplicates"];
            if (!cleanDuplicatesJSON.IsNull && cleanDuplicatesJSON.IsBoolean)
            {
                cleanDuplicates = cleanDuplicatesJSON.AsBool;
            };

            if (!dataData["text"].IsNull && dataData["text"].IsString)
            {
                text = Utils.TextUtils.PreprocessText(dataData["text"].Value);
            }

            // Word views and letters laid out as words share the star logic below and turn off the
            // long delay before the done panel.
            if (_view == View.Words || (_view == View.Letters && _lineView == LineView.Words))
            {
                if (_view == View.Letters && _lineView == LineView.Words && !string.IsNullOrEmpty(text))
                {
                    //count stars for unjumbling view
                    var words_unjumb = text.Split(new char[] { ' ', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Stars count the tokens separated by spaces or newlines that contain no '{';
                    // for example, "In the {beginning} God" gives 3.
                    int wordsCount = 0;
                    foreach (var word in words_unjumb)
                    {
                        if (word.IndexOf("{") == -1)
                        {
                            wordsCount++;
                        }
                    }
                    AnswerStarsCount = wordsCount;
                }

                // Without text, the word list comes from data.words and every word is worth one
                // star.
                if (string.IsNullOrEmpty(text))
                {
                    var unjumbleWords = dataData["words"];
                    if (unjumbleWords != null && unjumbleWords.IsArray)
                    {
                        words = new string[dataData["words"].AsArray.Count];
                        for (int i = 0; i < unjumbleWords.AsArray.Count; i++)
                        {
                            words[i] = unjumbleWords.AsArray[i].Value;
                        }
                        AnswerStarsCount = words.Length;
                    }
                }
                isLongDelayBeforeShowDonePanel = false;
            }
            else if (_view != View.Letters)
            {
                // Images build one FbImage per entry, passing this task. The traffic view needs
                // string text before grouping. An inline letters, codelock or jigsaw view builds
                // nothing here.
                if (_view == View.Images)
                {
                    var dataImages = dataData["images"];
                    if (dataImages != null && dataImages.IsArray)
                    {
                        fbImages = new FbImage[dataImages.AsArray.Count];
                        for (int i = 0; i < fbImages.Length; i++)
                        {
                            fbImages[i] = new FbImage(this, dataImages.AsArray[i]);
                        }
                    }
                }
                else if (_view == View.Traffic && !dataData["text"].IsNull && dataData["text"].IsString)
                {
                    SetWordGroups();
                }
            }
            // jumbled_text is stored as given, without the PreprocessText pass that text receives.
            if (dataData["jumbled_text"] != null && dataData["jumbled_text"].IsString)
            {
                jumbledText = dataData["jumbled_text"].Value;
            }
            // The fields are written together at the end, after every rule above has settled the
            // locals.
            view = _view;
            lineView = _lineView;
            isAnswersItemAlwaysCorrect = true;
        }
        /// <summary>
        /// Splits text into one line per word group and fills each group's words, scrambled forms
        /// and result slots, counting bracketed words as stars. Lines and groups must match in
        /// count; otherwise it logs a warning and leaves the groups and the stars untouched.
        /// </summary>
        void SetWordGroups()
        {
            int wordsCount = 0;
            string[] words_group = text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (words_group.Length != wordGroups.Length)
            {
                Debug.LogWarning("words_group.Length != wordGroups.Length => exit");
                return;
            }

            for (int i = 0; i < wordGroups.Length; i++)
            {
                // Collapsing " | " first keeps a spaced pair such as "[home | emoh]" as one token
                // when the line is split on spaces.
                words_group[i] = words_group[i].Replace(" | ", "|");
                wordGroups[i].words = words_group[i].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                wordGroups[i].wordsUnjuble = new string[wordGroups[i].words.Length];
                wordGroups[i].wordsResult = new string[wordGroups[i].words.Length];

                for (int j = 0; j < wordGroups[i].words.Length; j++)
                {
                    // A bracketed word is read from its ToUpperS form. With a '|', the left part
                    // is the answer and the right part the scrambled form; otherwise the bracket
                    // content is shuffled by TextUtils. For "[home|emoh]" the answer is the
                    // ToUpperS form of "home" and the scrambled form that of "emoh". Unbracketed
                    // words stay as written, and their wordsUnjuble slot stays null.
                    string test = wordGroups[i].words[j].ToUpperS();
                    int firstIndex = test.IndexOf('[');
                    if (firstIndex > -1)
                    {
                        int separatorIndex = wordGroups[i].words[j].IndexOf('|');
                        if (separatorIndex > -1)
                        {
                            wordGroups[i].words[j] = test.Substring(firstIndex + 1, separatorIndex - firstIndex - 1);
                            wordGroups[i].wordsUnjuble[j] = test.Substring(separatorIndex + 1, test.IndexOf(']') - separatorIndex - 1);
                        }
                        else
                        {
                            wordGroups[i].words[j] = test.Substring(firstIndex + 1, test.IndexOf(']') - firstIndex - 1);
                            wordGroups[i].wordsUnjuble[j] = Utils.TextUtils.Shuffle(wordGroups[i].words[j]);
                        }
                        wordsCount++;
                    }
                }
            }
            AnswerStarsCount = wordsCount;
        }
    }
}
