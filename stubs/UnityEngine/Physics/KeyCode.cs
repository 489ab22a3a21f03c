// Stands in for Unity (UnityEngine): KeyCode (the keys the app asks for, Unity's values) and TouchPhase.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		G = 103,
		J = 106,
		K = 107,
		L = 108,
		P = 112,
		S = 115,
		T = 116,
		V = 118,
		W = 119,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}
}
