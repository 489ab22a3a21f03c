// Stands in for Unity (UnityEngine): the small core enums (SystemLanguage, HideFlags, SendMessageOptions, DeviceType, PrimitiveType), with Unity's values for the members used.
using System;
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Norwegian = 26,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Spanish = 34,
		Swedish = 35,
		Turkish = 37,
		Ukrainian = 38,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
		Hindi = 43
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInInspector = 2
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public enum PrimitiveType
	{
		Cylinder = 2
	}
}
