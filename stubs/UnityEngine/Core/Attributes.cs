// Stands in for Unity (UnityEngine): the inspector and serialization attributes the scripts carry; they mark, the stand-in reads SerializeField when copying.
using System;
namespace UnityEngine
{
	public partial class PropertyAttribute : Attribute
	{
	}

	public partial class HideInInspector : Attribute
	{
	}

	public partial class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public partial class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public partial class TextAreaAttribute : PropertyAttribute
	{
		public readonly int minLines;
		public readonly int maxLines;

		public TextAreaAttribute(int minLines, int maxLines)
		{
			this.minLines = minLines;
			this.maxLines = maxLines;
		}
	}
}
