using UnityEngine;

namespace Cyvibex.TaskScripts
{
/// <summary>
/// One side of a jigsaw piece: a trigger strip along the edge, which meets the strip of the opposite side of the
/// neighbour piece (the one with id targetId) when the two pieces lie side by side.
/// </summary>
public class JigsawIntersection : MonoBehaviour
{
	/// <summary>
	/// Ids in row-major order (see JigsawItem.Init). They pair this strip with the neighbour's
	/// strip whose ids are the same two values swapped.
	/// </summary>
	public int selfId = -1;
	public int targetId = -1;

	private JigsawIntersection touched;

	/// <summary> The strip of the neighbour piece now met, or null. </summary>
	public JigsawIntersection Touched
	{
		// A strip that has been deactivated stops counting as met, even though no exit event
		// clears it.
		get { return touched != null && touched.gameObject.activeInHierarchy ? touched : null; }
	}

	public bool IsIntersected
	{
		get { return Touched != null; }
	}

	private bool IsCounterpart(Collider2D other)
	{
		JigsawIntersection border = other.GetComponent<JigsawIntersection>();
		// Both ids must match crosswise. Strips of other pieces, and same-side strips of the
		// neighbour, are ignored.
		return border != null && border.selfId == targetId && border.targetId == selfId;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (IsCounterpart(other)) { touched = other.GetComponent<JigsawIntersection>(); }
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		// Repeats the enter check every frame, so a contact that was cleared is picked up again
		// while the strips still overlap.
		if (IsCounterpart(other)) { touched = other.GetComponent<JigsawIntersection>(); }
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		// Only the remembered strip clears the contact. Other strips leaving do not.
		if (touched != null && other.GetComponent<JigsawIntersection>() == touched) { touched = null; }
	}
}
}
