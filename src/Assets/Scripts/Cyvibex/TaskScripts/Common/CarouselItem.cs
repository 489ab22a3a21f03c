/*
 * Moves an item along an ellipse inside a carousel, one integer degree at a time. setCircleMotion
 * sets the ellipse radii, speed, start angle and shading, and places the item. After that,
 * RunAnimToAngle animates the item over several frames in LateUpdate, while DragAnimToAngle and
 * SetByAngle move it to an angle at once. Each move adds the change between the last computed
 * ellipse point and the new one to the current local position. Scale, depth and colour depend on
 * how far the angle is from 0, counting 0–180 either way round. Selection, text and colour calls
 * pass through to the SunItemBase given to ItemInit.
 */
using UnityEngine;
using System;

namespace Cyvibex.TaskScripts.Common
{
    public class CarouselItem : SunItemBase
    {
        bool _animCircleMotion;
        float anglePrev = -1;
        int _angle;
        int _sign = 1;
        Vector3 _toLocalPosition;  //Positiona Object at the end of the animation

        Vector3 _targetLocalPosition; //for circle anim
        int _targrtAngle = 0; // for Circle anim
        Vector2 stepA = Vector2.zero; // for Circle anim
        float canimX, canimY; // for Circle anim
        float canimXp, canimYp; // for Circle anim
        float _x_radius, _y_radius;// for Circle anim
        int stepAngleDef;// for Circle anim
        int shift;// for Circle anim
        float preZoom = 1f; // for Circle anim
        float fScaleShiftAnle; // for Circle anim
        float fColorShiftAnle; // for Circle anim
        bool _choiceSingle = false;
        float circlPosZ = 0.0f;
        float depthStepCoef = 0.5f;
        float anim_speedCircle = 1;
        float _angleRemainder = 0f; // fractional degrees carried between frames

        bool _isColorEffect = false;
        bool _isFadeEffect = false;

        /// <summary>
        /// Target of the pass-through overrides and of the colour updates; until ItemInit sets it,
        /// those calls do nothing and the getters return an empty string or false.
        /// </summary>
        SunItemBase sunItem;

        public void ItemInit(SunItemBase item)
        {
            sunItem = item;
        }

        public bool animToCircle
        {
            get
            {
                return _animCircleMotion;
            }
            set
            {
                _animCircleMotion = value;
                // Copies the pending target position at start, so the end of the animation snaps
                // to the position set by RunAnimToAngle.
                if (_animCircleMotion)  // save current Position ower animation
                {
                    _toLocalPosition = _targetLocalPosition;
                }

            }
        }

        void LateUpdate()
        {
            if (_animCircleMotion)
            {
                // Whole degrees are applied, and the fraction carries over to the next frame. For
                // example, speed 90 at 0.016 s per frame gives 1.44: one degree now, 0.44 kept,
                // then 1.88 the next frame.
                float angleStep = anim_speedCircle * Time.deltaTime + _angleRemainder;
                int angleStepInt = (int)angleStep;
                _angleRemainder = angleStep - angleStepInt;
                _angle += angleStepInt * _sign;
                // Wrapping is not modular: stepping past 360 lands on exactly 0, and going below 0
                // lands on 359.
                if (_angle >= 360f)
                {
                    _angle = 0;
                }
                else if (_angle < 0)
                {
                    _angle = 359;
                }

                // When the angle has just passed the target by less than half of stepAngleDef, it
                // snaps onto the target so it is not skipped. Going downward, a target of 0 is
                // compared as 360.
                int angleT = _targrtAngle;
                if (_sign == -1)
                {
                    if (_targrtAngle == 0)
                        angleT = 360;
                    if (_angle < angleT && _angle > angleT - (stepAngleDef / 2))
                        _angle = _targrtAngle;
                }
                else
                {
                    if (_angle > angleT && _angle < (angleT + (stepAngleDef / 2)))
                        _angle = _targrtAngle;
                }

                fCircleMotion(_angle);
                anglePrev = _angle;
                // On arrival the position is set to the stored end position and motion stops.
                // Arriving at 0 in single-choice mode selects the item and turns its colour back
                // to white.
                if (_angle == _targrtAngle)
                {
                    _tr.localPosition = _toLocalPosition;
                    _animCircleMotion = false;
                    if (_targrtAngle == 0)
                    {
                        if (_choiceSingle)
                        {
                            IsSelected = true;
                            if (_isColorEffect || _isFadeEffect)
                            {
                                SetColorEffect(new Color(1f, 1f, 1f, 1f));
                            }
                        }
                    }
                }
            }
        }

