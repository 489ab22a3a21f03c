/*
 * Loads the SVG text asset "test.svg" from Resources when the component starts, tessellates it
 * into triangle geometry and shows the result as a sprite on a renderer made by the static
 * factory. The generated sprite is destroyed when the component is disabled.
 */
using DG.Tweening;
using UnityEngine;
using Cyvibex.TaskScripts.Common;
using Unity.VectorGraphics;
using Cyvibex.Utils;
using System;
using System.IO;

public class CreatorSVGobj:MonoBehaviour
{
    SpriteRenderer sprRend;
    
    /// <summary>
    /// sprRend is assigned only here, so TestSvgImport in Start needs objects built through this
    /// factory rather than by adding the component directly.
    /// </summary>
    public static CreatorSVGobj CreateObj(Transform parentTrf)
    {
        var go = new GameObject("SVGobj");
        var comp = go.AddComponent<CreatorSVGobj>();
        comp.sprRend = comp.gameObject.AddComponent<SpriteRenderer>();
        comp.transform.SetParent(parentTrf);
        comp.transform.localPosition = new Vector3(0, 0, -100);
        return comp;
    }

    private void Start()
    {
        TestSvgImport();
    }

    void TestSvgImport()
    {
        // These settings control how finely curves and outlines are cut into triangles; smaller
        // deviations and step sizes give more vertices.
        var tess = new VectorUtils.TessellationOptions
        {
            StepDistance = 100.0f,
            MaxCordDeviation = 0.5f,
            MaxTanAngleDeviation = 0.1f,
            SamplingStepSize = 0.01f
        };

        // Dynamically import the SVG data, and tessellate the resulting vector scene.
        var sceneInfo = SVGParser.ImportSVG(new StringReader(Resources.Load<TextAsset>("test.svg").text));
        var geoms = VectorUtils.TessellateScene(sceneInfo.Scene, tess);
        Debug.LogWarning("SVG geoms.Count = " + geoms.Count);
        // Indexing the first geometry and vertex needs the scene to tessellate into at least one
        // shape.
        Debug.LogWarning("SVG geoms[0].Vertices[0] = " + geoms[0].Vertices[0]);

        // Build a sprite for the tessellated shape.
        var sprite = VectorUtils.BuildSprite(geoms, 10.0f, VectorUtils.Alignment.Center, Vector2.zero, 128, true);
        // The sprite is built at 10 SVG pixels per unit with the Y axis flipped, then shown at
        // twice its size.
        sprRend.sprite = sprite;
        sprRend.transform.localScale = Vector3.one * 2;
    }

    private void OnDisable()
    {
        // A sprite built at runtime is a separate asset that is not freed with the GameObject, so
        // it is destroyed here.
        Destroy(sprRend.sprite);
    }
}
