using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one word placed in a letter grid, read from JSON: id, preprocessed word, start row and
    /// column, and one of eight compass directions.
    /// </summary>
    public class FwWord : TaskPart
    {
        public int      id;
        public string   word;
        public int      posRow;
        public int      posCol;
        /// <summary>
        /// Stays N, the first member, when direction is missing or not recognized.
        /// </summary>
        public Direction direction;

        public enum Direction
        {
            N,
            S,
            W,
            E,
            NW,
            NE,
            SW,
            SE
        }

        public FwWord() { }

        public FwWord(Task t, JSONNode obj)
        {
            task        = t;
            id          = obj["id"].AsInt;
            word        = TextUtils.PreprocessText(obj["word"].Value);

            JSONNode pos = obj["position"];
            // Row and column stay 0 without a position node.
            if (pos != null)
            {
                posRow  = pos["row"].AsInt;
                posCol  = pos["col"].AsInt;
            }


            // Matching is case-sensitive and lowercase only, so "NE" falls through and keeps the
            // default N.
            if (obj["direction"] != null)
            switch (obj["direction"].Value)
            {
                case "n":
                    direction = FwWord.Direction.N;
                    break;
                case "s":
                    direction = FwWord.Direction.S;
                    break;
                case "w":
                    direction = FwWord.Direction.W;
                    break;
                case "e":
                    direction = FwWord.Direction.E;
                    break;
                case "nw":
                    direction = FwWord.Direction.NW;
                    break;
                case "ne":
                    direction = FwWord.Direction.NE;
                    break;
                case "sw":
                    direction = FwWord.Direction.SW;
                    break;
                case "se":
                    direction = FwWord.Direction.SE;
                    break;
            }
        }
    }
}
