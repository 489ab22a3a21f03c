/*
 * Parses a colorize or draw-by-dots task. It builds one ColorableImage per entry in data.images
 * and picks the view and drawing-only flag from data.view. It also reads the colours that may not
 * be painted and the mask mode, and gives one star per image.
 */
using UnityEngine;
using SimpleJSON;
using Cyvibex.Models.TaskParts;

namespace Cyvibex.Models.Tasks
{
    public class TaskColorizeImage : TaskWithResult
    {
        public struct BytesArr
        {
            public byte[] bytes;
        };

        public enum View
        {
            Default,
            ByDots
        }
        
        public View view;
        public ColorableImage[] images;

        private BytesArr[] colorMasks;

        public Color32[] nonColorableColors;

        public bool newMaskMode = true;
        public bool drawingOnly;

        public override string ThumbnailAlias => view == View.ByDots ? "tn_draw_by_dots" : "tn_colorize";

        public override void UpdateFromJson(JSONNode obj)
		{
            // Set before the base call, so any value the base parser assigns takes precedence.
            isShowHandHelper = false;
			base.UpdateFromJson(obj);

			// Opaque black is the default non-colorable colour. A top-level non_colorable_colors
			// list replaces it, with one entry per comma-separated hex value and empty entries
			// dropped.
			nonColorableColors = new Color32[1] {new Color32(0, 0, 0, 255)};
			var data = obj["data"];
			if (data != null)
			{
				if (data["images"].IsArray)
				{
					images = new ColorableImage[data["images"].AsArray.Count];
					for (int i = 0; i < images.Length; i++)
					{
						images[i] = new ColorableImage(this, data["images"].AsArray[i]);
					}
				}

                viewStr = data["view"].Value;
                if (viewStr != null)
                {
                    // by dots task
                    if (viewStr == "draw_by_dots")
                    {
                        view = View.ByDots;
                        if (data["dot_by_dot"] != null)
                        {
                            drawingOnly = data["dot_by_dot"].AsBool;
                        }
                    }
                    // color task
                    else
                    {
                        view = View.Default;
                        drawingOnly = data["drawing"].AsBool;
                    }
                }
                else
                {
                    view = View.Default;
                    drawingOnly = data["drawing"].AsBool;
                }
			}

			var colorsString = obj["non_colorable_colors"].Value;
			if (!string.IsNullOrEmpty(colorsString))
			{
				var split = colorsString.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
				nonColorableColors = new Color32[split.Length];
				for (int i = 0; i < split.Length; i++)
				{
					nonColorableColors[i] = Utils.ColorUtils.HexToColor32(split[i], "");
				}
			}

			var additionalData = obj["additional_data"];
			if (additionalData!=null && additionalData["new_mask_mode"]!=null)
			{
				newMaskMode = additionalData["new_mask_mode"].AsBool;
			}

			AnswerStarsCount = images.Length;
		}
    }
}
