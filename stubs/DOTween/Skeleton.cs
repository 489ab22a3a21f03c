// Stands in for DOTween (DG.Tweening): first declarations; the DOTween stand-in files fill them.
namespace DG.Tweening
{
	public partial class Tween { }
	public partial class Tweener : Tween { }
	public partial class Sequence : Tween { }
	public static partial class DOTween { }
	public enum Ease { }
	public enum LoopType { }
	public enum RotateMode { }
}
namespace DG.Tweening.Core
{
	public partial class TweenerCore<T1, T2, TPlugOptions> : DG.Tweening.Tweener { }
}
namespace DG.Tweening.Plugins.Options { }
