// Stands in for the Spine runtime (Spine): Skin and the attachments it holds (bounding boxes keep their vertices; other kinds only their names).
using System.Collections.Generic;

namespace Spine
{
	public partial class Skin
	{
		public string name;
		readonly Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();
		readonly List<(int, string)> order = new List<(int, string)>();

		public Skin(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			var key = (slotIndex, name);
			if (!attachments.ContainsKey(key))
			{
				order.Add(key);
			}
			attachments[key] = attachment;
		}

		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			attachments.TryGetValue((slotIndex, name), out attachment);
			return attachment;
		}

		public void FindNamesForSlot(int slotIndex, List<string> names)
		{
			foreach (var key in order)
			{
				if (key.Item1 == slotIndex)
				{
					names.Add(key.Item2);
				}
			}
		}

		public override string ToString()
		{
			return name;
		}
	}

	public abstract partial class Attachment
	{
		protected Attachment(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>Any attachment kind the stand-in does not model (region, mesh, path, point, clipping): its name only.</summary>
	internal sealed class NamedAttachment : Attachment
	{
		public NamedAttachment(string name, string type) : base(name)
		{
			Type = type;
		}

		public string Type { get; private set; }
	}

	public partial class BoundingBoxAttachment : Attachment
	{
		public BoundingBoxAttachment(string name) : base(name)
		{
		}

		/// <summary>Bone indices of weighted vertices (count, indices... per vertex), or null when unweighted.</summary>
		public int[] Bones { get; set; }
		/// <summary>Unweighted: x,y pairs in the slot bone's space. Weighted: x,y,weight per bone influence.</summary>
		public float[] Vertices { get; set; }
		public int WorldVerticesLength { get; set; }

		/// <summary>The polygon in the slot's bone space, as Spine's GetLocalVertices gives it for a collider.</summary>
		internal float[] LocalVertices(Slot slot)
		{
			int count = WorldVerticesLength;
			float[] result = new float[count];
			if (Bones == null)
			{
				System.Array.Copy(Vertices, result, count);
				return result;
			}
			var skeletonBones = slot.Skeleton.Bones;
			float[] world = new float[count];
			for (int w = 0, v = 0, b = 0; w < count; w += 2)
			{
				float wx = 0, wy = 0;
				int n = Bones[v++];
				n += v;
				for (; v < n; v++, b += 3)
				{
					Bone bone = skeletonBones.Items[Bones[v]];
					float vx = Vertices[b], vy = Vertices[b + 1], weight = Vertices[b + 2];
					wx += (vx * bone.a + vy * bone.b + bone.worldX) * weight;
					wy += (vx * bone.c + vy * bone.d + bone.worldY) * weight;
				}
				world[w] = wx;
				world[w + 1] = wy;
			}
			Bone sb = slot.Bone;
			float invDet = 1 / (sb.a * sb.d - sb.b * sb.c);
			for (int i = 0; i < count; i += 2)
			{
				float x = world[i] - sb.worldX, y = world[i + 1] - sb.worldY;
				result[i] = (x * sb.d - y * sb.b) * invDet;
				result[i + 1] = (y * sb.a - x * sb.c) * invDet;
			}
			return result;
		}
	}
}
