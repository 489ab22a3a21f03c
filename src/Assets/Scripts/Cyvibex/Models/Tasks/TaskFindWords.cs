/*
 * Parses a letter-grid task shown as a word search, an angled word search, a reveal-text grid or a
 * chat. UpdateFromJson reads the grid size, the angled flag and the requested view. It keeps
 * RevealText only if that view was parsed; otherwise it picks the plain or angled search from the
 * flag, and an enabled, requested chat view overrides that choice last. RevealText builds a
 * boolean cell matrix from the letters and awards one star per ten filled cells, while the other
 * views award one star per word. All work after the base parse runs inside a try block, so a
 * failure is logged and leaves the fields set up to that point.
 */
using System;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0003
    /// </summary>
    [Serializable]
    public class TaskFindWords : TaskWithResult
    {
        public enum View
        {
            FindWords,
            FindWordsAngled,
            RevealText,
            Chat,
        }

        public string text;
        public string wordsDescription;
        public string letters;
        public int fieldRowNum;
        public int fieldColNum;
        public FwWord[] words;

        public bool showFirstLetter;
        public bool showWords;

        public View view;
        public TaskScripts.RevealText.HiddenBoxController.AnimationType animation;

        public bool[] matrix;
        public bool verticalScrolling;

        public override string ThumbnailAlias
        {
            get
            {
                if (view == View.Chat)
                {
                    return "tn_chat";
                }
                else
                {
                    return "tn_find";
                }
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);
            try {

            JSONClass dataObj = obj["data"];
            if ((dataObj == null) || dataObj.IsNull)
            {
                UnityEngine.Debug.LogError("No data found, quitting.");
                return;
            }

            JSONClass geometry = dataObj["geometry"];
            if (geometry != null)
            {
                // Height gives rows and width gives columns; the float values are truncated, so
                // 5.9 becomes 5.
                fieldRowNum = (int)geometry["height"].AsFloat;
                fieldColNum = (int)geometry["width"].AsFloat;
            }

            // data.angled is read first, and a boolean additional_data.angled replaces it.
            bool viewAngled = false;
            if (dataObj["angled"].IsBoolean)
            {
                viewAngled = dataObj["angled"].AsBool;
            }

            //unified flag at root level
            if (obj["additional_data"]["angled"].IsBoolean)
            {
                viewAngled = obj["additional_data"]["angled"].AsBool;
            }

            // When data.view is absent or not a string, view keeps its current value. An
            // unparsable name logs a warning and falls back to the search chosen by the angled
            // flag.
            if (dataObj["view"].IsString &&
                !Enum.TryParse(TextUtils.ToCamelCase(dataObj["view"].Value), out view))
            {
                UnityEngine.Debug.LogWarning("Unknown TaskFindWords.View " + dataObj["view"].Value);
                view = viewAngled ? View.FindWordsAngled : View.FindWords;
            }

            // Only RevealText survives from the parsed view; any other parsed value, such as Chat,
            // is replaced in the else branch.
            if (view == View.RevealText)
            {
                // One cell per row and column pair; letters must supply at least that many
                // characters, otherwise indexing throws and the catch below logs it.
                matrix = new bool[fieldColNum * fieldRowNum];

                int totalNonEmptyLetters = 0;
                    string letts = dataObj["letters"].Value;
                for (int i = 0; i < matrix.Length; i++)
                {
                    // An underscore or a space marks an empty cell; any other character marks a
                    // filled cell.
                    bool set = (letts[i] != '_' && letts[i] != ' ');
                    matrix[i] = set;
                    if (set)
                    {
                        totalNonEmptyLetters++;
                    }
                }

                verticalScrolling = dataObj["vertical"].IsBoolean && dataObj["vertical"].AsBool;

                // Example: 25 filled cells give 2 stars, while 7 give 1 because the result is at
                // least 1.
                AnswerStarsCount = Math.Max(1, totalNonEmptyLetters / 10);
            }
            else
            {
                view = viewAngled ? View.FindWordsAngled : View.FindWords;
            }

            // && binds before ||, so either data.chat being true or a boolean true
            // additional_data.chat requests chat, and CyvibexController.enableChat must also be
            // set.
            if (dataObj["chat"] != null && dataObj["chat"].AsBool ||
                obj["additional_data"]["chat"].IsBoolean && obj["additional_data"]["chat"].AsBool)
            {
                if (CyvibexController.enableChat)
                {
                    viewStr = "chat";
                    view = View.Chat;
                }
            }

            // animation keeps its current value when data.animation is not a string; an unknown
            // name falls back to Static.
            if (dataObj["animation"].IsString &&
                !Enum.TryParse(TextUtils.ToCamelCase(dataObj["animation"].Value), out animation))
            {
                UnityEngine.Debug.LogWarning("Unknown HiddenBoxController.AnimationType" + dataObj["animation"].Value);
                animation = TaskScripts.RevealText.HiddenBoxController.AnimationType.Static;
            }

            // text is stored raw, whereas wordsDescription below is preprocessed.
            if (dataObj["text"] != null && dataObj["text"].IsString)
            {
                text = dataObj["text"].Value;
            }

            if (dataObj["words_description"] != null && dataObj["words_description"].IsString)
            {
                wordsDescription = TextUtils.PreprocessText(dataObj["words_description"].Value);
            }

            letters = dataObj["letters"].Value;

            JSONClass wordsArr = dataObj["words"];
            if ((wordsArr != null) && wordsArr.IsArray)
            {
                words = new FwWord[wordsArr.AsArray.Count];
                for (int i = 0; i < wordsArr.AsArray.Count; i++)
                {
                    words[i] = new FwWord(this, wordsArr.AsArray[i]);
                }
            }
			
			if (dataObj["show_first_letter"] != null)
			{
	            showFirstLetter = dataObj["show_first_letter"].AsBool;
			}
			
			if (dataObj["show_words"] != null)
			{
	            showWords = dataObj["show_words"].AsBool;
			}

            // RevealText set its star count above, so only the other views count words here.
            if (view != View.RevealText && words != null) AnswerStarsCount = words.Length;
            isAnswersItemAlwaysCorrect = true;
            } catch ( Exception ex ) {
                // Any exception during parsing is logged and not rethrown.
                UnityEngine.Debug.LogError( ex );
            }
        }
    }
}
