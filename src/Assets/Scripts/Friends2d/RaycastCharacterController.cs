/*
 * Moves a 2D character each frame with raycasts instead of physics forces. LateUpdate clamps the
 * frame time, probes the feet rays for ground, then runs horizontal movement, vertical movement
 * and sprite animation in that order. Velocity lives in a field and is turned into transform
 * translations, and side and head ray hits push the character back out of geometry. Trigger
 * callbacks set flags for climbable and water volumes and record touched friend objects, which the
 * vertical step reads to choose between climbing, swimming, riding a friend and normal gravity.
 * Jump counters and timers carry over between frames, and assigning State raises the matching
 * event.
 */
using UnityEngine;
using System.Collections;

namespace Friends2d {
  
/// <summary>
/// The movement code loops over sideColliders, feetColliders and headColliders without null checks,
/// so all three arrays must be assigned, along with characterInput and a tk2dSprite with a
/// BoxCollider on the same object.
/// </summary>
public class RaycastCharacterController : MCtrl {
	public RaycastCollider[] feetColliders;
	public RaycastCollider[] headColliders;
	public RaycastCollider[] sideColliders;

	/// <summary>
	/// Speeds, drag, terminal velocities and the skin size that serves as the dead zone for
	/// movement and ray hits.
	/// </summary>
	public MovementDetails movement;

	public JumpDetails jump;
	public SlopeDetails slopes;
	public ClimbDetails climbing;

	/// <summary>
	/// These layer numbers are shifted as 1 &lt;&lt; layer to build raycast masks, so each must be
	/// 0–31. They are also compared directly with trigger collider layers.
	/// </summary>
	public int backgroundLayer;
	public int passThroughLayer;
    public int passWaterLayer;
    public int climableLayer;
	
	/// <summary>
	/// The friend the character stands on. Its velocity is added to this character's translation
	/// each frame. A feet ray hitting a "Friend"-tagged object sets it, and any other ground, a
	/// jump, or a failed look-ahead ground check clears it.
	/// </summary>
	public FriendsCharacterController myParent;

	public RaycastCharacterInput characterInput;

	/// <summary>
	/// When true, the State setter raises its event even if the state did not change.
	/// </summary>
	public bool sendAnimationEventsEachFrame;

	/// <summary>
	/// When false, LateUpdate skips ground checks, movement and animation, so the character freezes
	/// in place.
	/// </summary>
	public bool controllerActive = true;

    /// <summary>
    /// Set while inside a passWaterLayer trigger. It slows horizontal speed, tightens vertical
    /// speed limits and starts the health flicker cycle.
    /// </summary>
    private bool isWaterLayer = false;

    Transform _tr;
	float frameTime;
	/// <summary>
	/// Units per second. Only x and y are used, and assigning through the Vector2 Velocity property
	/// leaves z at zero.
	/// </summary>
	Vector3 velocity;

	/// <summary>
	/// 0 when not in a jump, 1 after the first jump, 2 after a double jump. It resets at the end of
	/// MoveInYDirection once the cooldown expires on ground, in water or on climbable ground.
	/// </summary>
	int jumpCount = 0;
	/// <summary>
	/// Seconds the held-jump boost has been applied. The boost stops once this reaches
	/// jump.jumpHeldTime.
	/// </summary>
	float jumpHeldTimer = 0f;
	/// <summary>
	/// Cooldown after a jump. While it is above zero, no new first jump starts and jumpCount is not
	/// reset.
	/// </summary>
	float jumpButtonTimer = 0f;
	float fallingTime = 0f;
	/// <summary>
	/// Set to jump.wallJumpTime whenever a side ray pushes the character out of a wall.
	/// </summary>
	float wallJumpTimer = 0f;
	/// <summary>
	/// Divisor applied to x velocity each frame. It switches to jump.drag for one step while
	/// airborne with input, and is restored to movement.drag at the end of every MoveInXDirection
	/// call.
	/// </summary>
	float currentDrag;
	/// <summary>
	/// Countdown in seconds used for the water damage flicker. It restarts at 3.
	/// </summary>
	float flickerTimeout = 3f;
	tk2dSpriteAnimator spriteAnimator;
    bool isWaterEnter = false;

    /// <summary>
    /// Caps the per-frame step: a 0.1 s hitch is simulated as 0.05 s, so one long frame cannot
    /// tunnel through a ray's length.
    /// </summary>
    public static float maxFrameTime = 0.05f;
	/// <summary>
	/// Longer ray offset used only to decide whether the character is still standing on its
	/// myParent friend.
	/// </summary>
	public static float groundedLookAhead = 0.25f;
	public static float maxSpeedForIdle = 0.1f;

	/// <summary>
	/// Handlers receive the state being left, not the new one.
	/// </summary>
	public delegate void CharacterControllerEventDelegate(CharacterState previousState);

	public event CharacterControllerEventDelegate Run;
	public event CharacterControllerEventDelegate Walk;
	public event CharacterControllerEventDelegate Slide;
	public event CharacterControllerEventDelegate Idle;
	public event CharacterControllerEventDelegate Jump;
	public event CharacterControllerEventDelegate Fall;
	public event CharacterControllerEventDelegate Hold;
	public event CharacterControllerEventDelegate Climb;
    public event CharacterControllerEventDelegate WallJump;

