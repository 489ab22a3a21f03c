/*
 * Result part holding an image's colors, its SVG and base64 PNG forms, and whether it was painted.
 */
namespace Cyvibex.Models.Results {
    public class ColorizedImageData : TaskResultPart {
        public int imageId;
        public string colors;
        public string svg;
        public string base64EncodedPng;
        public bool isPainted;
        
        public ColorizedImageData() {}
    }
}
