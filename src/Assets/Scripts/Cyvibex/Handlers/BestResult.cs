/*
 * Builds and lays out a small clickable widget that shows a counter with a diamond icon, a
 * best-result string, or both, on a transparent button background. Init creates the sprite and
 * button, stores the flags and calls CreateObj, which builds the child objects once. From then on,
 * every change to flags or text goes through FitObjects. FitObjects re-measures the texts and
 * recomputes sizes and positions for one of three layouts: inline, side by side, or stacked. Parts
 * are hidden by shrinking their parent transform rather than by removing them, and IncreaseCounter
 * animates the counter text over time through a coroutine.
 */
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using UnityEngine;

namespace Cyvibex.Handlers
{
    public class BestResult : CyvibexController
    {
        /// <summary>
        /// Members share bits: BestResultAtSide and Inline both contain the ShowBestResult bit, so
        /// HasFlag on either succeeds only when ShowBestResult is also set, and clearing
        /// ShowBestResult makes both of them test false as well. CounterDefault is ShowCounter plus
        /// ShowDiamond.
        /// </summary>
        [Flags]
        public enum Flag
        {
            None = 0,
            ShowBestResult = 0x1,
            // right after ShowBestResult value, so bitwise expression returns true for two flags (ShowBestResult and BestResultAtSide) in Setter
            BestResultAtSide = 0x10 | ShowBestResult,
            ShowCounter = 0x100,
            ShowDiamond = 0x1000,
            CounterDefault = ShowDiamond | ShowCounter,

            Inline = 0x10000 | ShowBestResult,
            SwitchViewOnClick = 0x20,
        }

        /// <summary>
        /// Init writes this field directly rather than through Flags, because the setter calls
        /// FitObjects, which needs the child objects that CreateObj has not made yet.
        /// </summary>
        Flag _flags;

        public BestResult.Flag Flags
        {
            get
            {
                return _flags;
            }

            set
            {
                // A relayout happens only on a real change, so assigning the current value does
                // nothing.
                if (_flags != value)
                {
                    _flags = value;
                    FitObjects();
                }
            }
        }

        /// <summary>
        /// The background size scaled by the x scale for both axes, or zero while no background
        /// exists.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                if (back != null)
                    return back.Size * transform.localScale.x;

