// Stands in for the Spine runtime (Spine, Spine.Unity): first declarations; the Spine stand-in files fill them.
namespace Spine
{
	public partial class TrackEntry { }
	public partial class AnimationState { }
	public partial class Skeleton { }
	public partial class Slot { }
	public partial class Bone { }
	public partial class Event { }
}
namespace Spine.Unity
{
	public partial class SkeletonRenderer : UnityEngine.MonoBehaviour { }
	public partial class SkeletonAnimation : SkeletonRenderer { }
	public partial class SkeletonDataAsset : UnityEngine.ScriptableObject { }
	public partial class SpineAtlasAsset : UnityEngine.ScriptableObject { }
	public partial class BoundingBoxFollower : UnityEngine.MonoBehaviour { }
}
