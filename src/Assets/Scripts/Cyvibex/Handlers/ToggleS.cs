/*
 * Provides a three-state slide switch (Off, Unknown, On) built from tk2d sprites: a background
 * whose color follows the state and a round knob that rests left, center or right. Create builds
 * the object, CreateObj makes the sprites and colliders and computes the knob travel, and SetState
 * tweens the knob and the color and then fires the subscribed callbacks. Update lets the user tap
 * or drag the knob and picks the new state from the release position. It relies on mainCamera,
 * soundControl and RayDistance from its CyvibexController base.
 */
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using DG.Tweening;
using System;

namespace Cyvibex.Handlers {
    public class ToggleS : CyvibexController {
        /// <summary>
        /// Passed to the int callback; −1 until Id is set.
        /// </summary>
        int id = -1;

        /// <summary>
        /// The values do double duty: multiplied by half the travel they give the knob x (−, 0, +),
        /// and plus one they index _stateColors.
        /// </summary>
        public enum States {
            Off = -1,
            Unknown = 0,
            On = 1
        }
        /// <summary>
        /// Index 0 is Off (red), 1 is Unknown (cold gray), 2 is On (blue).
        /// </summary>
        Color[] _stateColors = new Color[] { ColorUtils.cyvibexColors[CyvibexColors.Red],
            ColorUtils.cyvibexColors[CyvibexColors.ColdGray], ColorUtils.cyvibexColors[CyvibexColors.Blue]};
        private Color _knobColor = ColorUtils.cyvibexColors[CyvibexColors.ShadeWhite];
        States _toggleState;

        private Vector2 _size;
        private float _toggleWidth = 0;
        public Vector2 Size { get { return _size; } }
        Transform _tr;
        /// <summary>
        /// A zero size in Create becomes 80x40.
        /// </summary>
        static float _defSpriteWidth = 80;
        private float _togglingDuration = 0.3f;     //анимация переключения.
        Transform _knobTr;
        public Transform Knob { get { return _knobTr; } }
        /// <summary>
        /// (int)state + 1, clamped to the array: Off gives 0, Unknown 1, On 2.
        /// </summary>
        public Color StateColor { get { return _stateColors[Mathf.Clamp((int)_toggleState + 1, 0, _stateColors.Length - 1)]; } }
        public States State { get { return _toggleState; } }
        public int Id { get { return id; } set {id = value; }}

        /// <summary>
        /// Negative durations are taken as positive.
        /// </summary>
        public float TogglingDuration {set { _togglingDuration = Mathf.Abs(value); }}

        System.Action OnToggling;
        System.Action <int> OnTogglingId;

        /// <summary>
        /// Only one action of each kind is kept; subscribing again replaces the previous one.
        /// </summary>
        public void SubscribeOnToggling(Action action) {
            OnToggling = action;
        }

        public void SubscribeOnToggling(Action<int> action) {
            OnTogglingId = action;
        }

        public static ToggleS Create(Transform pTrfm) {
            return Create(pTrfm, Vector3.zero, Vector2.zero);
        }

        public static ToggleS Create(Transform pTrfm, Vector3 lPos, Vector2 size = new Vector2(),
                                        States state = States.Unknown) {
            GameObject go = new GameObject("ToggleObject");
            go.transform.SetParent(pTrfm);
            go.transform.localPosition = lPos;
            ToggleS newScpt = go.AddComponent<ToggleS>();
            newScpt._tr = go.transform;
            // Default size is 80x40; a given size is used as is.
            newScpt._size = size == Vector2.zero ? new Vector2(_defSpriteWidth, _defSpriteWidth / 2) : size;
            newScpt.CreateObj();
            // A new toggle starts as Unknown (enum value 0) with the knob at x = 0. So asking for
            // Unknown changes nothing, while On or Off snaps there with zero duration and without
            // callbacks, though the click sound still plays.
            newScpt.SetState(state, 0, null, true);
            return newScpt;
        }