                return Vector2.zero;
            }
        }

        public string CounterText
        {
            set
            {
                if (_counter != null)
                {
                    _counter.text = value;
                    FitObjects();
                }
            }
        }

        public Color CounterColor
        {
            get
            {
                return _counter.color;
            }
            // Also tints the divider line, but the next FitObjects call sets the line to the
            // best-result color again.
            set
            {
                if (_counter != null)
                {
                    _counter.color = value;
                    line.Color = _counter.color;
                }
            }
        }

        public string BestResultText
        {
            set
            {
                if (_bestResult != null)
                {
                    _bestResult.text = value;
                    FitObjects();
                }
            }
        }

        public Color BestResultColor
        {
            get
            {
                return _bestResult.color;
            }
            set
            {
                if (_bestResult != null)
                    _bestResult.color = value;
            }
        }

        public Color BackColor
        {
            set
            {
                if (back != null)
                {
                    back.Color = value;
                }
            }
        }

        /// <summary>
        /// Shared by all instances; Inline mode uses brFontSize + 5 for both texts.
        /// </summary>
        static int counterFontSize = 50;
        static int brFontSize = 20;

        static Vector2 diamondSize = new Vector2(42, 42);
        static float lineWidth = 0.1f * CyvibexController.padding;

        ISunText _counter;
        ISunText _bestResult;

        SunSprite diamond;
        SunSprite back;
        SunSprite line;

        /// <summary>
        /// Parents of the counter group (text and diamond) and of the best-result text; FitObjects
        /// hides a group by scaling its parent to nearZeroVector.
        /// </summary>
        Transform counterTr;
        Transform brTr;

        public static BestResult Init(string counterText = "", string bestResultText = "", BestResult.Flag flags = BestResult.Flag.CounterDefault, Action<BestResult.Flag> OnClick = null)
        {
            // Inline mode anchors the background sprite at its middle-right instead of its centre.
            var brTextAnchor =
                (flags.HasFlag(Flag.Inline)) ?
                TaskUtils.Anchor.MiddleRight :
                TaskUtils.Anchor.MiddleCenter;

            var go =
                SunSprite.CreateSpriteFromCollection("BestResult",
                                                    objectsTrf, new Vector2(100, 100), "ButtonIconCollection",
                                                    "button2", true, false, 0.5f, 0.5f, brTextAnchor).gameObject;

            var btn = go.AddComponent<ButtonS>();
            btn.SetNotScaleOnClick = true;
            var br = go.AddComponent<BestResult>();
            br._flags = flags;

            br.back = br.GetComponent<SunSprite>();
            // The background still defines Size and the layout but is drawn fully transparent
            // until BackColor is set.
            br.BackColor = Color.clear;

            br.CreateObj(counterText, bestResultText);

            // The view is switched before OnClick runs, so the callback receives the flags as they
            // are after the switch.
            btn.SubscribeOnButtonClick((int n) =>
            {
                if (br.Flags.HasFlag(Flag.SwitchViewOnClick))
                    br.SwitchView();

                if (OnClick != null)
                    OnClick(br.Flags);
            });

            return br;
        }

        /// <summary>
        /// Cycles the visible parts on each click: both, then best result only, then counter with
        /// diamond only, then both again. Each Flags assignment triggers a relayout, so the middle
        /// branch lays out twice. Flags with neither part shown match no branch and stay unchanged.
        /// </summary>
        void SwitchView()
        {
            if (Flags.HasFlag(Flag.ShowBestResult) && Flags.HasFlag(Flag.ShowCounter))
                Flags &= ~Flag.CounterDefault;
            else if (Flags.HasFlag(Flag.ShowBestResult))
            {
                Flags |= Flag.CounterDefault;
                Flags &= ~Flag.ShowBestResult;
            }
            else if (Flags.HasFlag(Flag.ShowCounter))
                Flags |= Flag.ShowBestResult;
        }

        /// <summary>
        /// Counter text and diamond share counterTr so they appear and vanish together; the divider
        /// line is a separate child of the root.
        /// </summary>
        void CreateObj(string counterText, string bestResultText)
        {
            counterTr = new GameObject("CounterTrfm").transform;
            counterTr.SetParent(transform);

            diamond =
                SunSprite.CreateSpriteFromTexture("Diamond", counterTr,
                                                  diamondSize, "Textures/diamond_100", anchor: TaskUtils.Anchor.MiddleCenter);

            _counter = UTextCreate.CreateUiTextGO(counterTr.gameObject, "Counter", true);
            _counter.FontSize(counterFontSize);
            _counter.text = counterText;

            brTr = new GameObject("BRTrfm").transform;
            brTr.SetParent(transform);

            _bestResult = UTextCreate.CreateUiTextGO(brTr.gameObject, "BestResultString", true);
            _bestResult.FontSize(brFontSize + ((_flags.HasFlag(Flag.Inline)) ? 5 : 0));
            _bestResult.text = bestResultText;

            line =
                SunSprite.CreateSpriteFromCollection("line", transform, new Vector2(lineWidth, lineWidth), "ButtonIconCollection",
                                                     "square16x16", false, false, 0f, 1f, TaskUtils.Anchor.MiddleCenter);
            line.Color = _counter.color;
            UnityEngine.Object.Destroy(line.GetComponent<BoxCollider>());

            FitObjects();
        }

        /// <summary>
        /// Recomputes every size and position from the current flags and the texts' preferred
        /// sizes; it relies on CreateObj having built diamond, both texts, line and both group
        /// transforms.
        /// </summary>
        void FitObjects()
        {
            if (_flags.HasFlag(Flag.ShowDiamond))
                diamond.Size = diamondSize;
            else
                diamond.Size = nearZeroVector;

            // Inline sets the diamond to 60% size even when ShowDiamond is clear, and gives the
            // counter the same font size as the inline best result.
            if (_flags.HasFlag(Flag.Inline))
            {
                diamond.Size = diamondSize * 0.6f;
                _counter.FontSize(brFontSize + 5);
            }

            // Shrink-wraps both text boxes to their measured text so the widths used below are the
            // actual text widths.
            _counter.TextContainerSize = new Vector2(_counter.preferredWidth, _counter.preferredHeight);
            _bestResult.TextContainerSize = new Vector2(_bestResult.preferredWidth, _bestResult.preferredHeight);


            var counterW = _counter.TextContainerSize.x + diamond.Size.x + 2 * padding;

            // The counter is shifted left by half of diamond plus padding, and the diamond is
            // placed to its right. Example: text width 60 and diamond 42 give counter x = -(42 +
            // padding)/2 and diamond x = 30, so the diamond's centre lands at half the text width
            // whatever the padding.
            _counter.transf.localPosition = new Vector3(-(diamond.Size.x + padding) / 2, 0, 0);
            diamond.transform.localPosition = new Vector3(_counter.transf.localPosition.x + _counter.TextContainerSize.x / 2 + (padding + diamond.Size.x) / 2, 0, -0.1f);
            _bestResult.transf.localPosition = new Vector3(0, 0, 0);

            // Hidden groups keep their objects; only the scale changes, and the layout code below
            // reads these scales.
            if (_flags.HasFlag(Flag.ShowCounter))
                counterTr.localScale = Vector3.one;
            else
                counterTr.localScale = nearZeroVector;

            if (_flags.HasFlag(Flag.ShowBestResult))
                brTr.localScale = Vector3.one;
            else
                brTr.localScale = nearZeroVector;

            // Inline: the best result sits on the left starting at 0.3 padding, then the divider,
            // then the counter. The counter moves right past the best result only while brTr is
            // not shrunk (scale above 0.01).
            if (_flags.HasFlag(Flag.Inline))
            {
                brTr.localPosition = new Vector3(_bestResult.preferredWidth / 2 + 0.3f * padding, 0, -1);
                counterTr.localPosition = new Vector3(((brTr.localScale.x > 0.01f) ? _bestResult.preferredWidth + 0.4f * padding : 0) + counterW / 2 + 0.3f * padding, 0, -1);

                back.Size = new Vector2(_bestResult.preferredWidth + counterW, Mathf.Max(_counter.preferredHeight, _bestResult.preferredHeight) + padding);

                // Size reads the back.Size just assigned; multiplying by both group scales shrinks
                // the divider whenever either part is hidden.
                line.Size = new Vector2(lineWidth * 2, Size.y * 0.8f) * brTr.localScale.y * counterTr.localScale.y;
                line.transform.localPosition = new Vector3(_bestResult.preferredWidth + 0.3f * padding + 0.4f * padding, 0, -1);
            }
            else if (_flags.HasFlag(Flag.BestResultAtSide))
            {
                // Side by side: myw counts only the visible widths; the counter is left-aligned
                // inside it and the best result right-aligned, one padding in from the edge.
                var myw = counterW * counterTr.localScale.x + _bestResult.preferredWidth * brTr.localScale.x + padding;

                counterTr.localPosition = new Vector3(-myw / 2 + counterW / 2, 0, -1);
                brTr.localPosition = new Vector3(+myw / 2 - _bestResult.preferredWidth / 2 - padding, 0, -1);

                back.Size = new Vector2(myw, _counter.preferredHeight + padding);

                line.Size = new Vector2(lineWidth * 2, Size.y);
                line.transform.localPosition = new Vector3(Size.x / 2 - _bestResult.preferredWidth - padding * 1.5f, 0, -1);
            }
            else
            {
                // Stacked: the height is the sum of the visible text heights plus a quarter
                // padding when both show, clamped to 40..200. For example, heights 60 and 24 with
                // padding 20 give 89.
                var myh = 0f;

                if (_flags.HasFlag(Flag.ShowCounter))
                    myh += _counter.preferredHeight;
                if (_flags.HasFlag(Flag.ShowBestResult))
                    myh += _bestResult.preferredHeight;
                if (_flags.HasFlag(Flag.ShowCounter) && _flags.HasFlag(Flag.ShowBestResult))
                    myh += padding * 0.25f;

                // The width is counterW when that is larger, otherwise the best-result width plus
                // padding.
                back.Size = new Vector2(counterW > _bestResult.preferredWidth ? counterW : _bestResult.preferredWidth + padding,
                                        Mathf.Clamp(myh, 40, 200));

                // The counter is pinned to the top edge and the best result to the bottom edge,
                // raised by half a padding.
                counterTr.localPosition = new Vector3(0, back.Size.y / 2 - _counter.preferredHeight / 2, -1);
                brTr.localPosition = new Vector3(0, -back.Size.y / 2 + _bestResult.preferredHeight / 2 + padding / 2, -1);

                if (_flags.HasFlag(Flag.ShowCounter) && _flags.HasFlag(Flag.ShowBestResult))
                {
                    // The divider spans the width less four paddings and sits a quarter padding
                    // above the best-result text.
                    line.Size = new Vector2(back.Size.x - 4 * padding, lineWidth);
                    line.transform.localPosition = new Vector3(0, brTr.localPosition.y + _bestResult.preferredHeight / 2 + padding / 4, -1);
                }
                else
                    line.Size = nearZeroVector;
            }

            // The divider always ends up in the best-result color, whatever layout ran.
            line.Color = _bestResult.color;
        }

        Coroutine incCo;

        public void IncreaseCounter(int from, int to, float duration, Action callback = null)
        {
            // Stops any running animation first so only one coroutine writes the counter.
            if (incCo != null)
                StopCoroutine(incCo);

            incCo = StartCoroutine(IncreaseCo(from, to, duration, callback));
        }

        /// <summary>
        /// Each frame advances timer and writes ceil(lerp(from, to, timer/duration)); each write
        /// relayouts through CounterText. Mathf.Lerp clamps the fraction, so the last frame shows
        /// exactly to. For example, from 0 to 10 over 1 s shows 4 at timer 0.35. After the loop it
        /// waits one more frame, then runs callback and clears incCo.
        /// </summary>
        IEnumerator IncreaseCo(int from, int to, float duration, Action callback)
        {
            int res, start = from;
            float timer = 0;

            while (timer <= duration)
            {
                timer += Time.deltaTime;
                res = Mathf.CeilToInt(Mathf.Lerp(start, to, timer / duration));
                CounterText = res.ToString();
                yield return null;
            }
            yield return null;

            if (callback != null)
                callback();

            incCo = null;
        }
    }
}
