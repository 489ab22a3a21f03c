// Stands in for Unity (UnityEngine.UI): Selectable and Button; a click handed to the button (OnPointerClick) calls its onClick listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public partial class Selectable : Behaviour { }

	public partial class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public partial class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>A click on the button: calls the onClick listeners when the button is enabled and its object active.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (enabled && gameObject.activeSelf)
			{
				m_OnClick.Invoke();
			}
		}
	}
}