        private void CreateObj() {
            //Создаем основу переключателя
            float scaleFactor = _size.y / _defSpriteWidth;  //ВНИМАНИЕ, отталкиваюсь тут от высоты, чтобы не было ошибок с поворотами скрина (NoteItself':_mainTr)

            Vector2 areaSize = _size / scaleFactor;
            GameObject sliderState = TaskUtils.CreateSpriteFromCollection("ToggleBG", _tr, areaSize, "ButtonIconCollection", "button2", 0.5f, tk2dBaseSprite.Anchor.MiddleCenter, false);
            Vector3 lPos = sliderState.transform.localPosition;
            lPos = Vector3.zero;
            sliderState.transform.localPosition = lPos;
            var sliderStateSprite = sliderState.GetComponent<tk2dSlicedSprite>();
            sliderStateSprite.scale *= scaleFactor;
            
            sliderStateSprite.FlipY = true;
            sliderStateSprite.color = StateColor;
            sliderState.AddComponent<BoxCollider2D>().size = areaSize * scaleFactor;

            //Создаем ползунок переключателя
            areaSize = new Vector2(areaSize.y, areaSize.y);
            GameObject sliderKnob = TaskUtils.CreateSpriteFromCollection("Knob", sliderState.transform, areaSize, "ButtonIconCollection", "circleR40", 0.5f, tk2dBaseSprite.Anchor.MiddleCenter, false);
            _knobTr = sliderKnob.transform;
            lPos = _knobTr.localPosition;
            lPos = new Vector3(0, 0, -1);
            _knobTr.localPosition = lPos;
            var knobSprite = sliderKnob.GetComponent<tk2dSlicedSprite>();
            knobSprite.scale *= scaleFactor;
            knobSprite.scale *= 0.86f;
            knobSprite.color = _knobColor;
            // This 3D BoxCollider, 1.5 times as wide as the knob, is the only BoxCollider in the
            // toggle. Update's 3D raycast matches it via GetComponentInChildren, which makes the
            // knob the grab area.
            sliderKnob.AddComponent<BoxCollider>().size = areaSize * scaleFactor * new Vector3(1.5f, 1, 1);

            //Считаем полный ход ползунка
            _toggleWidth = _size.x - _size.y;
        }

        /// <summary>
        /// Off and On colors are always replaced. An unknown or knob color left at default(Color)
        /// keeps its current value. The running color tween is killed and the new colors apply at
        /// once.
        /// </summary>
        public void DefineColors(Color offColor, Color onColor, Color unknownColor = new Color(), Color knobColor = new Color()) {
            _stateColors[0] = offColor;
            _stateColors[1] = unknownColor == default(Color) ? _stateColors[1] : unknownColor;
            _stateColors[2] = onColor;
            _knobColor = knobColor == default(Color) ? _knobColor : knobColor;
            colorTw.Kill(false);
            _tr.GetComponentInChildren<tk2dSlicedSprite>().color = this.StateColor;
            _knobTr.GetComponent<tk2dSlicedSprite>().color = this._knobColor;
        }

        /// <summary>
        /// Does nothing if the state is unchanged. Otherwise a negative dur falls back to
        /// _togglingDuration, old tweens are killed, and the knob moves to travel/2 × state: with
        /// travel 40, On goes to 20 and Off to −20. Callbacks fire only when the move completes and
        /// NoCallback is false.
        /// </summary>
        public void SetState(States newState, float dur = -1, System.Action callback = null, bool NoCallback = false) {

            if (_toggleState != newState) {
                _toggleState = newState;
                dur = dur < 0 ? _togglingDuration : dur;
                _knobTr.DOKill();
                colorTw.Kill(false);
                _knobTr.DOLocalMoveX(_toggleWidth / 2 * (int)_toggleState, dur)
                    .OnComplete( () => {
                        if (!NoCallback) {
                            if (callback != null) callback();
                            if (OnToggling != null) OnToggling();
                            if (OnTogglingId != null) OnTogglingId(id);
                        }
                    });
                var sprite = _tr.GetComponentInChildren<tk2dSlicedSprite>();

                colorTw = DOTween.To(() => sprite.color, x => sprite.color = x, this.StateColor, dur);

                // The click sound plays on every state change, including ones requested without
                // callbacks.
                if (soundControl) {
                    soundControl.PlayNewAudioOnce(soundControl.buttonClickDown);
                }
            }
        }

