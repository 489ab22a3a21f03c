/*
 * Sound-effects player built on AudioControlBase, holding inspector-assigned clips and clip
 * arrays. On Awake it switches to stop-without-destroy behaviour and the Sound kind, looks up
 * three mixer groups by name and loads the main theme from Resources.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioSoundControl : AudioControlBase{
    
    public AudioClip buttonClickDown;
    public AudioClip buttonClickUp;
    public AudioClip successClip;
    public AudioClip failureClip;
    public AudioClip lessonFinishedClip;
    public AudioClip lessonSuccessLoop;
    public AudioClip slideDown;
    public AudioClip slideUp;
    public AudioClip letterSuccess;
    public AudioClip letterFailure;
    public AudioClip penScratch;
    public AudioClip scratchingClip;
    public AudioClip dragSound;
    public AudioClip submarineSound;
    public AudioClip bubbleApear;
    public AudioClip magicMallet;
    public AudioClip toggling;
    public AudioClip taskReady;
    public AudioClip smallHit;
    public AudioClip bonusEarned;
    public AudioClip newRecord;
    
    private AudioClip mainTheme;
    public AudioClip mainThemeLoop { get { return mainTheme; } }

    /// <summary>
    /// These lengths set how many clips PlayRandomAudio loads from Resources when slot 0 is empty.
    /// </summary>
    public AudioClip[] notes = new AudioClip[ 8 ];
    public AudioClip[] bells = new AudioClip[ 3 ];
    public AudioClip[] swipes = new AudioClip[ 3 ];
    public AudioClip[] pageFlip = new AudioClip[ 4 ];

    public AudioMixer masterMixer;
    public AudioMixerGroup musicGroup;

    //use this voice group for ducking
    public AudioMixerGroup voiceGroup2;
    public AudioMixerGroup voiceGroup;
    
    void Awake(){
        streamMode = false;
        audioKind = AudioControlBase.AudioKind.Sound;
        // FindMatchingGroups returns every group matching the path; the first match is taken, and
        // an empty result throws.
        musicGroup = masterMixer.FindMatchingGroups ("Music") [0];
        voiceGroup = masterMixer.FindMatchingGroups ("Voiceover") [0];
        voiceGroup2 = masterMixer.FindMatchingGroups ("Voiceover2") [0];
        mainTheme = Resources.Load<AudioClip>("Sounds/mainTheme");
    }
}
