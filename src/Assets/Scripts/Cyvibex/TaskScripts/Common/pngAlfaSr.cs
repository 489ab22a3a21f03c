using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// The colour regions of one picture to colorize: colors[i] - the colour of the region with index (alpha) i,
    /// scaleTex - the scale the picture is shown with, isWasPaint - the picture has been painted.
    /// </summary>
    public struct pngAlfaSr
    {
        /// <summary>
        /// Indexed by region; an entry with alpha 0 counts as unset, and Wizard mode then uses a
        /// rainbow hue.
        /// </summary>
        public Color32[] colors;
        public float scaleTex;
        public bool isWasPaint;
    }
}
