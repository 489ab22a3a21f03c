/*
 * Adds a child object whose BoxCollider2D of a given size sits at the parent's origin.
 * AddComponent runs Awake at once, so the collider exists before SetSize sets its size.
 */
using UnityEngine;
using Cyvibex.Utils;

public class ClickProtection2d : MonoBehaviour {

	// ReSharper disable once RedundantDefaultFieldInitializer
	private BoxCollider2D  boxCollider2D = null;

	public static void Set2DProtection(Transform objTrf, Vector2 size)
	{
		GameObject newGo = new GameObject("ClickProtection2d");
		newGo.transform.SetParent(objTrf);

		ClickProtection2d clickProtection2d = newGo.AddComponent<ClickProtection2d>();
		clickProtection2d.SetSize(size);
	}

	void Awake () 
	{
		boxCollider2D = GetComponent<BoxCollider2D>();
		if (boxCollider2D == null) boxCollider2D = gameObject.AddComponent<BoxCollider2D> ();
	}

	public void SetSize(Vector2 size)
	{
		Vector3 newPos = new Vector3(0f, 0f, 0f);
		boxCollider2D.size = size;
		// Resets the offset so the collider is centered on the parent.
		transform.localPosition = newPos;
	}

}
