using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one matching pair of a TaskMatch read from JSON: an id and two parts, each with a
    /// type, optional text and an optional raster path prefixed with the lesson raster directory,
    /// plus a position for part 2. In the "stickers" view the types are fixed, text for part 1 and
    /// image for part 2, whatever the JSON says; otherwise they are read from JSON. The task is
    /// cast to TaskMatch, so any other Task type throws InvalidCastException.
    /// </summary>
    public class MatchItem : TaskPart
    {
        public int id;
       
        public string part1Type;
        public string part1Text;
        public string part1ImagePath;

        public string part2Type;
        public string part2Text;
        public string part2ImagePath;

        public int part2Position;

        public MatchItem() {
        }

        public MatchItem(Task t, JSONNode obj) {
            task = t;
            // Read as a float and truncated to an int.
            id = (int)obj["id"].AsFloat;

            JSONNode part1 = obj["part1"];
            JSONNode part2 = obj["part2"];

            if ("stickers" == ((TaskMatch)t).view)
            {
                part1Type = "text";
            }
            else
            {
                part1Type = part1["type"].Value;
            }

            
            if (part1["image"] != null && !part1["image"].IsNull && part1["image"]["raster"] != null && !part1["image"]["raster"].IsNull)
            {
                part1ImagePath = task.lesson.rasterImagesPath + part1["image"]["raster"].Value;
            }

            // Part 1 text requires a string node, while part 2 text accepts any non-null node, so
            // a numeric text such as 5 is read only for part 2.
            if (part1["text"] != null && part1["text"].IsString)
            {
                part1Text = TextUtils.PreprocessText(part1["text"].Value);
            }

            if ("stickers" == ((TaskMatch)t).view)
            {
                part2Type = "image";
            }
            else
            {
                part2Type = part2["type"].Value;
            }

            if (part2["image"] != null && !part2["image"].IsNull && part2["image"]["raster"] != null && !part2["image"]["raster"].IsNull)
            {
                part2ImagePath = task.lesson.rasterImagesPath + part2["image"]["raster"].Value;
            }

            if (part2["text"] != null && !part2["text"].IsNull)
            {
                part2Text = TextUtils.PreprocessText(part2["text"].Value);
            }

            // Read as a float and truncated.
            part2Position = (int)part2["position"].AsFloat;
        }
    }
}
