/*
 * Rotates a transform between two local Euler angles with DOTween and tracks a four-value state:
 * ToFirst or ToSecond while moving, First or Second at rest. Each Anim call kills the tweens on
 * its target, reports the moving state to the subscribed callback, and reports the resting state
 * when the rotation finishes. SetProp supplies the two angles and may point the animation at
 * another transform. Without SetProp the component's own transform rotates, and both angles stay
 * zero.
 */
using UnityEngine;

using DG.Tweening;
using System;

namespace Cyvibex.Handlers
{
    public class RotateHandler : CyvibexController
    {
        [HideInInspector]
        public enum StateOfShow
        {
            ToFirst,
            ToSecond,
            First,
            Second
        }

        public StateOfShow State
        {
            get
            {
                return _state;
            }
        }

        StateOfShow _state = StateOfShow.First;

        private Vector3 _firstPos;
        private Vector3 _secondPos;
        private Transform _tr;

        private Ease _easeType = Ease.InOutSine;

        private Action<StateOfShow> OnChangeState;

        public bool isFirst;

        public void SubscribeOnChangeStateEvent(Action<StateOfShow> callback)
        {
            // Only one callback is kept; subscribing again replaces the previous one.
            OnChangeState = callback;
        }

        public void UnSubscribeOnChangeStateEvent()
        {
            OnChangeState = null;
        }

        private void OnDestroy()
        {
            // Clearing the callback stops a rotation that is still finishing from reporting after
            // destroy.
            OnChangeState = null;
            transform.DOKill();
        }

        public void SetProp(Transform trfm, Vector3 firstPos, Vector3 secondPos, Ease easeType = Ease.InOutSine)
        {
            _tr = trfm;
            _firstPos = firstPos;
            _secondPos = secondPos;
            _easeType = easeType;
        }

        public void AnimToFirst(float duration = 0.5f, bool toSecondAfterFirst = false)
        {
            Transform transf = _tr == null ? this.transform : _tr;
            _state = StateOfShow.ToFirst;
            // Killing the running rotation drops its OnComplete, so an interrupted move never
            // writes its resting state over the new one.
            transf.DOKill();

            if (OnChangeState != null)
            {
                OnChangeState(_state);
            }

            transf.DOLocalRotate(_firstPos, duration).SetEase(_easeType).OnComplete(() =>
            {
                _state = StateOfShow.First;

                if (OnChangeState != null)
                {
                    OnChangeState(_state);
                }

                if (toSecondAfterFirst)
                {
                    // The chained move always lasts 0.5 s, whatever duration was passed here.
                    AnimToSecond(0.5f);
                }
            });
        }

        public void AnimToSecond(float duration = 0.5f)
        {
            Transform transf;
            transf = _tr == null ? this.transform : _tr;
            transf.DOKill();
            _state = StateOfShow.ToSecond;

            if(OnChangeState != null)
            {
                OnChangeState(_state);
            }


            transf.DOLocalRotate(_secondPos, duration).SetEase(_easeType).OnComplete(() =>
            {
                _state = StateOfShow.Second;

                if (OnChangeState != null)
                {
                    OnChangeState(_state);
                }
            });

        }


    }

}
