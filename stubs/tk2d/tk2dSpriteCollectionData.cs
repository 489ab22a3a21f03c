// Stands in for 2D Toolkit (tk2d): tk2dSpriteCollectionData and tk2dSpriteDefinition: a collection's sprites, their names and sizes (no texture work).
using System;
using UnityEngine;

public partial class tk2dSpriteCollectionData : MonoBehaviour
{
	public string spriteCollectionName;
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	/// <summary>The id of the sprite of that name, -1 when the collection has none.</summary>
	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, -1);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		if (name != null && spriteDefinitions != null)
		{
			for (int i = 0; i < spriteDefinitions.Length; i++)
			{
				if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
				{
					return i;
				}
			}
		}
		return defaultValue;
	}

	public bool IsValidSpriteId(int id)
	{
		return spriteDefinitions != null && id >= 0 && id < spriteDefinitions.Length && spriteDefinitions[id] != null;
	}
}

[Serializable]
public partial class tk2dSpriteDefinition
{
	public string name;
	/// <summary>Trimmed mesh bounds in sprite space: [0] center, [1] size.</summary>
	public Vector3[] boundsData = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0) };
	/// <summary>Untrimmed bounds: [0] center, [1] size.</summary>
	public Vector3[] untrimmedBoundsData = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0) };
	/// <summary>World units per texel (sliced and tiled sprites size their mesh from it).</summary>
	public Vector2 texelSize = new Vector2(1, 1);

	public Bounds GetBounds()
	{
		return new Bounds(boundsData[0], boundsData[1]);
	}

	public Bounds GetUntrimmedBounds()
	{
		return new Bounds(untrimmedBoundsData[0], untrimmedBoundsData[1]);
	}
}
