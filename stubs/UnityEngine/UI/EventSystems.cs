// Stands in for Unity (UnityEngine.EventSystems): the pointer handler interfaces and their event data; nothing raycasts the UI,
// a caller (the player) hands a click to a handler directly.
namespace UnityEngine.EventSystems
{
	public partial class PointerEventData { }

	public partial interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public partial interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public partial interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