    /// <summary>
    /// Lasts only until the end of the next horizontal step, which resets currentDrag to
    /// movement.drag.
    /// </summary>
    public void SetDrag(float drag)
    {
        this.currentDrag = drag;
    }

    public Vector2 Velocity{
		get { return velocity; }
		set { velocity = value; }
	}

	private bool isDebug = false;

	private CharacterState state;

	/// <summary>
	/// The matching event fires before the new value is stored, so handlers get the previous state.
	/// JUMPING and WALL_JUMPING fire even when unchanged, so each jump press reports a Jump event.
	/// </summary>
	public CharacterState State{
		get{ return state; }
		set{
			if(value != state || sendAnimationEventsEachFrame
				|| value == CharacterState.WALL_JUMPING || value == CharacterState.JUMPING){
				switch(value){
				case CharacterState.IDLE:
					if(Idle != null) Idle(state);
					break;
				case CharacterState.WALKING:
					if(Walk != null) Walk(state);
					break;
				case CharacterState.RUNNING:
					if(Run != null) Run(state);
					break;
				case CharacterState.SLIDING:
					if(Slide != null) Slide(state);
					break;
				case CharacterState.JUMPING:
					if(Jump != null) Jump(state);
					break;
				case CharacterState.FALLING:
					if(Fall != null) Fall(state);
					break;
                case CharacterState.WALL_JUMPING:
                    if (WallJump != null) WallJump(state);
                    break;
				case CharacterState.HOLDING:
					if(Hold != null)Hold(state);
					break;
				case CharacterState.CLIMBING:
					if(Climb != null)Climb(state);
					break;
				}
			}
			// Stored last so any handler reading State during the event still sees the old value.
			state = value;
		}
	}

    tk2dSprite playerSprite;
    bool isClimbingGround = false;
    bool grndPrev = false;
    int isDirLast = 0;
    float startJitterTestTime;
    int jitterCount = 0;

    bool isPlayWaterEffect = false;
    bool isWasWater = false;

	/// <summary>
	/// Rays whose transform is unset default to this object's transform, so they start from the
	/// character.
	/// </summary>
	void Awake(){
		_tr = transform;
		velocity = Vector3.zero;
		currentDrag = movement.drag;

        if (feetColliders != null){ foreach (RaycastCollider c in feetColliders) { if (c.transform == null) c.transform = transform; } }
        if (headColliders != null) { foreach (RaycastCollider c in headColliders) { if (c.transform == null) c.transform = transform; } }
        if (sideColliders != null) { foreach (RaycastCollider c in sideColliders) { if (c.transform == null) c.transform = transform; } }
    }

    void Start()
    {
        spriteAnimator = GetComponent<tk2dSpriteAnimator>();
        playerSprite = GetComponent<tk2dSprite>();
        // Start needs a tk2dSprite and a BoxCollider on this object; missing either throws here.
        playerHeight = playerSprite.GetComponent<BoxCollider>().size.y;
    }

	/// <summary>
	/// Runs after all Update calls, so the x, y and jump flags set this frame in
	/// RaycastCharacterInput.Update are already current.
	/// </summary>
	void LateUpdate () {
       
        if(!IsGamePause)
        {
            frameTime = Time.deltaTime;
           
            bool grnd;

            if (frameTime > maxFrameTime) frameTime = maxFrameTime;

            if(controllerActive)
            {
                // Only backgroundLayer counts as ground here. Climbable ground is tracked
                // separately in isClimbingGround.
                grnd = IsGrounded(slopes.groundError);
                if (grndPrev != grnd) grndPrev = grnd;

                isClimbingGround = IsClimbGrounded(slopes.groundError);

                if (grnd) fallingTime = 0f;
                else fallingTime += frameTime;

                // Horizontal resolution runs before vertical, so side pushes are applied before
                // feet rays decide grounding.
                MoveInXDirection(grnd);
                MoveInYDirection(grnd);

                AnimCharacter();
            }
        }
	}

