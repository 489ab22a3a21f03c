/*
 * Builds the Unity and tk2d objects that tasks are made of (meshes and textured quads, sliced
 * sprites, panels, masks and overlays, areas sized in screen percents, grids of prefab copies,
 * letter tiles) and adds shuffling and destroy helpers. Most builders share one pipeline.
 * InstantiateArea or InstantiateItem makes the object and adds an ItemAnim, SetAreaSize sizes its
 * sliced sprite and box collider, SetAreaColor tints it, and PlaceItem sets its position together
 * with both ItemAnim positions. Grid layouts take their cell centers from GridPositions, which
 * builds on PositionFromAnchor and the numbering of Anchor. Sprite collections come from
 * SpriteCollectionUtils, and a collection made at runtime must be handed to a parent with
 * SetCreatedCollection before the prefab sprite holding it is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// Builds the objects the tasks and scenes are made of: quads with a texture, tk2d sprites and panels,
    /// overlays, areas in percents of the screen, grids of items, letters; and small helpers around them.
    /// Sizes and positions are in world units (the camera shows ScreenWidth x ScreenHeight units).
    /// </summary>
    public static class TaskUtils
    {
        /// <summary>
        /// Same order as tk2dBaseSprite.Anchor, so one casts to the other.
        /// </summary>
        public enum Anchor
        {
            /// <summary>
            /// Each value is row * 3 + column, with the row counted from the bottom (0 lower to 2
            /// upper) and the column from the left. LowerLeft is 0, MiddleCenter 4 and UpperRight
            /// 8. AnchorToDir, ParseAnchor and AnhorToTextUiAnhor all compute with this numbering,
            /// so the members must keep this order.
            /// </summary>
            LowerLeft,
            LowerCenter,
            LowerRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            UpperLeft,
            UpperCenter,
            UpperRight
        }

        /// <summary>
        /// Transparent black, equal to default(Color). Several builders here treat default(Color)
        /// as meaning that no color was given, so this exact color cannot be asked for through
        /// those parameters.
        /// </summary>
        public static readonly Color colorZero = new Color(0, 0, 0, 0);

        /// <summary>
        /// The 8 neighbour cells of a grid cell, the 4 sides first.
        /// </summary>
        public static readonly Vector2Int[] directions = new Vector2Int[]
        {
            new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0),
            new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 1)
        };

        /// <summary>
        /// The collection that GetCollection looks up for the sprites this class asks for, such as
        /// square16x16, circleR40, panelCircle, panelBorder, checkMark and diamond. When the
        /// resources hold no such collection, GetCollection hands back an empty one and those
        /// sprites have no art.
        /// </summary>
        public const string DefaultCollection = "ButtonIconCollection";
        /// <summary>
        /// The shader CreateMaterial falls back to when no shader name is given or Shader.Find
        /// finds nothing under the given name.
        /// </summary>
        const string DefaultShader = "Unlit/Transparent";

        #region Anchors

        /// <summary>
        /// -1, 0 or 1: where the anchor lies horizontally (x) and vertically (y).
        /// </summary>
        public static Vector2 AnchorToDir(Anchor anchor)
        {
            // The column is i % 3 and the row i / 3, each shifted by -1. UpperRight (8) gives (2 -
            // 1, 2 - 1) = (1, 1), LowerCenter (1) gives (0, -1) and MiddleCenter (4) gives (0, 0).
            int i = (int)anchor;
            return new Vector2(i % 3 - 1, i / 3 - 1);
        }

        /// <summary>
        /// Maps this Anchor onto UnityEngine.TextAnchor. The row is flipped as 2 - i / 3 while the
        /// column i % 3 stays the same.
        /// </summary>
        public static TextAnchor AnhorToTextUiAnhor(Anchor anchor)
        {
            // Worked cases: LowerLeft (0) becomes (2 - 0) * 3 + 0 = 6, which is
            // TextAnchor.LowerLeft. UpperRight (8) becomes 0 * 3 + 2 = 2, which is
            // TextAnchor.UpperRight. MiddleCenter stays 4.
            int i = (int)anchor;
            // TextAnchor runs from UpperLeft down to LowerRight
            return (TextAnchor)((2 - i / 3) * 3 + i % 3);
        }

        /// <summary>
        /// Reads an anchor from text. Null or empty gives MiddleCenter. An enum member name in any
        /// letter case, with surrounding spaces trimmed, gives that member. Anything else is read
        /// by keywords.
        /// </summary>
        static Anchor ParseAnchor(string anchor)
        {
            if (string.IsNullOrEmpty(anchor))
                return Anchor.MiddleCenter;
            Anchor res;
            if (Enum.TryParse(anchor.Trim(), true, out res))
                return res;
            // Keyword fallback: "left" or "right" picks the column, "top" or "upper" and "bottom"
            // or "lower" pick the row, and a missing word keeps the middle. So "top-right" gives 2
            // * 3 + 2 = UpperRight, "left" gives MiddleLeft, and an unknown word gives
            // MiddleCenter.
            string a = anchor.ToLowerInvariant();
            int x = a.Contains("left") ? 0 : a.Contains("right") ? 2 : 1;
            int y = (a.Contains("top") || a.Contains("upper")) ? 2 : (a.Contains("bottom") || a.Contains("lower")) ? 0 : 1;
            return (Anchor)(y * 3 + x);
        }

        /// <summary>
        /// Local position of the center of an item of itemSize anchored inside a box of boxSize centered at zero.
        /// </summary>
        public static Vector2 PositionFromAnchor(Anchor anchor, Vector2 boxSize, Vector2 itemSize)
        {
            // The item moves from the center toward the anchor's side by half the room left over,
            // so its edge meets the box edge. A box of 100 x 50, an item of 20 x 10 and UpperLeft
            // (-1, 1) give (-40, 20). When the item is bigger than the box, the anchored edge
            // still lines up and the item overflows on the opposite side.
            Vector2 dir = AnchorToDir(anchor);
            return new Vector2(dir.x * (boxSize.x - itemSize.x) / 2, dir.y * (boxSize.y - itemSize.y) / 2);
        }

        /// <summary>
        /// The same placement, with the anchor given as text and read by ParseAnchor.
        /// </summary>
        public static Vector2 PositionFromAnchor(string anchor, Vector2 boxSize, Vector2 itemSize)
        {
            return PositionFromAnchor(ParseAnchor(anchor), boxSize, itemSize);
        }

        #endregion

        #region Meshes

        /// <summary>
        /// A quad of width x height centered at zero, uv 0..1.
        /// </summary>
        public static Mesh BuildQuad(float width, float height)
        {
            Mesh mesh = new Mesh();
            mesh.name = "Quad";
            float w = width / 2, h = height / 2;
            // Vertices in the local XY plane at z 0: 0 is lower left, 1 lower right, 2 upper left
            // and 3 upper right.
            mesh.vertices = new Vector3[] { new Vector3(-w, -h, 0), new Vector3(w, -h, 0), new Vector3(-w, h, 0), new Vector3(w, h, 0) };
            // Triangles 0-2-1 and 2-3-1 run clockwise when seen from negative z. Unity draws that
            // as the front face, which matches the normals pointing toward Vector3.back. Reversing
            // the order would turn the face away from a camera on that side.
            mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
            // The UV corners follow the vertices, so the whole texture maps once, upright, onto
            // the quad.
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            mesh.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A quad of width x height whose corners are rounded by roundEdges (0..1 of the half of the smaller side).
        /// </summary>
        public static Mesh BuildRoundedQuad(float width, float height, float roundEdges)
        {
            // Values outside 0..1 are clamped, and 0 falls back to the plain four-vertex quad.
            roundEdges = Mathf.Clamp01(roundEdges);
            if (roundEdges <= 0)
                return BuildQuad(width, height);

            // The radius is a share of half the smaller side. 200 x 100 with roundEdges 0.5 gives
            // r = 50 * 0.5 = 25. With roundEdges 1 the two shorter sides become half circles.
            float r = Mathf.Min(width, height) / 2 * roundEdges;
            // Each corner arc has six segments, which means seven points per corner.
            const int cornerSegs = 6;
            var verts = new List<Vector3>();
            // Vertex 0 is the center of a triangle fan spread over the outline.
            verts.Add(Vector3.zero);
            // The arc centers, each inset by r from its corner, in the order upper right, upper
            // left, lower left, lower right. This order makes the angles below walk the outline
            // counterclockwise.
            Vector2[] centers = {
                new Vector2(width / 2 - r, height / 2 - r), new Vector2(-width / 2 + r, height / 2 - r),
                new Vector2(-width / 2 + r, -height / 2 + r), new Vector2(width / 2 - r, -height / 2 + r) };
            for (int c = 0; c < 4; c++)
            {
                for (int s = 0; s <= cornerSegs; s++)
                {
                    // Corner c sweeps from c * 90 to c * 90 + 90 degrees in 15 degree steps. The
                    // upper right arc goes from 0 degrees (pointing right) to 90 (pointing up).
                    // The next arc starts again at 90 around its own center, so the stretch
                    // between two arcs is a straight side.
                    float a = (c * 90f + s * 90f / cornerSegs) * Mathf.Deg2Rad;
                    verts.Add(new Vector3(centers[c].x + Mathf.Cos(a) * r, centers[c].y + Mathf.Sin(a) * r, 0));
                }
            }
            var tris = new List<int>();
            // n is the number of outline points, 4 * 7 = 28, and the fan has one triangle per
            // outline point.
            int n = verts.Count - 1;
            for (int i = 1; i <= n; i++)
            {
                tris.Add(0);
                // The last triangle closes the outline back to point 1. The order center, next,
                // current is clockwise seen from negative z, as in BuildQuad.
                tris.Add(i == n ? 1 : i + 1);
                tris.Add(i);
            }
            var uv = new Vector2[verts.Count];
            var normals = new Vector3[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                // UVs are the vertex positions mapped linearly from the quad's extents onto 0..1.
                // The texture is therefore cut by the rounded outline, not squeezed into it.
                uv[i] = new Vector2(verts[i].x / width + 0.5f, verts[i].y / height + 0.5f);
                normals[i] = Vector3.back;
            }
            Mesh mesh = new Mesh();
            mesh.name = "RoundedQuad";
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.uv = uv;
            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A circle (fan) of the given segments; uv runs -0.5..0.5 around the center (materials offset it by 0.5).
        /// </summary>
        public static Mesh BuildCircle(int segments, float startAngle, float radius)
        {
            // Fewer than three segments could not enclose an area, so the count is raised to at
            // least 3.
            segments = Mathf.Max(3, segments);
            var verts = new Vector3[segments + 1];
            var uv = new Vector2[segments + 1];
            var normals = new Vector3[segments + 1];
            var tris = new int[segments * 3];
            verts[0] = Vector3.zero;
            uv[0] = Vector2.zero;
            normals[0] = Vector3.back;
            for (int i = 0; i < segments; i++)
            {
                // Outline point i lies at startAngle + 360 * i / segments degrees. With 4 segments
                // and startAngle 45 the points are at 45, 135, 225 and 315 degrees, which forms an
                // axis-aligned square.
                float a = (startAngle + 360f * i / segments) * Mathf.Deg2Rad;
                verts[i + 1] = new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0);
                // The UV stays on a circle of radius 0.5 around (0, 0), whatever the world radius.
                // AddCircleQuad shifts it into 0..1 with a texture offset of 0.5.
                uv[i + 1] = new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f);
                normals[i + 1] = Vector3.back;
                tris[i * 3] = 0;
                // Triangles use the same center, next, current order as the rounded quad, and the
                // last one wraps back to vertex 1.
                tris[i * 3 + 1] = i == segments - 1 ? 1 : i + 2;
                tris[i * 3 + 2] = i + 1;
            }
            Mesh mesh = new Mesh();
            mesh.name = "Circle";
            mesh.vertices = verts;
            mesh.triangles = tris;
            mesh.uv = uv;
            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Scales the mesh's vertices so that its bounds become width x height (around the same center).
        /// </summary>
        public static void ResizeMesh(Mesh mesh, float width, float height)
        {
            if (mesh == null)
                return;
            // The bounds are recalculated first, so the scale comes from the vertices themselves
            // and not from bounds left stale by earlier edits.
            mesh.RecalculateBounds();
            Bounds b = mesh.bounds;
            // An axis of zero size keeps a factor of 1, so a flat mesh is never divided by zero.
            float kx = b.size.x > 0 ? width / b.size.x : 1;
            float ky = b.size.y > 0 ? height / b.size.y : 1;
            Vector3[] verts = mesh.vertices;
            for (int i = 0; i < verts.Length; i++)
            {
                // Each vertex keeps its offset from the bounds center, scaled. With bounds 2 wide
                // centered at x 1 and a target width of 4, kx is 2, so a vertex at x 2 moves to 1
                // + (2 - 1) * 2 = 3. Z is left as it is.
                verts[i].x = b.center.x + (verts[i].x - b.center.x) * kx;
                verts[i].y = b.center.y + (verts[i].y - b.center.y) * ky;
            }
            // mesh.vertices returns a copy of the array, so the edited array has to be assigned
            // back for the change to take effect.
            mesh.vertices = verts;
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Returns the width and height of the axis-aligned box around the points; null or empty
        /// gives zero. For example, (0, 0), (3, 1) and (-1, 2) give (4, 2).
        /// </summary>
        public static Vector2 GetMaxSizeFromVertices(Vector2[] vertices)
        {
            if (vertices == null || vertices.Length == 0)
                return Vector2.zero;
            Vector2 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y));
                max = new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y));
            }
            return max - min;
        }

        /// <summary>
        /// The centroid of a polygon (the average of its points when it has no area).
        /// </summary>
        public static Vector2 GetCenterOfPolygon(Vector2[] points)
        {
            if (points == null || points.Length == 0)
                return Vector2.zero;
            float area = 0, cx = 0, cy = 0;
            // Shoelace sums over each edge p-q, with the last point joining the first. The sum of
            // the cross products is twice the signed area, and the weighted sums are the
            // numerators of the centroid.
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 p = points[i], q = points[(i + 1) % points.Length];
                float cross = p.x * q.y - q.x * p.y;
                area += cross;
                cx += (p.x + q.x) * cross;
                cy += (p.y + q.y) * cross;
            }
            // Fewer than three points, or points on one line, give an area near zero. Dividing by
            // that would blow up, so the plain average of the points is returned instead.
            if (Mathf.Abs(area) < 1e-6f)
            {
                Vector2 sum = Vector2.zero;
                foreach (var p in points)
                    sum += p;
                return sum / points.Length;
            }
            area *= 0.5f;
            // For the square (0,0), (2,0), (2,2), (0,2) the cross products are 0, 4, 4 and 0, so
            // the area is 4 and cx = cy = 24, giving (24 / 24, 24 / 24) = (1, 1). The sign of the
            // area cancels out, so both windings work.
            return new Vector2(cx / (6 * area), cy / (6 * area));
        }

        /// <summary>
        /// Rotates v about the origin, counterclockwise for positive degrees. For example, (1, 0)
        /// rotated by 90 gives about (0, 1).
        /// </summary>
        public static Vector2 RotateVector(Vector2 v, float degrees)
        {
            float a = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        #endregion

        #region Textures

        /// <summary>
        /// A new 2 x 2 RGBA texture of one color, without mipmaps and with clamped wrapping so its
        /// edges do not repeat when stretched. Each call makes a new texture.
        /// </summary>
        public static Texture2D CreateTexture2x2(Color color)
        {
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.SetPixels(new Color[] { color, color, color, color });
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return tex;
        }

        /// <summary>
        /// The texture's shape in one flat color: opaque pixels become dark gray, transparent ones stay transparent.
        /// </summary>
        public static Texture2D GenerateSilhouette(Texture2D texture)
        {
            // A missing texture gives a fully transparent 2 x 2 texture instead of null.
            if (texture == null)
                return CreateTexture2x2(Color.clear);
            // GetPixels needs the source texture to be readable in its import settings; otherwise
            // Unity throws here.
            Color[] px = texture.GetPixels();
            Color shade = new Color(0.3f, 0.3f, 0.3f, 1);
            for (int i = 0; i < px.Length; i++)
            {
                // Only the alpha is kept and every color becomes the same gray, so soft edges keep
                // their partial transparency.
                float a = px[i].a;
                px[i] = new Color(shade.r, shade.g, shade.b, a);
            }
            // The result is a new texture of the same size; the source texture is left unchanged.
            var sil = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            sil.SetPixels(px);
            sil.Apply();
            sil.name = texture.name + "_sil";
            return sil;
        }

        /// <summary>
        /// The flag of a language (Textures/Flags/[code]); the English flag when that one is missing.
        /// </summary>
        public static Texture2D GetLangFlagTexture(string langCode)
        {
            // Codes are lowercased, and null or empty means English.
            string code = string.IsNullOrEmpty(langCode) ? "en" : langCode.ToLowerInvariant();
            var tex = Resources.Load<Texture2D>("Textures/Flags/" + code);
            // A regional code such as "pt-br" falls back to its first two letters, "pt", before
            // falling back to the English flag. Null comes back only when the English flag is
            // missing too.
            if (tex == null && code.Length > 2)
                tex = Resources.Load<Texture2D>("Textures/Flags/" + code.Substring(0, 2));
            if (tex == null)
                tex = Resources.Load<Texture2D>("Textures/Flags/en");
            return tex;
        }

        /// <summary>
        /// Frees the texture shown by the object's renderer (or sprite) and leaves the object without it.
        /// </summary>
        public static void RemoveTexture(GameObject obj)
        {
            if (obj == null)
                return;
            // Goes through every MeshRenderer below obj, including inactive ones, not only the
            // root's.
            foreach (var mr in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (mr.material == null)
                    continue;
                // The texture is taken from the material, cleared from it, then destroyed. Any
                // other object showing the same texture loses it too.
                Texture tex = mr.material.mainTexture;
                mr.material.mainTexture = null;
                if (tex != null)
                    UnityEngine.Object.Destroy(tex);
            }
        }

        #endregion

        #region Quads

        /// <summary>
        /// Makes a new material with the named shader, or with DefaultShader when the name is empty
        /// or not found. It shows the texture with a white tint, which leaves the texture's colors
        /// unchanged.
        /// </summary>
        static Material CreateMaterial(Texture2D texture, string shaderName)
        {
            Shader shader = Shader.Find(string.IsNullOrEmpty(shaderName) ? DefaultShader : shaderName);
            if (shader == null)
                shader = Shader.Find(DefaultShader);
            var mat = new Material(shader);
            mat.mainTexture = texture;
            mat.color = Color.white;
            return mat;
        }

        /// <summary>
        /// A quad (MeshFilter + MeshRenderer) of size showing the texture. Built on obj when given, else on a new object.
        /// </summary>
        public static GameObject CreateSpriteQuad(Texture2D texture, Vector2 size, GameObject obj = null, string shaderName = "")
        {
            // The rounded builder with roundEdges 0, which produces the plain four-vertex quad.
            return CreateSpriteQuadRounded(texture, size, obj, shaderName, 0);
        }

        /// <summary>
        /// Each call gives obj a new mesh and a new material. An existing MeshFilter and
        /// MeshRenderer are reused.
        /// </summary>
        public static GameObject CreateSpriteQuadRounded(Texture2D texture, Vector2 size, GameObject obj = null, string shaderName = "",
                                                         float roundEdges = 0.1f)
        {
            if (obj == null)
                obj = new GameObject(texture != null && !string.IsNullOrEmpty(texture.name) ? texture.name : "SpriteQuad");

            // Missing dimensions come from the texture. Both zero give its pixel size. One zero
            // side is derived from the other through the texture's aspect ratio: a 200 x 100
            // texture with size (0, 50) gets width 50 * 200 / 100 = 100. Without a texture the
            // size is used as given.
            if (size.x == 0 && size.y == 0 && texture != null)
                size = new Vector2(texture.width, texture.height);
            else if (texture != null && texture.height > 0 && size.x == 0)
                size.x = size.y * texture.width / texture.height;
            else if (texture != null && texture.width > 0 && size.y == 0)
                size.y = size.x * texture.height / texture.width;

            var mf = obj.GetComponent<MeshFilter>();
            if (mf == null)
                mf = obj.AddComponent<MeshFilter>();
            mf.mesh = BuildRoundedQuad(size.x, size.y, roundEdges);
            var mr = obj.GetComponent<MeshRenderer>();
            if (mr == null)
                mr = obj.AddComponent<MeshRenderer>();
            mr.material = CreateMaterial(texture, shaderName);
            return obj;
        }

        /// <summary>
        /// A quad filling the screen (as the texture's proportions allow, or stretched) behind the parent's objects.
        /// </summary>
        public static GameObject CreateSpriteInScreen(this GameObject parent, Texture2D texture, Anchor anchor = Anchor.MiddleCenter, bool isFill = false)
        {
            // The width is the screen width. The height is ScreenHeightUnSafe when that is
            // positive, otherwise ScreenHeight.
            Vector2 screen = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe > 0 ? CyvibexController.ScreenHeightUnSafe : CyvibexController.ScreenHeight);
            Vector2 size = screen;
            if (texture != null && texture.width > 0 && texture.height > 0)
            {
                // With a 1080 x 1920 screen and a 540 x 540 texture, kx is 2 and ky about 3.56.
                // Without isFill, k is kx and the quad is 1080 x 1080. With isFill, k is the
                // larger factor, giving about 1920 x 1920, which covers the screen and overflows
                // at the sides.
                float kx = screen.x / texture.width, ky = screen.y / texture.height;
                // fill covers the whole screen, otherwise the texture fits the width
                float k = isFill ? Mathf.Max(kx, ky) : kx;
                size = new Vector2(texture.width * k, texture.height * k);
            }
            GameObject go = CreateSpriteQuad(texture, size, null, "");
            go.name = "ScreenSprite";
            if (parent != null)
                go.transform.SetParent(parent.transform);
            // The anchor places the quad inside the screen box, so a texture shorter than the
            // screen can sit against its top or bottom edge.
            Vector2 pos = PositionFromAnchor(anchor, screen, size);
            // The y is lowered by the controller's objectsPosYoffset, and the local z of 10 sets
            // the quad apart from the parent's objects at lower z.
            go.transform.localPosition = new Vector3(pos.x, pos.y - CyvibexController.objectsPosYoffset, 10f);
            go.transform.localScale = Vector3.one;
            return go;
        }

        /// <summary>
        /// A sliced tk2d sprite per texture (of a collection made of them), named names[i], of sizes[i], under parentObj.
        /// </summary>
        public static GameObject[] CreateTk2dImageObjsFromTextures(GameObject parentObj, string[] names, Vector2[] sizes, Texture2D[] textures,
                                                                   bool isCollider = false, string collectionName = "image")
        {
            int count = textures == null ? 0 : textures.Length;
            var sprNames = new string[count];
            // Each sprite name gets its index appended, either names[i] + "_" + i or
            // collectionName + "_" + i past the end of names. Equal names therefore still give
            // distinct sprites for SetSprite by name below.
            for (int i = 0; i < count; i++)
                sprNames[i] = (names != null && i < names.Length ? names[i] : collectionName) + "_" + i;
            // CreateCollection builds one sprite definition per texture and returns a sliced
            // sprite object that holds the new collection as an inactive child. For no textures it
            // returns null, which ends here with an empty array.
            GameObject sprPref = SpriteCollectionUtils.CreateCollection(textures, sprNames, true, false);
            if (sprPref == null)
                return new GameObject[0];
            // SetCreatedCollection moves that collection under parentObj, renamed collectionName +
            // "Collection". This must happen before sprPref is destroyed at the end; otherwise the
            // collection would be destroyed with it. parentObj must not be null, since its
            // transform also parents the items.
            SpriteCollectionUtils.SetCreatedCollection(parentObj, collectionName + "Collection");
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                // A null texture leaves a null entry, so the result keeps the same indices as the
                // textures.
                if (textures[i] == null)
                    continue;
                // Each item is a copy of the prefab sprite, which shows sprite 0 until SetSprite
                // switches it to its own definition.
                var go = InstantiateItem(sprPref, sprNames[i], parentObj.transform);
                go.transform.localPosition = new Vector3(0, 0, -0.1f);
                var spr = go.GetComponent<tk2dSlicedSprite>();
                spr.SetSprite(sprNames[i]);
                spr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
                // Without a size of its own, the sprite takes its texture's pixel size.
                spr.dimensions = sizes != null && i < sizes.Length ? sizes[i] : new Vector2(textures[i].width, textures[i].height);
                var col = go.GetComponent<BoxCollider>();
                // The prefab sprite carries a BoxCollider. It is removed unless colliders are
                // wanted, in which case the sprite is told to create its own box collider.
                if (!isCollider && col != null)
                    UnityEngine.Object.Destroy(col);
                else if (isCollider)
                    spr.CreateBoxCollider = true;
                res[i] = go;
            }
            // The prefab sprite only served as a template. The collection it held now lives under
            // parentObj and survives this.
            UnityEngine.Object.Destroy(sprPref);
            return res;
        }

        #endregion

        #region tk2d sprites

        /// <summary>
        /// A tk2d sliced sprite of collection (the buttons collection when null) showing textureName, of size in world units.
        /// </summary>
        public static GameObject CreateSpriteFromCollection(string name, Transform parentTrf, Vector2 size, string collectionName, string textureName,
                                                            float border = 0, tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter,
                                                            bool originalProportion = false, bool isCollider = false, float sprScale = 1)
        {
            // When no name is given, the object is named after the sprite.
            var go = new GameObject(string.IsNullOrEmpty(name) ? textureName : name);
            if (parentTrf != null)
                go.transform.SetParent(parentTrf);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            var spr = go.AddComponent<tk2dSlicedSprite>();
            // GetCollection caches collections by name and falls back to an empty collection, so
            // an unknown name never yields a missing collection.
            spr.Collection = SpriteCollectionUtils.GetCollection(string.IsNullOrEmpty(collectionName) ? DefaultCollection : collectionName);
            spr.SetSprite(textureName);
            // A zero or negative scale would break the size division below, so it is treated as 1.
            if (sprScale <= 0)
                sprScale = 1;
            spr.scale = new Vector3(sprScale, sprScale, 1);
            // The same border goes on all four sides of the slice. A border of 0 leaves the slice
            // borders as the sprite has them.
            if (border > 0)
                spr.SetBorder(border, border, border, border);
            spr.anchor = anchor;

            if (originalProportion && spr.CurrentSprite != null)
            {
                // With originalProportion, size becomes the largest box inside it that has the
                // sprite's own proportions. A 40 x 20 sprite in a 100 x 100 size gives k =
                // min(2.5, 5) = 2.5 and a size of 100 x 50.
                Vector3 orig = spr.CurrentSprite.GetUntrimmedBounds().size;
                if (orig.x > 0 && orig.y > 0)
                {
                    float k = Mathf.Min(size.x / orig.x, size.y / orig.y);
                    size = new Vector2(orig.x * k, orig.y * k);
                }
            }
            // Sliced dimensions count texels, not world units, so the world size is divided by the
            // texel size times the scale. A texel of 0.5 with sprScale 1 turns 100 world units
            // into 200. Without a current sprite, a texel of 1 is assumed.
            Vector2 texel = spr.CurrentSprite != null ? spr.CurrentSprite.texelSize : Vector2.one;
            spr.dimensions = new Vector2(size.x / (texel.x * sprScale), size.y / (texel.y * sprScale));
            // CreateBoxCollider asks the sprite to keep a box collider that matches its
            // dimensions.
            if (isCollider)
                spr.CreateBoxCollider = true;
            return go;
        }

        /// <summary>
        /// The same fade with no delay.
        /// </summary>
        public static Tweener DoFade(this tk2dBaseSprite sprite, float alpha, float duration = 0.2f, Action callback = null)
        {
            return DoFade(sprite, alpha, duration, 0, callback);
        }

        /// <summary>
        /// Tweens the sprite's alpha to alpha in duration after delay.
        /// </summary>
        public static Tweener DoFade(this tk2dBaseSprite sprite, float alpha, float duration, float delay, Action callback)
        {
            // A null sprite still runs the callback at once and returns null. Callers that chain
            // calls on the returned tweener must check for null.
            if (sprite == null)
            {
                if (callback != null)
                    callback();
                return null;
            }
            // DOTween's ToAlpha drives only the alpha of the color through the getter and setter,
            // and leaves the RGB as it is.
            return DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, alpha, duration)
                .SetDelay(delay)
                .OnComplete(() =>
                {
                    // The callback runs when the tween completes. If the tween is killed first,
                    // DOTween does not run it.
                    if (callback != null)
                        callback();
                });
        }

        /// <summary>
        /// The same fade as a coroutine: waits delay, then moves the alpha frame by frame.
        /// </summary>
        public static IEnumerator DoFadeIe(tk2dBaseSprite sprite, float alpha, float duration, float delay, Action callback = null)
        {
            // WaitForSeconds and Time.deltaTime both follow the time scale, so a time scale of
            // zero holds both the delay and the fade.
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            if (sprite != null)
            {
                Color c = sprite.color;
                // The fade starts from the alpha the sprite has after the delay, not the alpha it
                // had when the coroutine started.
                float from = c.a, t = 0;
                // The loop stops early when the sprite is destroyed. With a duration of 0 or less
                // it does not run at all.
                while (t < duration && sprite != null)
                {
                    t += Time.deltaTime;
                    // The color is read again each frame, so RGB changes made elsewhere during the
                    // fade are kept and only the alpha is written.
                    c = sprite.color;
                    // For example, fading from 1 to 0 over 0.5 s: after 0.2 s, t / duration is 0.4
                    // and the alpha is 0.6.
                    c.a = Mathf.Lerp(from, alpha, duration > 0 ? Mathf.Clamp01(t / duration) : 1);
                    sprite.color = c;
                    yield return null;
                }
                // Sets the exact target alpha at the end. This also covers a duration of 0, where
                // the loop never ran.
                if (sprite != null)
                {
                    c = sprite.color;
                    c.a = alpha;
                    sprite.color = c;
                }
            }
            // The callback runs even when the sprite was null or was destroyed during the fade.
            if (callback != null)
                callback();
        }

        /// <summary>
        /// A rounded panel (tk2d sliced sprite with a box collider) of size at pos, with an optional border around it.
        /// roundness: 0 square corners .. 1 fully round ends.
        /// </summary>
        public static GameObject CreatePanel(Transform parent, Vector3 pos, Vector2 size, float roundness,
                                             CyvibexController.CyvibexColors color, float borderWidth = 0,
                                             CyvibexController.CyvibexColors border = CyvibexController.CyvibexColors.Red)
        {
            // A roundness of 0 or less uses the square sprite. Anything above it uses the circle
            // sprite, sliced, and its slice border decides how round the corners look.
            string sprName = roundness <= 0 ? "square16x16" : "circleR40";
            // The slice border is half the clamped roundness: 1 gives 0.5 and 0.4 gives 0.2.
            float b = Mathf.Clamp01(roundness) * 0.5f;
            // The panel itself gets a box collider; the border sprite below does not.
            var go = CreateSpriteFromCollection("Panel", parent, size, DefaultCollection, sprName, b, tk2dBaseSprite.Anchor.MiddleCenter, false, true);
            go.transform.localPosition = pos;
            // The color comes from the cyvibexColors table, looked up by the enum value.
            go.GetComponent<tk2dSlicedSprite>().color = ColorUtils.cyvibexColors[color];
            if (borderWidth > 0)
            {
                // The border is the same sprite grown by borderWidth on every side. It is a child
                // at local z 0.1, so the panel hides all of it except a ring borderWidth wide.
                var bGo = CreateSpriteFromCollection("Border", go.transform, size + new Vector2(2 * borderWidth, 2 * borderWidth),
                                                     DefaultCollection, sprName, b);
                bGo.transform.localPosition = new Vector3(0, 0, 0.1f);
                bGo.GetComponent<tk2dSlicedSprite>().color = ColorUtils.cyvibexColors[border];
            }
            return go;
        }

        /// <summary>
        /// A panel of the buttons collection's sprite sprName (panelCircle, panelBorder, bubbleTail ...), with a box collider.
        /// </summary>
        public static GameObject CreateCustomPanel(Transform parent, Vector3 pos, Vector2 size, string sprName, float border = 0.5f)
        {
            // Unlike CreatePanel, the sprite and slice border come from the caller and no color is
            // set, so the sprite's own color shows.
            var go = CreateSpriteFromCollection(sprName, parent, size, DefaultCollection, sprName, border, tk2dBaseSprite.Anchor.MiddleCenter, false, true);
            go.transform.localPosition = pos;
            return go;
        }

        /// <summary>
        /// A tk2dUIMask of size at pos: hides what lies behind it within depth. With a color, a sprite of that color shows the mask.
        /// </summary>
        public static tk2dUIMask CreateTK2DMask(string name, Transform parent, Vector2 size, Vector3 pos, float depth,
                                                tk2dBaseSprite.Anchor anchor, bool isCollider = false, Color color = default(Color),
                                                Anchor fadeAnchor = Anchor.MiddleCenter)
        {
            var go = new GameObject(name);
            // SetParent keeps the world position by default. localPosition and localScale are set
            // afterwards, so the mask lands at pos in the parent's space at scale 1.
            go.transform.SetParent(parent);
            go.transform.localPosition = pos;
            go.transform.localScale = Vector3.one;
            var mask = go.AddComponent<tk2dUIMask>();
            // The collider flag, size, depth and anchor are all set before Build is called.
            mask.createBoxCollider = isCollider;
            mask.size = size;
            mask.depth = depth;
            mask.anchor = anchor;
            mask.Build();
            // default(Color), which is transparent black, means no color was given, and then no
            // color sprite is made.
            if (color != default(Color))
            {
                // The color sprite has the mask's size and anchor, so it covers the same rect,
                // sitting just in front of it at z -0.01.
                var spr = CreateSpriteFromCollection(name + "Color", go.transform, size, DefaultCollection, "square16x16", 0, anchor);
                spr.transform.localPosition = new Vector3(0, 0, -0.01f);
                // c0 is the color made fully transparent. Color.Lerp halfway to it keeps the RGB
                // and halves the alpha.
                Color c0 = color;
                c0.a = 0;
                // the color fades out toward fadeAnchor's side
                spr.GetComponent<tk2dSlicedSprite>().color = fadeAnchor == Anchor.MiddleCenter ? color : Color.Lerp(color, c0, 0.5f);
            }
            return mask;
        }

        /// <summary>
        /// Masks above and below a view of viewSize (the view's content shows only between them). Returns the two masks.
        /// </summary>
        public static tk2dUIMask[] AddVerticalMaskForView(Transform viewTrf, Vector2 viewSize, float fadeHeight, bool isParentUpperAnchor,
                                                          Transform parentBaseTrf = null, bool isBotProtect = true, bool isTopProtect = true,
                                                          Color fadeColor = default(Color))
        {
            // The masks go under parentBaseTrf when it is given, and under the view itself
            // otherwise.
            Transform parent = parentBaseTrf != null ? parentBaseTrf : viewTrf;
            // The depth and the height both take the screen height, so each mask reaches a full
            // screen height beyond the view's edge.
            float depth = CyvibexController.ScreenHeight;
            // The masks are wider than the view by the controller's padding on each side.
            Vector2 maskSize = new Vector2(viewSize.x + 2 * CyvibexController.padding, CyvibexController.ScreenHeight);
            // With isParentUpperAnchor, the view's origin is its top edge and the view spans 0
            // down to -viewSize.y. Otherwise the view is centered and spans viewSize.y / 2 down to
            // -viewSize.y / 2.
            float top = isParentUpperAnchor ? 0 : viewSize.y / 2;
            float bottom = top - viewSize.y;
            // Under another parent, the view's world position is brought into that parent's space,
            // so the masks follow where the view is rather than the parent's origin.
            Vector3 basePos = parent == viewTrf ? Vector3.zero : parent.InverseTransformPoint(viewTrf.position);

            var masks = new tk2dUIMask[2];
            // The top mask is anchored at its lower edge, fadeHeight above the view's top, and
            // reaches upward from there. The bottom mask hangs down from fadeHeight below the
            // view's bottom. Both are one unit lower in z. A centered view 600 high with
            // fadeHeight 20 puts the mask edges at 320 and -320.
            masks[0] = CreateTK2DMask("TopMask", parent, maskSize, new Vector3(basePos.x, basePos.y + top + fadeHeight, basePos.z - 1), depth,
                                      tk2dBaseSprite.Anchor.LowerCenter, isTopProtect, fadeColor, Anchor.LowerCenter);
            masks[1] = CreateTK2DMask("BottomMask", parent, maskSize, new Vector3(basePos.x, basePos.y + bottom - fadeHeight, basePos.z - 1), depth,
                                      tk2dBaseSprite.Anchor.UpperCenter, isBotProtect, fadeColor, Anchor.UpperCenter);
            return masks;
        }

        #endregion

        #region Overlays

        /// <summary>
        /// A sprite of color and size (at zero of parent) that catches the clicks behind it.
        /// </summary>
        public static SunSprite CreateOverlay(Transform parent, Vector2 size, Color color, string name = "Overlay",
                                              bool isCollider3d = true, bool isCollider2d = true)
        {
            // Each overlay gets a new white 2 x 2 texture. The color is applied as the sprite's
            // tint, so any color, including a transparent one, works from the same white texture.
            SunSprite spr = SunSprite.CreateSpriteFromTexture(name, parent, size, CreateTexture2x2(Color.white), isCollider3d, isCollider2d);
            spr.Color = color;
            // The scale is reset to 1 so that size is the overlay's size in the parent's units.
            spr.transform.localScale = Vector3.one;
            return spr;
        }

        /// <summary>
        /// A full screen dark overlay at posZ under parent that fades in to alpha.
        /// </summary>
        public static SunSprite OverlayFadeIn(Transform parent, float posZ, float alpha = 0.5f, float duration = 0.3f)
        {
            // Larger than the screen by padding on each side and based on the larger of the two
            // screen heights, so the overlay's edges lie outside the screen area.
            Vector2 size = new Vector2(CyvibexController.ScreenWidth + 2 * CyvibexController.padding,
                                       Mathf.Max(CyvibexController.ScreenHeight, CyvibexController.ScreenHeightUnSafe) + 2 * CyvibexController.padding);
            // The overlay starts as fully transparent black, so the fade goes from alpha 0 up to
            // alpha. Its colliders catch clicks from the first frame on.
            SunSprite overlay = CreateOverlay(parent, size, new Color(0, 0, 0, 0), "Overlay", true);
            overlay.transform.localPosition = new Vector3(0, 0, posZ);
            overlay.DoFade(alpha, duration);
            return overlay;
        }

        /// <summary>
        /// Fades the overlay out and destroys it, then calls back.
        /// </summary>
        public static void OverlayFadeOut(SunSprite overlay, float duration = 0.3f, Action callback = null)
        {
            // A null overlay runs the callback at once, so the caller's flow continues.
            if (overlay == null)
            {
                if (callback != null)
                    callback();
                return;
            }
            // The 3D collider is turned off before the fade, so clicks reach whatever lies behind
            // the overlay while it fades.
            var col = overlay.Collider3d;
            if (col != null)
                col.enabled = false;
            overlay.DoFade(0, duration, () =>
            {
                // The overlay may already be destroyed by the time the fade ends; then only the
                // callback runs.
                if (overlay != null)
                    UnityEngine.Object.Destroy(overlay.gameObject);
                if (callback != null)
                    callback();
            });
        }

        #endregion

        #region Areas

        /// <summary>
        /// The size an area object shows: its box collider, else its sliced sprite, else its mesh.
        /// </summary>
        public static Vector2 GetAreaSize(GameObject area)
        {
            if (area == null)
                return Vector2.zero;
            var bc = area.GetComponent<BoxCollider>();
            // The collider's size is in the object's local units; the transform's scale is not
            // applied.
            if (bc != null)
                return bc.size;
            var sl = area.GetComponent<tk2dSlicedSprite>();
            // Without a collider, the sliced sprite's bounds are used.
            if (sl != null)
                return sl.GetBounds().size;
            var mf = area.GetComponent<MeshFilter>();
            // Mesh bounds, also in local units. Objects with none of the three give zero, which
            // ObjSize turns into 1 x 1.
            if (mf != null && mf.mesh != null)
                return mf.mesh.bounds.size;
            return Vector2.zero;
        }

        /// <summary>
        /// Resizes an area to size in local units: its sliced sprite when it has one, and its box
        /// collider, which is added when missing. Afterwards GetAreaSize returns size.
        /// </summary>
        static void SetAreaSize(GameObject go, Vector2 size)
        {
            var sl = go.GetComponent<tk2dSlicedSprite>();
            if (sl != null)
            {
                Vector2 texel = sl.CurrentSprite != null ? sl.CurrentSprite.texelSize : Vector2.one;
                // The anchor is set to the middle so the sprite grows evenly around the object's
                // origin, where the collider is centered as well.
                sl.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
                // Dimensions are counted in texels and the sprite's scale multiplies them, so both
                // are divided out. Abs keeps a mirrored sprite, one with negative scale, from
                // getting negative dimensions.
                sl.dimensions = new Vector2(size.x / (texel.x * Mathf.Abs(sl.scale.x)), size.y / (texel.y * Mathf.Abs(sl.scale.y)));
            }
            var bc = go.GetComponent<BoxCollider>();
            if (bc == null)
                bc = go.AddComponent<BoxCollider>();
            bc.center = Vector3.zero;
            // The collider keeps its depth when that is positive; otherwise the depth becomes 1.
            bc.size = new Vector3(size.x, size.y, bc.size.z > 0 ? bc.size.z : 1);
        }

        /// <summary>
        /// An instance of the area prefab (a sliced sprite with a box collider and ItemAnim), or one built when the prefab is missing.
        /// </summary>
        static GameObject InstantiateArea(GameObject pref, string title, Transform parent)
        {
            GameObject go;
            if (pref != null)
            {
                go = UnityEngine.Object.Instantiate(pref);
            }
            else
            {
                // Without a prefab, a plain sliced sprite showing primitiv_9s_white from the
                // default collection is built.
                go = new GameObject();
                var sl = go.AddComponent<tk2dSlicedSprite>();
                sl.Collection = SpriteCollectionUtils.GetCollection(DefaultCollection);
                sl.SetSprite("primitiv_9s_white");
            }
            go.name = title;
            if (parent != null)
                go.transform.SetParent(parent);
            go.transform.localScale = Vector3.one;
            // Each object returned here has an ItemAnim and a BoxCollider, which the CreateArea
            // overloads and CreateDragArea read without null checks.
            if (go.GetComponent<ItemAnim>() == null)
                go.AddComponent<ItemAnim>();
            if (go.GetComponent<BoxCollider>() == null)
                go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>
        /// Tints a tk2d sprite, or otherwise the renderer's material; objects with neither stay as
        /// they are. Reading .material gives the renderer its own material instance, so objects
        /// that shared the material are not tinted.
        /// </summary>
        static void SetAreaColor(GameObject go, Color color)
        {
            var spr = go.GetComponent<tk2dBaseSprite>();
            if (spr != null)
                spr.color = color;
            else if (go.GetComponent<MeshRenderer>() != null)
                go.GetComponent<MeshRenderer>().material.color = color;
        }

        /// <summary>
        /// The screen rect (world units, y of its top edge) of an area sizeHeight percents of the screen height and
        /// widthPc percents of its width, whose top lies at posY (world units from the screen's center).
        /// </summary>
        static Rect AreaRect(float posY, float heightPc, float widthPc)
        {
            // Percents of the screen: with a screen 1920 high and 1080 wide, heightPc 25 and
            // widthPc 50 give h 480 and w 540, so the rect is (-270, posY, 540, 480).
            float h = CyvibexController.ScreenHeight / 100f * heightPc;
            float w = CyvibexController.ScreenWidth / 100f * widthPc;
            // The rect is centered horizontally, and its y holds the top edge, not the bottom edge
            // that Unity's Rect usually holds. Callers move down by half the height to reach the
            // center.
            return new Rect(-w / 2, posY, w, h);
        }

        /// <summary>
        /// An area of the prefab, sizeHeight: the y of its top (world units); heightPc and posZ (the width) in percents of the screen.
        /// It lies at areaHidePos and its ItemAnim moves it to areaActivePos.
        /// </summary>
        public static GameObject CreateArea(GameObject pref, string title, GameObject parent, float sizeHeight, float heightPc, float posZ,
                                            out Rect rect, Vector3 areaActivePos, Vector3 areaHidePos, Color color, bool isHidden = false)
        {
            // sizeHeight is the y of the top edge and posZ is the width percent; both are passed
            // on to AreaRect.
            rect = AreaRect(sizeHeight, heightPc, posZ);
            var go = InstantiateArea(pref, title, parent != null ? parent.transform : null);
            SetAreaSize(go, new Vector2(rect.width, rect.height));
            SetAreaColor(go, color);

            // the positions given are those of the area's top edge
            bool noPos = areaActivePos == Vector3.zero && areaHidePos == Vector3.zero;
            // With both positions zero, the area stays put with its top at sizeHeight. Otherwise
            // it moves between the given top positions.
            Vector3 active = noPos ? new Vector3(0, sizeHeight, 0) : areaActivePos;
            Vector3 hide = noPos ? active : areaHidePos;
            // Top-edge positions become centers: a top at 500 with a height of 480 puts the center
            // at 260.
            active.y -= rect.height / 2;
            hide.y -= rect.height / 2;
            var anim = go.GetComponent<ItemAnim>();
            // ItemAnim gets the hidden spot as its start and the shown spot as its target.
            // isHidden decides which of the two the area starts at.
            anim.startPosition = hide;
            anim.targetPosition = active;
            go.transform.localPosition = isHidden ? hide : active;
            return go;
        }

        /// <summary>
        /// An area of size (world units) whose center lies at posY, colored.
        /// </summary>
        public static GameObject CreateArea(GameObject pref, string title, GameObject parent, float posY, Vector2 size, Color color)
        {
            var go = InstantiateArea(pref, title, parent != null ? parent.transform : null);
            SetAreaSize(go, size);
            SetAreaColor(go, color);
            go.transform.localPosition = new Vector3(0, posY, 0);
            var anim = go.GetComponent<ItemAnim>();
            // Both ItemAnim positions equal the placed position, so the area has no other spot to
            // move to until they are changed.
            anim.startPosition = anim.targetPosition = go.transform.localPosition;
            return go;
        }

        /// <summary>
        /// An area showing the texture at texturePath (its own size when size is zero) at pos.
        /// </summary>
        public static GameObject CreateArea(Transform parent, Vector2 size, Vector3 pos, string texturePath)
        {
            // Unlike the other overloads, this one shows a Unity SpriteRenderer rather than a tk2d
            // sprite, so SetAreaColor would not tint it.
            var tex = Resources.Load<Texture2D>(texturePath);
            // A zero size takes the texture's pixel size.
            if (size == Vector2.zero && tex != null)
                size = new Vector2(tex.width, tex.height);
            var go = new GameObject(System.IO.Path.GetFileName(texturePath)); // a sprite its caller sizes and tints (SpriteRenderer)
            var sr = go.AddComponent<SpriteRenderer>();
            // A missing texture leaves the renderer without a sprite; the collider is still built
            // at size.
            if (tex != null)
                sr.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            // Sliced draw mode lets sr.size set the drawn size in world units, independent of the
            // sprite's pixels per unit.
            sr.drawMode = SpriteDrawMode.Sliced;
            sr.size = size;
            go.transform.SetParent(parent);
            go.transform.localPosition = pos;
            go.transform.localScale = Vector3.one;
            go.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 1);
            var anim = go.AddComponent<ItemAnim>();
            anim.startPosition = anim.targetPosition = pos;
            return go;
        }

        /// <summary>
        /// An empty area (box collider and ItemAnim, nothing shown) for UI objects: top at y, heightPc x widthPc percents of the screen.
        /// </summary>
        public static GameObject CreateAreaUI(string title, GameObject parent, float y, float heightPc, float widthPc, out Rect rect,
                                              float posZ = -50f, bool isHidden = false)
        {
            // The positions are top edges and are the same, so the area does not move and shows
            // nothing. posZ defaults to -50.
            rect = AreaRect(y, heightPc, widthPc);
            Vector3 pos = new Vector3(0, y, posZ);
            return CreateAreaUI(title, parent, rect, pos, pos, isHidden);
        }

        public static GameObject CreateAreaUI(string title, GameObject parent, float heightPc, float y, out Rect rect,
                                              Vector3 areaHidePos, Vector3 areaActivePos, bool isHidden = false)
        {
            // The area takes the full width. In this overload heightPc comes before y and the hide
            // position before the active one; they are passed on as active, then hide.
            rect = AreaRect(y, heightPc, 100);
            return CreateAreaUI(title, parent, rect, areaActivePos, areaHidePos, isHidden);
        }

        /// <summary>
        /// The common builder: a bare object with a collider of the rect's size. Its ItemAnim
        /// positions are the given top-edge positions moved down by half the rect's height, so they
        /// become centers.
        /// </summary>
        static GameObject CreateAreaUI(string title, GameObject parent, Rect rect, Vector3 activeTop, Vector3 hideTop, bool isHidden)
        {
            var go = new GameObject(title);
            if (parent != null)
                go.transform.SetParent(parent.transform);
            go.transform.localScale = Vector3.one;
            go.AddComponent<BoxCollider>().size = new Vector3(rect.width, rect.height, 1);
            var anim = go.AddComponent<ItemAnim>();
            anim.targetPosition = new Vector3(activeTop.x, activeTop.y - rect.height / 2, activeTop.z);
            anim.startPosition = new Vector3(hideTop.x, hideTop.y - rect.height / 2, hideTop.z);
            go.transform.localPosition = isHidden ? anim.startPosition : anim.targetPosition;
            return go;
        }

        /// <summary>
        /// An area of size at pos showing the sliced sprite prefab (or a plain one) in color.
        /// </summary>
        public static GameObject CreateSlicedArea(GameObject pref, string name, Transform parent, Vector2 size, Vector3 pos, Color color)
        {
            var go = InstantiateArea(pref, name, parent);
            SetAreaSize(go, size);
            go.GetComponent<BoxCollider>().size = size; // flat as its sprite, as Unity fits a box to it: what the caller lays on it lies over it
            SetAreaColor(go, color);
            go.transform.localPosition = pos;
            var anim = go.GetComponent<ItemAnim>();
            anim.startPosition = anim.targetPosition = pos;
            return go;
        }

        /// <summary>
        /// A transparent area over the work areas (dragging on it scrolls them): the screen's width, between offset from the top and the bottom.
        /// </summary>
        public static GameObject CreateDragArea(GameObject pref, string title, float offset, out Rect rect, Color color,
                                                GameObject[] workAreas, int selected = 0)
        {
            // The area runs from offset below the screen's top down to the screen's bottom. A
            // screen height of 1920 and an offset of 200 give top 760, height 1720 and a center at
            // y 760 - 860 = -100.
            float top = CyvibexController.ScreenHeight / 2 - offset;
            // Max keeps the height from going negative when offset exceeds the screen height.
            float h = Mathf.Max(0, top + CyvibexController.ScreenHeight / 2);
            rect = new Rect(-CyvibexController.ScreenWidth / 2, top, CyvibexController.ScreenWidth, h);
            // The area becomes a sibling of the work areas, under the first one's parent, so its
            // positions share their space. With no first work area it has no parent.
            Transform parent = workAreas != null && workAreas.Length > 0 && workAreas[0] != null ? workAreas[0].transform.parent : null;
            var go = InstantiateArea(pref, title, parent);
            SetAreaSize(go, new Vector2(rect.width, rect.height));
            SetAreaColor(go, color);
            // The area sits one unit lower in z than the selected work area, or at z -1 when there
            // is none.
            float z = -1;
            if (workAreas != null && selected >= 0 && selected < workAreas.Length && workAreas[selected] != null)
                z = workAreas[selected].transform.localPosition.z - 1;
            go.transform.localPosition = new Vector3(0, top - h / 2, z);
            var anim = go.GetComponent<ItemAnim>();
            anim.startPosition = anim.targetPosition = go.transform.localPosition;
            // the drag stops where each work area (slide) is shown
            anim.itemsDragPos = new Vector2[workAreas != null ? workAreas.Length : 0];
            for (int i = 0; i < anim.itemsDragPos.Length; i++)
                anim.itemsDragPos[i] = new Vector2(workAreas[i] != null ? -workAreas[i].transform.localPosition.x : 0, go.transform.localPosition.y);
            return go;
        }

        #endregion

        #region Grids

        /// <summary>
        /// Columns (x) and rows (y) for count items of itemSize's proportions that let them be the biggest in areaSize.
        /// preferColumns: on a tie, more columns; fitExactly: among the best, the grid leaving the fewest empty cells.
        /// </summary>
        public static Vector2 GetOptimalColRowCount(Vector2 areaSize, Vector2 itemSize, int count, bool preferColumns = false, bool fitExactly = false)
        {
            // No items still give one cell, so callers never divide by zero columns or rows.
            if (count <= 0)
                return new Vector2(1, 1);
            // Item sizes that are zero or negative are replaced by 1 x 1, so only the area's shape
            // matters then.
            if (itemSize.x <= 0 || itemSize.y <= 0)
                itemSize = Vector2.one;
            int bestCols = 1, bestRows = count;
            float bestScale = -1;
            int bestEmpty = int.MaxValue;
            // Tries every column count from 1 to count, each with the fewest rows that hold the
            // items. Each option is scored by how far the items could grow before one side of the
            // area is full.
            for (int cols = 1; cols <= count; cols++)
            {
                int rows = Mathf.CeilToInt((float)count / cols);
                // Area 400 x 300, items 100 x 100, 6 items: 1 column gives min(4, 0.5) = 0.5, 2
                // give min(2, 1) = 1, 3 give min(1.33, 1.5) = 1.33, 4 give 1, 5 give 0.8 and 6
                // give 0.67. So 3 x 2 wins.
                float scale = Mathf.Min(areaSize.x / (cols * itemSize.x), areaSize.y / (rows * itemSize.y));
                int empty = cols * rows - count;
                // Scales within 0.01 percent of each other count as equal, so float noise does not
                // decide between them.
                bool better = scale > bestScale * 1.0001f;
                bool tie = !better && scale >= bestScale * 0.9999f;
                // On a tie, fitExactly prefers fewer empty cells. Otherwise preferColumns lets the
                // later grid, the one with more columns, win; without it the earlier grid with
                // fewer columns stays.
                if (tie)
                {
                    if (fitExactly && empty != bestEmpty)
                        better = empty < bestEmpty;
                    else
                        better = preferColumns;
                }
                else if (fitExactly && !better && scale >= bestScale * 0.9f && empty < bestEmpty)
                {
                    // With fitExactly, a grid whose scale is at least 90 percent of the best so
                    // far and that leaves fewer empty cells also wins, and its scale becomes the
                    // new bar.
                    better = true;
                }
                if (better)
                {
                    bestScale = scale;
                    bestCols = cols;
                    bestRows = rows;
                    bestEmpty = empty;
                }
            }
            // x holds the columns and y the rows.
            return new Vector2(bestCols, bestRows);
        }

        /// <summary>
        /// Columns and rows of square cells for count items in areaSize.
        /// </summary>
        public static Vector2 GetSimpleOptColRowCount(Vector2 areaSize, int count)
        {
            if (count <= 0)
                return new Vector2(1, 1);
            // side is the edge of a square cell such that count of them exactly cover the area.
            // 400 x 300 for 12 items gives side 100, which leads to 4 columns and 3 rows.
            float side = Mathf.Sqrt(areaSize.x * areaSize.y / count);
            // There is at least one column, even when the area is narrower than one cell.
            int cols = Mathf.Max(1, Mathf.FloorToInt(areaSize.x / side));
            int rows = Mathf.CeilToInt((float)count / cols);
            // Ensures that cols * rows holds every item.
            while (cols * rows < count)
                rows++;
            return new Vector2(cols, rows);
        }

        /// <summary>
        /// Centers of the cells of a cols x rows grid of cellSize with spacing, placed by anchor inside areaSize (centered at zero).
        /// centerLastRow: the last, shorter row is centered.
        /// </summary>
        static Vector2[] GridPositions(Vector2 areaSize, int cols, int rows, int count, Vector2 cellSize, Vector2 spacing, Anchor anchor,
                                       bool centerLastRow)
        {
            cols = Mathf.Max(1, cols);
            rows = Mathf.Max(1, rows);
            // The grid's total size: the cells plus the spacing between them, with no spacing at
            // the outer edges.
            Vector2 gridSize = new Vector2(cols * cellSize.x + (cols - 1) * spacing.x, rows * cellSize.y + (rows - 1) * spacing.y);
            // The anchor places the whole block of cells inside the area; the first cell's center
            // is then found at the block's upper left.
            Vector2 gridCenter = PositionFromAnchor(anchor, areaSize, gridSize);
            Vector2 topLeft = gridCenter + new Vector2(-gridSize.x / 2 + cellSize.x / 2, gridSize.y / 2 - cellSize.y / 2);
            var res = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                // Items fill row by row from the top left: index 7 with 3 columns is column 1 of
                // row 2.
                int c = i % cols, r = i / cols;
                float shift = 0;
                // inRow counts the items in this row; only the last row can hold fewer than cols.
                int inRow = Mathf.Min(cols, count - r * cols);
                if (centerLastRow && inRow < cols)
                    shift = (cols - inRow) * (cellSize.x + spacing.x) / 2;
                // Columns run to the right and rows run down, toward negative y.
                res[i] = topLeft + new Vector2(c * (cellSize.x + spacing.x) + shift, -r * (cellSize.y + spacing.y));
            }
            return res;
        }

        /// <summary>
        /// The size used to fit an object: GetAreaSize first, then a tk2d sprite's bounds, and 1 x
        /// 1 when both are zero, so callers can divide by it.
        /// </summary>
        static Vector2 ObjSize(GameObject go)
        {
            Vector2 s = GetAreaSize(go);
            if (s == Vector2.zero)
            {
                var spr = go.GetComponent<tk2dBaseSprite>();
                if (spr != null)
                    s = spr.GetBounds().size;
            }
            return s == Vector2.zero ? Vector2.one : s;
        }

        /// <summary>
        /// Makes a copy of pref, or an empty object, named name under parent. It is active even
        /// when pref is inactive, and gets the prefab's local scale, no rotation and an ItemAnim.
        /// </summary>
        static GameObject InstantiateItem(GameObject pref, string name, Transform parent)
        {
            GameObject go = pref != null ? UnityEngine.Object.Instantiate(pref) : new GameObject();
            go.name = name;
            go.SetActive(true);
            // SetParent keeps the world position, so callers set the local position afterwards,
            // mostly through PlaceItem.
            go.transform.SetParent(parent);
            // The local scale is reset to the prefab's own, because keeping the world transform
            // under a scaled parent would have changed it.
            go.transform.localScale = pref != null ? pref.transform.localScale : Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            if (go.GetComponent<ItemAnim>() == null)
                go.AddComponent<ItemAnim>();
            return go;
        }

        /// <summary>
        /// Puts the object at pos and sets both ItemAnim positions there, so a later animation
        /// starts from, and returns to, the laid-out place.
        /// </summary>
        static void PlaceItem(GameObject go, Vector3 pos)
        {
            go.transform.localPosition = pos;
            var anim = go.GetComponent<ItemAnim>();
            if (anim != null)
                anim.startPosition = anim.targetPosition = pos;
        }

        /// <summary>
        /// count instances of pref in a cols x rows grid inside area (columns/rows worked out when 0), scaled down to fit the cells.
        /// names: the objects' names (and the sprites shown, when pref is a sprite of a collection holding them). Each has a box collider.
        /// </summary>
        public static GameObject[] CreatePrefabsInArea(GameObject pref, string[] names, GameObject area, int count, int cols, int rows,
                                                       Vector2 spacing, float posZ = -1f, bool isFromStartPos = false,
                                                       Vector3 startPos = default(Vector3), Anchor anchor = Anchor.MiddleCenter,
                                                       bool isScaleToCell = false, bool isCenterRows = false, bool forceBreak = false)
        {
            // Both sizes are in local units. prefSize falls back to 1 x 1 when pref has nothing to
            // measure. area must not be null, since its transform parents the items.
            Vector2 areaSize = GetAreaSize(area);
            Vector2 prefSize = pref != null ? ObjSize(pref) : Vector2.one;
            // Grid shape. With both cols and rows zero, GetOptimalColRowCount decides, with
            // spacing added to the item so the gaps are counted. With only cols zero, the columns
            // come from the rows: 7 items in 2 rows give 4 columns.
            if (cols <= 0 && rows <= 0)
            {
                Vector2 cr = GetOptimalColRowCount(areaSize, prefSize + spacing, count);
                cols = (int)cr.x;
                rows = (int)cr.y;
            }
            else if (cols <= 0)
            {
                cols = Mathf.CeilToInt((float)count / Mathf.Max(1, rows));
            }
            // Rows are recomputed from the columns when forceBreak is set, when rows are missing,
            // or when they are too few: 7 items in 3 columns need 3 rows.
            if (forceBreak || rows <= 0 || cols * rows < count)
                rows = Mathf.CeilToInt((float)count / Mathf.Max(1, cols));

            // The cell size is the area split evenly after spacing. 330 x 210 split into 3 x 2
            // with spacing 15 gives cells of 100 x 97.5.
            Vector2 cell = new Vector2((areaSize.x - (cols - 1) * spacing.x) / cols, (areaSize.y - (rows - 1) * spacing.y) / rows);
            // A 200 x 100 prefab in that cell gets scale min(0.5, 0.975) = 0.5.
            float scale = Mathf.Min(cell.x / prefSize.x, cell.y / prefSize.y);
            // Without isScaleToCell, items only shrink and never grow past their prefab size.
            if (!isScaleToCell)
                scale = Mathf.Min(1, scale);
            Vector2 cellSize = prefSize * scale;
            // Positions come from the scaled item size, not the cell size, so items keep exactly
            // the spacing between them and the anchor places the block, leaving free room around
            // it.
            Vector2[] pos = GridPositions(areaSize, cols, rows, count, cellSize, spacing, anchor, isCenterRows);

            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                // A missing or empty name falls back to the prefab's name, or "item", plus the
                // index.
                string nm = names != null && i < names.Length && !string.IsNullOrEmpty(names[i]) ? names[i] : (pref != null ? pref.name : "item") + "_" + i;
                var go = InstantiateItem(pref, nm, area.transform);
                // The collider is added at the prefab's unscaled size; the transform scale set
                // next scales it together with the object.
                if (go.GetComponent<BoxCollider>() == null)
                    go.AddComponent<BoxCollider>().size = new Vector3(prefSize.x, prefSize.y, 1);
                // The scale multiplies the prefab's own local scale, which InstantiateItem set.
                go.transform.localScale = go.transform.localScale * scale;
                var spr = go.GetComponent<tk2dBaseSprite>();
                // The sprite switches only when its collection gives a non-negative id for the
                // name.
                if (spr != null && names != null && i < names.Length && spr.GetSpriteIdByName(names[i]) >= 0)
                    spr.SetSprite(names[i]);
                Vector3 p = new Vector3(pos[i].x, pos[i].y, posZ);
                PlaceItem(go, p);
                // itemId is the item's index in the returned array.
                go.GetComponent<ItemAnim>().itemId = i;
                // With isFromStartPos, the item starts at startPos while its ItemAnim target stays
                // at its grid spot.
                if (isFromStartPos)
                {
                    go.GetComponent<ItemAnim>().startPosition = startPos;
                    go.transform.localPosition = startPos;
                }
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// Lays the objects out in rows inside area (as text flows), each of its size, spaced and padded, the rows aligned by anchor;
        /// all scaled down together when they do not fit (rowEnds: a row ends after those marked). Returns the scale.
        /// </summary>
        public static float SetObjsInArea(GameObject[] objs, string name, Vector2[] sizes, GameObject area, Vector2 spacing, Vector2 padding,
                                          Anchor anchor = Anchor.MiddleCenter, bool[] rowEnds = null, int colorIdx = -1)
        {
            if (objs == null || objs.Length == 0)
                return 1;
            // Padding is taken off both sides. The positions below stay relative to the area's
            // center, so the padding ends up even on each side.
            Vector2 areaSize = GetAreaSize(area) - 2 * padding;
            float scale = 1;
            List<List<int>> lines = null;
            // Lays the rows out up to 30 times, shrinking the scale whenever the rows come out too
            // tall, and keeps the first layout that fits.
            for (int iter = 0; iter < 30; iter++)
            {
                lines = new List<List<int>> { new List<int>() };
                float x = 0;
                for (int i = 0; i < objs.Length; i++)
                {
                    // sizes may be shorter than objs: its last entry serves all later objects, and
                    // a single size serves them all. sizes must hold at least one entry.
                    float w = sizes[Mathf.Min(i, sizes.Length - 1)].x * scale;
                    var line = lines[lines.Count - 1];
                    // A new row starts when this object would pass the width. The first object in
                    // a row always stays there, even when it is wider than the area.
                    if (line.Count > 0 && x + spacing.x + w > areaSize.x)
                    {
                        line = new List<int>();
                        lines.Add(line);
                        x = 0;
                    }
                    x += (line.Count > 0 ? spacing.x : 0) + w;
                    line.Add(i);
                    // rowEnds[i] ends the row after object i. A mark on the last object is
                    // ignored, so no empty row is added at the end.
                    if (rowEnds != null && i < rowEnds.Length && rowEnds[i] && i < objs.Length - 1)
                    {
                        lines.Add(new List<int>());
                        x = 0;
                    }
                }
                float h = 0;
                foreach (var line in lines)
                    h += LineHeight(line, sizes) * scale;
                // The total height: each row is as tall as its tallest object, plus the spacing
                // between rows.
                h += (lines.Count - 1) * spacing.y;
                // Stops when the rows fit, or when the scale has dropped below 0.05.
                if (h <= areaSize.y || scale < 0.05f)
                    break;
                // The next scale follows the overflow, but each pass shrinks it by between 5 and
                // 50 percent. An area 400 high with rows 500 high gives 400 / 500 = 0.8; rows 2000
                // high still give only 0.5.
                scale *= Mathf.Max(0.5f, Mathf.Min(0.95f, areaSize.y / h));
            }

            float total = (lines.Count - 1) * spacing.y;
            foreach (var line in lines)
                total += LineHeight(line, sizes) * scale;
            Vector2 dir = AnchorToDir(anchor);
            // y starts at the top of the block of rows, placed by the anchor. An area 400 high
            // with rows 300 high gives 50 + 150 = 200 for Upper anchors, 150 for Middle ones and
            // 100 for Lower ones.
            float y = dir.y * (areaSize.y - total) / 2 + total / 2;
            // the objects lie on the area: in front of its colliders, so that they take the taps
            float front = 0;
            // front is the lowest z reached by the area's own box colliders, or 0 when none reach
            // below 0.
            foreach (var c in area.GetComponents<BoxCollider>())
                front = Mathf.Min(front, c.center.z - c.size.z / 2);
            foreach (var line in lines)
            {
                float lh = LineHeight(line, sizes) * scale;
                float lw = (line.Count - 1) * spacing.x;
                foreach (int i in line)
                    lw += sizes[Mathf.Min(i, sizes.Length - 1)].x * scale;
                // x starts at the left of the row, placed horizontally by the anchor in the same
                // way as y.
                float x = dir.x * (areaSize.x - lw) / 2 - lw / 2;
                foreach (int i in line)
                {
                    Vector2 sz = sizes[Mathf.Min(i, sizes.Length - 1)] * scale;
                    var go = objs[i];
                    go.name = name + "_" + i;
                    // With worldPositionStays false, the objects keep their local values as they
                    // were under their old parent.
                    go.transform.SetParent(area.transform, false);
                    // The scale multiplies each object's current local scale, so laying out the
                    // same objects twice shrinks them twice.
                    go.transform.localScale = go.transform.localScale * scale;
                    // Each object is centered in its slot and vertically in the middle of its row.
                    // Its z is its own z or 0.1 below front, whichever is lower.
                    PlaceItem(go, new Vector3(x + sz.x / 2, y - lh / 2, Mathf.Min(go.transform.localPosition.z, front - 0.1f)));
                    // idxColorDef is set only when colorIdx is given; itemId becomes the index in
                    // objs.
                    if (colorIdx >= 0 && go.GetComponent<ItemAnim>() != null)
                        go.GetComponent<ItemAnim>().idxColorDef = colorIdx;
                    if (go.GetComponent<ItemAnim>() != null)
                        go.GetComponent<ItemAnim>().itemId = i;
                    x += sz.x + spacing.x;
                }
                y -= lh + spacing.y;
            }
            return scale;
        }

        /// <summary>
        /// The tallest unscaled height in a row, using the same last-size fallback for sizes; an
        /// empty row is 0 high.
        /// </summary>
        static float LineHeight(List<int> line, Vector2[] sizes)
        {
            float h = 0;
            foreach (int i in line)
                h = Mathf.Max(h, sizes[Mathf.Min(i, sizes.Length - 1)].y);
            return h;
        }

        /// <summary>
        /// The same layout with one size for every object.
        /// </summary>
        public static float SetObjsInArea(GameObject[] objs, string name, Vector2 size, GameObject area, Vector2 spacing, Vector2 padding,
                                          Anchor anchor = Anchor.MiddleCenter, bool[] rowEnds = null, int colorIdx = -1)
        {
            return SetObjsInArea(objs, name, new Vector2[] { size }, area, spacing, padding, anchor, rowEnds, colorIdx);
        }

        /// <summary>
        /// Positions (out) of count items of sizes in a cols x rows grid fitted in areaSize with padding and spacing; returns their scale.
        /// The positions are taken from the area's anchor point (its top center for UpperCenter, its center for MiddleCenter).
        /// </summary>
        public static float SetGridFitInArea(Vector2[] sizes, Vector2 areaSize, int count, int cols, int rows, out Vector2[] positions,
                                             Vector2 padding = default(Vector2), Vector2 spacing = default(Vector2),
                                             Anchor anchor = Anchor.MiddleCenter, bool centerLastRow = false)
        {
            // Missing columns come from the rows, and rows are recomputed when missing or too few.
            // 10 items with rows 3 give 4 columns.
            cols = cols <= 0 ? Mathf.CeilToInt((float)count / Mathf.Max(1, rows)) : cols;
            rows = rows <= 0 || cols * rows < count ? Mathf.CeilToInt((float)count / Mathf.Max(1, cols)) : rows;
            Vector2 maxSize = Vector2.zero;
            // The largest size among the first count items sets the common cell, so every item
            // gets the same scale.
            for (int i = 0; i < count && sizes != null && i < sizes.Length; i++)
                maxSize = new Vector2(Mathf.Max(maxSize.x, sizes[i].x), Mathf.Max(maxSize.y, sizes[i].y));
            if (maxSize.x <= 0 || maxSize.y <= 0)
                maxSize = Vector2.one;
            // Cells split the area left after padding and spacing. An inner area of 380 x 280 in 2
            // x 2 with spacing 20 gives cells of 180 x 130; with a largest item of 100 x 50, the
            // scale is min(1.8, 2.6) = 1.8.
            Vector2 inner = areaSize - 2 * padding;
            Vector2 cell = new Vector2((inner.x - (cols - 1) * spacing.x) / cols, (inner.y - (rows - 1) * spacing.y) / rows);
            // A negative cell, where padding and spacing exceed the area, gives scale 0.
            float scale = Mathf.Max(0, Mathf.Min(cell.x / maxSize.x, cell.y / maxSize.y));
            positions = GridPositions(inner, cols, rows, count, maxSize * scale, spacing, anchor, centerLastRow);
            Vector2 dir = AnchorToDir(anchor);
            // For UpperCenter in a 400 x 300 area the anchor point is (0, 150), which is
            // subtracted from every position.
            Vector2 anchorPoint = new Vector2(dir.x * areaSize.x / 2, dir.y * areaSize.y / 2);
            for (int i = 0; i < count; i++)
                positions[i] -= anchorPoint;
            return scale;
        }

        /// <summary>
        /// The same fit, with the area's size read by GetAreaSize.
        /// </summary>
        public static float SetGridFitInArea(Vector2[] sizes, GameObject area, int count, int cols, int rows, out Vector2[] positions,
                                             Vector2 padding = default(Vector2), Vector2 spacing = default(Vector2),
                                             Anchor anchor = Anchor.MiddleCenter, bool centerLastRow = false)
        {
            return SetGridFitInArea(sizes, GetAreaSize(area), count, cols, rows, out positions, padding, spacing, anchor, centerLastRow);
        }

        /// <summary>
        /// A rows x cols grid of cell areas (instances of pref, or panels) filling parentArea, with padding and spacing.
        /// </summary>
        public static GameObject[] CreateAreasGrid(int rows, int cols, GameObject parentArea, Vector2 padding, Vector2 spacing,
                                                   bool isSquare = false, TaskChooseAnswers.ItemType itemsShape = TaskChooseAnswers.ItemType.Rect,
                                                   Color bgColor = default(Color), GameObject pref = null, Texture2D[] textures = null,
                                                   bool hasText = false)
        {
            rows = Mathf.Max(1, rows);
            cols = Mathf.Max(1, cols);
            // The cells fill what the padding leaves, shared evenly after spacing.
            Vector2 inner = GetAreaSize(parentArea) - 2 * padding;
            Vector2 cell = new Vector2((inner.x - (cols - 1) * spacing.x) / cols, (inner.y - (rows - 1) * spacing.y) / rows);
            // Square cells, and any item shape other than Rect, take the smaller side both ways.
            // The centered grid then leaves free room along one axis.
            if (isSquare || itemsShape != TaskChooseAnswers.ItemType.Rect)
                cell.x = cell.y = Mathf.Min(cell.x, cell.y);
            // Every one of the rows x cols cells is filled, row by row.
            int count = rows * cols;
            Vector2[] pos = GridPositions(inner, cols, rows, count, cell, spacing, Anchor.MiddleCenter, false);
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                GameObject go;
                if (pref != null)
                {
                    go = InstantiateItem(pref, "cell_" + i, parentArea.transform);
                    // The copy's scale is reset to 1, since SetAreaSize below sets its size
                    // directly.
                    go.transform.localScale = Vector3.one;
                }
                else
                {
                    // Circle items use the circle sprite and other shapes the rounded panel
                    // sprite, both sliced with border 0.3.
                    string spr = itemsShape == TaskChooseAnswers.ItemType.Circle ? "circleR40" : "panelCircle";
                    go = CreateSpriteFromCollection("cell_" + i, parentArea.transform, cell, DefaultCollection, spr, 0.3f);
                    go.AddComponent<ItemAnim>();
                }
                // Both prefab cells and built cells get their sprite dimensions and collider set
                // to the cell size.
                SetAreaSize(go, cell);
                if (bgColor != default(Color))
                    SetAreaColor(go, bgColor);
                if (textures != null && i < textures.Length && textures[i] != null)
                {
                    // The image fits inside 90 percent of the cell, keeping its proportions, and
                    // sits in front of the cell at z -0.1.
                    var img = CreateSpriteQuad(textures[i], FitSize(new Vector2(textures[i].width, textures[i].height), cell * 0.9f));
                    img.name = "image";
                    img.transform.SetParent(go.transform);
                    img.transform.localPosition = new Vector3(0, 0, -0.1f);
                    img.transform.localScale = Vector3.one;
                }
                if (hasText)
                {
                    // The text container is also 90 percent of the cell; the text itself is left
                    // for the caller to set.
                    ISunText t = UTextCreate.CreateUiTextGO(go, "Text", false);
                    t.TextContainerSize = cell * 0.9f;
                }
                PlaceItem(go, new Vector3(pos[i].x, pos[i].y, -0.1f));
                go.GetComponent<ItemAnim>().itemId = i;
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// size scaled (up or down) to fit inside box, keeping its proportions.
        /// </summary>
        public static Vector2 FitSize(Vector2 size, Vector2 box)
        {
            // A size with a zero or negative side has no proportions, so the box is returned as it
            // is.
            if (size.x <= 0 || size.y <= 0)
                return box;
            // A single factor from the tighter side: 200 x 100 into 50 x 50 gives 0.25, so 50 x
            // 25. Small sizes are scaled up the same way.
            float k = Mathf.Min(box.x / size.x, box.y / size.y);
            return size * k;
        }

        /// <summary>
        /// Puts on each placeholder its image (fitted, within padding) and its text; colors the placeholders.
        /// isBgTextures: the texture becomes the placeholder's background (it fills it). ids: the order of the textures/texts.
        /// </summary>
        public static void CreateImageTextPlholder(GameObject[] objs, Texture2D[] textures, string[] texts, Color[] colors, Color textColor,
                                                   float padding, int[] ids, bool isBgTextures, bool isCheckMark = false, bool isTextOnImage = true,
                                                   bool isResizeParent = true, TaskChooseAnswers.ItemType itemType = TaskChooseAnswers.ItemType.Rect,
                                                   bool sharedBackground = false, bool isFillShape = false)
        {
            if (objs == null)
                return;
            for (int i = 0; i < objs.Length; i++)
            {
                var go = objs[i];
                if (go == null)
                    continue;
                // k picks the texture, text and color for this placeholder. With ids, placeholder
                // i shows item ids[i], for example in a shuffled order.
                int k = ids != null && i < ids.Length ? ids[i] : i;
                // The cell is measured once, before any resize below.
                Vector2 cell = ObjSize(go);
                // Colors cycle by k; with sharedBackground, every placeholder takes the first
                // color.
                if (colors != null && colors.Length > 0 && !sharedBackground)
                    SetAreaColor(go, colors[k % colors.Length]);
                else if (colors != null && colors.Length > 0)
                    SetAreaColor(go, colors[0]);

                Texture2D tex = textures != null && k < textures.Length ? textures[k] : null;
                string text = texts != null && k < texts.Length ? texts[k] : null;
                bool hasText = !string.IsNullOrEmpty(text);
                Vector2 box = cell - 2 * new Vector2(padding, padding);
                // When the text goes outside the image, it takes the bottom quarter of the padded
                // box and the image the rest. When the text goes on the image, both use the whole
                // box.
                Vector2 textBox = new Vector2(box.x, hasText && !isTextOnImage ? box.y * 0.25f : box.y);
                if (tex != null)
                {
                    Vector2 imgBox = hasText && !isTextOnImage ? new Vector2(box.x, box.y - textBox.y) : box;
                    // Background textures and filled shapes cover the whole cell and are stretched
                    // to it. Other images keep their proportions inside their box.
                    Vector2 imgSize = isBgTextures || isFillShape ? cell : FitSize(new Vector2(tex.width, tex.height), imgBox);
                    // Circle items get fully rounded corners, which makes a circle in a square
                    // cell; other items get slightly rounded corners.
                    float round = itemType == TaskChooseAnswers.ItemType.Circle ? 1f : 0.1f;
                    var img = CreateSpriteQuadRounded(tex, imgSize, null, "", round);
                    img.name = "image";
                    // its size for the views that frame it (the shop's playing track); the item under it takes the taps
                    img.AddComponent<BoxCollider>().size = new Vector3(imgSize.x, imgSize.y, 0.1f);
                    img.GetComponent<BoxCollider>().enabled = false;
                    // Scale 1 after parenting means the image is sized in the placeholder's local
                    // units, whatever the placeholder's own scale is.
                    img.transform.SetParent(go.transform);
                    img.transform.localScale = Vector3.one;
                    // With a cell 200 high and padding 10, the box is 180, the text strip 45 and
                    // the image box 135. The image moves up by 22.5, and the text below it sits at
                    // -(100 - 10 - 22.5) = -67.5.
                    img.transform.localPosition = new Vector3(0, hasText && !isTextOnImage ? textBox.y / 2 : 0, -0.1f);
                    // The placeholder is resized around the image, the padding and any text strip,
                    // so it hugs the fitted image. Background textures leave the placeholder's
                    // size as it was.
                    if (isResizeParent && !isBgTextures)
                        SetAreaSize(go, imgSize + 2 * new Vector2(padding, padding) + new Vector2(0, hasText && !isTextOnImage ? textBox.y : 0));
                }
                if (hasText)
                {
                    ISunText t = UTextCreate.CreateUiTextGO(go, "Text", false);
                    t.TextContainerSize = textBox;
                    t.alignment = TextAnchor.MiddleCenter;
                    t.color = textColor;
                    t.FontSize(40, 15);
                    t.text = text;
                    t.transf.localPosition = new Vector3(0, tex != null && !isTextOnImage ? -(cell.y / 2 - padding - textBox.y / 2) : 0, -0.2f);
                }
                if (isCheckMark)
                {
                    // The check mark is a square a quarter of the cell's width. Its center is
                    // inset by half its own size, so its corner meets the cell's upper right
                    // corner. It sits in front at z -0.3 and starts hidden.
                    var mark = CreateSpriteFromCollection("checkMark", go.transform, new Vector2(cell.x, cell.x) * 0.25f, DefaultCollection, "checkMark");
                    mark.transform.localPosition = new Vector3(cell.x / 2 - cell.x * 0.125f, cell.y / 2 - cell.x * 0.125f, -0.3f);
                    mark.SetActive(false);
                }
                // The AreaHelper check keeps a second call from adding a second frame; circle
                // items never get one.
                if (itemType != TaskChooseAnswers.ItemType.Circle && go.GetComponent<AreaHelper>() == null)
                {
                    // the frame shown when the item is selected
                    Vector2 frameSize = ObjSize(go) + new Vector2(padding, padding);
                    // The frame is measured after the resize above and is larger by padding in
                    // total. It sits just behind the item at z 0.05 and is stored as the
                    // AreaHelper's conturSel.
                    var frame = CreateSpriteFromCollection("conturSel", go.transform, frameSize, DefaultCollection, "panelBorder", 0.3f);
                    frame.transform.localPosition = new Vector3(0, 0, 0.05f);
                    frame.GetComponent<tk2dSlicedSprite>().color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
                    frame.SetActive(false);
                    go.AddComponent<AreaHelper>().conturSel = frame;
                }
                var anim = go.GetComponent<ItemAnim>();
                // ItemAnim keeps the text, and its itemId becomes k only when ids reorder the
                // items.
                if (anim != null && hasText)
                    anim.text = text;
                if (anim != null && ids != null)
                    anim.itemId = k;
            }
        }

        /// <summary>
        /// A panel with a text for each text, in up to maxColumns columns filling parentSize.
        /// </summary>
        public static GameObject[] CreateTextPanels(GameObject pref, Transform parent, Vector2 parentSize, Vector2 padding, string[] texts,
                                                    Color color, Anchor alignment, int maxColumns)
        {
            int count = texts == null ? 0 : texts.Length;
            if (count == 0)
                return new GameObject[0];
            int longest = 0;
            foreach (var t in texts)
                longest = Mathf.Max(longest, t == null ? 0 : t.Length);
            // The column count comes from the longest text: over 20 characters gives one column,
            // 11 to 20 gives two, and shorter texts allow maxColumns, all kept within
            // 1..maxColumns. Texts of 15, 8 and 12 characters with maxColumns 3 give 2 columns and
            // 2 rows.
            int cols = Mathf.Clamp(longest > 20 ? 1 : longest > 10 ? 2 : maxColumns, 1, Mathf.Max(1, maxColumns));
            int rows = Mathf.CeilToInt((float)count / cols);
            Vector2 inner = parentSize - 2 * padding;
            // padding serves both as the inner margin and as the gap between cells.
            Vector2 cell = new Vector2((inner.x - (cols - 1) * padding.x) / cols, (inner.y - (rows - 1) * padding.y) / rows);
            // A short last row is centered.
            Vector2[] pos = GridPositions(inner, cols, rows, count, cell, padding, Anchor.MiddleCenter, true);
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                GameObject go = pref != null ? InstantiateItem(pref, "TextPanel_" + i, parent)
                    : CreateSpriteFromCollection("TextPanel_" + i, parent, cell, DefaultCollection, "panelCircle", 0.3f);
                // The scale is reset to 1, since SetAreaSize below sets the size directly.
                go.transform.localScale = Vector3.one;
                if (go.GetComponent<ItemAnim>() == null)
                    go.AddComponent<ItemAnim>();
                SetAreaSize(go, cell);
                if (color != default(Color))
                    SetAreaColor(go, color);
                ISunText t = UTextCreate.CreateUiTextGO(go, "Text", false);
                // The text box is smaller than the cell by padding in total, that is half of it on
                // each side.
                t.TextContainerSize = cell - padding;
                // The alignment is converted from this Anchor to TextAnchor.
                t.alignment = AnhorToTextUiAnhor(alignment);
                t.FontSize(40, 15);
                t.text = texts[i];
                t.transf.localPosition = new Vector3(0, 0, -0.1f);
                PlaceItem(go, new Vector3(pos[i].x, pos[i].y, -0.1f));
                go.GetComponent<ItemAnim>().text = texts[i];
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// count placeholders of itemSize in rows (as many as fit in the width), from the top of parentSize: they may scroll.
        /// </summary>
        public static GameObject[] CreateSquarePlaceholders(GameObject pref, int count, Vector2 itemSize, Transform parent, Vector2 parentSize,
                                                            Vector2 padding, Vector2 spacing, Color color,
                                                            TaskChooseAnswers.ItemType itemType = TaskChooseAnswers.ItemType.Square)
        {
            // As many columns as fit across. A width of 1000, padding 20, spacing 20 and items of
            // 150 give (1000 - 40 + 20) / 170 = 5.76, so 5 columns. Adding one spacing in the
            // numerator accounts for there being one gap fewer than items.
            int cols = Mathf.Max(1, Mathf.FloorToInt((parentSize.x - 2 * padding.x + spacing.x) / (itemSize.x + spacing.x)));
            // The rows are not limited by the height, so a long list runs on below the parent.
            int rows = Mathf.CeilToInt((float)count / cols);
            Vector2 gridSize = new Vector2(cols * itemSize.x + (cols - 1) * spacing.x, rows * itemSize.y + (rows - 1) * spacing.y);
            // The grid is laid out in a box exactly as tall as the grid, so its rows are centered
            // on y 0.
            Vector2[] pos = GridPositions(new Vector2(parentSize.x, gridSize.y), cols, rows, count, itemSize, spacing, Anchor.UpperCenter, false);
            // top moves the block up so its upper edge sits padding below the parent's top. A
            // parent 800 high, padding 20 and a grid 340 high give 400 - 20 - 170 = 210.
            float top = parentSize.y / 2 - padding.y - gridSize.y / 2;
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                string spr = itemType == TaskChooseAnswers.ItemType.Circle ? "circleR40" : "panelCircle";
                GameObject go = pref != null ? InstantiateItem(pref, "Placeholder_" + i, parent)
                    : CreateSpriteFromCollection("Placeholder_" + i, parent, itemSize, DefaultCollection, spr, 0.3f);
                go.transform.localScale = Vector3.one;
                if (go.GetComponent<ItemAnim>() == null)
                    go.AddComponent<ItemAnim>();
                SetAreaSize(go, itemSize);
                if (color != default(Color))
                    SetAreaColor(go, color);
                PlaceItem(go, new Vector3(pos[i].x, top + pos[i].y, -0.1f));
                go.GetComponent<ItemAnim>().itemId = i;
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// On each object, a CircleSprite (instance of pref) showing its texture; the second textures show on its back.
        /// </summary>
        public static GameObject[] CreateCircleSprites(GameObject[] objs, GameObject pref, Texture2D[] textures, Texture2D[] backTextures, Vector3 rotation)
        {
            int count = objs == null ? 0 : objs.Length;
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                Vector2 size = ObjSize(objs[i]);
                // The circle's radius is half the object's smaller side.
                float radius = Mathf.Min(size.x, size.y) / 2;
                GameObject go = pref != null ? InstantiateItem(pref, "circleSprite_" + i, objs[i].transform) : new GameObject("circleSprite_" + i);
                // Parenting is repeated here so that a plain object, which was made without a
                // parent, also ends up under objs[i].
                go.transform.SetParent(objs[i].transform);
                go.transform.localPosition = new Vector3(0, 0, -0.1f);
                go.transform.localEulerAngles = rotation;
                go.transform.localScale = Vector3.one;
                Texture2D tex = textures != null && i < textures.Length ? textures[i] : null;
                // The front disk sits at z -0.05, just in front of the center, and the back disk
                // at z 0.05, just behind it.
                AddCircleQuad(go, "circleTex", tex, radius, 0, -0.05f);
                Texture2D back = backTextures != null && i < backTextures.Length ? backTextures[i] : null;
                if (back != null)
                {
                    var b = AddCircleQuad(go, "circleTexBack", back, radius, 0, 0.05f);
                    // The back disk is turned 180 degrees about y, so its front face points the
                    // opposite way from the front disk's.
                    b.transform.localEulerAngles = new Vector3(0, 180, 0);
                }
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// Adds a child disk of 60 segments showing tex with a new material. The texture offset of
        /// 0.5 moves the circle's UV from -0.5..0.5 into 0..1, so the texture's center lies at the
        /// disk's center.
        /// </summary>
        static GameObject AddCircleQuad(GameObject parent, string name, Texture2D tex, float radius, float startAngle, float z)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = new Vector3(0, 0, z);
            go.transform.localScale = Vector3.one;
            go.AddComponent<MeshFilter>().mesh = BuildCircle(60, startAngle, radius);
            var mr = go.AddComponent<MeshRenderer>();
            mr.material = CreateMaterial(tex, "");
            mr.material.mainTextureOffset = new Vector2(0.5f, 0.5f);
            return go;
        }

        /// <summary>
        /// cols x rows circle sprites (instances of pref of prefSize) in area, showing textures (and texturesOpp on their backs).
        /// </summary>
        public static GameObject[] CreateCircleSpriteInArea(GameObject pref, Vector2 prefSize, Texture2D[] textures, Texture2D[] texturesOpp,
                                                            GameObject area, int cols, int rows, Vector2 spacing, float posZ)
        {
            int count = textures == null ? 0 : textures.Length;
            // One holder per texture, laid out by CreatePrefabsInArea. Each then gets a circle
            // sprite child built from an empty object.
            var holders = CreatePrefabsInArea(pref, null, area, count, cols, rows, spacing, posZ);
            var circles = CreateCircleSprites(holders, null, textures, texturesOpp, Vector3.zero);
            for (int i = 0; i < holders.Length; i++)
            {
                if (holders[i].GetComponent<BoxCollider>() == null)
                    holders[i].AddComponent<BoxCollider>().size = prefSize;
                // CircleSprite is added only when the holder has none, and the new one gets the
                // holder's circle sprite as conturObj.
                if (holders[i].GetComponent<CircleSprite>() == null)
                    holders[i].AddComponent<CircleSprite>().conturObj = circles[i];
            }
            return holders;
        }

        /// <summary>
        /// A rows x cols grid (row by row) of empty cells (box colliders) in parentArea's child "GridArea" (moved and scaled as one), the cells of proportions cellProportion, placed by anchor,
        /// taking scale of the area.
        /// </summary>
        public static GameObject[] CreateObjsGrid(int rows, int cols, GameObject parentArea, Vector2 cellProportion, Anchor anchor, float scale = 1)
        {
            rows = Mathf.Max(1, rows);
            cols = Mathf.Max(1, cols);
            // scale grows or shrinks the room the cells take, while the positions below are still
            // laid out in the area's full size.
            Vector2 areaSize = GetAreaSize(parentArea) * scale;
            // k fits cols x rows cells of cellProportion. An area of 400 x 300 with 4 x 3 cells of
            // proportion 1 x 1 gives min(100, 100) = 100, so cells of 100 x 100.
            float k = Mathf.Min(areaSize.x / (cols * cellProportion.x), areaSize.y / (rows * cellProportion.y));
            Vector2 cell = cellProportion * k;
            // There is no spacing; the anchor places the block of cells inside the unscaled area.
            Vector2[] pos = GridPositions(GetAreaSize(parentArea), cols, rows, rows * cols, cell, Vector2.zero, anchor, false);
            var res = new GameObject[rows * cols];
            var grid = new GameObject("GridArea");
            grid.transform.SetParent(parentArea.transform);
            grid.transform.localPosition = Vector3.zero;
            grid.transform.localScale = Vector3.one;
            // GridArea's collider covers the scaled area.
            grid.AddComponent<BoxCollider>().size = new Vector3(areaSize.x, areaSize.y, 1);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    var go = new GameObject("cell_" + r + "_" + c);
                    go.transform.SetParent(grid.transform);
                    go.transform.localScale = Vector3.one;
                    go.AddComponent<BoxCollider>().size = new Vector3(cell.x, cell.y, 1);
                    // itemCoord is (column, row), with row 0 being the top row.
                    go.AddComponent<ItemAnim>().itemCoord = new Vector2Int(c, r);
                    Vector2 p = pos[r * cols + c];
                    PlaceItem(go, new Vector3(p.x, p.y, -0.1f));
                    // The array index is r * cols + c, which matches the order of GridPositions.
                    res[r * cols + c] = go;
                }
            }
            return res;
        }

        #endregion

        #region Letters

        /// <summary>
        /// Writes the text to the first ISunText on the object or its children, and to its
        /// ItemAnim, whichever of them exist.
        /// </summary>
        static void SetLetterText(GameObject go, string text)
        {
            var t = go.GetComponentInChildren<ISunText>();
            if (t != null)
                t.text = text;
            var anim = go.GetComponent<ItemAnim>();
            if (anim != null)
                anim.text = text;
        }

        /// <summary>
        /// A letter tile: a sliced sprite (sprName of the frames collection) with a text child "letterMesh", a box collider and ItemAnim.
        /// </summary>
        public static GameObject CreateCustomLetterPrefab(string sprName, float fontSize = 40f, float border = 0.3f,
                                                          Color bgColor = default(Color), Color textColor = default(Color))
        {
            // The tile is twice the font size on each side: a font size of 40 gives 80 x 80.
            Vector2 size = new Vector2(fontSize * 2, fontSize * 2);
            var go = CreateSpriteFromCollection("letter", null, size, "FrameCollection", sprName, border, tk2dBaseSprite.Anchor.MiddleCenter, false, true);
            var spr = go.GetComponent<tk2dSlicedSprite>();
            if (bgColor != default(Color))
                spr.color = bgColor;
            go.AddComponent<ItemAnim>();
            ISunText t = UTextCreate.CreateUiTextGO(go, "letterMesh");
            t.TextContainerSize = size;
            t.alignment = TextAnchor.MiddleCenter;
            t.FontSize(fontSize, fontSize / 2);
            // Without a text color, the text is dark gray.
            t.color = textColor != default(Color) ? textColor : new Color(0.15f, 0.15f, 0.15f, 1);
            t.text = " ";
            t.transf.localPosition = new Vector3(0, 0, -0.1f);
            return go;
        }

        /// <summary>
        /// A letter that turns over: root (box collider, ItemAnim, LetterScript) with the front "letterSprW" (sprite, flat box
        /// collider, text "letterMesh") holding the back "letterSprC" (the same, turned by 180 degrees), and "check" (a small
        /// trigger that finds the letters it crosses).
        /// </summary>
        public static GameObject CreateRotatingLetterPrefab()
        {
            Vector2 size = new Vector2(80, 80);
            var go = new GameObject("letter");
            // The root collider is 10 units deep, which reaches both faces of the letter.
            go.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 10);
            go.AddComponent<ItemAnim>();
            go.AddComponent<LetterScript>();
            var check = new GameObject("check");
            check.transform.SetParent(go.transform);
            // check sits at local z 8, a tenth of the size. Its trigger collider is 20 x 20 x 4.
            check.transform.localPosition = new Vector3(0, 0, size.y / 10);
            var checkCol = check.AddComponent<BoxCollider>();
            checkCol.size = new Vector3(size.x / 4, size.y / 4, 4);
            checkCol.isTrigger = true;
            // Unity reports trigger contacts only when one of the colliders involved has a
            // Rigidbody. Being kinematic, this one is moved by its transform and not by physics.
            check.AddComponent<Rigidbody>().isKinematic = true;
            check.AddComponent<UnjumbleLetters.scheck>();
            string[] sides = { "letterSprW", "letterSprC" };
            Transform sideParent = go.transform;
            // sideParent follows each new side, so the second side is a child of the first and
            // turns and moves with it.
            for (int i = 0; i < sides.Length; i++)
            {
                var side = new GameObject(sides[i]);
                side.transform.SetParent(sideParent);
                sideParent = side.transform;
                side.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 0);
                // The front sits at z -1 under the root. The back sits at z +1 under the front and
                // is turned 180 degrees about y, so its face points the other way.
                side.transform.localPosition = new Vector3(0, 0, i == 0 ? -1 : 1);
                side.transform.localEulerAngles = new Vector3(0, i * 180, 0);
                var spr = side.AddComponent<tk2dSprite>();
                spr.Collection = SpriteCollectionUtils.GetCollection("FrameCollection");
                spr.SetSprite("WoodenCube128");
                Vector3 b = spr.GetBounds().size;
                // The sprite is scaled so its bounds become 80 x 80, whatever the size of the art.
                if (b.x > 0 && b.y > 0)
                    spr.scale = new Vector3(size.x / b.x, size.y / b.y, 1);
                // The text children are named letterMesh on the front and letterMeshC on the back.
                ISunText t = UTextCreate.CreateUiTextGO(side, i == 0 ? "letterMesh" : "letterMeshC");
                t.TextContainerSize = size;
                t.alignment = TextAnchor.MiddleCenter;
                t.FontSize(55, 20);
                t.color = new Color(0.15f, 0.15f, 0.15f, 1);
                t.text = " ";
                t.transf.localPosition = new Vector3(0, 0, -0.1f);
            }
            return go;
        }

        /// <summary>
        /// One instance of pref per letter, rowLength in a row, fitted in area (a rect in parent's space) with padding; spaces stay empty.
        /// srtAlignX: rows start from the left; center: the grid centered; topAlignment: from the top of the area.
        /// </summary>
        public static GameObject[] CreateLettersToArea(GameObject pref, string name, GameObject parent, Rect area, char[] letters, bool srtAlignX,
                                                       int rowLength, Vector2 padding, float paddingZ, bool useCollider, bool addRigidBody,
                                                       float scaleModif = 1, bool center = false, int nSpriteIdxTxt = -1,
                                                       ItemAnim.ScoreObjType colorMode = ItemAnim.ScoreObjType.Bubble, bool addTextOnLetters = true,
                                                       bool parentAsLocal = false, int colorIdx = -1, bool topAlignment = false)
        {
            int count = letters == null ? 0 : letters.Length;
            // A row length of 0 or less puts all letters in a single row.
            rowLength = Mathf.Max(1, rowLength > 0 ? rowLength : count);
            int rows = Mathf.CeilToInt((float)count / rowLength);
            // Without a prefab, letters are sized as 80 x 80.
            Vector2 prefSize = pref != null ? ObjSize(pref) : new Vector2(80, 80);
            // The scale fits rowLength letters across and the rows down. An area of 500 x 200 with
            // 10 letters, 5 to a row, a prefab of 80 x 80 and padding 10 gives min(460 / 400, 190
            // / 160) = 1.15.
            float k = Mathf.Min((area.width - (rowLength - 1) * padding.x) / (rowLength * prefSize.x),
                                (area.height - (rows - 1) * padding.y) / (Mathf.Max(1, rows) * prefSize.y));
            // The scale is at least 0.01, so a tiny area still gives letters with a size;
            // scaleModif then enlarges or shrinks the fit.
            k = Mathf.Max(0.01f, k) * scaleModif;
            Vector2 cell = prefSize * k;
            // Rows start at the left only when srtAlignX is set without center. topAlignment
            // anchors to the upper edge instead of the middle.
            Anchor anchor = topAlignment ? (srtAlignX && !center ? Anchor.UpperLeft : Anchor.UpperCenter)
                : (srtAlignX && !center ? Anchor.MiddleLeft : Anchor.MiddleCenter);
            // With center, a short last row is centered as well.
            Vector2[] pos = GridPositions(new Vector2(area.width, area.height), rowLength, rows, count, cell, padding, anchor, center);
            // Positions are offset by the rect's x and y, unless parentAsLocal is set, in which
            // case they are taken from the parent's origin.
            Vector2 areaCenter = parentAsLocal ? Vector2.zero : area.position;
            var res = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                var go = InstantiateItem(pref, name + "_" + i, parent.transform);
                go.transform.localScale = go.transform.localScale * k;
                var col = go.GetComponent<BoxCollider>();
                // A collider of the unscaled prefab size is added when wanted and missing; the
                // object's scale then scales it.
                if (useCollider && col == null)
                    go.AddComponent<BoxCollider>().size = prefSize;
                else if (!useCollider && col != null && pref != null && pref.GetComponent<BoxCollider>() == null)
                    col.enabled = false;
                // The Rigidbody neither falls nor reacts to forces.
                if (addRigidBody && go.GetComponent<Rigidbody>() == null)
                {
                    var rb = go.AddComponent<Rigidbody>();
                    rb.useGravity = false;
                    rb.isKinematic = true;
                }
                // When given, sprite index nSpriteIdxTxt replaces the prefab's sprite.
                if (nSpriteIdxTxt >= 0 && go.GetComponent<tk2dBaseSprite>() != null)
                    go.GetComponent<tk2dBaseSprite>().SetSprite(nSpriteIdxTxt);
                string letter = letters[i].ToString();
                // Without addTextOnLetters, the letter is kept only in ItemAnim and nothing on
                // screen shows it.
                if (addTextOnLetters)
                    SetLetterText(go, letter);
                else if (go.GetComponent<ItemAnim>() != null)
                    go.GetComponent<ItemAnim>().text = letter;
                var anim = go.GetComponent<ItemAnim>();
                anim.itemId = i;
                // colorIdx, when given, takes priority over the cast of colorMode.
                anim.idxColorDef = colorIdx >= 0 ? colorIdx : (int)colorMode;
                anim.isPunctuation = char.IsPunctuation(letters[i]);
                PlaceItem(go, new Vector3(areaCenter.x + pos[i].x, areaCenter.y + pos[i].y, paddingZ));
                // Spaces still get an object, so indices match the letters, but the root's
                // renderer is turned off.
                if (char.IsWhiteSpace(letters[i]) && go.GetComponent<Renderer>() != null)
                    go.GetComponent<Renderer>().enabled = false;
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// A labelled grid of letter cells (name_i, under parent): rows of columnCount letters, each row led by its number, and
        /// under them the columns' numbers; (columnCount + 1) cells a row, row by row. Letters in brackets (the brackets left out),
        /// spaces, punctuation and the empty cells of the last row show from the start (ItemAnim.selItem 1); the others are
        /// hidden (selItem 0); a letter's ItemAnim keeps its row and column numbers (tag1, tag2), the labels take no taps.
        /// area: the grid's rect in the parent's parent (x its left, y its top), less margin on each side; gridSize (out) is the
        /// size the grid takes. isRandom shuffles the letters.
        /// </summary>
        public static GameObject[] CreateLettersGrid(GameObject pref, string name, GameObject parent, Rect area, char[] letters, int columnCount,
                                                     Vector2 padding, Vector2 margin, float posZ, float scale, float shiftY, out Vector2 gridSize,
                                                     bool isRandom = false)
        {
            var chars = new List<char>();
            var shown = new List<bool>();
            bool inBrackets = false;
            foreach (char c in letters)
            {
                // Brackets are not shown: '[' starts and ']' ends a run of letters that show from
                // the start. "a[bc]d" gives a, b, c and d, with b and c shown.
                if (c == '[' || c == ']')
                {
                    inBrackets = c == '[';
                    continue;
                }
                chars.Add(c);
                shown.Add(inBrackets || char.IsWhiteSpace(c) || c.IsPunctuationMark());
            }
            // order maps each letter cell to a letter. Shuffling it moves the letters around while
            // each one keeps its own shown flag.
            int[] order = new int[chars.Count];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            if (isRandom)
                ShuffleArray(order);
            int cols = Mathf.Max(1, columnCount);
            // For example, 7 letters with columnCount 3 give 3 rows and, with the labels, a grid
            // of 4 x 4 = 16 cells.
            int rows = Mathf.CeilToInt((float)chars.Count / cols);
            // pref must not be null. When it or a child has a BoxCollider, the first one found
            // gives the cell size.
            var collider = pref.GetComponentInChildren<BoxCollider>();
            Vector2 prefSize = collider != null ? (Vector2)collider.size : ObjSize(pref);
            Vector2 inner = new Vector2(area.width - 2 * margin.x, area.height - 2 * margin.y);
            // The scale fits cols + 1 cells and cols gaps across, and rows + 1 cells and rows gaps
            // down; scale then multiplies it.
            float k = Mathf.Min((inner.x - cols * padding.x) / ((cols + 1) * prefSize.x), (inner.y - rows * padding.y) / ((rows + 1) * prefSize.y));
            k = Mathf.Max(0.01f, k) * scale;
            Vector2 cell = prefSize * k;
            gridSize = new Vector2((cols + 1) * cell.x + cols * padding.x, (rows + 1) * cell.y + rows * padding.y);
            // area's x is its left edge and its y its top edge, in the parent's parent.
            // Subtracting the parent's local position brings the area's center into the parent's
            // space.
            Vector2 center = new Vector2(area.x + area.width / 2, area.y - area.height / 2) - (Vector2)parent.transform.localPosition;
            // The first cell's center, moved by shiftY.
            Vector2 topLeft = center + new Vector2(-gridSize.x / 2 + cell.x / 2, gridSize.y / 2 - cell.y / 2 + shiftY);

            var res = new GameObject[(rows + 1) * (cols + 1)];
            for (int i = 0; i < res.Length; i++)
            {
                // Each row has cols + 1 cells: column 0 holds the row label, and the extra last
                // row holds the column labels.
                int r = i / (cols + 1), c = i % (cols + 1);
                var go = InstantiateItem(pref, name + "_" + i, parent.transform);
                go.transform.localScale = go.transform.localScale * k;
                var anim = go.GetComponent<ItemAnim>();
                anim.itemId = i;
                string text;
                if (r < rows && c > 0)
                {
                    // The letter index for row r and column c. With 3 columns, row 2 column 2 is 2
                    // * 3 + 1 = 7; with 7 letters that is past the end, so the cell is empty.
                    int at = r * cols + c - 1;
                    text = at < chars.Count ? chars[order[at]].ToString() : " ";
                    anim.selItem = at < chars.Count && !shown[order[at]] ? 0 : 1;
                    anim.isPunctuation = at < chars.Count && chars[order[at]].IsPunctuationMark();
                    // tag1 and tag2 are the 1-based row and column numbers, the same numbers the
                    // labels of this letter's row and column show.
                    anim.tag1 = (r + 1).ToString();
                    anim.tag2 = c.ToString();
                }
                else
                {
                    // Row numbers go down column 0 and column numbers along the last row, whose
                    // first cell stays empty.
                    text = r < rows ? (r + 1).ToString() : c > 0 ? c.ToString() : " ";
                    anim.selItem = 1;
                    foreach (var col in go.GetComponentsInChildren<BoxCollider>())
                        col.enabled = false;
                }
                SetLetterText(go, text);
                // Each cell is placed from the first cell by whole cells and paddings: row r down
                // and column c to the right.
                PlaceItem(go, new Vector3(topLeft.x + c * (cell.x + padding.x), topLeft.y - r * (cell.y + padding.y), posZ));
                res[i] = go;
            }
            return res;
        }

        /// <summary>
        /// The text as letter objects in lines fitting areaSize's width (words kept whole), scaled by scaleFactor; spacingPc: the space
        /// between letters in percents of a letter (x and y); the lines go down from the top of the area.
        /// </summary>
        public static GameObject[] CreateLettersFitToWidth(GameObject pref, GameObject parent, Vector2 areaSize, string text, Vector2 spacingPc,
                                                           Vector2 textPadding, float scaleFactor, bool isMarkDashAsPunctuation, float screenHeight)
        {
            if (string.IsNullOrEmpty(text))
                return new GameObject[0];
            Vector2 prefSize = pref != null ? ObjSize(pref) : new Vector2(80, 80);
            // The letter height is the prefab's height times scaleFactor, capped at a twelfth of
            // screenHeight. 80 x 3 = 240 on a screenHeight of 1920 is capped to 160, so k is 2.
            float letterH = Mathf.Min(prefSize.y * scaleFactor, screenHeight / 12f);
            float k = letterH / prefSize.y;
            Vector2 cell = prefSize * k;
            // The gaps are percents of the scaled letter: 10 percent of 160 is 16.
            Vector2 gap = new Vector2(cell.x * spacingPc.x / 100f, cell.y * spacingPc.y / 100f);
            float maxW = areaSize.x - 2 * textPadding.x;
            // Letters per line: maxW 1000, a cell of 100 and a gap of 10 give (1000 + 10) / 110 =
            // 9.18, so 9. The extra gap in the numerator accounts for one gap fewer than letters.
            int perLine = Mathf.Max(1, Mathf.FloorToInt((maxW + gap.x) / (cell.x + gap.x)));

            // One slot per character of the text; the array is trimmed at the end if fewer objects
            // were made.
            var res = new GameObject[text.Length];
            // The text is split on single spaces. Two spaces in a row give an empty word, which
            // still yields its own space object.
            string[] words = text.Split(' ');
            int col = 0, row = 0, idx = 0;
            for (int w = 0; w < words.Length; w++)
            {
                string word = words[w];
                // A word that does not fit in what is left of the line starts a new line, unless
                // the line is still empty.
                if (col > 0 && col + word.Length > perLine)
                {
                    col = 0;
                    row++;
                }
                // c runs one past the end of the word to add the space that followed it; the last
                // word gets no space.
                for (int c = 0; c <= word.Length && idx < text.Length; c++)
                {
                    char ch = c < word.Length ? word[c] : ' ';
                    if (c == word.Length && w == words.Length - 1)
                        break;
                    // A word longer than a whole line is broken here, mid-word.
                    if (col >= perLine)
                    {
                        col = 0;
                        row++;
                    }
                    var go = InstantiateItem(pref, "letter_" + idx, parent.transform);
                    go.transform.localScale = go.transform.localScale * k;
                    SetLetterText(go, ch.ToString());
                    var anim = go.GetComponent<ItemAnim>();
                    anim.itemId = idx;
                    // Punctuation is marked, and dashes count only when isMarkDashAsPunctuation is
                    // set.
                    anim.isPunctuation = char.IsPunctuation(ch) && (isMarkDashAsPunctuation || ch != '-');
                    // idMark is the word's index for letters and -1 for spaces, so all letters of
                    // one word share it.
                    anim.idMark = ch == ' ' ? -1 : w;
                    // x is measured from the padded left edge and y down from the padded top.
                    // Column 2 with cells of 100, gaps of 10 and maxW 1000 gives -500 + 220 + 50 =
                    // -230.
                    float x = -maxW / 2 + col * (cell.x + gap.x) + cell.x / 2;
                    float y = areaSize.y / 2 - textPadding.y - row * (cell.y + gap.y) - cell.y / 2;
                    PlaceItem(go, new Vector3(x, y, -1));
                    // Spaces remain as hidden objects so the indices follow the text.
                    if (ch == ' ' && go.GetComponent<Renderer>() != null)
                        go.GetComponent<Renderer>().enabled = false;
                    res[idx++] = go;
                    col++;
                }
            }
            if (idx < res.Length)
                Array.Resize(ref res, idx);
            return res;
        }

        #endregion

        #region Bubbles and other objects

        /// <summary>
        /// A text bubble (BubbleUI_Script) of size under parent at posZ, fitted to its text.
        /// </summary>
        public static GameObject CreateBubble(string text, Vector2 size, string title, Transform parent, float posZ, bool followAspect = false,
                                              float lSpacing = 0, float per = 0, Vector4 padding = default(Vector4), string audioPath = "",
                                              Color colorBg = default(Color), Color textColor = default(Color), Color textEffectColor = default(Color),
                                              bool isSetSpriteCanvasSorting = false, Anchor alignment = Anchor.UpperCenter)
        {
            // Forwards to the full overload with Color.clear as the highlight color.
            return CreateBubble(text, size, title, parent, posZ, followAspect, lSpacing, per, padding, textColor, Color.clear, audioPath,
                                colorBg, textEffectColor, isSetSpriteCanvasSorting, alignment);
        }

        /// <summary>
        /// The same with the color of the text's links (highlightColor).
        /// </summary>
        public static GameObject CreateBubble(string text, Vector2 size, string title, Transform parent, float posZ, bool followAspect,
                                              float lSpacing, float per, Vector4 padding, Color textColor, Color highlightColor, string spritePath,
                                              Color colorBg, Color textEffectColor, bool isSetSpriteCanvasSorting, Anchor alignment)
        {
            // The prefab comes from Resources. Without it, a bare bubble is built: the object, a
            // child bubbleSprite with a RectTransform and a UI Image, and a BubbleUI_Script.
            var prefab = (GameObject)Resources.Load("Prefabs/Tasks/Common/BubbleUI");
            GameObject go;
            if (prefab != null)
            {
                go = UnityEngine.Object.Instantiate(prefab);
            }
            else
            {
                go = new GameObject(title);
                var sprite = new GameObject("bubbleSprite");
                sprite.transform.SetParent(go.transform);
                sprite.AddComponent<RectTransform>();
                sprite.AddComponent<UnityEngine.UI.Image>();
                go.AddComponent<BubbleUI_Script>();
            }
            // A prefab without BubbleUI_Script gets one added here.
            var bubble = go.GetComponent<BubbleUI_Script>();
            if (bubble == null)
                bubble = go.AddComponent<BubbleUI_Script>();
            // A null spritePath is passed on as an empty string.
            bubble.BubbleInit(text, size, title, parent, posZ, followAspect, lSpacing, per, padding, spritePath ?? "", colorBg, textColor,
                              textEffectColor, isSetSpriteCanvasSorting, alignment, highlightColor);
            // The local position is set after BubbleInit, at z posZ.
            go.transform.localPosition = new Vector3(0, 0, posZ);
            // A Canvas is added when the object has none.
            if (go.GetComponent<Canvas>() == null)
                go.AddComponent<Canvas>();
            return go;
        }

        /// <summary>
        /// The handle to swipe a panel down: a short rounded bar of the drag handle color at pos, with a box collider wider than it.
        /// </summary>
        public static GameObject CreateSwipeHandlerObj(Transform parent, Vector3 pos)
        {
            float p = CyvibexController.padding;
            // The bar is 4 x 0.4 paddings and fully rounded (roundness 1).
            var go = CreatePanel(parent, pos, new Vector2(p * 4, p * 0.4f), 1f, CyvibexController.CyvibexColors.DragHandle);
            go.name = "SwipeHandler";
            // Its collider is resized to 12 x 3 paddings, three times the bar's width and 7.5
            // times its height.
            go.GetComponent<BoxCollider>().size = new Vector3(p * 12, p * 3, 1);
            return go;
        }

        /// <summary>
        /// A rounded quad of size (roundness 0..1) that masks what lies behind it, padding around it.
        /// </summary>
        public static CustomMaskShape CreateQuadRoundedMask(Vector2 size, float roundness, float padding)
        {
            var go = new GameObject("RoundedMask");
            var mask = go.AddComponent<CustomMaskShape>();
            // The shape is built at size plus padding on every side.
            mask.Build(size + new Vector2(2 * padding, 2 * padding), roundness);
            return mask;
        }

        /// <summary>
        /// A crystal (the Crystal prefab, or a diamond sprite) with CrystalScrt under parent; withCollider lets it be clicked.
        /// </summary>
        public static CrystalScrt CreateCrystalObj(Transform parent, bool withCollider = false)
        {
            var pref = (GameObject)Resources.Load("Prefabs/Common/Crystal");
            GameObject go;
            if (pref != null)
            {
                go = UnityEngine.Object.Instantiate(pref);
                go.name = "Crystal";
            }
            else
            {
                // The fallback is a 60 x 60 diamond sprite from the default collection, made
                // without a parent and moved under parent below.
                go = CreateSpriteFromCollection("Crystal", null, new Vector2(60, 60), DefaultCollection, "diamond");
            }
            go.transform.SetParent(parent);
            go.transform.localPosition = new Vector3(0, 0, -1);
            go.transform.localScale = Vector3.one;
            // The 60 x 60 click collider is added only when withCollider is set and the object has
            // none.
            if (withCollider && go.GetComponent<BoxCollider>() == null)
                go.AddComponent<BoxCollider>().size = new Vector3(60, 60, 1);
            var crystal = go.GetComponent<CrystalScrt>();
            // A CrystalScrt already on the prefab is reused; otherwise one is added.
            return crystal != null ? crystal : go.AddComponent<CrystalScrt>();
        }

        #endregion

        #region Destroy

        /// <summary>
        /// Hides the object at once and destroys it with its children at the end of the frame.
        /// </summary>
        public static void DestroyTrf(Transform trf)
        {
            if (trf == null)
                return;
            // Destroy takes effect only at the end of the frame, so the object is hidden at once,
            // which stops it from being seen or tapped until then.
            trf.gameObject.SetActive(false);
            // Moving it under forDestroyTrf takes it out of its old parent's children right away,
            // so code that walks or counts those children later in this frame no longer finds it.
            if (CyvibexController.forDestroyTrf != null)
                trf.SetParent(CyvibexController.forDestroyTrf);
            // Its children are destroyed with it.
            UnityEngine.Object.Destroy(trf.gameObject);
        }

        /// <summary>
        /// Destroys each non-null object of the array through DestroyTrf.
        /// </summary>
        public static void DestroyObjs(GameObject[] objs)
        {
            if (objs == null)
                return;
            foreach (var o in objs)
            {
                if (o != null)
                    DestroyTrf(o.transform);
            }
        }

        #endregion

        #region Random

        /// <summary>
        /// The numbers 0..count-1 in a random order.
        /// </summary>
        public static int[] RandomInt(int count)
        {
            // A negative count gives an empty array.
            var res = new int[Mathf.Max(0, count)];
            for (int i = 0; i < res.Length; i++)
                res[i] = i;
            ShuffleArray(res);
            return res;
        }

        /// <summary>
        /// A Fisher-Yates shuffle in place: each position, from the end backward, swaps with a
        /// random position at or before it, so every order is equally likely given a uniform
        /// Random. It works on arrays and lists alike, and null is ignored.
        /// </summary>
        public static void ShuffleArray<T>(this IList<T> arr)
        {
            if (arr == null)
                return;
            for (int i = arr.Count - 1; i > 0; i--)
            {
                // Random.Range with int arguments excludes the upper bound, so i + 1 lets position
                // i also swap with itself.
                int j = Random.Range(0, i + 1);
                T tmp = arr[i];
                arr[i] = arr[j];
                arr[j] = tmp;
            }
        }

        /// <summary>
        /// Returns a shuffled copy, so the given array keeps its order; null gives null.
        /// </summary>
        public static string[] RandomString(string[] strs)
        {
            if (strs == null)
                return null;
            // Clone copies the array of references; the strings themselves are not copied.
            var res = (string[])strs.Clone();
            ShuffleArray(res);
            return res;
        }

        /// <summary>
        /// The string's characters in a random order.
        /// </summary>
        public static string RandomString(string str)
        {
            // Shuffles the UTF-16 chars one by one; null or empty text comes back unchanged.
            if (string.IsNullOrEmpty(str))
                return str;
            char[] chars = str.ToCharArray();
            ShuffleArray(chars);
            return new string(chars);
        }

        /// <summary>
        /// Moves the element at index from to index to, shifting those between.
        /// </summary>
        public static void ShiftElement<T>(IList<T> list, int from, int to)
        {
            // Invalid or equal indices leave the list unchanged.
            if (list == null || from < 0 || from >= list.Count || to < 0 || to >= list.Count || from == to)
                return;
            T item = list[from];
            int step = from < to ? 1 : -1;
            // Each element in between moves one step toward from. [a, b, c, d] with from 0 and to
            // 2 gives [b, c, a, d]; with from 3 and to 1 it gives [a, d, b, c].
            for (int i = from; i != to; i += step)
                list[i] = list[i + step];
            list[to] = item;
        }

        #endregion
    }
}
