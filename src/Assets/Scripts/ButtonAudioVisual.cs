/*
 * Animates a speaker icon and its three wave sprites. While enabled, wave opacity follows the
 * loudness of the audio listener output. While disabled, every 0.4 s the speaker blinks between
 * full and half opacity if the background audio is playing muted, and otherwise stays at half. The
 * wave sprites are optional; without them only the speaker changes.
 */
using UnityEngine;

public class ButtonAudioVisual : CyvibexController {

    private bool _enabled = true;
    public int detail = 512;
    private float MicLoudness = 0f;
    private float amplitude = 0.5f;//- audio visual amplitude

    private tk2dSlicedSprite wave0;
    private tk2dSlicedSprite wave1;
    private tk2dSlicedSprite wave2;
    private Transform tSpeaker;

    private Color wave0Color;
    private Color wave1Color;
    private Color wave2Color;

    private tk2dBaseSprite sprSpeaker;
    private bool bDoSound;
    private float timeT; // time from switching

    private string showInGUI = "";

    private bool isPause;

	private bool showTest;

    void Awake(){
        // Requires a "speaker" child; the wave sprites are looked up only if wave_1 exists, and
        // wave_2 and wave_3 are then expected too.
        tSpeaker = transform.Find("speaker");
        Transform tWaves = tSpeaker.Find("wave_1");
        if(tWaves != null){
            wave0 = tSpeaker.Find("wave_1").GetComponent<tk2dSlicedSprite>();
            wave1 = tSpeaker.Find("wave_2").GetComponent<tk2dSlicedSprite>();
            wave2 = tSpeaker.Find("wave_3").GetComponent<tk2dSlicedSprite>();
        }
        
        wave0Color = new Color(1f,1f,1f,1f);
        wave1Color = new Color(1f,1f,1f,1f);
        wave2Color = new Color(1f,1f,1f,1f);

        sprSpeaker = tSpeaker.GetComponent<tk2dBaseSprite>();
    }

    /// <summary>
    /// Shows or hides the speaker and sets the waves to 0.3 or 0 opacity; it also sets the
    /// component's enabled flag, so Update stops while inactive.
    /// </summary>
    public void InitVisual(bool active){
        Color col = tSpeaker.GetComponent<tk2dSlicedSprite>().color;
        float a_wave = 0;
        if(active){
            col.a = 1f;
            a_wave = 0.3f;
        }else{
            col.a = 0f;
            a_wave = 0f;
        }
        wave2Color.a = a_wave;
        wave1Color.a = a_wave;
        wave0Color.a = a_wave;
        if(wave0 != null){
            wave0.color = wave0Color;
            wave1.color = wave1Color;
            wave2.color = wave2Color;
        }
        tSpeaker.GetComponent<tk2dSlicedSprite>().color = col;
        enabled = active;
    }
        
    void Update(){
        if(_enabled){
            float[] spectrum = new float[detail];

            AudioListener.GetOutputData(spectrum, 0);
            float audioLoudness = 0f;
            for (int i = 0; i < spectrum.Length; i++)
            {
                audioLoudness += System.Math.Abs(spectrum[i]);
            }
            // The loudness is log10 of the summed samples times 0.5, so a sum of 10 gives 0.5 and
            // a sum of 1 gives 0; sums at or below 0.0001 keep the previous value.
            if(audioLoudness > 0.0001f) MicLoudness = Mathf.Log10(audioLoudness) * amplitude;
        }else{
            timeT += Time.deltaTime;
            if(timeT > 0.4f){
                Color scol = sprSpeaker.color;
                if(backgroundAudio.isMuteAll && backgroundAudio.IsPlaying()){
                    if(bDoSound){
                        scol.a = 1f;
                        MicLoudness = 0.95f;
                        bDoSound = false;
                    }else{
                        scol.a = 0.5f;
                        MicLoudness = 0.1f;
                        bDoSound = true;
                    }
                }else{
                    scol.a = 0.5f;
                    MicLoudness = 0;
                    bDoSound = true;
                }
                sprSpeaker.color = scol;
                timeT = 0;
            }
        }

        // The waves scale loudness by 1, 1.5 and 2 and are clamped to 0.3..1, so 0.4 gives 0.4,
        // 0.6 and 0.8.
        wave2Color.a = Mathf.Clamp( MicLoudness*1f, 0.3f, 1.0f);
        wave1Color.a = Mathf.Clamp( MicLoudness*1.5f, 0.3f, 1.0f);
        wave0Color.a = Mathf.Clamp( MicLoudness*2f, 0.3f, 1.0f);
        // While isPause is set, wave colours are computed but not applied.
        if(!isPause && wave0 != null){
            wave0.color = wave0Color;
            wave1.color = wave1Color;
            wave2.color = wave2Color;
        }
    }

    /// <summary>
    /// Setting this switches between live loudness and the blink mode, shows the speaker at full or
    /// half opacity, then re-enables the visual through InitVisual(true).
    /// </summary>
    public bool SoundOnVisual{
        get { return _enabled;  }
        set { 
            _enabled = value;
            Color scol = sprSpeaker.color;
            if(_enabled){
                scol.a = 1f;
            }else{
                scol.a = 0.5f;
            }
            sprSpeaker.color = scol;
            InitVisual(true);
        }
    }

    /// <summary>
    /// Resets the waves to 0.3 opacity; a value of true also stops Update from changing them.
    /// </summary>
    public void SetWaveDisable(bool value){
        isPause = value; 
        wave2Color.a = 0.3f;
        wave1Color.a = 0.3f;
        wave0Color.a = 0.3f;
        if(wave0 != null) wave0.color = wave0Color;
        if(wave1 != null) wave1.color = wave1Color;
        if(wave2 != null) wave2.color = wave2Color;
    }

    /// <summary>
    /// Draws the debug label only when showTest is on and there is text to show.
    /// </summary>
    void OnGUI(){
        if(showTest && showInGUI != string.Empty){
            GUI.color = Color.red;
            GUI.Label(new Rect(10, 50, 200, 50), showInGUI + "  \n" + MicLoudness.ToString());
        }
    }
}