        public int Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        public int angleSign
        {
            get
            {
                return _sign;
            }
            set
            {
                _sign = value;
            }
        }

        public Vector3 TargetLocalPosition
        {
            get
            {
                return _targetLocalPosition;
            }
            set
            {
                _targetLocalPosition = value;
            }
        }

        /// <summary>
        /// Must run before any other motion call, because it sets the radii, shift and step angle
        /// those calls use. It also resets the reference point used to work out the next position
        /// change. The centre vCentr is used only here, and later moves are relative to the
        /// position set now.
        /// </summary>
        public void setCircleMotion(int AngleSetPosObj, Vector2 vCentr, float x_radius, float y_radius, float anim_speed,
                                            int stepAngle, int iShift, bool choiceSingle, float scaleMin, 
                                            bool isColorEffect, bool isFadeEffect = false, float colorMin = -1) // fo circle motion
        {
            stepAngleDef = stepAngle;
            _x_radius = x_radius;
            _y_radius = y_radius;
            anim_speedCircle = anim_speed;
            _choiceSingle = choiceSingle;
            shift = iShift;

            _angle = AngleSetPosObj;
            preZoom = 1.2f; // Zooming for single object
            // A negative colorMin means the colour fades at the same rate as the scale shrinks.
            if (colorMin < 0) colorMin = scaleMin;
            // Amount lost per degree away from 0. For example, scaleMin 0.5 at angle 90 gives a
            // scale of 1.2 × (1 − 0.25) = 0.9.
            fScaleShiftAnle = scaleMin / 180f;
            fColorShiftAnle = colorMin / 180f;

            Vector2 o = getPosByAngle(_angle);
            float fX = o.x;
            float fY = o.y;
            _tr.localPosition = new Vector3(vCentr.x + fX, vCentr.y + fY, _tr.localPosition.z);

            _targetLocalPosition = new Vector3(_tr.localPosition.x, _tr.localPosition.y, _tr.localPosition.z);

            circlPosZ = _tr.localPosition.z;
            int angleT = _angle;
            if (angleT > 180) angleT = 360 - angleT;
            _tr.localScale = new Vector3(preZoom * (1f - fScaleShiftAnle * angleT), preZoom * (1f - fScaleShiftAnle * angleT), 1f);
            // Items farther from 0 get a larger z, by half a unit per degree, so at 180 the item
            // sits 90 units deeper than at 0.
            _tr.localPosition = new Vector3(_tr.localPosition.x, _tr.localPosition.y, circlPosZ + (angleT * depthStepCoef));

            _isColorEffect = isColorEffect;
            _isFadeEffect = isFadeEffect;
            SetColorEffectByAngle();

            canimX = fX;
            canimY = fY;

            anglePrev = -1;
            canimXp = canimX;
            canimYp = canimY;
        }

        /// <summary>
        /// The direction comes from _sign, which is set through angleSign or DragAnimToAngle. The
        /// target position is the current position plus the offset from the last computed ellipse
        /// point to dstAngle.
        /// </summary>
        public void RunAnimToAngle(int dstAngle)
        {
            stepA = getDistPosCircle(dstAngle);
            int tmpAngle = dstAngle;
            if (tmpAngle > 180)
            { tmpAngle = 360 - tmpAngle; }

            _targetLocalPosition = new Vector3(_tr.localPosition.x + stepA.x, _tr.localPosition.y + stepA.y, circlPosZ + (tmpAngle * depthStepCoef));
            _targrtAngle = dstAngle;
            animToCircle = true;
        }

        /// <summary>
        /// Jumps to angleA straight away and returns the position change applied this call. It
        /// returns zero when the angle did not change from the last move.
        /// </summary>
        public Vector2 DragAnimToAngle(int angleA, int iSign) //for drag objects in circle
        {
            Vector2 stepF = Vector2.zero;

            if (_angle != angleA)
            {
                stepA = getDistPosCircle(angleA);
                int tmpAngle = angleA;
                if (tmpAngle > 180)
                { tmpAngle = 360 - tmpAngle; }
                _targetLocalPosition = new Vector3(_tr.localPosition.x + stepA.x, _tr.localPosition.y + stepA.y, circlPosZ + (tmpAngle * depthStepCoef));
                _sign = iSign;
                _angle = angleA;

                if (_angle >= 360f)
                {
                    _angle = 0;
                }
            }
            stepF = new Vector2(0, 0);

            if (_angle != anglePrev)
            {
                stepF = fCircleMotion(_angle);
                anglePrev = _angle;
            }
            return stepF;
        }

