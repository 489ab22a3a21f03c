// Stands in for DOTween (DG.Tweening.Plugins.Options): the per-tween options of the value plugins (snapping, the axis a
// MoveX/ScaleY tween drives, alpha-only colour tweens, the rotation mode, the segment durations of punches and shakes).
using DG.Tweening;

namespace DG.Tweening.Plugins.Options
{
	internal enum AxisConstraint
	{
		None,
		X,
		Y,
		Z
	}

	public partial struct FloatOptions
	{
		internal bool snapping;
	}

	public partial struct VectorOptions
	{
		internal AxisConstraint axisConstraint;
		internal bool snapping;
	}

	public partial struct ColorOptions
	{
		internal bool alphaOnly;
	}

	public partial struct QuaternionOptions
	{
		internal RotateMode rotateMode;
	}

	public partial struct Vector3ArrayOptions
	{
		internal float[] durations;
		internal bool snapping;
	}
}
