// Stands in for Unity (UnityEngine.Events): UnityEvent, a list of listeners that Invoke calls in order.
using System;
using System.Collections.Generic;
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public partial class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}
}
