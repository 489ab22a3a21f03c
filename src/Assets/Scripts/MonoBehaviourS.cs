/*
 * Routes Unity mouse callbacks to overridable S-suffixed hooks and lets other code trigger them
 * directly; a real press also calls NeverSleep.SetNeverSleep.
 */
using UnityEngine;
using DG.Tweening;

public class MonoBehaviourS : MonoBehaviour {
	protected virtual void OnMouseDownS() { }
	protected virtual void OnMouseUpS() { }
	protected virtual void OnMouseUpAsButtonS() { }

	void OnMouseDown() {
		OnMouseDownS ();
		NeverSleep.SetNeverSleep ();
	}

	void OnMouseUp(){ 
		OnMouseUpS ();
	}

	void OnMouseUpAsButton() { 
		OnMouseUpAsButtonS ();
	}



	public void SetMouseDown() {
		OnMouseDownS ();
	}

	public void SetMouseUp() {
		OnMouseUpS ();
	}

	/// <summary>
	/// Simulates a full click in order: down, as-button, then up.
	/// </summary>
	public void SetMouseUpAsButton() {
		SetMouseDown();
		OnMouseUpAsButtonS ();
		SetMouseUp();
		if (Cyvibex.Common.Settings.AutoTest) {
			NeverSleep.SetNeverSleep ();
		}
	}
}
