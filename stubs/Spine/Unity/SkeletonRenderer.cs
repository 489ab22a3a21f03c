// Stands in for the Spine runtime (Spine.Unity): SkeletonRenderer and SkeletonAnimation: the skeleton component and the one that plays its AnimationState over the frames (nothing is drawn).
using System;
using UnityEngine;

namespace Spine.Unity
{
	public partial class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized]
		public Skeleton skeleton;
		[NonSerialized]
		public bool valid;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		/// <summary>Builds the skeleton (a copy made by Instantiate builds its own from the data asset, as Unity's serialization does).</summary>
		public virtual void Awake()
		{
			valid = false;
			skeleton = null;
			Initialize(false);
		}

		/// <summary>Builds the skeleton from the data asset (again when overwrite); leaves the component invalid when there is no data.</summary>
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
			{
				return;
			}
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null)
			{
				return;
			}
			SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(false);
			if (skeletonData == null)
			{
				return;
			}
			valid = true;
			skeleton = new Skeleton(skeletonData);
		}
	}

	public partial class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized]
		public AnimationState state;
		[SerializeField]
		protected string _animationName;
		public bool loop;
		public float timeScale = 1;

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		/// <summary>The name of track 0's current animation; setting it plays that animation on track 0 (with loop).</summary>
		public string AnimationName
		{
			get
			{
				if (!valid)
				{
					return _animationName;
				}
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				Initialize(false);
				if (!valid)
				{
					_animationName = value;
					return;
				}
				if (_animationName == value)
				{
					TrackEntry entry = state.GetCurrent(0);
					if (entry != null && entry.loop == loop)
					{
						return;
					}
				}
				_animationName = value;
				if (string.IsNullOrEmpty(value))
				{
					state.ClearTrack(0);
				}
				else
				{
					Animation animation = skeletonDataAsset.GetSkeletonData(false).FindAnimation(value);
					if (animation != null)
					{
						state.SetAnimation(0, animation, loop);
					}
				}
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
			{
				return;
			}
			base.Initialize(overwrite);
			if (!valid)
			{
				state = null;
				return;
			}
			// Each state gets a new AnimationStateData here, unlike Spine.Unity, which uses the
			// one kept by the skeleton data asset.
			state = new AnimationState(new AnimationStateData(skeleton.Data));
			if (!string.IsNullOrEmpty(_animationName))
			{
				Animation animation = skeleton.Data.FindAnimation(_animationName);
				if (animation != null)
				{
					state.SetAnimation(0, animation, loop);
					state.Update(0);
					state.Apply(skeleton);
				}
			}
		}

		/// <summary>Advances the animation state by this frame's time (times timeScale) and fires its callbacks.</summary>
		public virtual void Update()
		{
			if (!valid || state == null)
			{
				return;
			}
			// Only advances and applies the state; Spine.Unity's Update also updates the
			// skeleton's world transforms after applying.
			state.Update(Time.deltaTime * timeScale);
			state.Apply(skeleton);
		}
	}
}
