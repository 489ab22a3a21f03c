/*
 * Shows a small badge holding up to three diamonds: it pops in, fades out the diamonds lost down
 * to a new count, holds, then shrinks away. Init builds the background and the three diamonds once
 * and leaves the badge hidden. Show scales the badge up, then UpdateDiamonds joins fade tweens
 * onto the shared DOTween sequence, and PositionedDiamonds re-lays the row once the fade ends.
 * _count carries the count between calls, and Show replaces it before its tweens finish, so the
 * fade after pop-in reflects the new value.
 */
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using UnityEngine;

namespace Cyvibex.TaskScripts 
{
    public class FBScoreDiamond : CyvibexController
    {
        /// <summary>
        /// Number of diamond sprites built, whatever count Init receives.
        /// </summary>
        private static int _countDef = 3;
        SunSprite[] diamonds;
        public SunSprite bg;
        int _count;
        Sequence sequence;
        public void Init(Vector2 size, int count){
            // The bg null check makes Init build everything once; later calls change nothing,
            // including _count.
            if(bg == null){
                bg = SunSprite.CreateSpriteFromCollection(
                    "ScoreDiamond",
                    this.transform, new Vector2(size.y*count, size.y),
                    "ButtonIconCollection",
                    "circleR40",
                    false, false, 0.5f, size.y / 80f,
                    TaskUtils.Anchor.MiddleCenter
                );
                diamonds = new SunSprite[_countDef];
                _count = count;
                // Each diamond is 80% of the badge height, e.g. a height of 50 gives a 40 by 40
                // diamond.
                var _s = new Vector2(size.y, size.y) * .8f;
                for(int i = 0; i < _countDef; i++)
                {
                    diamonds[i] = SunSprite.CreateSpriteFromCollection(
                        "ScoreDiamond",
                        bg.transform, _s,
                        "FrameCollection",
                        "diamond_final",
                        false, false,
                        0, 1, TaskUtils.Anchor.MiddleCenter
                    ); 
                }
                sequence = DOTween.Sequence();
                UpdateDiamonds();
                // The badge starts at near-zero scale so it is hidden until Show grows it to full
                // size.
                bg.transform.localScale = nearZeroVector;
            }
        }
        void PositionedDiamonds(){
                // Width is the height times the count, with a floor of one, so count 3 with height
                // 50 gives a width of 150.
                bg.Size = new Vector2(bg.Size.y * (_count > 1 ? _count : 1), bg.Size.y);
                var space = bg.Size.x / _count;
                for(int i = 0; i < diamonds.Length; i++){
                    // Diamonds are centred in equal cells: width 150 and space 50 put them at x
                    // -50, 0 and 50, and z -0.1 keeps them in front of the background. With count
                    // 1 all three stack at the centre.
                    diamonds[i].transform.localPosition = new Vector3(
                        _count > 1 ? -bg.Size.x/2f + space/2f + i * space : 0,
                        0, -0.1f
                    );
                }
            }
        
        void UpdateDiamonds(float dur = 0){ 
            // Diamonds beyond the count are faded out by tweens joined to the shared sequence so
            // they run together. Diamonds lost earlier clear instantly with zero duration, and
            // only the newest loss fades over dur before the row is re-laid. Count 1 leaves index
            // 1 visible at the centre.
            switch(_count){
                default: break;
                case 3:
                    PositionedDiamonds();
                    break;
                case 2:
                    sequence.Join(DOTween.
                        To(()=>diamonds[_countDef-1].Color, c=>diamonds[_countDef-1].Color = c, new Color(1, 1, 1, 0), dur).
                        OnComplete(()=>{
                            PositionedDiamonds();
                        })
                    );
                    break;
                case 1:
                    sequence.Join(DOTween.
                        To(()=>diamonds[_countDef-1].Color, c=>diamonds[_countDef-1].Color = c, new Color(1, 1, 1, 0), 0)
                    );
                    sequence.Join(DOTween.
                        To(()=>diamonds[0].Color, c=>diamonds[0].Color = c, new Color(1, 1, 1, 0), dur).
                        OnComplete(()=>{
                            PositionedDiamonds();
                        })
                    );
                    break;
                case 0:
                    sequence.Join(DOTween.
                        To(()=>diamonds[_countDef-1].Color, c=>diamonds[_countDef-1].Color = c, new Color(1, 1, 1, 0), 0)
                    );
                    sequence.Join(DOTween.
                        To(()=>diamonds[0].Color, c=>diamonds[0].Color = c, new Color(1, 1, 1, 0), 0)
                    );
                    sequence.Join(DOTween.
                        To(()=>diamonds[1].Color, c=>diamonds[1].Color = c, new Color(1, 1, 1, 0), dur).
                        OnComplete(()=>{
                            PositionedDiamonds();
                        })
                    );
                    break;
            }
        }
        public void Show(float pauseDur, int count, Action callback= null)
        {
            // The check uses the previous _count, so a badge already at zero is not shown and
            // callback is not called.
            if(bg != null && _count > 0){
                soundControl.PlayNewAudioOnce(soundControl.bubbleApear);
                sequence.Join(
                    bg.transform.DOScale(Vector3.one, 0.3f).
                    OnComplete( () => {
                        // This runs after the assignment below has stored the new count, so the
                        // fade goes to the new value.
                        UpdateDiamonds(0.5f);
                        // Scaling to the scale the badge already has acts as a wait of pauseDur
                        // seconds before it shrinks.
                        bg.transform.DOScale(Vector3.one, pauseDur).
                        OnComplete(()=> { 
                            bg.transform.DOScale(nearZeroVector, 0.1f).
                            OnComplete(()=>{
                                if(callback != null)
                                    callback();
                            });
                        });
                    })
                );
            }
            // The count is stored even when nothing is shown, so the next Show starts from this
            // count.
            _count = count;
        }
    }
}
