// Stands in for Unity (UnityEngine): ScriptableObject: data objects made with CreateInstance (Awake and OnEnable are called, as in Unity).
using System;
namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.CallOn(o, "Awake");
			Engine.CallOn(o, "OnEnable");
			return o;
		}
	}
}
