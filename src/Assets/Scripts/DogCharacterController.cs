/*
 * Drives an animated dog character through keyboard movement and turning on a CharacterController,
 * accumulated gravity, and a mouse click that sends it off-scene. Tweened entry and exit paths run
 * between the stored waypoints. DogAction is the one place that turns an action into a legacy
 * Animation clip named "<Action> Dog": it cross-fades only when that clip is not already enabled,
 * then plays or stops a matching sound. SwitchIdle reschedules itself every seven seconds to
 * alternate the two idle clips, and isIdleRunning stops DogAction from starting extra loops. Entry
 * ends with PlayAudio holding the talk clip for a voice line, and exit ends by destroying the
 * parent object.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Common;
using Cyvibex.Utils;

public class DogCharacterController : CyvibexController {
    /// <summary>
    /// Only walk and run carry a step sound; idle, stop and any unmatched value fall through to the
    /// plain "Idle" clip in DogAction.
    /// </summary>
    public enum dogActions {
        walk,
        run,
        idle,
        idle2,
        stop,
        talk,
        jump,
        fall,
        land,
        sad,
        happy
    };

    public float speed = 300f;
    public float movementSpeed = 300f;
    public float clockwise = 150f;
    public float counterClockwise = -150f;

    //Character gravity
    public float gravity = 2000f;
    public float jumpSpeed = 2000f;
    Vector3 moveDirection = Vector3.zero;
    /// <summary>
    /// Index 0 is the start and exit point and index 1 the entry target, both written in
    /// AwakeDummy; the third slot is not written here.
    /// </summary>
    public Vector3[] waypoints = new Vector3[3];

    GameObject dog;
    Vector3 startPosition;
    CharacterController controller;

    /// <summary>
    /// True while a SwitchIdle wait is pending, so DogAction does not start a second loop.
    /// </summary>
    bool isIdleRunning = false;
    public AudioSource talkAudio;

	private void AwakeDummy () {
        GameObject animationObj = GameObject.FindGameObjectWithTag("AnimationCharacter");
        // The tagged object is destroyed if it already carries this controller or sound is off; a
        // tagged object must exist, since GetComponent is called on the search result.
        if (animationObj.GetComponent<DogCharacterController>() != null || !Settings.SoundOn)
        {
            Destroy(animationObj);
        }
        controller = GetComponent<CharacterController>();
        // Starts the dog off to the left at x = -500 and turned -90 degrees, with the parent reset
        // to the origin, so waypoint 0 is this spot and waypoint 1 at x = 50 keeps the same y and
        // z.
        transform.position = new Vector3(-500f, -499f, -100f);
        transform.Rotate(0, -90, 0);
        transform.parent.gameObject.transform.position = Vector3.zero;
        waypoints[0] = transform.position;
        waypoints[1] = new Vector3(50f, transform.position.y, transform.position.z);
        StartCoroutine(SwitchIdle());
    }
    private void UpdateDummy () {
        //Rotation direction
        if (Input.GetKey(KeyCode.W)) {
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            // The speed is signed by the Vertical axis; with Unity's default axis setup S gives a
            // negative value, so the same forward vector moves the dog backwards.
            float curSpeed = speed * Input.GetAxis("Vertical");
            controller.SimpleMove(forward * curSpeed);
            DogAction(dogActions.walk);
        } else if (Input.GetKey(KeyCode.S)) {
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            float curSpeed = speed * Input.GetAxis("Vertical");
            controller.SimpleMove(forward * curSpeed);
            DogAction(dogActions.walk);
        }

        if (Input.GetKey(KeyCode.A)) {
            // Turning is scaled by frame time, so at 150 degrees per second a 0.02 s frame turns 3
            // degrees.
            transform.Rotate(0, Time.deltaTime * counterClockwise, 0);
        } else if (Input.GetKey(KeyCode.D)) {
            transform.Rotate(0, Time.deltaTime * clockwise, 0);
        } 

        if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S)) {
            DogAction(dogActions.stop);
        }
		
        //Fall for the player character
        moveDirection.y -= gravity * Time.deltaTime;
        controller.SimpleMove(moveDirection * Time.deltaTime);

        Vector3 mousePosition = InputS.mousePosition;

        if (Input.GetMouseButtonDown (0)) {
            RaycastHit[] hits;
            // Casts up to 1000 units through the mouse point, and LeaveScene runs once for each
            // hit collider named "Dog".
            hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(mousePosition), 1000);

            if (hits.Length > 0) {
				foreach (RaycastHit hit in hits)
				{
					if (hit.collider.name == "Dog")
					{
						LeaveScene();
					}
				}
            }
        }
    }
    
    /// <summary>
    /// Builds the clip name as action text plus " Dog", so happy becomes "Success Dog". Because of
    /// the enabled check, calling this every frame while W is held neither restarts the cross-fade
    /// nor restarts the step sound.
    /// </summary>
    public void DogAction (dogActions action) {
        string dogName = "Dog";
        string dogAction = "";
		AudioClip audioClip = null;

        switch (action) {
            case DogCharacterController.dogActions.walk:
                dogAction = "Walk";
                audioClip = Resources.Load<AudioClip>("Sounds/steps");
                break;
            case DogCharacterController.dogActions.run:
                dogAction = "Run";
                audioClip = Resources.Load<AudioClip>("Sounds/steps");
                break;
            case DogCharacterController.dogActions.talk:
                dogAction = "Talk";
                break;
            case DogCharacterController.dogActions.idle2:
                dogAction = "Idle 2";
                break;
            case DogCharacterController.dogActions.jump:
                dogAction = "Jump Up";
                break;
            case DogCharacterController.dogActions.fall:
                dogAction = "Fall";
                break;
            case DogCharacterController.dogActions.land:
                dogAction = "Land";
                break;
            case DogCharacterController.dogActions.sad:
                dogAction = "Failure";
                break;
            case DogCharacterController.dogActions.happy:
                dogAction = "Success";
                break;
            default:
                dogAction = "Idle";
                break;
        }

        string animationName = dogAction + " " + dogName;
        if (!GetComponent<Animation>()[animationName].enabled) {
            Debug.Log("New Animation: " + animationName);    
            GetComponent<Animation>().CrossFade(animationName);

			// Actions without a clip stop whatever soundControl is playing, so going from walk to
			// idle silences the steps.
			if (audioClip != null) 
			{
				soundControl.PlayAudio(audioClip, true, AudioControlBase.AudioKind.Sound);
			} else
			{
				soundControl.StopAudio();
			}
        }

        // Restarts the idle alternation when the plain idle clip is active and no SwitchIdle wait
        // is pending.
        if (GetComponent<Animation>()["Idle Dog"].enabled && !isIdleRunning) {
            StartCoroutine(SwitchIdle());
        }
    }

    /// <summary>
    /// Fades the talk audio over 0.5 s and starts the walk clip. It then rotates back to -90 over 1
    /// s, joined with a 2 s linear move to waypoints[0] that calls CompleteExitAnimation when it
    /// finishes.
    /// </summary>
    public void LeaveScene () {
        if (talkAudio != null) {
            talkAudio.DOFade (0, 0.5f);
        }
        Sequence moveSeq = DOTween.Sequence();
        DogAction (dogActions.walk);
        moveSeq.Append(transform.DORotate(new Vector3(0, -90, 0), 1).SetEase(Ease.InOutSine));
        moveSeq.Join (transform.DOMove(waypoints[0], 2).SetEase(Ease.Linear).OnComplete(CompleteExitAnimation));
    }
    
    public void CompleteEntryAnimation(AudioClip clip) {
        StartCoroutine (PlayAudio (clip));
    }

    /// <summary>
    /// Destroying the parent removes this controller together with its sibling objects.
    /// </summary>
    public void CompleteExitAnimation() {
        if (talkAudio != null) {
            talkAudio.Stop ();
        }
        DogAction (dogActions.stop);
        Destroy(this.transform.parent.gameObject);
    }

    /// <summary>
    /// Entry path: runs for 1.5 s to waypoints[1] while turning to 180 degrees, then hands the
    /// intro voice clip to CompleteEntryAnimation.
    /// </summary>
    private void showFirstRun () {
        DogAction (dogActions.run);
        transform.DOMove(waypoints[1], 1.5f).SetEase(Ease.Linear);
        transform.DORotate(new Vector3(0, 180, 0), 1.5f).SetEase(Ease.Linear)
            .OnComplete(() => {
                CompleteEntryAnimation (Resources.Load<AudioClip> ("Sounds/intro_vo"));
            });
    }

    /// <summary>
    /// After 7 s it swaps Idle for Idle 2 or back. If neither clip is enabled, for example while
    /// walking, nothing changes, but the coroutine still restarts itself, so one loop lasts for the
    /// object's lifetime.
    /// </summary>
    IEnumerator SwitchIdle () {
        isIdleRunning = true;
        yield return new WaitForSeconds(7);
        if (GetComponent<Animation>()["Idle Dog"].enabled) {
            DogAction (dogActions.idle2);
        } else if (GetComponent<Animation>()["Idle 2 Dog"].enabled) {
            DogAction (dogActions.idle);
        }
        isIdleRunning = false;
        StartCoroutine (SwitchIdle());
    }

    /// <summary>
    /// Stops any audio source tagged by an earlier talk, then plays the clip once and tags it so
    /// the next call can find it. The talk animation is held for the clip length before stopping; a
    /// null clip goes straight to stop after a zero-length wait.
    /// </summary>
    IEnumerator PlayAudio(AudioClip sound) {
        float clipLength = 0;

        if (sound != null) {
            GameObject lastTalkAudio = GameObject.FindWithTag("AnimationCharacterAudio");
            
            if (lastTalkAudio != null) {
                lastTalkAudio.GetComponent<AudioSource>().Stop();
            }

            talkAudio = soundControl.PlayNewAudioLoop(sound);
            talkAudio.loop = false;
            talkAudio.tag = "AnimationCharacterAudio";
            DogAction(dogActions.talk);
            
            clipLength = sound.length;
            }

        yield return new WaitForSeconds(clipLength);

        DogAction(dogActions.stop);
    }
}
