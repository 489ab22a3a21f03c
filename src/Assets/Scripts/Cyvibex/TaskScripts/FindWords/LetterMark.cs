/*
 * Colours a letter by how many marks it holds: none gives defColor, one gives selectedColor, and
 * two or more give doubleSelectedColor.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.TaskScripts.FindWords
{
    public class LetterMark : MonoBehaviour
    {
        public Color defColor;
        public Color selectedColor;
        public Color doubleSelectedColor;
        public List<int> idMarkList = new List<int>();
        private tk2dBaseSprite sprite;

        private void Awake()
        {
            if (sprite == null)
            {
                sprite = GetComponent<tk2dBaseSprite>();
            }
        }

        private void Update()
        {
            if (sprite == null)
            {
                return;
            }

            Color targetColor = defColor;

            if (idMarkList.Count == 1)
            {
                targetColor = selectedColor;
            }
            else if (idMarkList.Count > 1)
            {
                targetColor = doubleSelectedColor;
            }

            // A new 0.3-second fade starts only when none is running on this component, so a
            // target change mid-fade waits until it ends; a later frame then starts the next fade.
            if (sprite.color != targetColor && !DG.Tweening.DOTween.IsTweening(this))
            {
                DG.Tweening.DOTween.To(() => sprite.color, (Color x) => sprite.color = x, targetColor, 0.3f).SetTarget(this);
            }
        }
    }
}
