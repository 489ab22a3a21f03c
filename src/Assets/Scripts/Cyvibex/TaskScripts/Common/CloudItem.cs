/*
 * A selectable SunItemBase for a cloud-shaped item. It stores selection and text on the ItemAnim
 * component next to it, and colours a tk2d sliced sprite. Selecting also runs the select effect of
 * a CircleSprite when one is present.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    // Do not forget attach " SunItemBase " to prefabs
    public class CloudItem : SunItemBase
    {
        tk2dSlicedSprite slicedSprite;

        // Use this for initialization
        void Start()
        {
            // Caches a sliced sprite on this object. When there is none, SetColorEffect looks for
            // it on a child named "image".
            slicedSprite = GetComponent<tk2dSlicedSprite>();
        }

        public override void EffectOnSelect(bool isSelect)
        {
            // Sets the ItemAnim flag directly, then again through IsSelected, which also sets the
            // base flag.
            GetComponent<ItemAnim>().isSelected = isSelect;
            IsSelected = isSelect;
            CircleSprite circleSprite = GetComponent<CircleSprite>();
            if (circleSprite != null)
                circleSprite.SelectEffect(isSelect);
        }

        public override void SetColorEffect(Color color)
        {
            Transform img = _tr.Find("image");
            
            if (img != null)
            {
                if (slicedSprite == null)
                    slicedSprite = img.GetComponent<tk2dSlicedSprite>();
            }

            if (slicedSprite != null)
                slicedSprite.color = color;
        }

        public override string Text
        {
            get
            {
                ItemAnim item = GetComponent<ItemAnim>();
                if (item != null)
                    return item.text;
                else
                    return "";
            }
            set
            {
                ItemAnim item = GetComponent<ItemAnim>();
                if (item != null)
                    item.text = value;
            }
        }
        public override bool IsSelected
        {
            get
            {
                ItemAnim item = GetComponent<ItemAnim>();
                // Counts as selected when either the base flag or the ItemAnim flag is set, so
                // clearing just one of them still reports selected.
                return base.IsSelected || item.isSelected;
            }
            set
            {
                GetComponent<ItemAnim>().isSelected = value;
                base.IsSelected = value;
            }
        }
    }
}
