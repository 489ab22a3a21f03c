using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// tk2d sprite collections: those of the resources (by name) and those made at runtime from textures.
    /// </summary>
    public static class SpriteCollectionUtils
    {
        /// <summary>
        /// Cache by name, filled by GetCollection and by SetCreatedCollection when it is given a
        /// name. A later entry of the same name replaces the earlier one.
        /// </summary>
        static readonly Dictionary<string, tk2dSpriteCollectionData> collections = new Dictionary<string, tk2dSpriteCollectionData>();
        /// <summary>
        /// Set by CreateCollection and cleared by SetCreatedCollection. Only the most recent
        /// collection can be handed over; an older one not yet handed over stays under its sprite.
        /// </summary>
        static GameObject lastCreatedCollection;

        /// <summary>
        /// The collection of that name: from the resources ([name] or "[name] Data/[name]"), else an empty one (its sprites are missing art).
        /// </summary>
        public static tk2dSpriteCollectionData GetCollection(string name)
        {
            tk2dSpriteCollectionData data;
            // Unity makes a destroyed object compare equal to null, so a cached collection whose
            // object is gone is looked up again rather than returned.
            if (collections.TryGetValue(name, out data) && data != null)
                return data;

            // Three resource paths, tried in this order; the first one found wins.
            var go = Resources.Load<GameObject>(name) ?? Resources.Load<GameObject>(name + " Data/" + name)
                     ?? Resources.Load<GameObject>("SpriteCollections/" + name);
            data = go != null ? go.GetComponent<tk2dSpriteCollectionData>() : null;
            if (data == null)
            {
                // With no such resource, an empty collection is made and cached, so every later
                // call for that name gets the same empty one. DontDestroyOnLoad keeps it across
                // scene loads.
                var holder = new GameObject(name + " Data");
                Object.DontDestroyOnLoad(holder);
                data = holder.AddComponent<tk2dSpriteCollectionData>();
            }
            // Set on a loaded collection too, so its name matches the key it is cached under.
            data.spriteCollectionName = name;
            collections[name] = data;
            return data;
        }

        /// <summary>
        /// Makes a collection of the textures (a sprite per texture, of the texture's size, named by names) and returns a sprite of it
        /// (sliced when isSliced, with a box collider) showing the first one, to be instantiated as a prefab.
        /// isTrimmed: each sprite's bounds are those of its texture's opaque pixels.
        /// </summary>
        public static GameObject CreateCollection(Texture2D[] textures, string[] names, bool isSliced = false, bool isTrimmed = false)
        {
            if (textures == null || textures.Length == 0)
                return null;
            var holder = new GameObject("SpriteCollection");
            var data = holder.AddComponent<tk2dSpriteCollectionData>();
            data.spriteCollectionName = holder.name;
            var defs = new tk2dSpriteDefinition[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                var tex = textures[i];
                var def = new tk2dSpriteDefinition();
                // names may be null or shorter than textures. The rest fall back to the texture's
                // name, then to "sprite" plus the index.
                def.name = names != null && i < names.Length ? names[i] : (tex != null ? tex.name : "sprite" + i);
                // A null texture still takes a slot, with zero bounds, so sprite indices keep
                // matching texture indices.
                Vector3 size = tex != null ? new Vector3(tex.width, tex.height, 0) : Vector3.zero;
                // Bounds are kept as { center, size }. The untrimmed bounds always stay the full
                // texture.
                def.untrimmedBoundsData = new Vector3[] { Vector3.zero, size };
                def.boundsData = new Vector3[] { Vector3.zero, size };
                if (isTrimmed && tex != null)
                    def.boundsData = OpaqueBounds(tex);
                defs[i] = def;
            }
            data.spriteDefinitions = defs;

            var sprGo = new GameObject("SpriteFromCollection");
            // The cast gives both branches of the conditional one type.
            tk2dBaseSprite spr = isSliced ? (tk2dBaseSprite)sprGo.AddComponent<tk2dSlicedSprite>() : sprGo.AddComponent<tk2dSprite>();
            spr.Collection = data;
            spr.SetSprite(0);
            if (isSliced)
            {
                var sl = (tk2dSlicedSprite)spr;
                sl.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
                // A sliced sprite is sized in texels: here, the first texture's own pixel size.
                sl.dimensions = defs[0].untrimmedBoundsData[1];
            }
            spr.boxCollider = sprGo.AddComponent<BoxCollider>();
            spr.Build();

            // The collection is kept under its sprite, inactive, until SetCreatedCollection moves
            // it elsewhere.
            holder.transform.SetParent(sprGo.transform);
            holder.SetActive(false);
            lastCreatedCollection = holder;
            return sprGo;
        }

        static Vector3[] OpaqueBounds(Texture2D tex)
        {
            // GetPixels reads rows from the bottom up, so y grows upward as in the sprite's space.
            // The texture must be readable.
            Color[] px = tex.GetPixels();
            int w = tex.width, h = tex.height;
            int minX = w, minY = h, maxX = -1, maxY = -1;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Pixels with alpha up to 0.01 count as transparent.
                    if (px[y * w + x].a <= 0.01f)
                        continue;
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }
            }
            // With no opaque pixel, the bounds are zero size at the center.
            if (maxX < 0)
                return new Vector3[] { Vector3.zero, Vector3.zero };
            // The center is relative to the texture's center. Example: w = 100 with opaque columns
            // 10..29 gives x = (10 + 29 + 1) / 2 - 50 = -30 and width 20.
            var center = new Vector3((minX + maxX + 1) / 2f - w / 2f, (minY + maxY + 1) / 2f - h / 2f, 0);
            return new Vector3[] { center, new Vector3(maxX - minX + 1, maxY - minY + 1, 0) };
        }

        /// <summary>
        /// Hands the last created collection to owner (it is destroyed with it), named name when given; returns it.
        /// </summary>
        public static GameObject SetCreatedCollection(GameObject owner, string name = "")
        {
            var holder = lastCreatedCollection;
            if (holder == null)
                return null;
            // Registering the name lets GetCollection(name) find this runtime collection.
            if (!string.IsNullOrEmpty(name))
            {
                holder.name = name;
                holder.GetComponent<tk2dSpriteCollectionData>().spriteCollectionName = name;
                collections[name] = holder.GetComponent<tk2dSpriteCollectionData>();
            }
            // worldPositionStays false keeps its local transform; from here on it is destroyed
            // with owner.
            if (owner != null)
                holder.transform.SetParent(owner.transform, false);
            // Cleared so that a second call returns null instead of moving the same collection
            // again.
            lastCreatedCollection = null;
            return holder;
        }
    }
}