        bool hitToKnob = false;
        Vector2 mouseOffset;
        Vector3 startPos;
        Tweener colorTw;
        // Update is called once per frame
        void Update () {
            var mousePosWorld = mainCamera.ScreenToWorldPoint(InputS.mousePosition);

            if (InputS.GetMouseButtonDown(0)) {
                RaycastHit rayHit;
                // Only a press on this toggle's own knob collider starts tracking.
                Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out rayHit, RayDistance);
                if (rayHit.collider != null && rayHit.collider == this.GetComponentInChildren<BoxCollider>()) {
                    hitToKnob = true;
                    mouseOffset = _knobTr.position - mousePosWorld;
                    startPos = mousePosWorld;
                }
            } else if (InputS.GetMouseButtonUp(0) && hitToKnob) {
                hitToKnob = false;
                var newState = _toggleState;
                // Example with travel 40 and height 40: midPoint = 20 − 12 = 8. From Off,
                // releasing with the knob past −8 switches to On; from On, releasing below 8
                // switches to Off. A tap that moves less than 0.1 flips the state either way.
                // Unknown matches neither branch, so it stays put.
                var midPoint = 0.5f * _toggleWidth - 0.3f * _size.y; //смещение ползунка от центра, чтобы считать переход за действие, а не остановку в центре
                var deltaMove = (mousePosWorld - startPos).magnitude;
                if (_toggleState == States.Off) {
                    if (_knobTr.localPosition.x > -midPoint || deltaMove < 0.1f) newState = States.On;
                }
                if (_toggleState == States.On) {
                    if (_knobTr.localPosition.x < midPoint || deltaMove < 0.1f) newState = States.Off;
                }

                // The time scales with the knob's distance from the nearer end. At x = 10 with
                // half travel 20, it is 0.5 × 0.3 × (1 − 0.5) = 0.075 s.
                var timeBack = 0.5f * _togglingDuration * (1 - Mathf.Abs(_knobTr.localPosition.x / (_toggleWidth * 0.5f)));
                if (newState != _toggleState) {
                    SetState(newState, timeBack);
                } else {
                    // (x − y)/2 equals _toggleWidth/2, so this returns the knob to the end for its
                    // current state.
                    _knobTr.DOLocalMoveX((_size.x / 2 - _size.y / 2) * (int) _toggleState, timeBack);
                }
            }

            // While held, the knob x follows the pointer. Past an end, it is clamped and the state
            // switches with zero duration, so callbacks come before release. The later release
            // then finds the knob already at the new end and keeps that state.
            if (hitToKnob) {
                var pos1 = _knobTr.position;
                pos1.x = mousePosWorld.x + mouseOffset.x;
                _knobTr.position = pos1;
                if (Mathf.Abs(_knobTr.localPosition.x) > _toggleWidth / 2) {
                    pos1 = _knobTr.localPosition;
                    pos1.x = Mathf.Sign(pos1.x) * _toggleWidth / 2;
                    _knobTr.localPosition = pos1;
                    SetState(_knobTr.localPosition.x > 0 ? States.On : States.Off, 0);
                }
            }
        }

        /// <summary>
        /// Kills the knob and color tweens so they don't keep running after the toggle is
        /// destroyed.
        /// </summary>
        private void OnDestroy() {
            if (_knobTr != null) {
                _knobTr.DOKill();
                colorTw.Kill(false);
            }
        }
    }
}
