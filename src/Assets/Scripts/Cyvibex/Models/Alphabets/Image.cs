/*
 * Holds one picture of a letter, taking its id from JSON and its path by joining the owning
 * alphabet's images path with the raster file name.
 */
using SimpleJSON;

namespace Cyvibex.Models.Alphabets {
    public class Image {
        public Letter letter;
        public int id;
        public string imagePath;

        public Image(Letter letter_) {
            letter = letter_;
        }

        /**
         * {"id":,"image":{"vector":"default.pdf","raster":"default.jpg"}}
         */
        public Image(Letter letter_, string json) {
            letter = letter_;
            UpdateFromJson(json);
        }

        /**
         * {"id":,"image":{"vector":"default.pdf","raster":"default.jpg"}}
         */
        public void UpdateFromJson(string json) {
            var root = JSONNode.Parse(json);
            id = (int)(root["id"].AsFloat);
            // Needs letter.alphabet set first; only the raster name is used, and the vector name
            // is ignored.
            imagePath = letter.alphabet.imagesPath + root["image"]["raster"].Value;
        }
    }
}
