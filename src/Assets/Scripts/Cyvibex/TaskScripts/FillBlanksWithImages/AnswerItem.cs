/*
 * Darkens an answer sprite and its ISunText child as the item nears targetTrfm. Start captures the
 * starting colours as HSV plus alpha, together with the collider size. While Enable is true and a
 * target is set, Update scales only the brightness, using the distance measured in collider sizes.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.FillBlanksWithImages
{
    public class AnswerItem : MonoBehaviour
    {
        private bool _enable = true;
        public int idx;
        public int targetId;
        public Transform targetTrfm;

        private tk2dBaseSprite sprite;

        private ISunText text;

        public string word;

        public string[] wordForms;

        private Color _spriteColor;

        private Color _textColor;

        private float _h;

        private float _s;

        private float _v;

        private float _a;

        private float _th;

        private float _ts;

        private float _tv;

        private float _ta;

        private Vector2 _dimentions;

        public Color BaseColor
        {
            set
            {
                // Changes the HSV base used for darkening but not the colour restored in the
                // fallback branch; a value set before Start runs is replaced by Start's reading of
                // the sprite colour.
                Color.RGBToHSV(value, out _h, out _s, out _v);
                _a = value.a;
            }
        }

        public Color TextBaseColor
        {
            set
            {
                Color.RGBToHSV(value, out _th, out _ts, out _tv);
                _ta = value.a;
            }
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }

        private void Start()
        {
            sprite = GetComponent<tk2dBaseSprite>();
            
            _spriteColor = sprite.color;
            Color.RGBToHSV(_spriteColor, out _h, out _s, out _v);
            _a = _spriteColor.a;

            _dimentions = sprite.GetComponent<BoxCollider>().size;

            text = GetComponentInChildren<ISunText>();
            if (text != null)
            {
                _textColor = text.color;
                Color.RGBToHSV(_textColor, out _th, out _ts, out _tv);
                _ta = _textColor.a;
            }
        }

        private void Update()
        {
            // With no target or Enable false, the last colour applied stays on the sprite.
            if ((targetTrfm == null) || !_enable)
            {
                return;
            }

            Vector2 l = new Vector2(Mathf.Abs(transform.position.x - targetTrfm.position.x) + Mathf.Epsilon, Mathf.Abs(transform.position.y - targetTrfm.position.y) + Mathf.Epsilon);

            // For a collider 100 by 50 offset 50 in x and 0 in y, alpha is about 1.15 * 0.5 =
            // 0.575, giving brightness 0.54 + 0.46 * 0.575 = 0.80 of the base; directly over the
            // target it drops to 0.54, and it clamps to full once the summed ratio reaches about
            // 0.87.
            float alpha = 1.15f * (l.x / _dimentions.x + l.y / _dimentions.y);

            if (alpha > 0)
            {
                Color c = Color.HSVToRGB(_h, _s, _v * Mathf.Clamp01(0.54f + 0.46f * alpha));
                c.a = _a;
                sprite.color = c;

                if (text != null)
                {
                    c = Color.HSVToRGB(_th, _ts, _tv * Mathf.Clamp01(0.54f + 0.46f * alpha));
                    c.a = _ta;
                    text.color = c;
                }
            }
            else
            {
                // Reached only when alpha is not positive; the colours read in Start are restored.
                sprite.color = _spriteColor;
                if (text != null)
                {
                    text.color = _textColor;
                }
            }
        }


    }
}
