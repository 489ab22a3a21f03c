/*
 * A texture sprite drawn with a soft-mask shader whose visibility is set by three display modes.
 * Creation builds the quad with that shader, then puts the CustomMask material resource on it when
 * it can be loaded, and sets the texture on the renderer's material. SetDisplayMode writes the
 * _AlphaUV and _Max shader vectors for the mode and remembers it. New sprites start in Full.
 */
using UnityEngine;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Utils
{
public class SpriteWithMask : SunSprite
{
	public enum DisplayMode
	{
		Hidden,
		Half,
		Full
	}
	
	private DisplayMode _displayMode = DisplayMode.Full;

	public static SpriteWithMask CreateSpriteFromTexture(string name, Transform parentTrf, Vector2 size,
														 Texture2D texture, bool isCollider3d = false, bool isCollider2d = false,
														 float border = 0, float roundEdges = 0, TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, bool originalProportion = false)
	{
		GameObject go = new GameObject((string.IsNullOrEmpty(name) ? "SunSpriteObj" : name), typeof(MeshRenderer));

		var sunSprite = go.AddComponent<SpriteWithMask>();
        // The quad is built with the soft-mask shader; SetMaterial then swaps in the material
        // resource, so the texture is set again after it.
        sunSprite.CreateSprite(texture, parentTrf, size, isCollider3d, isCollider2d, roundEdges, "UI Extensions/SoftMaskShader");
		sunSprite.SetMaterial("Materials/CustomMask");
		sunSprite.sprRenderer.material.mainTexture = texture;
		sunSprite.SetDisplayMode(DisplayMode.Full);

		return sunSprite;
	}

	public static SpriteWithMask CreateSpriteFromTexture(string name, Transform parentTrf, Vector2 size, string textureResurcePath,
														 bool isCollider3d = false, bool isCollider2d = false,
														 float border = 0, float roundEdges = 0, TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, bool originalProportion = false)
	{
        // The "as" cast yields null for a missing or non-texture resource, and the sprite is then
        // made without a texture.
        Texture2D texture = Resources.Load(textureResurcePath) as Texture2D;
		return CreateSpriteFromTexture(name, parentTrf, size, texture, isCollider3d, isCollider2d, border, roundEdges, anchor, originalProportion);
	}	
	
	public DisplayMode CurrentDisplayMode
	{
		get { return _displayMode; }
	}

	/// <summary>
	/// Hidden sets both vectors to zero. Half sets _AlphaUV (0.73, 0, 0, 0), Full sets (10, 0, 0,
	/// 0), and both set _Max (1, 1, 0, 0).
	/// </summary>
	public void SetDisplayMode(DisplayMode mode)
	{
		var hidden = Vector4.zero;
		var half = new Vector4(0.73f, 0, 0, 0);
		var full = new Vector4(10, 0, 0, 0);

		var maximum = mode == DisplayMode.Hidden
			? hidden
			: new Vector4(1, 1, 0, 0);

		sprRenderer.material.SetVector("_AlphaUV",
									   mode == DisplayMode.Half
										   ? half
										   : mode == DisplayMode.Hidden
											   ? hidden
											   : full);

		sprRenderer.material.SetVector("_Max", maximum);

		_displayMode = mode;
	}
}
}