        public void SetByAngle(int angle)
        {
            _angle = angle;
            if (_angle != anglePrev)
            {
                fCircleMotion(_angle);
                anglePrev = _angle;
            }
        }

        /// <summary>
        /// Works out the ellipse point for the angle, rotated back by shift, and moves the item by
        /// the change from the last point. It also updates scale and depth. The position changes
        /// are added up, so skipping this call for an angle leaves the item out of step with the
        /// ellipse.
        /// </summary>
        private Vector2 fCircleMotion(float iAngle)
        {
            float angle = ((iAngle - shift) * Mathf.PI / 180);
            float xf = _x_radius * Mathf.Cos(angle);
            float yf = _y_radius * Mathf.Sin(angle);
            Vector2 stepF = new Vector2(xf - canimX, yf - canimY);

            canimX = xf;
            canimY = yf;
            canimXp = canimX;
            canimYp = canimY;
            int angleT = (int)iAngle;
            if (angleT > 180) angleT = 360 - angleT;
            _tr.localScale = new Vector3(preZoom * (1f - fScaleShiftAnle * angleT), preZoom * (1f - fScaleShiftAnle * angleT), 1f);

            _tr.localPosition = new Vector3(_tr.localPosition.x + stepF.x, _tr.localPosition.y + stepF.y, circlPosZ + angleT * depthStepCoef);
            // Recolours only when _angle differs from anglePrev; callers set anglePrev after this
            // returns.
            if (_angle != anglePrev)
            {
                SetColorEffectByAngle();
            }

            return stepF;
        }

        /// <summary>
        /// Gives the change from the last point set by fCircleMotion to the point for iAngle,
        /// without moving anything.
        /// </summary>
        private Vector2 getDistPosCircle(float iAngle)
        {
            float angle = ((iAngle - shift) * Mathf.PI / 180);
            float xf = _x_radius * Mathf.Cos(angle);
            float yf = _y_radius * Mathf.Sin(angle);
            return new Vector2(xf - canimXp, yf - canimYp);
        }

        private Vector2 getPosByAngle(float iAngle)
        {
            float angle = ((iAngle - shift) * Mathf.PI / 180);
            float xf = _x_radius * Mathf.Cos(angle);
            float yf = _y_radius * Mathf.Sin(angle);
            return new Vector2(xf, yf);
        }


        /// <summary>
        /// Rounds half away from zero: myRound(-2.345, 2) gives floor(234.5 + 0.5) = 235, so −2.35.
        /// </summary>
        public double myRound(double value, int digits)
        {
            double mult = Math.Pow(10.0, digits);
            double rounded = Math.Floor(Math.Abs(value) * mult + 0.5);
            return Math.Sign(value) * rounded / mult;
        }

        public void SetColorEffectByAngle()
        {
            int angleT = _angle;

            if (angleT > 180) angleT = 360 - angleT;
            if (_isColorEffect || _isFadeEffect)
            {
                float fColor = 1f - fColorShiftAnle * angleT;
                // With fading on, items more than 95 degrees from 0 become fully transparent and
                // black.
                if (_isFadeEffect && angleT > 95) fColor = 0;
                if (sunItem != null)
                {
                    sunItem.SetColorEffect(new Color(fColor, fColor, fColor,  _isFadeEffect ? fColor : 1f));
                }
            }
        }

        /// <summary>
        /// Angle from 0 counted either way round, so 270 gives 90.
        /// </summary>
        public int GetAngleItem()
        {
            int angleT = _angle;

            if (angleT > 180) angleT = 360 - angleT;
            return angleT;
        }

        public override void EffectOnSelect(bool isSelect)
        {
            if (sunItem != null)
            {
                sunItem.EffectOnSelect(isSelect);
            }
        }

        public override void SetColorEffect(Color color)
        {
            if(sunItem != null)
            { 
                sunItem.SetColorEffect(color);
            }
        }

        public override string Text
        {
            get
            {
                if (sunItem != null)
                    return sunItem.Text;
                else
                    return "";
            }
            set
            {
                if (sunItem != null)
                    sunItem.Text = value;
            }
        }
        public override bool IsSelected
        {
            get
            {
                if (sunItem != null)
                    return sunItem.IsSelected;
                else
                    return false;
            }
            set
            {
                if (sunItem != null)
                    sunItem.IsSelected = value;
            }
        }
    }
}
