/*
 * A sprite component backed in one of two ways: a tk2d sliced sprite from an atlas, or a generated
 * rounded quad mesh with a textured material. Static factories create or prepare the GameObject
 * and call a CreateSprite overload. That overload records the size, sets isFromAtlas, finds the
 * renderer and adds the requested colliders. Size, Color, SetSprite, SetTexture, FlipX/FlipY and
 * DoFade then branch on isFromAtlas, so each works only on, or differently for, one backing.
 */
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.Utils
{
public class SunSprite : SunItemBase
{
	[SerializeField] protected MeshRenderer sprRenderer;

	[SerializeField] private tk2dSlicedSprite slicedSprite;
	
	[SerializeField] private BoxCollider2D collider2d ;
	[SerializeField] private BoxCollider collider3d ;
	
	[SerializeField]
	private Material sprMaterial;
	[SerializeField]
	private bool isFromAtlas = false;
	
	public void SetMaterial(string materialResourcePath)
	{
		Material mat = Resources.Load<Material>(materialResourcePath);
		if(mat != null)
		{
			sprRenderer.material = mat;
		}else{
			Debug.LogWarning("There is no materialResourcePath = " + materialResourcePath);
		}
	}

	public MeshRenderer SprRenderer {
		get {
			return sprRenderer;
		}
	}

	Tweener fadeTw;

	#region implemented abstract members of SunItemBase

	public override Vector2 Size
	{
		get
		{
			// With no stored size it falls back to the mesh bounds or the sliced sprite's
			// dimensions.
			if(_size == default(Vector2))
			{
				if(!isFromAtlas)
					return GetComponent<MeshFilter>().mesh.bounds.size;
				else
					return slicedSprite.dimensions;
			}else{
				return _size;
			}
		}

		set
		{
			_size = value;
			if(isFromAtlas)
			{
				// Dimensions are in unscaled units, so the size is divided by the sprite scale:
				// size (100, 50) at scale (2, 2) gives (50, 25).
				slicedSprite.dimensions = new Vector2(_size.x / slicedSprite.scale.x, _size.y / slicedSprite.scale.y);
			}
			else
			{
				TaskUtils.ResizeMesh(GetComponent<MeshFilter>().mesh, _size.x, _size.y);
			}
			// Colliders follow the new size; the 2D one may sit on a child made by addColliders.
			if(collider3d!= null)
			{
				collider3d.size = _size;
			}

			if(Collider2d != null)
				Collider2d.size = _size;
		}
	}

	#endregion

	#region Simple staf

	/// <summary>
	/// FlipY and FlipX act on the sliced sprite, so they are meant for atlas sprites.
	/// </summary>
	public bool FlipY
	{
		set
		{
			slicedSprite.FlipY = value;
		}
	}

		
	public bool FlipX
	{
		set
		{
			slicedSprite.FlipX = value;
		}
	}

	#endregion


	/// <summary>
	/// Creates a sunSprite
	/// </summary>
	/// <description>
	/// Sprites from atlas make an DC
	/// </description>
	/// <returns>The sprite.</returns>
	/// <param name="name">Name.</param>
	/// <param name="parentTrf">Parent trf.</param>
	/// <param name="size">Size.</param>
	public static SunSprite CreateSpriteFromCollection(string name, Transform parentTrf, Vector2 size, 
	                                                   string collectionName, string textureName, 
	                                                   bool isCollider3d = false, bool isCollider2d = false,
	                                                   float border = 0, float sprScale = 1, TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, bool originalProportion = false)
	{
		// The TaskUtils.Anchor to tk2d anchor cast goes by numeric value, so the two enums must
		// list anchors in the same order.
		var go = TaskUtils.CreateSpriteFromCollection(name, parentTrf, size, collectionName, textureName, border, (tk2dBaseSprite.Anchor) anchor, originalProportion,
		                                       isCollider3d, sprScale);
		var sunSprite = go.AddComponent<SunSprite>();	
		// The GameObject already carries the sliced sprite and renderer; this only reads them and
		// adds colliders.
		sunSprite.CreateSprite(size, isCollider3d, isCollider2d);
		return sunSprite;
	}

	public static SunSprite CreateSpriteFromTexture(string name, Transform parentTrf, Vector2 size, Texture2D texture,
													bool isCollider3d = false, bool isCollider2d = false,
													float border = 0, float roundEdges = 0, 
	                                                TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, 
	                                                bool originalProportion = false)
	{
		GameObject go = new GameObject((string.IsNullOrEmpty(name) ? "SunSpriteObj" : name), typeof(MeshRenderer));

		var sunSprite = go.AddComponent<SunSprite>();
        sunSprite.CreateSprite(texture, parentTrf, size, isCollider3d, isCollider2d, roundEdges);

		return sunSprite;
	}

	public static SunSprite CreateSpriteFromTexture(string name, Transform parentTrf, Vector2 size, string textureResurcePath,
													bool isCollider3d = false, bool isCollider2d = false,
													float border = 0, float roundEdges = 0, 
	                                                TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, 
	                                                bool originalProportion = false)
	{
		// A null or empty path gives a sprite without a texture.
		var texture = string.IsNullOrEmpty(textureResurcePath)? null: Resources.Load(textureResurcePath) as Texture2D;
		return CreateSpriteFromTexture(name, parentTrf, size, texture, isCollider3d, isCollider2d, border, roundEdges, anchor, originalProportion);
	}	
	
	protected void CreateSprite(Vector2 size, bool isCollider3d, bool isCollider2d)
	{
		_size = size;
		isFromAtlas = true;
		slicedSprite = GetComponent<tk2dSlicedSprite>();
		sprRenderer  = GetComponent<MeshRenderer>();

		addColliders (isCollider3d, isCollider2d, size);
	}

	/// <summary>
	/// Reuses existing colliders where it can. Unity does not allow a 2D and a 3D collider on one
	/// GameObject, so when both are asked for, the BoxCollider2D goes on a child named after this
	/// object plus "Prot2d". Without 2D, any existing BoxCollider2D is destroyed; a 3D collider is
	/// never removed.
	/// </summary>
	private void addColliders(bool isCollider3d, bool isCollider2d, Vector2 size)
	{
		var colider3dTemp = this.gameObject.GetComponent<BoxCollider> ();
		if(isCollider3d){
			collider3d = colider3dTemp == null? this.gameObject.AddComponent<BoxCollider>() : colider3dTemp;
			collider3d.size = size;
		}		

		var colider2dTemp = this.gameObject.GetComponent<BoxCollider2D> ();
		if(isCollider2d){
			if (isCollider3d) {
				var colliderGO = new GameObject (this.name + "Prot2d");
				colliderGO.transform.SetParent (this.transform);
				Collider2d = colliderGO.AddComponent<BoxCollider2D> ();
				colliderGO.transform.localPosition = new Vector3 (0, 0, 0);
			} else {
				Collider2d = colider2dTemp == null? this.gameObject.AddComponent<BoxCollider2D>() : colider2dTemp;
			}
			Collider2d.size = size;
		}else{
			Destroy(colider2dTemp);
		}		
	}
	protected void CreateSprite(Texture2D texture, Transform parentTrf, Vector2 size, bool isCollider3d, bool isCollider2d, float roundEdges,
	                            string customShader = "")
	{
		// Without a parent the transform is left where it is.
		if(parentTrf != null)
		{
			this.transform.SetParent(parentTrf);
			this.transform.localPosition = Vector3.zero;
		}

		if(texture != null)
		{
			// Fills one zero side from the texture aspect: a 200×100 texture (ratio 2) turns (0,
			// 50) into (100, 50) and (80, 0) into (80, 40). If both sides are 0 the size stays
			// zero.
			float textureProp = (float) texture.width / (float) texture.height;
			float addX = size.x == 0 ? size.y * textureProp : size.x;
			float addY = size.y == 0 ? size.x * 1 / textureProp : size.x;
			if(size.x == 0)
			{
				size.x = addX;
			}
			else if(size.y == 0)
			{
				size.y = addY;
			}
		}

		_size = size;
		isFromAtlas = false;

		TaskUtils.CreateSpriteQuadRounded(texture, size, this.gameObject, customShader,roundEdges);
		// Read after the quad is built, since CreateSpriteQuadRounded sets up the material on this
		// GameObject.
		sprRenderer = GetComponent<MeshRenderer>();
		
		addColliders (isCollider3d, isCollider2d, size);
	}
	
	/// <summary>
	/// Tiles so that tiles stay square on the quad: size (200, 100) and scale 4 give (4, 2), four
	/// 50×50 tiles across and two down.
	/// </summary>
	public void SetTilingTexture(Texture2D tex, float scale)
	{
		tex.wrapMode = TextureWrapMode.Repeat;

		var mat = sprRenderer.material;
		mat.mainTexture = tex;

		float aspectMul = _size.y / _size.x;

		mat.SetTextureScale("_MainTex", new Vector2(scale, scale * aspectMul));
		mat.mainTexture.wrapMode = TextureWrapMode.Repeat;
	}

	public void SetSprite(string name)
	{
		// Ignored for texture sprites.
		if(isFromAtlas)	slicedSprite.SetSprite(name);
	}

	public void SetSprite(int idx)
	{
		if(isFromAtlas)	slicedSprite.SetSprite(idx);
	}

	public void SetTexture(string textureResurcePath)
	{
		// Ignored for atlas sprites; a failed load only logs a warning.
		if(!isFromAtlas)
		{
            Texture2D texture = (Texture2D) Resources.Load(textureResurcePath);
			if(texture == null)
			{
				Debug.LogWarning("There is no textureResurcePath = " + textureResurcePath);
			}
			else
			{
				if(sprRenderer != null)
				{
					sprRenderer.material.mainTexture = texture;
				}
			}
		}
	}

	public void SetTexture(Texture2D texture)
	{
		if(!isFromAtlas && texture != null)
		{
			if(sprRenderer != null)
			{
				sprRenderer.material.mainTexture = texture;
			}
		}
	}

	public Color Color
	{
		get
		{
			return isFromAtlas? slicedSprite.color : sprRenderer.material.color;
		}
		set
		{
			if(isFromAtlas)
				slicedSprite.color = value;
			else
				sprRenderer.material.color = value;
		}
	}

	#region Collider

	public BoxCollider2D Collider2d {
		get {
			return collider2d;
		}
		set {
			collider2d = value;
		}
	}
	
	public BoxCollider Collider3d {
		get {
			return collider3d;
		}
		set {
			collider3d = value;
		}
	}

	#endregion
	

	/// <summary>
	/// Clamps the target alpha to 0..1. Atlas sprites fade through the sliced sprite. Texture
	/// sprites first complete any running fade so two tweens do not drive the material alpha at
	/// once. The callback runs when the new tween finishes.
	/// </summary>
	public Tweener DoFade(float value, float duration = 0.2f, System.Action callback = null)
	{
		value = Mathf.Clamp01 (value);
		if (isFromAtlas)
		{
			fadeTw = slicedSprite.DoFade (value, duration, callback);
		}
		else
		{
			if (fadeTw != null) {
				fadeTw.Complete ();
				fadeTw = null;
			}

			fadeTw = sprRenderer.material
							.DOFade (value, duration)
							.OnComplete (() => {
								if (callback != null)
									callback ();
							});
		}

		return fadeTw;
	}

	/// <summary>
	/// Routes the effect through Color, so it tints whichever backing is in use.
	/// </summary>
	public override void SetColorEffect (Color color)
	{
		Color = color;
	}
}
}
