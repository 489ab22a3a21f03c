/*
 * Exposes public settings fields with defaults and no behavior of its own.
 */
using UnityEngine;

public class DebugY7 : MonoBehaviour {
	public int SizeFactor = 4;
	public bool isBilinear = true;
	public bool RedCorrect = true;
	public int BlurMode = 0;
	public bool MoreBlur;
	public bool ColorCorrect;
	public Color MultiColor;
}
