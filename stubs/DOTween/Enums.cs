// Stands in for DOTween (DG.Tweening): the enums the app names (Ease, LoopType, RotateMode), with DOTween's numeric values.
namespace DG.Tweening
{
	public enum Ease
	{
		Linear = 1,
		InSine = 2,
		OutSine = 3,
		InOutSine = 4,
		InQuad = 5,
		OutQuad = 6,
		InOutQuad = 7,
		OutCubic = 9,
		InQuart = 11,
		OutQuart = 12,
		InExpo = 17,
		OutElastic = 24,
		InBack = 26,
		OutBack = 27,
		InOutBack = 28,
		OutBounce = 30
	}

	public enum LoopType
	{
		Restart = 0,
		Yoyo = 1,
		Incremental = 2
	}

	public enum RotateMode
	{
		Fast = 0,
		FastBeyond360 = 1,
		LocalAxisAdd = 3
	}
}
