/*
 * Each frame, grows its object from the starting scale by the summed absolute output samples of
 * the audio listener's first channel.
 */
using UnityEngine;

public class AudioVisual : MonoBehaviour {

    public int detail = 512;
    public float amplitude = 0.05f;
    Vector3 startScale;
	// Use this for initialization
	void Start () {
        startScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
        float[] spectrum = new float[detail];
        AudioListener.GetOutputData(spectrum, 0);
        float audioAmplitude = 0;
        for (int i = 0; i < spectrum.Length; i++)
        {
            audioAmplitude += System.Math.Abs(spectrum[i]);
        }
        // A sum of 4 with amplitude 0.05 adds 0.2 to each axis.
        transform.localScale = new Vector3(audioAmplitude*amplitude+startScale.x, audioAmplitude * amplitude + startScale.y, audioAmplitude * amplitude + startScale.z);
	}
}
