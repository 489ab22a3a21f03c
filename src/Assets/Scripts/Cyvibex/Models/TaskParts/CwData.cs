using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one crossword entry read from JSON: id, clue number, preprocessed word and
    /// description, whether it is shown, and its grid column and row.
    /// </summary>
    public class CwData : TaskPart
    {
        public int      id;
        public int      number;
        public string   word;
        public string   description;
        public int      iCol, iRow;
        public bool     shown;

        public CwData() { }

        public CwData(Task t, JSONNode obj)
        {
            task        = t;
            id          = obj["id"].AsInt;
            number      = obj["number"].AsInt;
            word        = TextUtils.PreprocessText(obj["word"].Value);
            description = TextUtils.PreprocessText(obj["description"].Value);
            shown       = obj["shown"].AsBool;

            // The grid coordinates come from the nested position object as col and row.
            iCol        = obj["position"]["col"].AsInt;
            iRow        = obj["position"]["row"].AsInt;
        }
    }
}
