/*
 * Paints round-capped strokes onto the texture of an object whose collider name contains "goPic",
 * but only on pixels that share the alpha of the pixel first clicked. On a left press, Update
 * raycasts and stores the hit transform and texture. In Paint mode it also converts the pointer to
 * texture-pixel coordinates and paints a first segment. While the button is held, each world-space
 * move larger than 10 units recomputes that position and calls Brush with the previous and current
 * points; release clears this state. Brush passes each segment to PaintLine, which tests every
 * covered pixel's distance to the segment through NearestPointStrict, writes the block back, and
 * lets Brush upload it.
 */
using UnityEngine;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using DrawMode = Cyvibex.Utils.ColorUtils.DrawMode;

namespace Cyvibex.TaskScripts
{
    public class testPaintBrash : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            // Paint is the only mode that paints, both on press and while dragging; PaintC only
            // records the alpha, and the other modes do nothing on press.
            drawMode = DrawMode.Paint;//первоначально режим только закрашивания
        }

        // Update is called once per frame
        Vector3 posMouse = Vector3.zero;
        /// <summary>
        /// Pointer in world space, recomputed at the start of every Update.
        /// </summary>
        Vector3 posMouseWorld = Vector3.zero;
        /// <summary>
        /// Texture-pixel position of the previous stroke point; zero means there is no previous
        /// point, which Brush turns into a single dot.
        /// </summary>
        Vector2 preDragV = Vector2.zero;

        /// <summary>
        /// Colour used for every stroke.
        /// </summary>
        Color selColor = Color.green;
        void Update()
        {
            posMouse = InputS.mousePosition;
            posMouseWorld = Camera.main.ScreenToWorldPoint(posMouse);
            //Если нажата мышка
            if (Input.GetMouseButtonDown(0) && !bmdown)
            {
                // The press is handled only while bmdown is false; button up clears it.
                bmdown = true;
                                                     //определяем чем нажата мышка 
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(posMouse), 1000);

                if (hits.Length > 0)
                {
                    foreach (RaycastHit hit in hits)
                    {
                        // Every hit whose collider name contains goPic is handled in turn, so when
                        // several such objects are under the pointer the last one processed
                        // becomes the selection; RaycastAll does not sort its hits by distance.
                        if (hit.collider.name.IndexOf("goPic") > -1)
                        {
                            selObjPng = hit.collider.transform;
                            //сдвиг закраски меняется в зависимости от того, куда сместили холст 
                            texShiftX = selObjPng.GetComponent<MeshCollider>().bounds.size.x / 2 - selObjPng.position.x;
                            texShiftY = selObjPng.GetComponent<MeshCollider>().bounds.size.y / 2 + selObjPng.position.y;
                            text2d = hit.collider.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
                            Vector2 pix = hit.textureCoord;
                            // textureCoord from 0 to 1 scaled to pixels, e.g. u 0.25 on a
                            // 1024-wide texture gives x 256; tmpC is the colour at that pixel.
                            clickPos = new Vector2((int)(pix.x * text2d.width), (int)(pix.y * text2d.height));
                            Color32 tmpC = text2d.GetPixel((int)clickPos.x, (int)clickPos.y);
                            switch (drawMode)
                            {
                                case DrawMode.None:
                                    break;
                                case DrawMode.Wizard:
                                    break;
                                case DrawMode.Fill:
                                    break;
                                case DrawMode.FloodFill:
                                    break;
                                case DrawMode.Erase:
                                    break;
                                case DrawMode.Print:
                                    break;
                                case DrawMode.Paint:
                                    // Alpha byte (0–255) of the clicked pixel; PaintLine only
                                    // paints pixels whose alpha equals it, which keeps the stroke
                                    // inside the clicked area.
                                    paintAlfa = tmpC.a;
                                    // Sum of the pointer's world position, the parent's local x or
                                    // the object's local y, and half the collider size; it stays
                                    // fixed for the whole drag.
                                    texShiftX = posMouseWorld.x + selObjPng.parent.localPosition.x + selObjPng.GetComponent<MeshCollider>().bounds.size.x / 2;
                                    texShiftY = posMouseWorld.y + selObjPng.localPosition.y + selObjPng.GetComponent<MeshCollider>().bounds.size.y / 2;
                                    mouseDragStartedPosX = posMouseWorld.x;
                                    mouseDragStartedPosY = posMouseWorld.y;
                                    dragAreaShiftPosX = posMouseWorld.x - transform.position.x;
                                    dragAreaShiftPosY = posMouseWorld.y - transform.position.y;

                                    // posMouseWorld minus dragAreaShiftPos reduces to this
                                    // object's own position, so the pointer only enters dragEndV
                                    // through texShift. Example: object at the origin, zero local
                                    // offsets, collider 10 wide, pointer x -5, scale 0.01 gives (0
                                    // + (-5 + 0 + 5)) / 0.01 = 0, the left edge of the texture.
                                    Vector2 tmpV = new Vector2(posMouseWorld.x - dragAreaShiftPosX, posMouseWorld.y - dragAreaShiftPosY);
                                    dragEndV.x = (tmpV.x + texShiftX) / selObjPng.transform.localScale.x;
                                    dragEndV.y = (tmpV.y + texShiftY) / selObjPng.transform.localScale.y;
                                    // A previous point one pixel away diagonally makes the first
                                    // Brush call draw a short segment.
                                    preDragV = dragEndV+new Vector2(1,1);
                                    Brush(dragEndV, preDragV, selColor, paintAlfa);
                                    // Enables drag painting in Update until the button is
                                    // released.
                                    isBrash = true;
                                    break;
                                case DrawMode.PaintC:
                                    // Drag painting below calls Brush only in Paint mode, so
                                    // PaintC changes just the stored alpha and the drag flag.
                                    paintAlfa = tmpC.a;
                                    isBrash = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }


                }
                // These values are set again after the hit loop for every press, including one
                // that hits nothing, so the 10-unit drag test measures from the press point.
                mouseDragStartedPosX = posMouseWorld.x;
                mouseDragStartedPosY = posMouseWorld.y;

                dragAreaShiftPosX = posMouseWorld.x - transform.position.x;
                dragAreaShiftPosY = posMouseWorld.y - transform.position.y;
            }
            // Release resets both stroke points to zero, so the next stroke starts as a dot
            // instead of joining the last one.
            if (Input.GetMouseButtonUp(0))
            {
                bmdown = false;
                isBrash = false;
                preDragV = Vector2.zero;
                dragEndV = Vector2.zero;
            }
            // This block also runs in the press frame, where it replaces the +1,+1 previous point
            // with dragEndV.
            if (isBrash)
            {
                //определяем скорость и движение мышки
                mouseDragShiftX = mouseDragStartedPosX - posMouseWorld.x;
                // The shift is the start minus the current pointer in world units; nothing is
                // drawn until it exceeds 10 on either axis, after which the start moves to the
                // current pointer.
                mouseDragShiftY = mouseDragStartedPosY - posMouseWorld.y;
                if (mouseDragShiftX > 10 || mouseDragShiftX < -10 || mouseDragShiftY > 10 || mouseDragShiftY < -10)
                {
                    Vector2 tmpV = new Vector2(posMouseWorld.x - dragAreaShiftPosX, posMouseWorld.y - dragAreaShiftPosY);
                    // Same conversion as on press. texShift is fixed for the drag, so the result
                    // follows this object's position and the selected object's scale.
                    dragEndV.x = (tmpV.x + texShiftX) / selObjPng.transform.localScale.x;
                    dragEndV.y = (tmpV.y + texShiftY) / selObjPng.transform.localScale.y;
                    if (drawMode == DrawMode.Paint)
                        Brush(dragEndV, preDragV, selColor, paintAlfa);
                    mouseDragStartedPosX = posMouseWorld.x;
                    mouseDragStartedPosY = posMouseWorld.y;
                }
                // Stored every frame so the next Brush call continues from the latest point.
                preDragV = dragEndV;
            }
        }
        #region рисуем мышкой по экрану в реальном времени
        bool bmdown;//нажата ли кнопка мыши

        DrawMode drawMode;

        Vector2 dragStartV = Vector2.zero;
        Vector2 dragEndV = Vector2.zero;

        /// <summary>
        /// Padding around the segment in pixels; PaintLine sets it to rad.
        /// </summary>
        float extent;//малый прямоугольник закраски в битовой карте
        /// <summary>
        /// Block copy of the covered rectangle, indexed y * w + x.
        /// </summary>
        Color[] pixels;//цвет закрашенных битов в битовой карте
        /// <summary>
        /// Compared against squared distances, so no square root is needed per pixel.
        /// </summary>
        float sqrRad2;//квадрат радиуса закраски
        Vector2 center;
        float dist;
        /// <summary>
        /// World-space offset added before dividing by the selected object's scale.
        /// </summary>
        float texShiftX;
        float texShiftY;
        /// <summary>
        /// World pointer at the press or at the last accepted move; the 10-unit drag test measures
        /// from it.
        /// </summary>
        float mouseDragStartedPosX;
        float mouseDragStartedPosY;
        /// <summary>
        /// Pointer minus this object's position at the press.
        /// </summary>
        float dragAreaShiftPosX;
        float dragAreaShiftPosY;
        float mouseDragShiftX;
        float mouseDragShiftY;
        int paintAlfa;
        bool isBrash = false;

        /// <summary>
        /// Texture of the selected object; Brush and PaintLine read and write it, so a press must
        /// select an object before anything is painted.
        /// </summary>
        Texture2D text2d;
        Vector2 clickPos;
        Transform selObjPng;

        /// <summary>
        /// Chooses which sub-pixel offset pattern Sample returns.
        /// </summary>
        Samples NumSamples=Samples.Samples4;
        private enum Samples
        {
            None,
            Samples2,
            Samples4,
            Samples8,
            Samples16,
            Samples32,
            RotatedDisc
        }

        /// <summary>
        /// Paints one segment from p1 to p2, in texture pixels, and uploads the texture; if p2 is
        /// zero there is no previous point, so p1 is used for both ends.
        /// </summary>
        void Brush(Vector2 p1, Vector2 p2, Color color, int paintAlfa)
        {
            if (p2 == Vector2.zero)//если  только началось рисование, то линию от начала у конца не рисуем, а рисуем точку
                p2 = p1;
            // A radius of 60 with PaintLine's rad + 1 test makes each segment a capsule about 122
            // pixels across.
            PaintLine(p1, p2, 60, color, 2, paintAlfa);

            // Uploads once per segment without recomputing mipmaps.
            text2d.Apply(false);//записать биты на отображаемую 

        }

        /// <summary>
        /// Returns a weight between 0 and 1 that falls with distance: 360 to the power
        /// -((distance/inRadius)^2.5 + 0.01). At distance 0 that is about 0.943; at distance equal
        /// to inRadius it is about 0.0026.
        /// </summary>
        float GaussFalloff(float distance, float inRadius)
        {

            return Mathf.Clamp01(Mathf.Pow(360f, -Mathf.Pow(distance / inRadius, 2.5f) - 0.01f));

        }

        /// <summary>
        /// Returns sample points for pixel p in the pattern chosen by NumSamples, each one p plus a
        /// fractional offset.
        /// </summary>
        Vector2[] Sample(Vector2 p)
        {

            switch (NumSamples)
            {
                case Samples.None:
                    return new Vector2[] { p + new Vector2(0.5f, 0.5f) };

                case Samples.Samples2:
                    return new Vector2[] { p + new Vector2(0.25f, 0.5f), p + new Vector2(0.75f, 0.5f) };

                // Four points halfway from the pixel centre toward each edge.
                case Samples.Samples4:
                    return new Vector2[] { p + new Vector2(0.25f, 0.5f), p + new Vector2(0.75f, 0.5f), p + new Vector2(0.5f, 0.25f), p + new Vector2(0.5f, 0.75f) };

                case Samples.Samples8:
                    return new Vector2[] { p + new Vector2(0.25f, 0.5f), p + new Vector2(0.75f, 0.5f), p + new Vector2(0.5f, 0.25f), p + new Vector2(0.5f, 0.75f), p + new Vector2(0.25f, 0.25f), p + new Vector2(0.75f, 0.25f), p + new Vector2(0.25f, 0.75f), p + new Vector2(0.75f, 0.75f) };

                case Samples.Samples16:
                    return new Vector2[] { p + new Vector2(0.000f, 0.000f), p + new Vector2(0.300f, 0.000f), p + new Vector2(0.700f, 0.000f), p + new Vector2(1.000f, 0.000f), p + new Vector2(0.000f, 0.300f), p + new Vector2(0.300f, 0.300f), p + new Vector2(0.700f, 0.300f), p + new Vector2(1.000f, 0.300f), p + new Vector2(0.000f, 0.700f), p + new Vector2(0.300f, 0.700f), p + new Vector2(0.700f, 0.700f), p + new Vector2(1.000f, 0.700f), p + new Vector2(0.000f, 1.000f), p + new Vector2(0.300f, 1.000f), p + new Vector2(0.700f, 1.000f), p + new Vector2(1.000f, 1.000f) };

                case Samples.Samples32:
                    return new Vector2[] { p + new Vector2(0.0f, 0.0f), p + new Vector2(1.0f, 0.0f), p + new Vector2(0.0f, 1.0f), p + new Vector2(1.0f, 1.0f), p + new Vector2(0.2f, 0.2f), p + new Vector2(0.4f, 0.2f), p + new Vector2(0.6f, 0.2f), p + new Vector2(0.8f, 0.2f), p + new Vector2(0.2f, 0.4f), p + new Vector2(0.4f, 0.4f), p + new Vector2(0.6f, 0.4f), p + new Vector2(0.8f, 0.4f), p + new Vector2(0.2f, 0.6f), p + new Vector2(0.4f, 0.6f), p + new Vector2(0.6f, 0.6f), p + new Vector2(0.8f, 0.6f), p + new Vector2(0.2f, 0.8f), p + new Vector2(0.4f, 0.8f), p + new Vector2(0.6f, 0.8f), p + new Vector2(0.8f, 0.8f), p + new Vector2(0.5f, 0.0f), p + new Vector2(0.5f, 1.0f), p + new Vector2(0.0f, 0.5f), p + new Vector2(1.0f, 0.5f), p + new Vector2(0.5f, 0.5f) };

                // Four pixel corners, plus four points at distance 1 from the pixel centre at
                // angles of 15, 75, 195 and 285 degrees.
                case Samples.RotatedDisc:
                    return new Vector2[] { p + new Vector2(0.0f, 0.0f), p + new Vector2(1.0f, 0.0f), p + new Vector2(0.0f, 1.0f), p + new Vector2(1.0f, 1.0f), p + new Vector2(0.5f, 0.5f) + new Vector2(0.258f, 0.965f), p + new Vector2(0.5f, 0.5f) + new Vector2(-0.965f, -0.258f), p + new Vector2(0.5f, 0.5f) + new Vector2(0.965f, 0.258f), p + new Vector2(0.5f, 0.5f) + new Vector2(0.258f, -0.965f) };

                default:
                    return new Vector2[] { new Vector2(0f, 0f) };

            }

        }
        /// <summary>
        /// Paints every pixel whose centre lies within rad + 1 of the from-to segment and whose
        /// alpha byte equals paintAlfa, working on a block copy of the covered rectangle.
        /// </summary>
        void PaintLine(Vector2 from, Vector2 to, float rad, Color col, float hardness, int paintAlfa)
        {
            extent = rad;//размер закраски мышкой по полю
            //малый прямоугольник в битовой карте
            int sy = (int)Mathf.Clamp(Mathf.Min(from.y, to.y) - extent, 0f, text2d.height);
            // The rectangle is the segment's bounding box grown by rad and clamped to the texture.
            // A dot at (100,100) with rad 60 spans 40 to 160 on both axes, a 120×120 block; a dot
            // at (20,20) is cut to 0–80.
            int sx = (int)Mathf.Clamp(Mathf.Min(from.x, to.x) - extent, 0f, text2d.width);

            int ey = (int)Mathf.Clamp(Mathf.Max(from.y, to.y) + extent, 0f, text2d.height);
            int ex = (int)Mathf.Clamp(Mathf.Max(from.x, to.x) + extent, 0f, text2d.width);

            int w = ex - sx;
            int h = ey - sy;

            // Squared test radius: (60 + 1)² = 3721.
            sqrRad2 = (rad + 1) * (rad + 1);
            //цвет  битовой карты в прямоугольнике 
            pixels = text2d.GetPixels(sx, sy, w, h, 0);//берем цвет из отображаемой карты 

            //координаты прямоугольника
            Vector2 wlocator = new Vector2(sx, sy);

            for (int y = 0; y < h; y++)//реальные координаты попиксельно в прямоугольнике в battbit map
            {
                for (int x = 0; x < w; x++)
                {
                    // Pixel centre in texture coordinates. In the (100,100) example, the left
                    // column has centre x 40.5 and distance 59.5, squared 3540.25, which is inside
                    // 3721, so that pixel can be painted.
                    center = new Vector2(x, y) + wlocator + new Vector2(0.5f, 0.5f);
                    dist = (center - NearestPointStrict(from, to, center)).sqrMagnitude;//квадрат расстояния попиксельно из точки в карте

                    if (dist <= sqrRad2)///, центр которой и так равен сегменту from-to, находится близко к вам
                    {
                        // With a full-alpha colour the painted pixel reads back alpha 255, so when
                        // paintAlfa is below 255 it stops matching and is not repainted.
                        if (((Color32)pixels[y * w + x]).a == paintAlfa)//если альфа бита равна альфе выбранной области, то устанавливаем точку с цветом, иначе нет
                        {
                            pixels[y * w + x] = col;//проставляим круглые точки-закраску 
                        }
                    }
                }
            }
            // Writes the block back to the same rectangle; Brush uploads it afterward.
            text2d.SetPixels((int)wlocator.x, (int)wlocator.y, w, h, pixels);//симулим прямоугольник  на отображающую картинку 

        }
        /// <summary>
        /// Returns the point on the segment from lineStart to lineEnd that is closest to point, by
        /// projecting onto the segment's direction and clamping.
        /// </summary>
        Vector2 NearestPointStrict(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
        {
            Vector2 dir = lineEnd - lineStart;//геометрическая разница между начальной и конечной точками
            Vector2 nDir = Vector3.Normalize(dir);//нормализованное направление от начальной к конечной точке
            // For a non-zero segment nDir has length 1, so the divisor is 1 and t is the distance
            // along the segment. From (0,0) to (10,0) with point (15,3), t is 15, clamped to 10,
            // giving the nearest point (10,0).
            float t = Vector2.Dot(point - lineStart, nDir) / Vector2.Dot(nDir, nDir);
            return lineStart + Mathf.Clamp(t, 0f, dir.magnitude) * nDir;
        }

        #endregion


        #region перемещаем битовую карту по битовому полю в реальном времени

        /// <summary>
        /// Stamps brushTexture's non-white pixels onto originalTexture centred on posB, only over
        /// pixels whose alpha byte is 1, then uploads once.
        /// </summary>
        void PaintBrushH(Texture2D brushTexture, Texture2D originalTexture, Vector2 posB, Color paintColor)
        {

            Color32[] pixelsB = brushTexture.GetPixels32();
            int w = brushTexture.width;
            int h = brushTexture.height;
            for (int i = 0; i < pixelsB.Length; i++)
            {
                // Row-major index: i = 130 in a 64-wide brush is column 2, row 2, written at posB
                // offset by 2 - 32 = -30 on both axes.
                int x = i % w;
                int y = i / w;
                if (pixelsB[i] != Color.white)
                {
                    // A pixel painted with an opaque colour reads back alpha 255 and is skipped by
                    // later stamps.
                    if (((Color32)originalTexture.GetPixel((int)posB.x + x - w / 2, (int)posB.y + y - h / 2)).a == 1)
                    {
                        originalTexture.SetPixel((int)posB.x + x - w / 2, (int)posB.y + y - h / 2, paintColor);
                    }
                }
            }
            originalTexture.Apply(false);
        }
        #endregion
    }
}
