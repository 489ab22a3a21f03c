// Stands in for the Spine runtime (Spine): SkeletonData, BoneData, SlotData, EventData: the setup data read from a skeleton JSON.
using System;

namespace Spine
{
	public partial class SkeletonData
	{
		public string name;
		public ExposedList<BoneData> bones = new ExposedList<BoneData>();
		public ExposedList<SlotData> slots = new ExposedList<SlotData>();
		public ExposedList<Skin> skins = new ExposedList<Skin>();
		public Skin defaultSkin;
		public ExposedList<EventData> events = new ExposedList<EventData>();
		public ExposedList<Animation> animations = new ExposedList<Animation>();

		public ExposedList<BoneData> Bones { get { return bones; } }
		public ExposedList<SlotData> Slots { get { return slots; } }
		public ExposedList<Skin> Skins { get { return skins; } }
		public Skin DefaultSkin { get { return defaultSkin; } }
		public ExposedList<EventData> Events { get { return events; } }
		public ExposedList<Animation> Animations { get { return animations; } }

		public BoneData FindBone(string boneName)
		{
			// A null name is not rejected, as it is in the other Find methods here. Spine throws
			// ArgumentNullException, while these loops compare the null and can match an entry
			// whose name is null.
			foreach (BoneData bone in bones)
			{
				if (bone.name == boneName)
				{
					return bone;
				}
			}
			return null;
		}

		public int FindSlotIndex(string slotName)
		{
			for (int i = 0; i < slots.Count; i++)
			{
				if (slots.Items[i].name == slotName)
				{
					return i;
				}
			}
			return -1;
		}

		public Skin FindSkin(string skinName)
		{
			foreach (Skin skin in skins)
			{
				if (skin.name == skinName)
				{
					return skin;
				}
			}
			return null;
		}

		public EventData FindEvent(string eventName)
		{
			foreach (EventData eventData in events)
			{
				if (eventData.Name == eventName)
				{
					return eventData;
				}
			}
			return null;
		}

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation animation in animations)
			{
				if (animation.name == animationName)
				{
					return animation;
				}
			}
			return null;
		}
	}

	public partial class BoneData
	{
		public int index;
		public string name;
		public BoneData parent;
		public float length, x, y, rotation, scaleX = 1, scaleY = 1;

		public int Index { get { return index; } }
		public string Name { get { return name; } }
		public BoneData Parent { get { return parent; } }
		public float X { get { return x; } }
		public float Y { get { return y; } }
		public float Rotation { get { return rotation; } }
		public float ScaleX { get { return scaleX; } }
		public float ScaleY { get { return scaleY; } }
	}

	public partial class SlotData
	{
		public int index;
		public string name;
		public BoneData boneData;
		public string attachmentName;

		public int Index { get { return index; } }
		public string Name { get { return name; } }
		public BoneData BoneData { get { return boneData; } }
		public string AttachmentName { get { return attachmentName; } }
	}

	public partial class EventData
	{
		public EventData(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}
			Name = name;
		}

		public string Name { get; private set; }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }
		public string AudioPath { get; set; }
		public float Volume { get; set; } = 1;
		public float Balance { get; set; }
	}
}
