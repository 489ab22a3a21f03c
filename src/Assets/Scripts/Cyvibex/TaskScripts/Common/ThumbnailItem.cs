/*
 * Sends the item's effect hooks to a thumbnail controller on the same GameObject. Init, run from
 * Awake, fetches the controller and copies its dimensions into the size.
 */
using Cyvibex.Controllers;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class ThumbnailItem : SunItemBase
    {
        private TaskThumbnailControllerBase tmbCtrl;
        protected override void Init()
        {
            tmbCtrl = GetComponent<TaskThumbnailControllerBase>();
            _size = tmbCtrl.dimensions;
        }
        public override void SetColorEffect(Color color)
        {
            tmbCtrl.SetColorEffect(color);
        }
        public override void EffectOnSelect(bool isSelect)
        {
            // The flag is inverted: false darkens the thumbnail, and true removes the darkening.
            tmbCtrl.SetDarkenedEffect(!isSelect);
        }
        public override void EffectOnPosition(float value)
        {
            tmbCtrl.ZoomOnSelect(value);
        }
    }
}