    /// <summary>
    /// Horizontal input takes priority over vertical. When both are zero the animator stops and no
    /// branch restarts it. Moving right or up mirrors the sprite with x scale -1, and moving left
    /// or down restores scale 1.
    /// </summary>
    void AnimCharacter()
    {
        if (characterInput.x == 0.0f && characterInput.y == 0f) spriteAnimator.Stop();

        if (characterInput.x > 0f)
        {
            spriteAnimator.Sprite.scale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f);
            spriteAnimator.Play();
            // RaycastCharacterInput only sets x to -1, 0 or 1, so with it this branch always picks
            // 8 fps. The 5 fps branch needs a partial input value.
            if (characterInput.x > 0.5f)
            {
                spriteAnimator.CurrentClip.fps = 8;
            }
            else
            {
                spriteAnimator.CurrentClip.fps = 5;
            }
        }
        else if (characterInput.x < 0f)
        {
            spriteAnimator.Sprite.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
            spriteAnimator.Play();
            if (characterInput.x < -0.5f)
            {
                spriteAnimator.CurrentClip.fps = 8;
            }
            else
            {
                spriteAnimator.CurrentClip.fps = 5;
            }
        }
        else if (characterInput.y > 0f)
        {
            spriteAnimator.Sprite.scale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f);
            spriteAnimator.Play();
            // Vertical-only movement uses a fixed 7 fps.
            spriteAnimator.CurrentClip.fps = 7;
        }
        else if (characterInput.y < 0f)
        {
            spriteAnimator.Sprite.scale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
            spriteAnimator.Play();
            spriteAnimator.CurrentClip.fps = 7;
        }
    }

	/// <summary>
	/// Applies the parent's motion, updates velocity.x from input, drag and speed caps, translates,
	/// pushes the character out of walls, and releases a locked friend when the character flips
	/// between opposite walls too often.
	/// </summary>
	void MoveInXDirection(bool grounded){
		
        // The friend's displacement is applied first, so a rider moves with the friend before its
        // own motion is added.
        if(myParent != null)
			_tr.Translate(myParent.Velocity.x*frameTime, 0, 0);
        
		if(characterInput.x != 0){
			// While in a jump, jump.drag (default 1.01) replaces movement.drag (default 1.15), so
			// horizontal speed decays less in the air.
			if(jumpCount > 0)
				currentDrag = jump.drag;

			bool isWalk = false;

            // x is nonzero here, so the run branch is taken only when |x| > 1. The shown input
            // class never produces that.
            if (characterInput.x > 0f && characterInput.x <= 1f || characterInput.x < 0f && characterInput.x >= -1f) isWalk = true;
         
            // Example: velocity.x 0, acceleration 75 and x 1 give 1.5, then dividing by drag 1.15
            // gives about 1.30.
            float xSpeed = velocity.x + 0.02f * movement.acceleration * characterInput.x;
            
            xSpeed /= currentDrag;

            // In water, speed is scaled to 85% unless accelWizard is above 1.
            if(isWaterLayer)
                xSpeed *= mainController.accelWizard > 1 ? 1 : (0.85f);
            
            if (isWalk) 
            {
                // Above 1, accelWizard is reduced to 99% of its value. Example: walkSpeed 3 and
                // accelWizard 1 give a walk cap of 3.
                float isAccel = mainController.accelWizard > 1 ? mainController.accelWizard * 0.99f : mainController.accelWizard;

                float tempWalkSpeed = movement.walkSpeed * isAccel;
                // If speed is already beyond the cap, for instance after a boost ends, input adds
                // nothing and drag alone brings it down.
                if (velocity.x > tempWalkSpeed || velocity.x < tempWalkSpeed * -1f)
                {
                    velocity.x /= currentDrag;
                }
                else
                {
               
                velocity.x = xSpeed;

                    if (velocity.x > tempWalkSpeed * isAccel)
                    {
                        velocity.x = tempWalkSpeed;
                    }
                    if (velocity.x < -1f * tempWalkSpeed)
                    {
                        velocity.x = -1f * tempWalkSpeed;
                    }
                }
            }
            else
            {
                // The run cap is symmetric at ±runSpeed.
                velocity.x = xSpeed;

				if(velocity.x > movement.runSpeed)
					velocity.x = movement.runSpeed;
				if(velocity.x < -1f*movement.runSpeed)
					velocity.x = -1f*movement.runSpeed;
			}	

		}
		else{
			// With no input, drag divides speed once per frame, not per second. Example: 3 becomes
			// about 2.61 after one frame at drag 1.15.
			velocity.x = velocity.x/currentDrag;
		}

        // On a climbable volume in the air, holding up keeps only 65% of horizontal speed each
        // frame.
        if (isClimbingLayer && !grounded)
        {
            velocity.x *= characterInput.y > 0f ? 0.65f : 1f;
        }
       
		// move horizontally
		if(velocity.x > movement.skinSize || velocity.x*-1f > movement.skinSize){
			// Speeds within ±skinSize are not applied, so tiny leftover drag values do not creep
			// the character.
			_tr.Translate(velocity.x*frameTime, 0, 0);
		}

		//see if side colliders hit something
		float distWall = 0f;
	
		// Penetration is the unused ray length projected on the hit normal's x. The first hit with
		// a nonzero value wins, because distWall starts at 0 and the loop breaks.
		for(var i=0;i<sideColliders.Length;i++){
			RaycastHit hit = sideColliders[i].GetCollision(1 << backgroundLayer);
			if( hit.collider != null ){
				// Example: ray length 0.5, hit at 0.3 and normal (-1,0) give -0.2, meaning push
				// left by 0.2.
				float colliderDist = (hit.normal * (sideColliders[i].distance - hit.distance)).x;
				
				if(colliderDist > Mathf.Abs(distWall) || colliderDist*-1f > Mathf.Abs(distWall)){
					distWall = colliderDist;
					break;
				}
			}
		}
		
		// are we hitting an object with left or right side?
		if(distWall > movement.skinSize){
			// Pushes right by whichever is larger: undoing this frame's step or the penetration
			// depth.
			_tr.Translate(Mathf.Max(velocity.x*frameTime*-1f, distWall), 0, 0);
			wallJumpTimer = jump.wallJumpTime;
            // isDirLast remembers which side was last hit. Each change between sides counts as a
            // jitter.
            if (isDirLast == -1) jitterCount++;
            isDirLast = 1;
        }
		else if(-1f*distWall > movement.skinSize){
			_tr.Translate(Mathf.Min(velocity.x*frameTime*-1f, distWall), 0, 0);
			//hit something while in the air on the side, so wall jump now
			wallJumpTimer = jump.wallJumpTime;
            if (isDirLast == 1) jitterCount++;
            isDirLast = -1;
        }

        // Only the velocity component heading into the wall is zeroed. Moving away keeps its
        // speed.
        if (distWall > 0 && velocity.x < 0 || distWall < 0 && velocity.x > 0)
            velocity.x = 0;

        // Checks in 0.5 s real-time windows. More than 6 side flips in a window means the
        // character is stuck between walls, so a locked friend it has entered gets ReleaseFriend,
        // with +1 when the friend lies to the right and -1 otherwise.
        if (Time.realtimeSinceStartup - startJitterTestTime > 0.5f)
        {
            if(jitterCount > 6)
            {
                if(isDebug) print(yMagenta("!!! JITTER !!!"));

                if (EnteredFriend)
                {
                    int dirToMove = EnteredFriend.transform.position.x - _tr.position.x > 0 ? 1 : -1;
                    EnteredFriend.GetComponent<FriendsCharacterController>().ReleaseFriend(dirToMove);
                }
            }

            startJitterTestTime = Time.realtimeSinceStartup;
            jitterCount = 0;
        }

        currentDrag = movement.drag;
    }

    /// <summary>
    /// Coroutine that shows the sprite at alpha 0.1 for 0.4 s, then restores full opacity.
    /// </summary>
    IEnumerator EffectPlayerWater()
    {
        playerSprite.color = new Color(1,1,1,0.1f);
      
        yield return new WaitForSeconds(0.4f);

        playerSprite.color = new Color(1, 1, 1, 1f);
    }

    /// <summary>
    /// Set on entering a locked friend's trigger and cleared on leaving any Friend-tagged trigger.
    /// </summary>
    GameObject EnteredFriend = null;

    /// <summary>
    /// Applies the parent's motion, clamps vertical speed (tighter in water), and translates. When
    /// not rising, it resolves feet rays into ground, water, climbable or friend support. When
    /// rising, it checks head rays. It then handles jump input and timers. grounded is a local
    /// copy, so setting it here only affects the later jump checks in this call.
    /// </summary>
    void MoveInYDirection(bool grounded){
		
		bool hasHitObstacle =false, hasHitHead = false;
        int blockedLayer = -1;
        // Reused in turn for feet penetration, the climb step and head penetration.
        float distance = 0f;

		if(myParent != null)
			_tr.Translate(0,myParent.Velocity.y*frameTime, 0);

        if (isWaterLayer)  //force-down begining
        {
            // The lower bound is terminalVelocityDown and the upper bound is -terminalVelocityUp.
            // With defaults of -10 and accelWizard ≤ 1, water limits are -2 and about 7.69. With
            // accelWizard > 1 they are -5 and 10.
            if (velocity.y < movement.terminalVelocityDown / (mainController.accelWizard > 1 ? 2 : 5))
                velocity.y = movement.terminalVelocityDown / (mainController.accelWizard > 1 ? 2 : 5);
            else if (velocity.y > -movement.terminalVelocityUp / (mainController.accelWizard > 1 ? 1f : 1.3f) )
                velocity.y = -movement.terminalVelocityUp / (mainController.accelWizard > 1 ? 1f : 1.3f);

            // Counts down from 3 s. In the (0.3, 0.4] window the sprite dims and 4 points are
            // deducted once, guarded by isPlayWaterEffect. Below 0.1 it restores alpha and
            // restarts, so each roughly 3 s in water costs 4 points.
            if (flickerTimeout > 0.01f)
            {
                flickerTimeout -= Time.deltaTime;
                if(flickerTimeout <= 0.4f && flickerTimeout > 0.3f)
                {
                    playerSprite.color = new Color(1,1,1, 0.2f);
                    if(!isPlayWaterEffect)
                    {
                        HealthHandler.AddPoints(-4);
                        isPlayWaterEffect = true;
                    }
                }
                else if (flickerTimeout < 0.1f)
                {
                    playerSprite.color = new Color(1, 1, 1, 0.99f);
                    flickerTimeout = 3f;
                    isPlayWaterEffect = false;
                }
            }

            // Lets the restore branch reset the sprite colour once after leaving water.
            isWasWater = true;
        }
        else   // restore
        {
            // Outside water, the default limits are -10 and +10.
            if (velocity.y < movement.terminalVelocityDown)
                velocity.y = movement.terminalVelocityDown;                     //  force-down ending
            else if (velocity.y > -movement.terminalVelocityUp)
                velocity.y = -movement.terminalVelocityUp;

            if (isWasWater)
            {
                isWasWater = false;
                playerSprite.color = new Color(1, 1, 1, 1f);
            }
               

            // Restarting here means each new water entry waits a full cycle before the first
            // deduction.
            flickerTimeout = 3f;
        }
			//move vertically
		if(velocity.y > movement.skinSize || velocity.y*-1f > movement.skinSize){
			_tr.Translate(0, velocity.y*frameTime, 0, 0);
		}
		
		//check if we are holding when we don't want to be
		if(velocity.y <= 0f){
			
			//see if feet is colliding
			bool hasHitGround = false;
			// The friend object under the deepest feet hit, if that object is tagged "Friend".
			GameObject parentGround = null;

            bool playerLayerEnter = true;
            float normalMove;
            int layerBegin = -1, layerCurrent;

            //find first hit RAYCAST and check layer
            foreach ( RaycastCollider cRay in feetColliders){

                // Feet rays see background, pass-through, water and, if climbing is allowed,
                // climbable layers. slopeLookAhead extends their reach.
                RaycastHit collRay = cRay.GetCollision(1 << backgroundLayer | 1 << passThroughLayer | 1 << passWaterLayer | (climbing.allowClimbing ? 1 << climableLayer : 0) , slopes.slopeLookAhead);

                normalMove = (collRay.normal * (cRay.distance - collRay.distance)).y;

                if (collRay.collider != null)
                {
                    layerCurrent = collRay.collider.gameObject.layer;
                    // If two feet rays hit different layers, playerLayerEnter turns false, and the
                    // water and climb branches below are skipped. layerBegin ends as the last hit
                    // layer.
                    if (layerCurrent != layerBegin && layerBegin != -1) { playerLayerEnter = false; }
                    layerBegin = layerCurrent;

                    // The deepest penetration is taken as ground. Climbable hits are excluded, so
                    // ladders never hold the character up. Example: hits of 0.02 and 0.05 give
                    // distance 0.05.
                    if (normalMove > distance && collRay.collider.gameObject.layer != climableLayer)
                    {
                        hasHitGround = true;
                        distance = normalMove;
                        parentGround = collRay.collider.gameObject;

                        // Standing on a Friend makes it myParent. Standing on anything else clears
                        // myParent.
                        if (parentGround.tag == "Friend")
                        {
                            if (myParent == null || myParent.gameObject != parentGround)
                                myParent = (FriendsCharacterController)parentGround.GetComponent("FriendsCharacterController");
                        }
                        else
                            myParent = null;
                    }
                }
            }

            blockedLayer = layerBegin;

            if (hasHitGround)
            {
                // On a uniform water surface, down sinks at half climbing.speed and up rises at
                // climbing.speed/1.2. With 2.5, these are 1.25 and about 2.08 units per second.
                if ( blockedLayer == passWaterLayer && playerLayerEnter)
                {
                    if (isClimbingLayer && characterInput.y > 0f)
                    {
                        if (velocity.y != 0) velocity.y = 0;
                        distance = climbing.speed * frameTime;
                        _tr.Translate(0, distance, 0, 0);
                    }

					if (characterInput.y < 0f){
						velocity.y = 0f;

						distance = (climbing.speed / 2f) * frameTime * -1;
						_tr.Translate(0, distance, 0, 0);
					}

					if (characterInput.y > 0f)
					{
						velocity.y = 0f;

                        distance = (climbing.speed / 1.2f )  * frameTime;
                        _tr.Translate(0, distance, 0, 0);
					}
                }
				else if(blockedLayer == climableLayer && playerLayerEnter)
				{
					// Gravity still applies on climbable ground, but up climbs at climbing.speed
					// and down descends at 1.5× (3.75 with the default).
					ApplyGravity(1);
					if( characterInput.y > 0f){ 
						distance = climbing.speed * frameTime;
               		}else if (!hasHitObstacle && characterInput.y < 0f){ 
                    	distance = (climbing.speed*frameTime)*-1.5f;
                	}
					
					_tr.Translate(0, distance, 0, 0);

					fallingTime = 0f;
				}
				else if( myParent == null || myParent.thisChSet.isLocked || myParent.thisChSet.isTopFeet)
                {
                    _tr.Translate(0, distance, 0, 0);
                    velocity.y = 0;
                    grounded = true;
                    fallingTime = 0f;
                }
                else
                {
                    grounded = false;
                }
            }
		  	else{
                // Nothing underfoot: water gives half gravity plus up and down swimming steps.
                if ( isWaterLayer && !isClimbingLayer)
                {
                    ApplyGravity(0.5f);

                    if (characterInput.y < 0f)
                    {
                        velocity.y = 0f;

                        distance = (climbing.speed / 2f) * frameTime * -1;
                        _tr.Translate(0, distance, 0, 0);
                    }

                    if (characterInput.y > 0f)
                    {
                        velocity.y = 0f;

                        distance = (climbing.speed / 1.2f) * frameTime;
                        _tr.Translate(0, distance, 0, 0);
                    }
                }

                // Inside a climbable volume in the air, up climbs and down descends. With neither,
                // gravity applies but the fall is clamped to terminalVelocityDown/1.8, about -5.56
                // with defaults.
                if (isClimbingLayer)
                {
                    if (!grounded)
                    {
                        if (characterInput.y > 0f)
                        {
                            if (velocity.y != 0)
                                velocity.y = 0;
                            distance = climbing.speed * frameTime;
                            _tr.Translate(0, distance, 0, 0);
                        }
                        else if (!hasHitGround && characterInput.y < 0f)
                        {
                            if (velocity.y != 0)
                                velocity.y = 0;
                            distance = (climbing.speed * frameTime) * -1;
                            _tr.Translate(0, distance, 0, 0);
                        }
                        else
                        {
                            ApplyGravity(1);
                            if (velocity.y < movement.terminalVelocityDown / 1.8f)
                                velocity.y = movement.terminalVelocityDown / 1.8f;
                        }

                        fallingTime = 0f;
                    }
                    else
                    {
                        if (characterInput.y > 0f)
                        {
                            if (velocity.y != 0)
                                velocity.y = 0;
                            distance = climbing.speed * frameTime;
                            _tr.Translate(0, distance, 0, 0);
                        }
                    }
                }
                else if (!isWaterLayer)
                    ApplyGravity(1);

			    // A rider keeps its parent only if the longer look-ahead still finds
			    // backgroundLayer under the feet. IsGrounded checks no other layer.
			    if (myParent != null)
			    {
                    bool isGrndTest = IsGrounded(groundedLookAhead);
                    if( isDebug )  print(yMagenta(" isGrnd = " + isGrndTest ) ) ;

                    if (!isGrndTest)
                    {
                        myParent = null;
                        if (isDebug) print(yMagenta(" ! --- myParent = NULL !"));
                    }
			    }
            }
		}else{

            // While rising, water applies 0.3 gravity.
            if (isWaterLayer && !isClimbingLayer)
            {
                ApplyGravity(0.3f);
            }
            if (isClimbingLayer)
            {
                // Holding up on a climbable volume adds a climb step and damps upward velocity by
                // 5% per frame.
                if ( characterInput.y > 0f)
                {
                    distance = climbing.speed * frameTime;

                    velocity.y *= 0.95f;
                    _tr.Translate(0, distance, 0, 0);
                }
                else if ( !hasHitObstacle && characterInput.y < 0f && State != CharacterState.JUMPING )
                {
                    distance = (climbing.speed * frameTime) * -1.5f;
                    _tr.Translate(0, distance, 0, 0);
                }
                else
                {
                    ApplyGravity(1);
                }
                fallingTime = 0f;
            }

        }
		
		//when going up, see if we hit something above us
		if (velocity.y > 0 || distance > 0 || (myParent != null && myParent.Velocity.y > 0)){
			//ray trace for world obstacle
			distance = 0f;
			
			// Head rays test backgroundLayer only. A hit counts when it reaches deeper than
			// skinSize, and the most negative penetration wins.
			foreach( RaycastCollider cRay in headColliders){
				RaycastHit collRay = cRay.GetCollision(1 << backgroundLayer);
				
				float normalMove = (collRay.normal * (cRay.distance - collRay.distance)).y;

				if( collRay.collider != null && normalMove < -1f*movement.skinSize && normalMove < distance) {
                    print(yCyan(" ! --- hasHitHead = " + hasHitHead + "  velocity.y = " + velocity.y + " maxForce = " + distance));

                    hasHitHead = true;
					distance = normalMove;
                }
			}

            if (hasHitHead)
            {
                // In water, pushing up or jumping against a ceiling moves the character down at
                // climbing.speed/1.2 and stops the rise.
                if (isWaterLayer && !isClimbingLayer)
                {
                    if (characterInput.y > 0f || State == CharacterState.JUMPING)
                    {
                        distance = ((climbing.speed / 1.2f) * frameTime) * -1;
                        _tr.Translate(0, distance, 0, 0);
                        velocity.y = 0f;
                    }
                }
                else if (velocity.y >= 0)
                {
                    // Snaps the character down by the penetration and stops rising.
                    // isClimbingLayer stays cleared until OnTriggerStay sets it again.
                    _tr.Translate(0, distance, 0, 0);

                    velocity.y = 0f;
                    isClimbingLayer = false;
                }
            }
			
			//if either climbing-layer or water handle gravity at terminal hit
			if( (!isClimbingLayer && !isWaterLayer) || (characterInput.y > 0f && State == CharacterState.JUMPING) )
               ApplyGravity(1);
		}

		// Jump input is ignored in any frame where the head hit a ceiling.
		if(!hasHitHead){ //  ------------------------------------------------------------ if not HasHitHead

            if ( characterInput.jumpButtonDown ) {
				//jump
				if(jumpCount == 0 && jumpButtonTimer <= 0 && audioClips.clip_Jump != null){
                   
                    if (isDebug)  print(yCyan(" ! --- jumpButton   velocity.y = " + velocity.y + " grounded = " + grounded));

					if(grounded || (isClimbingGround && !isClimbingLayer)) {
						soundControl.PlayOneShot(audioClips.clip_Jump);
					}
					else if(isWaterLayer){
						soundControl.PlayOneShot(audioClips.clip_Water);
					}	
				}
				// A ground jump needs solid ground or the top of a friend with isTopFeet, and no
				// water or climb volume. accelWizard above 1 multiplies the jump by twice its
				// value: 1.5 gives 10 × 3 = 30.
				if((grounded  || myParent != null && myParent.thisChSet.isTopFeet)
                    && !isWaterLayer && !isClimbingLayer && jumpCount == 0 && jumpButtonTimer <= 0) {
					if(isDebug) 
						print(yMagenta("JUMP grounded = " + grounded + " myParent = " + ( myParent == null ? "false" : "true  isTopFeet = " + myParent.thisChSet.isTopFeet) + " velocity.y = " + velocity.y) );

					myParent = null;
					velocity.y = jump.jumpVelocity * (mainController.accelWizard > 1 ? mainController.accelWizard * 2 : 1);
					jumpCount ++;
					jumpButtonTimer = jump.jumpTimer;
					jumpHeldTimer = 0f;
				}
				else if(jumpCount == 1 && jump.canDoubleJump && !isClimbingLayer ){
                   
                    if (isDebug) print(yGreen("canDoubleJump   !isClimbingLayer  --- jumpButtonDown  velocity.y = " + velocity.y));

					myParent = null;
					jumpCount ++;
					velocity.y = jump.doubleJumpVelocity;
				}
				else if( isWaterLayer && jumpCount == 0 && jumpButtonTimer <= 0 ){
                    
                    if(isDebug) print(yYellow("isWaterLayer   --- jumpButtonDown  velocity.y = " + velocity.y));             

                    myParent = null;
                    velocity.y = jump.jumpVelocity * (mainController.accelWizard > 1 ? 0.9f : 0.4f);
					jumpCount ++;
					jumpButtonTimer = jump.jumpTimer * (mainController.accelWizard > 1 ? 1f : 1.3f);
					jumpHeldTimer = 0f;
				}
                else if ( (isClimbingLayer & grounded || isClimbingGround && !isClimbingLayer) )
                {
                    if (jumpCount == 0 && jumpButtonTimer <= 0)
                    {
                        if (isDebug) print(yGreen("isClimbingLayer  grounded  --- jumpButtonDown  velocity.y = " + velocity.y + " grounded = " + grounded));  

						myParent = null;
                        // A jump from a climbable surface uses 35% of jumpVelocity, which is 3.5
                        // with defaults.
                        velocity.y = jump.jumpVelocity * 0.35f * (mainController.accelWizard > 1 ? mainController.accelWizard * 1.4f : 1);
                        jumpCount++;
                        jumpButtonTimer = jump.jumpTimer;
                        jumpHeldTimer = 0f;
                    }
                }

				// Set on every press, even when no branch launched a jump. The setter then raises
				// Jump each time.
				State = CharacterState.JUMPING;
			}else if( characterInput.jumpButtonHeld && jumpHeldTimer < jump.jumpHeldTime && jumpCount == 1){
                
                if(isDebug) print(yWhite(" ! --- jumpButtonHeld   velocity.y = " + velocity.y));


				velocity.y += jump.jumpFrameVelocity*Time.deltaTime*(jump.jumpHeldTime-jumpHeldTimer);
				jumpHeldTimer += Time.deltaTime;
			}
		}   //  ------------------------------------------------------------ end NOT HasHitHead

		//take care of jump timer
		if(jumpButtonTimer > 0f)
		   jumpButtonTimer -= frameTime;

        // grounded may have been set earlier in this call, so snapping onto ground also allows the
        // reset.
        if (jumpButtonTimer <= 0f && (grounded || isWaterLayer || isClimbingGround))
            jumpCount = 0;
	}
				
	/// <summary>
	/// Physics.gravity.y defaults to -9.81 in Unity, so coef 1 gives about -17.66 units/s². At a
	/// 0.05 s frame that is -0.88 per frame.
	/// </summary>
	void ApplyGravity(float coef){
		//apply gravity to velocity
		velocity.y += frameTime * Physics.gravity.y * coef * 1.8f;
	}
	
	//make sure we are on the ground
	public bool IsGrounded(float offset){
		//use feet colliders to determine if we are grounded
		foreach(RaycastCollider c in feetColliders){
			if(c.IsColliding(1 << backgroundLayer, offset))
				return true;
		}
		
		return false;
	}

    /// <summary>
    /// Same test as IsGrounded, against climableLayer.
    /// </summary>
    public bool IsClimbGrounded(float offset)
    {
        //use feet colliders to determine if we are grounded
        foreach (RaycastCollider c in feetColliders)
        {
            if (c.IsColliding(1 << climableLayer, offset))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Set by the trigger callbacks and also cleared by a head hit.
    /// </summary>
    bool isClimbingLayer = false;

    /// <summary>
    /// Climbable and water triggers set flags. A Friend-tagged trigger must carry
    /// CharacterSettings. A locked friend is recorded and stops all motion. A key is recorded, and
    /// a key named "vifliem_star" switches accelWizard to accelWizardExt. An object named
    /// "spr_Exit" shows the menu if one is used, otherwise it finishes the game.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == climableLayer)//  CLIMBABLE
        {
            if(isDebug)  print(yYellow("OnTriggerEnter CLIMB !!!!!"));

            isClimbingLayer = true;
        }
        else if (other.gameObject.layer == passWaterLayer) //    WATER
        {
            if(isDebug)  print(" === >>>> OnTriggerEnter in WATER  layer: " + other.name);

            isWaterLayer = true;

            isWaterEnter = true;
        }

        if (other.tag == "Friend")
        {
            if (isDebug) print(yCyan("OnTriggerEnter Friend !"));

            if (other.gameObject.GetComponent<CharacterSettings>().isLocked)
            {
               EnteredFriend = other.gameObject;

                velocity.x = 0;
                velocity.y = 0;
            }
            else
            {
                if (other.gameObject.GetComponent<CharacterSettings>().isKey)
                {
                    EnteredKey = other.gameObject;

                    if (other.gameObject.name == "vifliem_star")
                        mainController.accelWizard = mainController.accelWizardExt;
                }
                else
                {
                    if (other.gameObject.name == "spr_Exit")
                    {
                        if (mainMenu != null && useMainMenu)
                            mainMenu.Show(true);
                        else
                            mainController.SetGameFinished();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reasserts the flags every physics step while overlapping, which undoes the head-hit clearing
    /// of isClimbingLayer.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == climableLayer) //  CLIMBABLE
        {
            isClimbingLayer = true;
        }
        else if (other.gameObject.layer == passWaterLayer) //    WATER
        {
            isWaterLayer = true;
        }
    }

    /// <summary>
    /// Leaving any Friend-tagged trigger clears both the entered friend and the key.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == climableLayer)//  CLIMBABLE
        {
            isClimbingLayer = false;
        }
        else if (other.gameObject.layer == passWaterLayer) //    WATER
        {
            print("============ OnTriggerExit in WATER  layer: " + other.name);
            isWaterLayer = false;
            isWaterEnter = false;
        }

        if (other.tag == "Friend")
        {
            if (isDebug) print(yWhite("OnTriggerExit Friend !"));
            EnteredFriend = null;
            EnteredKey = null;
        }
    }

    //=============================================  DEBUG  ========================

    //debug
    void OnDrawGizmos(){
		// Assigns missing ray transforms here too, because gizmos can draw in the editor before
		// Awake has run.
		if(feetColliders != null){foreach(RaycastCollider c in feetColliders){ if(c.transform == null) c.transform = transform; c.DrawRayCast();}}
		if(headColliders != null){foreach(RaycastCollider c in headColliders){ if(c.transform == null) c.transform = transform; c.DrawRayCast();}}
		if(sideColliders != null){foreach(RaycastCollider c in sideColliders){ if(c.transform == null) c.transform = transform; c.DrawRayCast();}}
	}
    }
/// <summary>
/// Both terminal velocities are negative. The clamp uses terminalVelocityDown as the lower bound
/// and negates terminalVelocityUp for the upper, so the upward limit must be given as a negative
/// number.
/// </summary>
[System.Serializable]
public class MovementDetails{
	public float walkSpeed = 3;
	public float runSpeed = 8;
	public float acceleration = 75;
	public float drag = 1.15f;
	public float terminalVelocityUp = -10;
	public float terminalVelocityDown = -10;
	public float skinSize = .001f;
}

/// <summary>
/// groundError is the feet-ray offset for the per-frame grounded checks. slopeLookAhead lengthens
/// feet rays during vertical resolution.
/// </summary>
[System.Serializable]
public class SlopeDetails{
	public bool allowSlopes = false;
	public float slopeLookAhead = .5f;
	public float groundError = .05f;
	public float rotationSpeed = .25f;
}

/// <summary>
/// jumpTimer is the cooldown after a first jump. jumpFrameVelocity scales the held-jump boost.
/// </summary>
[System.Serializable]
public class JumpDetails{
	public bool canDoubleJump = false;
    public bool canWallJump = false;
    public float jumpVelocity = 10;
	public float doubleJumpVelocity = 8;
	public float jumpTimer = .2f;
	public float jumpHeldTime = .25f; //how long the player can hold the jump to jump higher
	public float jumpFrameVelocity = 25;
    public float wallJumpTime = .33f;
	/// <summary>
	/// Air drag divisor; values nearer 1 keep more horizontal speed.
	/// </summary>
	public float drag = 1.01f;
}

/// <summary>
/// speed is the base rate for every climbing and swimming step. allowClimbing adds the climbable
/// layer to the feet ray mask.
/// </summary>
[System.Serializable]
public class ClimbDetails{
	public bool autoStick = false;
    public bool allowClimbing = true;
	public float speed = 2.5f;
	public int collidersRequired = 5;
}
}
