using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
	/// <summary>
	/// Shows the selection of a rect answer item: its frame "conturSel" shown or hidden.
	/// </summary>
	public class AreaHelper : MonoBehaviour
	{
		public GameObject conturSel;					// frame shown when the item is selected
		public bool isSelect;

		/// <summary>
		/// isSelect is updated even when conturSel is unset, so the selection state never depends
		/// on the frame existing.
		/// </summary>
		public void SelectEffect(bool enabled)
		{
			if (conturSel != null)
			{
				conturSel.SetActive(enabled);
			}
			isSelect = enabled;
		}
	}
}
