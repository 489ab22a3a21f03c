// Stands in for the Spine runtime (Spine): Skeleton, Bone, Slot: the skeleton in its setup pose (bones' world transforms, slots' attachments, skin).
using System;

namespace Spine
{
	public partial class Skeleton
	{
		public SkeletonData data;
		public ExposedList<Bone> bones = new ExposedList<Bone>();
		public ExposedList<Slot> slots = new ExposedList<Slot>();
		public ExposedList<Slot> drawOrder = new ExposedList<Slot>();
		public Skin skin;

		public Skeleton(SkeletonData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			this.data = data;
			drawOrder.Items = new Slot[data.slots.Count]; // sized to the slots, as Spine sizes it: callers walk Items whole
			foreach (BoneData boneData in data.bones)
			{
				Bone parent = boneData.parent == null ? null : bones.Items[boneData.parent.index];
				bones.Add(new Bone(boneData, this, parent));
			}
			foreach (SlotData slotData in data.slots)
			{
				Slot slot = new Slot(slotData, bones.Items[slotData.boneData.index]);
				slots.Add(slot);
				drawOrder.Add(slot);
			}
			UpdateWorldTransform();
			SetSlotsToSetupPose();
		}

		public SkeletonData Data { get { return data; } }
		public ExposedList<Bone> Bones { get { return bones; } }
		public ExposedList<Slot> Slots { get { return slots; } }
		public ExposedList<Slot> DrawOrder { get { return drawOrder; } }
		public Skin Skin { get { return skin; } }

		/// <summary>Computes each bone's world transform from its local one (parents come before children in the data).</summary>
		public void UpdateWorldTransform()
		{
			foreach (Bone bone in bones)
			{
				bone.UpdateWorldTransform();
			}
		}

		public void SetToSetupPose()
		{
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose()
		{
			foreach (Bone bone in bones)
			{
				bone.SetToSetupPose();
			}
			UpdateWorldTransform();
		}

		public void SetSlotsToSetupPose()
		{
			drawOrder.Clear();
			foreach (Slot slot in slots)
			{
				drawOrder.Add(slot);
			}
			foreach (Slot slot in slots)
			{
				slot.SetToSetupPose();
			}
		}

		public Bone FindBone(string boneName)
		{
			if (boneName == null)
			{
				throw new ArgumentNullException(nameof(boneName));
			}
			foreach (Bone bone in bones)
			{
				if (bone.data.name == boneName)
				{
					return bone;
				}
			}
			return null;
		}

		public Slot FindSlot(string slotName)
		{
			if (slotName == null)
			{
				throw new ArgumentNullException(nameof(slotName));
			}
			foreach (Slot slot in slots)
			{
				if (slot.data.name == slotName)
				{
					return slot;
				}
			}
			return null;
		}

		public int FindSlotIndex(string slotName)
		{
			return data.FindSlotIndex(slotName);
		}

		public void SetSkin(string skinName)
		{
			Skin foundSkin = data.FindSkin(skinName);
			if (foundSkin == null)
			{
				throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
			}
			SetSkin(foundSkin);
		}

		/// <summary>Switches skin: slots showing their setup attachment take the new skin's attachment of that name.</summary>
		public void SetSkin(Skin newSkin)
		{
			// Only Spine's path for a skeleton with no skin yet is kept. When a skin is already
			// set, Spine swaps each attachment that came from the old skin for the new skin's one,
			// and does nothing if the skin is unchanged.
			if (newSkin != null)
			{
				foreach (Slot slot in slots)
				{
					string name = slot.data.attachmentName;
					if (name != null)
					{
						Attachment attachment = newSkin.GetAttachment(slot.data.index, name);
						if (attachment != null)
						{
							slot.Attachment = attachment;
						}
					}
				}
			}
			skin = newSkin;
		}

		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			if (attachmentName == null)
			{
				return null;
			}
			if (skin != null)
			{
				Attachment attachment = skin.GetAttachment(slotIndex, attachmentName);
				if (attachment != null)
				{
					return attachment;
				}
			}
			return data.defaultSkin == null ? null : data.defaultSkin.GetAttachment(slotIndex, attachmentName);
		}
	}

	public partial class Bone
	{
		public BoneData data;
		public Skeleton skeleton;
		public Bone parent;
		public float x, y, rotation, scaleX, scaleY;
		public float a, b, c, d, worldX, worldY;

		public Bone(BoneData data, Skeleton skeleton, Bone parent)
		{
			this.data = data;
			this.skeleton = skeleton;
			this.parent = parent;
			SetToSetupPose();
		}

		public BoneData Data { get { return data; } }
		public Skeleton Skeleton { get { return skeleton; } }
		public Bone Parent { get { return parent; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }

		public void SetToSetupPose()
		{
			x = data.x;
			y = data.y;
			rotation = data.rotation;
			scaleX = data.scaleX;
			scaleY = data.scaleY;
		}

		/// <summary>World transform = parent's world transform * local (translate, rotate, scale).</summary>
		public void UpdateWorldTransform()
		{
			double r = rotation * Math.PI / 180;
			float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
			// Shear and the bone's transform mode are ignored. In Spine the local matrix includes
			// shear, and a bone may not inherit its parent's rotation, scale or reflection.
			float la = cos * scaleX, lb = -sin * scaleY, lc = sin * scaleX, ld = cos * scaleY;
			// Spine's root bone also takes the skeleton's x, y and scale. This Skeleton has none
			// of them, so a root's world transform is its local one.
			if (parent == null)
			{
				a = la;
				b = lb;
				c = lc;
				d = ld;
				worldX = x;
				worldY = y;
				return;
			}
			worldX = parent.a * x + parent.b * y + parent.worldX;
			worldY = parent.c * x + parent.d * y + parent.worldY;
			a = parent.a * la + parent.b * lc;
			b = parent.a * lb + parent.b * ld;
			c = parent.c * la + parent.d * lc;
			d = parent.c * lb + parent.d * ld;
		}

		public override string ToString()
		{
			return data.name;
		}
	}

	public partial class Slot
	{
		public SlotData data;
		public Bone bone;
		Attachment attachment;

		public Slot(SlotData data, Bone bone)
		{
			this.data = data;
			this.bone = bone;
		}

		public SlotData Data { get { return data; } }
		public Bone Bone { get { return bone; } }
		public Skeleton Skeleton { get { return bone.skeleton; } }
		public Attachment Attachment
		{
			get { return attachment; }
			set { attachment = value; }
		}

		public void SetToSetupPose()
		{
			attachment = data.attachmentName == null ? null : bone.skeleton.GetAttachment(data.index, data.attachmentName);
		}

		public override string ToString()
		{
			return data.name;
		}
	}
}
