// Stands in for Unity (UnityEngine UI, EventSystems, IMGUI, TextMesh Pro): first declarations; their stand-in files fill them.
namespace UnityEngine
{
	public partial class Canvas : Behaviour { }
	public partial class RectTransform : Transform { }
	public partial class TextGenerator { }
	public partial class GUIStyle { }
	public partial class GUIContent { }
	public static partial class GUI { }
	public static partial class GUILayout { }
	public enum TextAnchor { }
	public enum FontStyle { }
	public enum HorizontalWrapMode { }
	public enum VerticalWrapMode { }
}
namespace UnityEngine.UI
{
	public partial class Graphic : Behaviour { }
	public partial class Image : Graphic { }
	public partial class RawImage : Graphic { }
	public partial class Text : Graphic { }
	public partial class Selectable : Behaviour { }
	public partial class Button : Selectable { }
	public partial class Slider : Selectable { }
	public partial class Toggle : Selectable { }
}
namespace UnityEngine.EventSystems
{
	public partial interface IDragHandler { }
	public partial interface IBeginDragHandler { }
	public partial class PointerEventData { }
}
namespace UnityEngine.SocialPlatforms
{
	public partial interface IAchievement { }
}
namespace UnityEngine.Analytics { }
namespace TMPro { }
