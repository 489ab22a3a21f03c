// Stands in for Unity (UnityEngine): first declarations of the core engine types; the core stand-in files fill them.
using System;
namespace UnityEngine
{
	public partial class Object { }
	public partial class GameObject : Object { }
	public partial class Component : Object { }
	public partial class Behaviour : Component { }
	public partial class MonoBehaviour : Behaviour { }
	public partial class ScriptableObject : Object { }
	public partial class Transform : Component { }
	public partial class YieldInstruction { }
	public partial class Coroutine : YieldInstruction { }
	public partial class WaitForSeconds : YieldInstruction { }
	public partial class WaitForEndOfFrame : YieldInstruction { }
	public partial class WaitForFixedUpdate : YieldInstruction { }
	public partial class CustomYieldInstruction { }
	public partial class WaitForSecondsRealtime : CustomYieldInstruction { }
	public partial class WaitUntil : CustomYieldInstruction { }
	public partial class WaitWhile : CustomYieldInstruction { }
	public partial class AsyncOperation : YieldInstruction { }
	public partial class TextAsset : Object { }
	public partial class PropertyAttribute : Attribute { }
	public partial class HideInInspector : Attribute { }
	public partial class SerializeField : Attribute { }
	public partial class RequireComponent : Attribute { }
	public partial class TextAreaAttribute : PropertyAttribute { }
	public partial class HeaderAttribute : PropertyAttribute { }
	public partial class RangeAttribute : PropertyAttribute { }
	public partial class SpaceAttribute : PropertyAttribute { }
	public static partial class Debug { }
	public static partial class Application { }
	public static partial class PlayerPrefs { }
	public static partial class Time { }
	public static partial class Resources { }
	public static partial class Random { }
	public static partial class SystemInfo { }
	public static partial class JsonUtility { }
	public static partial class Caching { }
}
namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager { }
}
namespace UnityEngine.Assertions
{
	public static partial class Assert { }
}
