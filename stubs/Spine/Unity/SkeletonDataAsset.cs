// Stands in for the Spine runtime (Spine.Unity): SkeletonDataAsset and SpineAtlasAsset: the skeleton JSON and atlas a caller hands over, read into SkeletonData on demand.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public partial class SkeletonDataAsset : ScriptableObject
	{
		public SpineAtlasAsset[] atlasAssets = new SpineAtlasAsset[0];
		public float scale = 0.01f;
		/// <summary>The skeleton JSON text.</summary>
		public string rawJsonData;
		public string[] fromAnimation = new string[0];
		public string[] toAnimation = new string[0];
		public float[] duration = new float[0];
		public string sLog = "";

		[NonSerialized]
		SkeletonData skeletonData;
		[NonSerialized]
		string readJson;
		[NonSerialized]
		float readScale;

		/// <summary>The skeleton data read from rawJsonData at this scale (read again when either changed); null, with an error unless quiet, when there is none.</summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (string.IsNullOrEmpty(rawJsonData))
			{
				if (!quiet)
				{
					Debug.LogError("Skeleton JSON not set for SkeletonData asset: " + name);
				}
				Clear();
				return null;
			}
			if (skeletonData != null && ReferenceEquals(readJson, rawJsonData) && readScale == scale)
			{
				return skeletonData;
			}
			DateTime started = DateTime.UtcNow;
			try
			{
				skeletonData = new SkeletonJson { Scale = scale }.ReadSkeletonData(rawJsonData);
			}
			catch (Exception ex)
			{
				if (!quiet)
				{
					Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + ex.Message + "\n" + ex.StackTrace);
				}
				Clear();
				return null;
			}
			readJson = rawJsonData;
			readScale = scale;
			sLog += "SkeletonData read: " + (DateTime.UtcNow - started).TotalSeconds.ToString("f6") + "\n";
			return skeletonData;
		}

		public void Clear()
		{
			skeletonData = null;
			readJson = null;
		}
	}

	public partial class SpineAtlasAsset : ScriptableObject
	{
		/// <summary>The atlas text (pages and regions); kept, regions are not read: nothing is drawn.</summary>
		public string rawAtlasData;
		public Material[] materials = new Material[0];

		public static SpineAtlasAsset CreateRuntimeInstance(string atlasText, Material[] materials)
		{
			SpineAtlasAsset atlasAsset = ScriptableObject.CreateInstance<SpineAtlasAsset>();
			atlasAsset.rawAtlasData = atlasText;
			atlasAsset.materials = materials;
			return atlasAsset;
		}
	}
}
