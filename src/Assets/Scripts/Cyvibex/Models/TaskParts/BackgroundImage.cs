using SimpleJSON;

namespace Cyvibex.Models.TaskParts {
    /// <summary>
    /// Backgound image for Matryoshkas task.
    /// </summary>
    public class BackgroundImage : TaskPart {

        public string bgPath;
        public bool scaleHeight;
        public string anchor;
        public string fit;

        /// <summary>
        /// Has no JSON constructor; the fields are set by whoever creates it.
        /// </summary>
        public BackgroundImage() { }
    }
}
