/*
 * Represents a clickable crystal. When it is collected, it reports its score, local x position and
 * index to a single subscribed callback. It then plays a sound and spins while flying toward the
 * top of the screen, and half a second in it adds its score to the shared diamond score panel.
 * Showing, darkening and an optional timed blink set the sliced sprite's alpha, the mesh renderer
 * and the child particle emission. The pause flag freezes this transform's tweens and the blink
 * timers together, and collection comes either from a click or from setting isDone to true.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class CrystalScrt : CyvibexController
    {
        [HideInInspector]
        public int idx;
        /// <summary>
        /// A negative value turns off the blink that otherwise starts whenever isVisible is set to
        /// true.
        /// </summary>
        public float blinking_delay = -1f; //задержка для мигания
        public bool isBlinkingStep = true; //ступенчатое блинкание
        public bool isSetEvent = true;
        public bool isShowScoreOnClick = true; //нужно ли показывать анимацию при клике
        float darkenedValue = 0.6f;


        bool _isDone = false;
        bool _visible;
        /// <summary>
        /// With stepped blinking this is split into blinking_time*2 steps, so each step lasts 0.5;
        /// for example, 1.5 gives 3 steps.
        /// </summary>
        public float blinking_time; //время мигания*100%
        public float defaultScale = 1f;

        public bool isDefEffectOnClick = true;
        private int crystalScore;
        private ParticleSystem pSystem;
        public bool isClickAnim = false;
        /// <summary>
        /// Only one subscriber is kept, and each SubscribeOnCristalClick call replaces the previous
        /// one.
        /// </summary>
        private Action<int, float, int> OnCrystalClick;
        private bool isDisableParticleEffect = false;

        public void SubscribeOnCristalClick(Action<int, float, int> onClick)
        {
            OnCrystalClick = onClick;
        }

        void Awake()
        {
            pSystem = transform.GetComponentInChildren<ParticleSystem>();
        }
        /// <summary>
        /// Присваивает кристалу данный, что он найден
        /// </summary>
        public bool isDone
        {
            get
            {
                return (_isDone);
            }
            set
            {
                // The callback and the effect fire only on the first false-to-true change; setting
                // true again while done only repeats the assignment.
                if (!_isDone == true)
                {
                    if (value == true)
                    {
                        if (OnCrystalClick != null)
                            OnCrystalClick(crystalScore, transform.localPosition.x, idx);

                        if (isDefEffectOnClick)
                            StartCoroutine(EffectCrystal(crystalScore, isShowScoreOnClick));
                    }
                }

                _isDone = value;
            }
        }
        /// <summary>
        /// отключить партиклы
        /// </summary>
        public bool DisableParticleEffect
        {
            set
            {
                isDisableParticleEffect = value;

                // Particles are stopped whichever value is assigned, so assigning false does not
                // restart them.
                if (pSystem != null) pSystem.Stop();
            }
        }
        /// <summary>
        /// This click path marks the crystal done only when the default effect is on; with
        /// isDefEffectOnClick false the callback fires but the crystal stays clickable.
        /// </summary>
        private void SetDone(int itemScore = -1)
        {
            // A value of -1 means the panel receives this crystal's own score.
            if (itemScore == -1)
                itemScore = crystalScore;

            if (OnCrystalClick != null)
                OnCrystalClick(crystalScore, transform.localPosition.x, idx);

            if (isDefEffectOnClick)
            {
                _isDone = true;
                StartCoroutine(EffectCrystal(itemScore, isShowScoreOnClick));
            }
        }
        IEnumerator EffectCrystal(int itemScore, bool isShowDiamondScore = true)
        {
            yield return new WaitForSeconds(0.05f);
            soundControl.PlayRandomAudio(soundControl.notes, "xylophone_");

            if (!isDisableParticleEffect && pSystem != null)
            {
                var main = pSystem.main;
                main.simulationSpace = ParticleSystemSimulationSpace.Local; //if you want the particles to move when you move the object
                var emission = pSystem.emission;
                emission.rateOverTime = 10;
            }
            // The target is half a screen right and half a screen plus 100 up, at z -400; for
            // example, ScreenWidth 1280 and ScreenHeight 720 give (640, 460, -400).
            float mulV = ScreenHeight / 2 + 100;
            float mulH = ScreenWidth / 2 + 0;
            float pDirect = 1;

            transform.DOMove(new Vector3(pDirect * mulH, mulV, -400), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The crystal is hidden only when the 1.5 s move finishes, while the 2 s rotation
                // may still be running.
                SetVisible(false);
                if (!isDisableParticleEffect && pSystem != null)
                    pSystem.Stop();

            });
            transform.DOLocalRotate(new Vector3(0, 0, pDirect * 179), 2, RotateMode.LocalAxisAdd);

            // The score is added half a second into the flight rather than on arrival.
            yield return new WaitForSeconds(0.5f);

            if (DiamondScorePanel.Instance != null & isShowDiamondScore)
                DiamondScorePanel.Instance.AddAdditionalScore(itemScore);
        }

        public void SetSprite(string spriteName)
        {
            var spr = GetComponent<tk2dSlicedSprite>();

            if (spr != null) spr.SetSprite(spriteName);
        }

        public bool isVisible
        {
            get
            {
                return (_visible);
            }
            set
            {
                SetVisible(value);
                if (_visible && blinking_delay >= 0)
                {
                    // Stepped blinking passes blinking_time*2 as the step count; otherwise -1
                    // selects a single particle burst lasting blinking_time.
                    EffectBlink(blinking_delay, blinking_time, isBlinkingStep ? blinking_time*2f : -1);
                }
            }
        }

        void SetVisible(bool value)
        {
            var spr = GetComponent<tk2dSlicedSprite>();

            if (spr != null) spr.color = new Color(1, 1, 1, value ? 1 : 0);

            if (!isDisableParticleEffect && pSystem != null)
            {
                var emission = pSystem.emission;
                emission.enabled = value;
            }

            var meshRenderer = GetComponent<MeshRenderer>();

            if (meshRenderer != null) meshRenderer.enabled = value;


            _visible = value;
        }

        public void SetVisibleDarkened(bool value)
        {
            var spr = GetComponent<tk2dSlicedSprite>();

            // Darkened means grey 0.6 at 0.95 alpha, and undarkening restores opaque white.
            if (spr != null) spr.color = value ? new Color(darkenedValue, darkenedValue, darkenedValue, 0.95f) : new Color(1, 1, 1, 1);

            if (!isDisableParticleEffect && pSystem != null)
            {
                if (value)
                    pSystem.Stop();
                else
                    pSystem.Play();
            }

            _isDarkened = value;
            // Darkening also marks the crystal invisible so OnMouseDownS ignores it, but the mesh
            // renderer is left untouched.
            _visible = value ? false : true;
        }
        bool _isDarkened = false;
        public bool isDarkened { get { return _isDarkened; } }

        public int CrystalScore
        {
            get
            {
                return (crystalScore);
            }
            set
            {
                crystalScore = value;
            }
        }

        bool _pause;

        public void SetPause(bool value)
        {
            if (value)
            {
                // Pausing acts on the tweens that target this transform: the flight, the spin and
                // the punch rotation.
                transform.DOPause();
            }
            else
            {
                transform.DOPlay();
            }
            _pause = value;
        }
        public void EffectBlink(float delay, float timeBlink, float countStep)
        {
            // While particle effects are disabled, neither the punch rotation nor the blink runs.
            if (isDisableParticleEffect) return;

            if (GetComponent<Renderer>() != null)
                transform.DOPunchRotation(new Vector3(0, 0, 90), 3, 10, 1);

            // Any running blink is stopped first, so only one sequence drives the sprite at a
            // time.
            if (EffectBlinkCo != null)
                StopCoroutine(EffectBlinkCo);

            EffectBlinkCo = StartCoroutine(eEffectBlink(delay, timeBlink, countStep));
        }
        Coroutine EffectBlinkCo = null;

        IEnumerator eEffectBlink(float delay, float timeBlink, float countStep)
        {
            Transform parentCrystal = transform.parent;
            // This waits delay in scaled seconds and then counts a further delay of unpaused frame
            // time before blinking starts.
            yield return new WaitForSeconds(delay);

            float elapsedTime = 0;

            while (true)
            {
                if (!_pause)
                    {
                elapsedTime += Time.deltaTime;
                }

                if (elapsedTime >= delay)
                    break;

                yield return null;
            }

            // The blink is skipped if the crystal was hidden or collected during the wait.
            if (!_visible || _isDone) yield break;

            var slSpr = GetComponent<tk2dSlicedSprite>();

            if (countStep > -1 && slSpr != null)
            {
                // Steps alternate between transparent and opaque, starting transparent, with
                // particles stopped while transparent and playing while opaque.
                float timeB = timeBlink / countStep;

                
                bool bBlick = false;
                for (int i = 0; i < countStep; i++)
                {
                    if (slSpr != null) slSpr.color = new Color(1, 1, 1, bBlick ? 1 : 0);
 
                    if (bBlick)
                        {
                            if (pSystem != null)
                                pSystem.Play();
                        }
                        else
                        {
                            if (pSystem != null)
                                pSystem.Stop();
                        }
                    elapsedTime = 0;

                    while (true)
                    {
                        if (!_pause)
                        {
                            elapsedTime += Time.deltaTime;
                        }

                        if (elapsedTime >= timeB)
                            break;

                        yield return null;
                    }
                    bBlick = !bBlick;
                }
                // The sprite is left opaque before the final hide below.
                if (slSpr != null) slSpr.color = new Color(1, 1, 1, 1);
            }
            else
            {
                if (pSystem != null)
                    pSystem.Play();
                yield return new WaitForSeconds(timeBlink);
            }


            yield return new WaitForSeconds(0.05f);

            if (pSystem != null)
                pSystem.Stop();

            // Both branches end with the crystal hidden, so a crystal that is not collected
            // disappears after blinking.
            SetVisible(false);

            EffectBlinkCo = null;
        }
        protected override void OnMouseDownS()
        {
            // A click counts only when the object's name contains almaz and the crystal is
            // visible, not darkened and not yet done.
            if (this.name.IndexOf("almaz") > -1 && !isDarkened && !isDone && isVisible)
            {
                SetDone();
            }
        }




    }

}
