/*
 * Adds a LineRenderer to a given GameObject and sets it up from a list of local-space points with
 * either one flat colour or a gradient. The public DrawLine overloads and DrawCircle all go
 * through _DrawLine, which sets the widths, cap and corner vertices, a new Sprites/Default
 * material and disables shadows and motion vectors. The colour-list overloads then replace the
 * flat colour with a Gradient built by _CreateGradient. Each call adds another component and
 * creates another material on the instance.
 */
using System.Collections.Generic;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.Utils
{
    public class DrawingUtils : MonoBehaviour
    {
        /// <summary>
        /// Passes through unchanged; a negative endWidth, the default, makes the line as wide at
        /// the end as at the start.
        /// </summary>
        public static LineRenderer DrawLine(GameObject instance, List<Vector3> linePosList, Color lineColor
                                            , float startWidth = 10, float endWidth = -1)
        {
            return _DrawLine(instance, linePosList, lineColor, startWidth, endWidth);
        }

        /// <summary>
        /// colList[0] supplies the initial colour, so the list must not be empty; with one colour
        /// the line stays flat, and with two or more it gets a gradient with evenly spaced keys.
        /// </summary>
        public static LineRenderer DrawLine(GameObject instance, List<Vector3> linePosList, List<Color> colList
                                            , float startWidth = 10, float endWidth = -1)
        {
            LineRenderer line = _DrawLine(instance, linePosList, colList[0], startWidth, endWidth);

            if( colList.Count < 2 ) return line;
            SetLineColors(line, colList);

            return line;
        }

        /// <summary>
        /// colPosList only takes effect when it has exactly as many entries as colList; otherwise
        /// the keys are evenly spaced.
        /// </summary>
        public static LineRenderer DrawLine(GameObject instance, List<Vector3> linePosList, List<Color> colList, List<float> colPosList
                                            , float startWidth = 10, float endWidth = -1)
        {
            LineRenderer line = _DrawLine(instance, linePosList, colList[0], startWidth, endWidth);

            if( colList.Count < 2 ) return line;
            SetLineColors(line, colList, colPosList);

            return line;
        }


        public static LineRenderer DrawCircle(GameObject instance, float radius, Color color, float width, float rotationDeg = 0)
        {
            List<Vector3> linePosList = new List<Vector3>();
            // More points for larger radii, kept between 6 and 42: radius 10 gives 14 points,
            // radius 1 gives 6, and any radius from 38 up gives 42.
            int num = Mathf.Clamp((int)radius + 4, 6, 42);

            for( int i = 0; i < num; i++ )
            {
                // Spreads the angles over num - 1 steps so the last point lands on 360° and closes
                // the loop onto the first; with 14 points the step is about 27.7°.
                float indexCoeff = i * 360f / (num - 1);
                float angle = Mathf.Deg2Rad * indexCoeff + Mathf.Deg2Rad * rotationDeg;
                // Sin for x and cos for y put angle 0 at (0, radius), and increasing angles go
                // clockwise.
                float x = Mathf.Sin(angle) * radius;
                float y = Mathf.Cos(angle) * radius;
                linePosList.Add(new Vector3(x, y, -0.1f));
            }

            return _DrawLine(instance, linePosList, color, width, width);
        }


        /// <summary>
        /// Two identical keys give a constant gradient that overrides any start and end colours.
        /// </summary>
        public static void SetLineColors(LineRenderer line, Color lineColor)
        {
            List<Color> tpl = new List<Color> { lineColor, lineColor };
            Gradient gradient = _CreateGradient(tpl);
            line.colorGradient = gradient;
        }

        /// <summary>
        /// A colour list longer than eight is trimmed in place, so the caller's list changes too.
        /// </summary>
        public static void SetLineColors(LineRenderer line, List<Color> colList, List<float> colPosList = null)
        {
            line.colorGradient = _CreateGradient(colList, colPosList);
        }


        private static LineRenderer _DrawLine(GameObject instance, List<Vector3> linePosList, Color color
                                            , float startWidth = 10, float endWidth = -1)
        {
            LineRenderer line = (LineRenderer)instance.AddComponent(typeof(LineRenderer));
            line.startWidth = startWidth;
            // A negative endWidth means "same as startWidth".
            line.endWidth = endWidth >= 0 ? endWidth : startWidth;
            line.numCapVertices = 5;
            // Corner vertices only matter where segments meet, which needs more than two points.
            if( linePosList.Count > 2 )
                line.numCornerVertices = 1;

            line.positionCount = linePosList.Count;
            line.SetPositions(linePosList.ToArray());
            // Points are taken relative to the instance's transform, so the line moves with it.
            line.useWorldSpace = false;

            // A white texture and white material tint leave the shader's output equal to the
            // line's vertex colours, so startColor, endColor or the gradient show unchanged.
            var whiteColorTexture = TaskUtils.CreateTexture2x2(Color.white);
            var whiteMaterial = new Material(Shader.Find("Sprites/Default"));
            whiteMaterial.SetTexture("_MainTex", whiteColorTexture);
            whiteMaterial.SetColor("_Color", Color.white);
            line.material = whiteMaterial;
            line.startColor = color;
            line.endColor = color;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            return line;
        }

        private static Gradient _CreateGradient(List<Color> gradientColors, List<float> gradientColorsPos = null)
        {
            Gradient gradient = new Gradient();
            List<GradientColorKey> cs = new List<GradientColorKey>();
            List<GradientAlphaKey> as_ = new List<GradientAlphaKey>();

            // Checked against the count before trimming; when it holds, only the first cnt
            // positions are read.
            bool useCustomPos = (gradientColorsPos != null && gradientColorsPos.Count == gradientColors.Count);

            int cnt = gradientColors.Count;
            // Unity gradients take at most eight colour keys, so any extra colours are dropped.
            int max = 8;
            if( gradientColors.Count > max )
            {
                Debug.Log("Warning! _CreateGradient: number of colors=" + cnt + " reduced to " + max);
                gradientColors.RemoveRange(max, cnt - max);
                cnt = max;
            }

            for( int i = 0; i < cnt; i++ )
            {
                // Evenly spaced times use the count after trimming: three colours give 0, 0.5 and
                // 1, and ten colours trimmed to eight give steps of 1/7.
                cs.Add(new GradientColorKey(gradientColors[i], useCustomPos ? gradientColorsPos[i] : (float)i / (gradientColors.Count - 1)));
                // Alpha keys reuse each colour's own alpha at the same times as the colour keys.
                as_.Add(new GradientAlphaKey(gradientColors[i].a, useCustomPos ? gradientColorsPos[i] : (float)i / (gradientColors.Count - 1)));
            }

            gradient.SetKeys(cs.ToArray(), as_.ToArray());
            return gradient;
        }
    }
}
