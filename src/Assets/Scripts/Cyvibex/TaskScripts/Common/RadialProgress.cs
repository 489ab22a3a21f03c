/*
 * Draws a radial fill bar on a quad sized from the parent's BoxCollider or from SetSize.
 * UpdateProgress drives it: the first in-range call builds the quad and material, and each new
 * value sets the fill to progress divided by 100. Between calls, Update moves the fill forward at
 * a slowing rate up to 0.95 so the bar keeps moving. Values below 0, or 100 and above, stop the
 * timer and hide the object.
 */
using UnityEngine;

using Cyvibex.Utils;

namespace Cyvibex.TaskScripts.Common
{
    public class RadialProgress : MonoBehaviour
    {
        private float timeToComplete = 50f;

        /// <summary>
        /// Elapsed timer fraction from 0 to 1; Update advances it only while it is below 1, and
        /// progress values of 10 or more reset it.
        /// </summary>
        private float i = 1f;

        private float currentProgress = -1f;

        private float rate;

        private bool timerEnable;

        private bool bStarted;

        private bool timerIsUsed = true;

        private Vector2 _size;

        private Color _color;

        private Material mat;

        void Awake()
        {
            BoxCollider parentBoxcollider = transform.parent.GetComponent<BoxCollider>();

            if (parentBoxcollider != null)
            {
                _size = parentBoxcollider.size;
            }
            else
                Dbg.LogWarning("Can't get parent size, parent BoxCollider = null");
        }

        /// <summary>
        /// A zero size is ignored, so the size read in Awake is kept.
        /// </summary>
        public Vector2 SetSize
        {
            set
            {
                if (value != Vector2.zero)
                    _size = value;
            }
        }

        public Color SetColor
        {
            set
            {
                _color = value;
            }
        }       

        /// <summary>
        /// Returns without setting bStarted when the size is zero, so the next UpdateProgress call
        /// tries again.
        /// </summary>
        void InitProgress()
        {
            if (_size == Vector2.zero)
            {
                Dbg.LogWarning("Can't Init progress, setteing size = 0");
                return;
            }

            CreateRadialProgress(_size);

            bStarted = true;

            rate = 1f / timeToComplete;

            if (mat != null)
            {                
                FillAmount = 0f;
            }

            i = 0f;

            timerEnable = true;
        }

        void Update()
        {
            if (timerEnable && i < 1.0f && timerIsUsed)
            {
                // With timeToComplete 50 the rate starts at 0.02; once i passes 0.01, each frame
                // takes 0.001 off until the rate is no longer above 0.002, so the creep slows to
                // about a tenth of its first speed.
                i += Time.deltaTime * rate;
                if (i > 0.01f && rate > 0.002f)
                {
                    rate -= 0.001f;
                }

                // Keeps the creep below 0.95 so that only an explicit progress value fills the bar
                // further; with no material the getter returns -1 and the setter does nothing.
                if (FillAmount < 0.95f)
                {
                    FillAmount += Time.deltaTime * rate;
                }
            }
        }

        void TimerStop()
        {
            timerEnable = false;
            rate = 1f / timeToComplete;

            FillAmount = 1f;
            gameObject.SetActive(false);
        }

        public void UpdateProgress(float progress)
        {
            if (progress >= 0f && progress < 100f)
            {
                if (!gameObject.activeSelf)
                    gameObject.SetActive(true);

                if (!bStarted && timerIsUsed)
                    InitProgress();

                // Repeats of the same value are skipped; a value of 40 sets the fill to 0.4, and
                // values of 10 or more restart the timer.
                if (currentProgress != progress)
                {
                    currentProgress = progress;
                    FillAmount = progress / 100f;

                    if (progress >= 10f)
                    {
                        i = 0f;
                        timerEnable = true;
                    }
                }
            }
            else
            {
                TimerStop();
            }
        }

        void CreateRadialProgress(Vector2 size)
        {
            
            Transform MeshT = TaskUtils.CreateSpriteQuad(null, new Vector2(size.x - CyvibexController.padding,
            size.y - CyvibexController.padding), gameObject, "Custom/SimpleRadialProgress").transform;

            MeshT.transform.SetParent(transform);
            MeshT.transform.localScale = Vector3.one;
            MeshT.localPosition = new Vector3(0, 0, -CyvibexController.padding * 0.07f);


            // The material comes from this object's own MeshRenderer, not from the new quad, and
            // Renderer.material gives a per-renderer instance.
            mat = GetComponent<MeshRenderer>().material;

            mat.SetFloat("_Rotation", 270f);

            mat.SetFloat("_IsQuadFill", 1f);
            mat.SetFloat("_IsClockwise", 0f);            

            // An unset colour is all zeros, so both ends of the bar fall back to half-transparent
            // black.
            if(_color == default(Color))
            {
                _color = new Color(0f, 0f, 0f, 0.5f);
            }
            mat.SetColor("_Barmincolor", _color);
            mat.SetColor("_Barmaxcolor", _color);
        }

        float FillAmount
        {
            get
            {
                if (mat != null)
                {
                    return mat.GetFloat("_Fillpercentage");
                }
                else
                {
                    return -1f;
                }
            }
            set
            {
                // Writes are dropped while the timer is off, and values are clamped to the range 0
                // to 1 first.
                if (timerEnable) { 
                    float i = Mathf.Clamp(value, 0, 1);

                    if (mat != null)
                    {
                        mat.SetFloat("_Fillpercentage", i);
                    }
                }
            }
        }


    }
}
