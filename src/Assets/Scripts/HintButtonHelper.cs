/*
 * Per-button state for hint buttons: score badge shown, timer configured, cooldown running,
 * highlight transform.
 */
using UnityEngine;

public class HintButtonHelper : MonoBehaviour {
    public bool isScoreSet = false;
    public bool isTimerSet = false;
    public bool isTimerRunning = false;
    public Transform hlTrf;
}
