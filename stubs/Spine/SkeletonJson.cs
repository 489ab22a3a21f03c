// Stands in for the Spine runtime (Spine): SkeletonJson, reading Spine's skeleton JSON (bones, slots, skins, events, animations and their durations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Spine
{
	public partial class SkeletonJson
	{
		public float Scale { get; set; } = 1;

		public SkeletonData ReadSkeletonData(string json)
		{
			// The string is the JSON text itself. Spine's ReadSkeletonData(string) takes a file
			// path and reads that file, and takes JSON text only through its TextReader overload.
			if (json == null)
			{
				throw new ArgumentNullException(nameof(json));
			}
			using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				return Read(document.RootElement);
			}
		}

		SkeletonData Read(JsonElement root)
		{
			// Ik, transform and path constraints, and the skeleton's hash, size and images path,
			// are not read. Bones also skip shear, transform mode and color, and slots skip color
			// and blend mode, all of which Spine reads.
			var skeletonData = new SkeletonData();
			JsonElement element;
			if (root.TryGetProperty("skeleton", out element) && element.ValueKind == JsonValueKind.Object)
			{
				skeletonData.name = GetString(element, "name", null);
			}
			if (root.TryGetProperty("bones", out element) && element.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement boneMap in element.EnumerateArray())
				{
					BoneData parent = null;
					string parentName = GetString(boneMap, "parent", null);
					if (parentName != null)
					{
						parent = skeletonData.FindBone(parentName);
						if (parent == null)
						{
							throw new Exception("Parent bone not found: " + parentName);
						}
					}
					var boneData = new BoneData
					{
						index = skeletonData.bones.Count,
						name = GetString(boneMap, "name", null),
						parent = parent,
						length = GetFloat(boneMap, "length", 0) * Scale,
						x = GetFloat(boneMap, "x", 0) * Scale,
						y = GetFloat(boneMap, "y", 0) * Scale,
						rotation = GetFloat(boneMap, "rotation", 0),
						scaleX = GetFloat(boneMap, "scaleX", 1),
						scaleY = GetFloat(boneMap, "scaleY", 1),
					};
					skeletonData.bones.Add(boneData);
				}
			}
			if (root.TryGetProperty("slots", out element) && element.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement slotMap in element.EnumerateArray())
				{
					string slotName = GetString(slotMap, "name", null);
					string boneName = GetString(slotMap, "bone", null);
					BoneData boneData = skeletonData.FindBone(boneName);
					if (boneData == null)
					{
						throw new Exception("Slot bone not found: " + boneName);
					}
					skeletonData.slots.Add(new SlotData
					{
						index = skeletonData.slots.Count,
						name = slotName,
						boneData = boneData,
						attachmentName = GetString(slotMap, "attachment", null),
					});
				}
			}
			if (root.TryGetProperty("skins", out element))
			{
				if (element.ValueKind == JsonValueKind.Array)
				{
					// Spine 3.8 and later: [ { "name": ..., "attachments": { slot: { attachment: {...} } } } ]
					foreach (JsonElement skinMap in element.EnumerateArray())
					{
						JsonElement attachments;
						skinMap.TryGetProperty("attachments", out attachments);
						AddSkin(skeletonData, GetString(skinMap, "name", "default"), attachments);
					}
				}
				else if (element.ValueKind == JsonValueKind.Object)
				{
					// Spine 3.7 and earlier: { skinName: { slot: { attachment: {...} } } }
					foreach (JsonProperty skinMap in element.EnumerateObject())
					{
						AddSkin(skeletonData, skinMap.Name, skinMap.Value);
					}
				}
			}
			if (root.TryGetProperty("events", out element) && element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty eventMap in element.EnumerateObject())
				{
					skeletonData.events.Add(new EventData(eventMap.Name)
					{
						Int = GetInt(eventMap.Value, "int", 0),
						Float = GetFloat(eventMap.Value, "float", 0),
						String = GetString(eventMap.Value, "string", string.Empty),
						AudioPath = GetString(eventMap.Value, "audio", null),
						Volume = GetFloat(eventMap.Value, "volume", 1),
						Balance = GetFloat(eventMap.Value, "balance", 0),
					});
				}
			}
			if (root.TryGetProperty("animations", out element) && element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty animationMap in element.EnumerateObject())
				{
					skeletonData.animations.Add(ReadAnimation(animationMap.Name, animationMap.Value, skeletonData));
				}
			}
			return skeletonData;
		}

		void AddSkin(SkeletonData skeletonData, string skinName, JsonElement slotsMap)
		{
			var skin = new Skin(skinName);
			if (slotsMap.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty slotEntry in slotsMap.EnumerateObject())
				{
					int slotIndex = skeletonData.FindSlotIndex(slotEntry.Name);
					if (slotIndex < 0 || slotEntry.Value.ValueKind != JsonValueKind.Object)
					{
						continue;
					}
					foreach (JsonProperty entry in slotEntry.Value.EnumerateObject())
					{
						skin.AddAttachment(slotIndex, entry.Name, ReadAttachment(entry.Value, GetString(entry.Value, "name", entry.Name)));
					}
				}
			}
			skeletonData.skins.Add(skin);
			if (skinName == "default")
			{
				skeletonData.defaultSkin = skin;
			}
		}

		Attachment ReadAttachment(JsonElement map, string name)
		{
			string type = GetString(map, "type", "region");
			if (type != "boundingbox")
			{
				return new NamedAttachment(name, type);
			}
			int vertexCount = GetInt(map, "vertexCount", 0);
			var box = new BoundingBoxAttachment(name) { WorldVerticesLength = vertexCount << 1 };
			float[] vertices = GetFloats(map, "vertices");
			if (vertices.Length == vertexCount << 1)
			{
				for (int i = 0; i < vertices.Length; i++)
				{
					vertices[i] *= Scale;
				}
				box.Vertices = vertices;
				return box;
			}
			var weights = new List<float>();
			var bones = new List<int>();
			for (int i = 0; i < vertices.Length;)
			{
				int boneCount = (int)vertices[i++];
				bones.Add(boneCount);
				for (int nn = i + boneCount * 4; i < nn; i += 4)
				{
					bones.Add((int)vertices[i]);
					weights.Add(vertices[i + 1] * Scale);
					weights.Add(vertices[i + 2] * Scale);
					weights.Add(vertices[i + 3]);
				}
			}
			box.Bones = bones.ToArray();
			box.Vertices = weights.ToArray();
			return box;
		}

		Animation ReadAnimation(string name, JsonElement map, SkeletonData skeletonData)
		{
			// Only the duration and the event keys are read. Spine also builds bone, slot, deform,
			// draw order and constraint timelines from this map, so no pose changes when an
			// animation plays here.
			var animation = new Animation(name, MaxTime(map));
			JsonElement events;
			if (map.TryGetProperty("events", out events) && events.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement eventMap in events.EnumerateArray())
				{
					string eventName = GetString(eventMap, "name", null);
					EventData eventData = eventName == null ? null : skeletonData.FindEvent(eventName);
					if (eventData == null)
					{
						throw new Exception("Event not found: " + eventName);
					}
					animation.eventKeys.Add(new Event(GetFloat(eventMap, "time", 0), eventData)
					{
						Int = GetInt(eventMap, "int", eventData.Int),
						Float = GetFloat(eventMap, "float", eventData.Float),
						String = GetString(eventMap, "string", eventData.String),
						Volume = GetFloat(eventMap, "volume", eventData.Volume),
						Balance = GetFloat(eventMap, "balance", eventData.Balance),
					});
				}
				animation.eventKeys.Sort((x, y) => x.Time.CompareTo(y.Time));
			}
			return animation;
		}

		/// <summary>The animation's duration: the latest key time of all its timelines.</summary>
		static float MaxTime(JsonElement element)
		{
			float max = 0;
			if (element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty property in element.EnumerateObject())
				{
					if (property.Name == "time" && property.Value.ValueKind == JsonValueKind.Number)
					{
						max = Math.Max(max, (float)property.Value.GetDouble());
					}
					else
					{
						max = Math.Max(max, MaxTime(property.Value));
					}
				}
			}
			else if (element.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in element.EnumerateArray())
				{
					max = Math.Max(max, MaxTime(item));
				}
			}
			return max;
		}

		static string GetString(JsonElement map, string name, string defaultValue)
		{
			JsonElement value;
			if (map.ValueKind != JsonValueKind.Object || !map.TryGetProperty(name, out value) || value.ValueKind == JsonValueKind.Null)
			{
				return defaultValue;
			}
			return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
		}

		static float GetFloat(JsonElement map, string name, float defaultValue)
		{
			JsonElement value;
			if (map.ValueKind != JsonValueKind.Object || !map.TryGetProperty(name, out value))
			{
				return defaultValue;
			}
			if (value.ValueKind == JsonValueKind.Number)
			{
				return (float)value.GetDouble();
			}
			float parsed;
			if (value.ValueKind == JsonValueKind.String && float.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				return parsed;
			}
			return defaultValue;
		}

		static int GetInt(JsonElement map, string name, int defaultValue)
		{
			return (int)GetFloat(map, name, defaultValue);
		}

		static float[] GetFloats(JsonElement map, string name)
		{
			JsonElement value;
			if (map.ValueKind != JsonValueKind.Object || !map.TryGetProperty(name, out value) || value.ValueKind != JsonValueKind.Array)
			{
				return new float[0];
			}
			var values = new List<float>();
			foreach (JsonElement item in value.EnumerateArray())
			{
				values.Add(item.ValueKind == JsonValueKind.Number ? (float)item.GetDouble() : 0);
			}
			return values.ToArray();
		}
	}
}
