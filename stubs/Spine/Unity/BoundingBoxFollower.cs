// Stands in for the Spine runtime (Spine.Unity): BoundingBoxFollower: a PolygonCollider2D per bounding box of a slot, the one of the slot's current attachment enabled.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public partial class BoundingBoxFollower : MonoBehaviour
	{
		public SkeletonRenderer skeletonRenderer;
		public string slotName;
		public bool isTrigger;

		Slot slot;
		BoundingBoxAttachment currentAttachment;
		string currentAttachmentName;
		PolygonCollider2D currentCollider;
		Dictionary<BoundingBoxAttachment, PolygonCollider2D> colliderTable = new Dictionary<BoundingBoxAttachment, PolygonCollider2D>();
		Dictionary<BoundingBoxAttachment, string> nameTable = new Dictionary<BoundingBoxAttachment, string>();
		Skeleton initializedSkeleton;
		string initializedSlotName;

		public Slot Slot { get { return slot; } }
		public BoundingBoxAttachment CurrentAttachment { get { return currentAttachment; } }
		public string CurrentAttachmentName { get { return currentAttachmentName; } }
		public PolygonCollider2D CurrentCollider { get { return currentCollider; } }

		void Awake()
		{
			slot = null;
			currentAttachment = null;
			currentAttachmentName = null;
			currentCollider = null;
			colliderTable = new Dictionary<BoundingBoxAttachment, PolygonCollider2D>();
			nameTable = new Dictionary<BoundingBoxAttachment, string>();
			initializedSkeleton = null;
			initializedSlotName = null;
		}

		void OnEnable()
		{
			Initialize(false);
		}

		void Start()
		{
			Initialize(false);
		}

		/// <summary>Finds the slot named slotName and makes a collider of each bounding box the skins hold for it (points in the slot bone's space).</summary>
		public void Initialize(bool overwrite = false)
		{
			if (skeletonRenderer == null)
			{
				return;
			}
			skeletonRenderer.Initialize(false);
			if (string.IsNullOrEmpty(slotName) || skeletonRenderer.skeleton == null)
			{
				return;
			}
			Skeleton skeleton = skeletonRenderer.skeleton;
			if (!overwrite && colliderTable.Count > 0 && slot != null && skeleton == slot.Skeleton && slotName == slot.Data.Name)
			{
				return;
			}
			foreach (PolygonCollider2D collider in GetComponents<PolygonCollider2D>())
			{
				DestroyImmediate(collider);
			}
			slot = null;
			currentAttachment = null;
			currentAttachmentName = null;
			currentCollider = null;
			colliderTable.Clear();
			nameTable.Clear();
			initializedSkeleton = skeleton;
			initializedSlotName = slotName;
			slot = skeleton.FindSlot(slotName);
			if (slot == null)
			{
				Debug.LogWarning(string.Format("Slot '{0}' not found for BoundingBoxFollower on '{1}'.", slotName, gameObject.name));
				return;
			}
			int slotIndex = slot.Data.Index;
			var attachmentNames = new List<string>();
			foreach (Skin skin in skeleton.Data.Skins)
			{
				attachmentNames.Clear();
				skin.FindNamesForSlot(slotIndex, attachmentNames);
				foreach (string attachmentName in attachmentNames)
				{
					var box = skin.GetAttachment(slotIndex, attachmentName) as BoundingBoxAttachment;
					if (box == null || colliderTable.ContainsKey(box))
					{
						continue;
					}
					PolygonCollider2D collider = gameObject.AddComponent<PolygonCollider2D>();
					collider.isTrigger = isTrigger;
					float[] vertices = box.LocalVertices(slot);
					var points = new Vector2[vertices.Length / 2];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = new Vector2(vertices[i * 2], vertices[i * 2 + 1]);
					}
					collider.points = points;
					collider.enabled = false;
					colliderTable.Add(box, collider);
					nameTable.Add(box, attachmentName);
				}
			}
			MatchAttachment(slot.Attachment);
		}

		void LateUpdate()
		{
			if (skeletonRenderer != null && skeletonRenderer.skeleton != null && !string.IsNullOrEmpty(slotName)
				&& (skeletonRenderer.skeleton != initializedSkeleton || slotName != initializedSlotName))
			{
				Initialize(true);
			}
			if (slot != null && slot.Attachment != currentAttachment)
			{
				MatchAttachment(slot.Attachment);
			}
		}

		void MatchAttachment(Attachment attachment)
		{
			var box = attachment as BoundingBoxAttachment;
			if (currentCollider != null)
			{
				currentCollider.enabled = false;
			}
			currentAttachment = null;
			currentAttachmentName = null;
			currentCollider = null;
			PolygonCollider2D collider;
			if (box != null && colliderTable.TryGetValue(box, out collider))
			{
				collider.enabled = true;
				currentCollider = collider;
				currentAttachment = box;
				currentAttachmentName = nameTable[box];
			}
		}
	}

	public partial class BoneFollower : MonoBehaviour
	{
		public SkeletonRenderer skeletonRenderer;
		public string boneName;
		public bool followZPosition = true;
		public bool followLocalScale;
		/// <summary>Kept for the caller (the bone's scale times its parents').</summary>
		public float boneScaleCoeff = 1;

		[System.NonSerialized]
		public Bone bone;

		/// <summary>Places this object, a child of the skeleton's object, at the bone's position in the skeleton (its setup pose).</summary>
		void LateUpdate()
		{
			if (skeletonRenderer == null || skeletonRenderer.skeleton == null || string.IsNullOrEmpty(boneName))
			{
				return;
			}
			if (bone == null || bone.Skeleton != skeletonRenderer.skeleton || bone.Data.Name != boneName)
			{
				bone = skeletonRenderer.skeleton.FindBone(boneName);
				if (bone == null)
				{
					return;
				}
			}
			Transform thisTransform = transform;
			// Spine's BoneFollower places the object in world space whatever its parent, and by
			// default also follows the bone's rotation. This stub moves only a direct child of the
			// skeleton's object, and never rotates it.
			if (thisTransform.parent != skeletonRenderer.transform)
			{
				return;
			}
			thisTransform.localPosition = new Vector3(bone.WorldX, bone.WorldY, followZPosition ? 0f : thisTransform.localPosition.z);
			if (followLocalScale)
			{
				thisTransform.localScale = new Vector3(bone.scaleX, bone.scaleY, 1f);
			}
		}
	}
}
