/*
 * Parses a classify task from the lesson JSON. additional_data supplies the Spine animation
 * groups, bindings and skeleton frames, the question and answer offsets, and the group name
 * styling. data supplies the grid layout, view, scroll and ordering flags, and the item groups.
 * Each group parses its own items, the item total across groups becomes the star count, and every
 * answer item is treated as correct.
 */
using UnityEngine;
using SimpleJSON;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts;

using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    public class TaskClassify : TaskWithResult
    {
        public string layout;

        public itemGroup[] itemGroups;

        public animGroup[] animGroups;
        public animBinding[] animBindings;
        public animFrame[] animFrames;
        public float crystal_blinking_delay;
        public bool crystal_show_onend;

        public int rows;
        public int cols;

        public View view;
        public enum View { Default, Smileys };

        public bool isHScroll;
        public bool isVScroll;
        public bool IsScrollMode => isHScroll || isVScroll;

        public bool inOrderMode;
        /// <summary>
        /// Stays MiddleCenter unless question_alignment names a top or bottom edge.
        /// </summary>
        public TaskUtils.Anchor questionAlignment = TaskUtils.Anchor.MiddleCenter;

        public Vector2 questionOffset = Vector2.zero;
        public Vector2 answerOffset = Vector2.zero;

        public bool cropCellBgImage;

        public TaskUtils.Anchor groupNameAlignment = TaskUtils.Anchor.MiddleCenter;
        /// <summary>
        /// The default of 36 is replaced only by a positive font_size.
        /// </summary>
        public int groupNameFontSize = 36;
        public Color groupNameFontColor = new Color(.4f, .4f, .4f, .85f);
        public float groupNameOffset;

        public override string ThumbnailAlias => "tn_classify";

        public override void UpdateFromJson(JSONNode obj)
		{
			base.UpdateFromJson(obj);

			var add = obj["additional_data"];
			if (add != null)
			{
                var spineData = add["spine"];
                if (spineData != null)
                {
                    crystal_blinking_delay = spineData["crystal_blinking_delay"].AsFloat;
                    if (spineData["crystal_show_onend"] != null)
                    {
                        crystal_show_onend = spineData["crystal_show_onend"].AsBool;
                    }

                    // Each Spine array is built only when its key holds a JSON array; otherwise
                    // the field keeps its previous value.
                    var animgr_obj = spineData["animation_onclick"];
					if (animgr_obj != null && animgr_obj.IsArray)
					{
                        animGroups = new animGroup[animgr_obj.AsArray.Count];
						for (int i = 0; i < animGroups.Length; i++)
						{
                            animGroups[i] = new animGroup(animgr_obj.AsArray[i]);
						}
					}

					var anibin_obj = spineData["animation_binding"];
					if (anibin_obj != null && anibin_obj.IsArray)
					{
                        animBindings = new animBinding[anibin_obj.AsArray.Count];
						for (int i = 0; i < animBindings.Length; i++)
						{
                            animBindings[i] = new animBinding(anibin_obj.AsArray[i]);
						}
					}

					var skeldata_obj = spineData["skeletons"];
					if (skeldata_obj != null && skeldata_obj.IsArray)
					{
                        animFrames = new animFrame[skeldata_obj.AsArray.Count];
						for (int i = 0; i < animFrames.Length; i++)
						{
                            animFrames[i] = new animFrame(skeldata_obj.AsArray[i]);
						}
					}
				}

                var qalign = add["question_alignment"].Value;
                if (!string.IsNullOrEmpty(qalign))
                {
                    // Only the vertical part matters, since left, center and right all centre
                    // horizontally, so right,top gives UpperCenter; any other string keeps the
                    // current alignment.
                    switch (qalign)
                    {
                        // Top
                        case "left,top":
                        case "center,top":
                        case "right,top":
                            questionAlignment = TaskUtils.Anchor.UpperCenter;
                            break;
                        // Bottom
                        case "left,bottom":
                        case "center,bottom":
                        case "right,bottom":
                            questionAlignment = TaskUtils.Anchor.LowerCenter;
                            break;
                        default:
                            break;
                    }
                }
                questionOffset.y = add["question_v_offset"].AsFloat;
                answerOffset.y = add["answer_v_offset"].AsFloat;

                cropCellBgImage = add["crop_group_background_image"].AsBool;

                // Group name properties
                var gnprop = add["group_name_properties"];
                if (gnprop != null)
                {
                    groupNameOffset = gnprop["v_offset"].AsFloat;

                    var fsize = gnprop["font_size"].AsInt;
                    groupNameFontSize = fsize > 0 ? fsize : groupNameFontSize;

                    var fcolor = gnprop["font_color"].Value;
                    if(!string.IsNullOrEmpty(fcolor))
                    {
                        // Parsed from an RGBA string, with the task id passed along to the colour
                        // helper.
                        groupNameFontColor = ColorUtils.GetColorFromRGBAstr(fcolor, taskId.ToString());
                    }
                    
                    var galign = gnprop["alignment"].Value;
                    if (!string.IsNullOrEmpty(galign))
                    {
                        groupNameAlignment = GetAlignmentFromStr(galign);
                    }
                }
			}

            var data = obj["data"];
			if (data != null)
			{
                layout = data["layout"].Value;
                // Maps the layout code to a grid: 4 is 2x2, 3 is three rows in one column, 2ns is
                // two rows, 2we is two columns and 1 is a single cell; an unknown code leaves rows
                // and cols unchanged.
                switch (layout)
                {
                    case "4":
		                rows = 2;
		                cols = 2;
                        break;
                    case "3":
		                rows = 3;
		                cols = 1;
                        break;
                    case "2ns":
		                rows = 2;
		                cols = 1;
                        break;
                    case "2we":
		                rows = 1;
		                cols = 2;
                        break;
                    case "1":
		                rows = 1;
		                cols = 1;
                        break;
                }

                var vObj = data["view"];
                // Only the string smileys selects Smileys; anything else, including a missing key,
                // resets the view to Default with viewStr set to default.
                if (vObj!=null && vObj.IsString && vObj.Value == "smileys")
                {
                    view = View.Smileys;
                    viewStr = vObj.Value;
                }
                else
                {
                    view = View.Default;
                    viewStr = "default";
                }

                isHScroll = data["h_scroll"].AsBool;
                isVScroll = data["v_scroll"].AsBool;

                inOrderMode = data["show_in_order"].AsBool;
            }

            // Sums the items of every group, so groups with 3 and 2 items give 5 stars; groups
            // without items add nothing, and without a groups array the star count is left as it
            // was.
            int ansCount = 0;
			var groupsData = data["groups"];
			if (groupsData != null && groupsData.IsArray)
			{
                itemGroups = new itemGroup[groupsData.AsArray.Count];
				for (int i = 0; i < itemGroups.Length; i++)
				{
                    itemGroups[i] = new itemGroup(this, groupsData.AsArray[i]);

                    var grItems = itemGroups[i].items;
                    if (grItems != null)
                    {
                        for (int j = 0; j < grItems.Length; j++)
                        {
                            ansCount++;
                        }
                    }
                }

                AnswerStarsCount = ansCount;
            }

            isAnswersItemAlwaysCorrect = true;
        }
    }
}
