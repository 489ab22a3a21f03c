/*
 * Moves a wandering 2D friend character each frame and handles what happens when the player or
 * other friends touch it. LateUpdate keeps a velocity with a fixed walk speed, reverses it when
 * side raycasts hit blocking layers, applies gravity until grounded, and lets a decaying throw
 * speed override the walk. Trigger callbacks share state with the player's CharacterSettings (key,
 * enterInstanceId), the speech bubble and result strings to run pickup, throw, unlock and scoring.
 * The Pause property is the single switch that freezes or resumes motion, and pickup, throw and
 * trashing all go through it.
 */
using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
  public class FriendsCharacterController : MCtrl
  {
    /// <summary>
    /// Upper bound on the per-frame step; a 0.1 s hitch is simulated as 0.05 s so a long frame
    /// cannot push the friend through a wall.
    /// </summary>
    public static      float            maxFrameTime = 0.05f;
    public             RaycastCollider[] sideColliders; //Collider for the sides of the player. NEEDS to be grouped, axis independent
    public             int              backgroundLayer;
    /// <summary>
    /// Layer numbers are turned into masks by bit shifting, so layer 9 contributes bit 512 to the
    /// raycast mask.
    /// </summary>
    public             int              noPassLayer   = 9;
    public             int              ignoreLayer   = 2;
    public             int              climbLayer    = 8;

    public             MovementDetails movement; //Contains all info pertaining to each movement of the player when traveling in 1 axis
    public             bool            isGravity = true;
    
    private Transform                 _tr;
    private float                     frameTime;
    private Vector3                   velocity;
    private float                     fallingTime;
    private tk2dSpriteAnimator        spriteAnimator;
    private tk2dSprite                itemSprite;
    public  CharacterSettings         thisChSet;
    private bool                      isDebug;
    private bool                      grounded;
    private float                     throwVelocity;
    private bool                      wasThrow;
    private bool                      isGravityLastState;
    private bool                      _pause;
    private float                     startReduceHealth;
    private int                       directionX = 1;
    /// <summary>
    /// Holds -2 until the player first enters; it is then set to the opposite of the current sign
    /// and used on exit to resume walking.
    /// </summary>
    private int                       directionX_OnEnter = -2;
    private int                       directionY = 1;
    private int                       directionY_OnEnter = -2;
    /// <summary>
    /// Bounce cooldown counter for the X axis: -1 means checking every frame, 0 starts a skip, and
    /// values above 1 mean checking resumed.
    /// </summary>
    private int notCheckNextFrame = -1;
    private int notCheckNextFrameForY = -1;


    
    [System.Serializable]
    public class MovementDetails
    {
      public bool  isVertical;
      public float walkSpeed             = 3f;
      public float runSpeed              = 5f;
      /// <summary>
      /// Both terminal limits are stored as negatives: the default -10 caps falling at -10 and,
      /// negated, caps rising at +10.
      /// </summary>
      public float terminalVelocityUp    = -10f;
      public float terminalVelocityDown  = -10f;
      public float skinSize              = 0.001f;
    }

    public Vector3 Velocity => velocity;

    // ReSharper disable Unity.PerformanceAnalysis
    private void Awake()
    {
      _tr = transform;
      velocity = Vector3.zero;

      // The friend starts walking in the positive direction of its single movement axis.
      if (movement.isVertical == false) velocity.x = movement.walkSpeed;
      else velocity.y = movement.walkSpeed;

      // Raycast colliders without their own transform cast from this object.
      if (sideColliders != null)
        foreach (var c in sideColliders)
          if (c.transform == null)
            c.transform = transform;

      thisChSet        = gameObject.GetComponent<CharacterSettings>();
      // A locked friend sits on the background layer; an unlocked one uses the ignore layer.
      gameObject.layer = thisChSet.isLocked ? backgroundLayer : ignoreLayer;
    }

    private void Start()
    {
      spriteAnimator = GetComponent<tk2dSpriteAnimator>();
      itemSprite     = GetComponent<tk2dSprite>();

    }
    
    private void LateUpdate()
    {
      if (IsGamePause) return;

      var  moveAmount            = 0f;
      // Raw delta time, capped below so the raycast offsets and steps stay small.
      frameTime = Time.deltaTime;

      if (frameTime > maxFrameTime) frameTime = maxFrameTime;

      if (grounded) fallingTime      = 0f;
      else fallingTime += frameTime;

      if( isGravity == false )
      {
        // Without gravity, a vertically moving friend bounces between floors and ceilings instead
        // of falling.
        if( velocity.y != 0f )
        {
          if (notCheckNextFrameForY > -1)  notCheckNextFrameForY++;
          // After a bounce from the -1 state the counter goes 0 then 1, skipping one check so the
          // friend can clear the surface before it is tested again.
          if (notCheckNextFrameForY > 1 || notCheckNextFrameForY == -1)
          {
            var isBlock = false;
            if( IsNoPassUD( 0.2f ) == -1 )
            {
              if( velocity.y < 0f )
              {
                // Blocked below while moving down: reverse. E.g. y = -3 becomes 3.
                directionY *= -1;
                velocity.y *= -1;
                isBlock = true;
              }
            }
            else
            {
              if( IsNoPassUD( 0.2f ) == 1 )
              {
                if( velocity.y > 0f )
                {
                  directionY *= -1;
                  velocity.y *= -1;
                  isBlock = true;
                }
              }
            }
            
            if(!_pause & isBlock)
            {
              // A bounce after the cooldown returns to -1, which checks every frame; a bounce from
              // -1 starts the skip at 0.
              if (notCheckNextFrameForY > 1)
                 notCheckNextFrameForY = -1;
              else notCheckNextFrameForY = 0;
                        
              // Small extra nudge away from the wall: 3 * 0.2 * 0.05 = 0.03 units.
              _tr.Translate( 0f, velocity.y * 0.2f * frameTime, 0f );
            }
          }

        }
      }
      // E.g. with defaults, y = -14 is clamped to -10 and y = 12 to 10.
      if (velocity.y < movement.terminalVelocityDown) velocity.y = movement.terminalVelocityDown;
      else
      if (velocity.y > -movement.terminalVelocityUp) velocity.y = -movement.terminalVelocityUp;

      moveAmount = velocity.y * frameTime;

      if (_pause == false)
        if (velocity.y > movement.skinSize || velocity.y * -1 > movement.skinSize)
          _tr.Translate(0f, moveAmount, 0f);

      if (throwVelocity == 0)
      {
        // Outside a throw, X speed is snapped back to walk speed while keeping its sign; zero
        // stays zero, so a stopped friend stays stopped.
        if (velocity.x < 0f) velocity.x = movement.walkSpeed * -1;
        else if (velocity.x > 0f) velocity.x = movement.walkSpeed;
      }
      else velocity.x = 0f;

      if( throwVelocity > 0f )
      {
        // The throw speed decays by one second per second of frame time: a throw of 3 fades out
        // over about 3 s of simulated time.
        throwVelocity -= frameTime;
        if( throwVelocity < 0 ) throwVelocity = 0f;
      }
      else if( throwVelocity < 0 )
      {
        throwVelocity += frameTime;
        if( throwVelocity > 0 ) throwVelocity = 0f;
      }

      if (grounded && wasThrow)
      {
        if (movement.walkSpeed != 0f)
        {
          // On landing after a throw, the friend walks on in the throw's direction and the
          // remaining throw speed is dropped.
          velocity.x = movement.walkSpeed * Mathf.Sign(throwVelocity);
          throwVelocity = 0f;
        }

        if (throwVelocity == 0f)
        {
          wasThrow = false;
        }
      }
      
      // After landing this adds zero; mid-throw it makes X speed equal the decaying throw speed.
      velocity.x += throwVelocity;

      if( velocity.x != 0f )
      {
        if (notCheckNextFrame > -1)  notCheckNextFrame++;
        if (notCheckNextFrame > 1 || notCheckNextFrame == -1)
        {
          var isBlock = false;
          // Same bounce scheme as the vertical one, but for left and right sides with its own
          // cooldown counter.
          if( IsNoPassLR( 0.2f ) == -1 )
          {
            if( velocity.x < 0f )
            {
              directionX *= -1;
              velocity.x *= -1;
              isBlock = true;
            }
          }
          else
          {
            if( IsNoPassLR( 0.2f ) == 1 )
            {
              if( velocity.x > 0f )
              {
                directionX *= -1;
                velocity.x *= -1;
                isBlock = true;
              }
            }
          }
          
          if(!_pause & isBlock)
          {
            if (notCheckNextFrame > 1)
               notCheckNextFrame = -1;
            else notCheckNextFrame = 0;
                      
            _tr.Translate( velocity.x * 0.2f * frameTime, 0f, 0f );
          }
        }
      }

      if (_pause == false)
        if (velocity.x > movement.skinSize || velocity.x * -1 > movement.skinSize)
          _tr.Translate(velocity.x * frameTime, 0f, 0f);

      // The vertical step taken earlier is undone when standing on ground, so a grounded friend
      // does not sink.
      if (velocity.y <= 0f)
      {
        if (_pause == false && grounded)
        {
          _tr.Translate(0f, -moveAmount, 0f);
          velocity.y = 0f;
          fallingTime = 0f;
        }
        else
        {
          // Gravity accumulates while airborne: with gravity.y = -9.81 and a 0.05 s frame, y drops
          // by about 0.49 per frame.
          ApplyGravity(1f);
        }
      }

      AnimCharacterX();
    }

    private void AnimCharacterX()
    {
      if( spriteAnimator == null ) return;

      // Moving right mirrors the sprite with a negative X scale; zero speed keeps the last facing.
      if (velocity.x > 0f)
      {
        spriteAnimator.Sprite.scale = new Vector3(-1f, 1f, 1f);
        return;
      }

      if (velocity.x < 0f)
      {
        spriteAnimator.Sprite.scale = new Vector3(1f, 1f, 1f);
      }
    }

    private void AnimCharacterY()
    {
      if( spriteAnimator == null ) return;

      if (velocity.y > 0f)
      {
        spriteAnimator.Sprite.scale = new Vector3(-1f, 1f, 1f);
        return;
      }

      if (velocity.y < 0f)
      {
        spriteAnimator.Sprite.scale = new Vector3(1f, 1f, 1f);
      }
    }

    private void ApplyGravity(float coef)
    {
      if (isGravity == false) return;

      // Acceleration is scaled by the capped frameTime, so this must run after LateUpdate has set
      // it.
      velocity.y += frameTime * Physics.gravity.y * coef;
    }

    public bool IsNoPass(float offset)
    {
      if (_pause) return false;

      var result = false;
      // True as soon as any side ray hits the background or no-pass layers with the given extra
      // offset.
      foreach (var c in sideColliders)
      {
        if (c.IsColliding(1 << backgroundLayer | 1 << noPassLayer, offset))
        {
          result = true;
          break;
        }
      }
      return result;
    }

    public int IsNoPassLR(float offset)
    {
      if (_pause) return 0;

      int result = 0;
      // Every collider is checked and a later hit overwrites an earlier one, so if both sides hit,
      // the last listed side wins; -1 is left, 1 right, 0 none.
      foreach (var c in sideColliders)
      {
        if (c.IsColliding(1 << backgroundLayer | 1 << noPassLayer, offset))
        {
          if( c.direction == RC_Direction.LEFT ) result = -1;
          if( c.direction == RC_Direction.RIGHT ) result = 1;
        }
      }
      return result;
    }

    public int IsNoPassUD(float offset)
    {
      if (_pause) return 0;

      // Same as the horizontal check, with -1 for a hit below and 1 for a hit above.
      int result = 0;
      foreach (var c in sideColliders)
      {
        if (c.IsColliding(1 << backgroundLayer | 1 << noPassLayer, offset))
        {
          if( c.direction == RC_Direction.DOWN ) result = -1;
          if( c.direction == RC_Direction.UP ) result = 1;
        }
      }
      return result;
    }

    private void OnDrawGizmos()
    {
      if (sideColliders != null)
        foreach (var c in sideColliders)
        {
          if (c.transform == null)
            c.transform = transform;
              
          c.DrawRayCast();
        }
    }
    
    public bool Pause
    {
      get => _pause;
      // Unpausing restarts walking in the positive axis direction and restores the saved gravity
      // flag; pausing zeroes velocity and turns gravity off.
      set
      {
        _pause = value;
        if (!value)
        {
          if (movement.isVertical == false) velocity.x = movement.walkSpeed;
          else velocity.y = movement.walkSpeed;
          isGravity = isGravityLastState;
        }
        else
        {
          velocity.x = 0f;
          velocity.y = 0f;
          isGravityLastState = isGravity;
          isGravity = false;
        }
      }
    }

    public void PickUpToInventory(bool isSilent = false)
    {
      // The inventory holds one object, so any held one is thrown out first.
      if (Inventory.currentObjScrt != null)
        Inventory.currentObjScrt.Throw();

      if( !isSilent )
        PlayOneShot(audioClips.clip_Select, thisChSet.helloAudioClip);
      followCamera.ShowInventory();
      _tr.SetParent(inventoryTrf);
      Inventory.currentObjScrt = this;
      // Parented to the inventory slot slightly in front of it; Pause then stops all motion and
      // gravity while carried.
      _tr.localPosition = new Vector3(0f, 0f, -0.5f);
      grounded = false;
      if( bubbleText != null )
        bubbleText.HideBubble();
      Debug.Log(yCyan("PickUpToInventory() -  HideBubble"));
      gameObject.layer = backgroundLayer;
      // The player's key is set to this friend, which later lets key-matching logic in
      // OnTriggerEnter throw it.
      playerChSet.key  = _tr;
      resultPlayerKeyStr = _tr.name;
      Pause         = true;
    }

    public void Throw(float strangth = 3f)
    {
      if (_tr == null) return;
      
      gameObject.layer = ignoreLayer;
      _tr.SetParent(FriendsTrf);
      // Dropped at the player's position, slightly in front on Z.
      var pos = playerChSet.transform.localPosition;
      pos.z = -0.25f;
      _tr.localPosition = pos;
      // Unpausing restores gravity and walk speed; LateUpdate then replaces the walk speed with
      // throwVelocity until the throw fades or the friend lands.
      Pause      = false;
      var sc  = playerChSet.GetComponent<tk2dSpriteAnimator>().Sprite.scale;
      // Throw direction follows the player's facing: a scale.x of -1 gives +1, so strength 3
      // becomes a throw speed of 3.
      var flip = (sc.x < 0 ? 1 : -1);
      throwVelocity     = strangth * flip;
      wasThrow   = true;
      Debug.Log(yWhite("!!! - Throw() "));
      playerChSet.key  = null;
      EnteredKey = null;
      Inventory.currentObjScrt = null;
      grounded = false;
      resultPlayerKeyStr = string.Empty;
      followCamera.ShowInventory( false );
    }

    public void PickUpToScore()
    {
      // A positive health reward plays the eating sound; otherwise the bonus sound plays.
      PlayOneShot(thisChSet.healthScore > 0 ? audioClips.clip_Nyam : audioClips.clip_Bonus,
                  thisChSet.helloAudioClip);
      
      if (thisChSet.healthScore > 0)
        HealthHandler.AddPoints(thisChSet.healthScore);

      if (thisChSet.point > 0)
        ScoreHandler.AddPoints(thisChSet.point);
      
      // Collected friends are removed through the trash path, which also records them in
      // resultFriendsStr.
      DisableFriendToTrash(transform, this);
    }

    public void UnLockKey(bool isSilent = false)
    {
      var keyTrf = thisChSet.key;
      var keyChSet   = keyTrf.GetComponent<CharacterSettings>();
      var keyFrChCtrl      = keyTrf.GetComponent<FriendsCharacterController>();
      // A key without thanks text is consumed; one with thanks text turns into an ordinary friend
      // that falls under gravity.
      if( string.IsNullOrEmpty( keyChSet.thanksText ) )
      {
        if (isSilent)
        {
          DisableFriendToTrash(keyTrf, keyFrChCtrl);
          thisChSet.key = null;
        }
        else
          keyTrf.DOMoveZ(ScreenHeight * 0.5f, 0.2f).OnComplete(() =>
                                                               {
                                                                 DisableFriendToTrash(keyTrf, keyFrChCtrl);
                                                                 thisChSet.key = null;
                                                               });
      }
      else
      {
        keyChSet.Text = keyChSet.thanksText;
        keyChSet.isKey = false;
        var vPos = keyTrf.localPosition;
        // Places the freed key at 1.1 times this friend's Z depth.
        vPos.z = thisChSet.transform.localPosition.z * 1.1f;
        keyTrf.localPosition = vPos;
        keyFrChCtrl.isGravity      = true;
        thisChSet.key    = null;
      }

      if (!isSilent)
      {
        if (playerChSet != null && playerChSet.key != null) 
          playerChSet.key = null;

        if( bubbleText != null )
          bubbleText.ShowBubble( thisChSet, false, thisChSet.thanksText, null, 1.5f );   
        Debug.Log(yGreen("UnLockKey() ShowBubble and hide throw 1.5 sec"));
        PlayOneShot(thisChSet.thanksAudioClip);   
      }

      // Marks the friend as freed; isWasLocked makes later player visits show the thanks text
      // instead of the greeting.
      thisChSet.isLocked     = false;
      thisChSet.isWasLocked  = true;
      if (!string.IsNullOrEmpty(thisChSet.newSpriteName))
      {
        var keyId = itemSprite.Collection.GetSpriteIdByName(thisChSet.newSpriteName);
        // The sprite is swapped only when the new name exists in the collection.
        if (keyId > -1)
          itemSprite.SetSprite(keyId);
      }

      // Health reward is cleared so an unlocked friend gives nothing further.
      thisChSet.healthScore  = 0;
      gameObject.layer = ignoreLayer;
    }

    public void DisableFriendToTrash( Transform frTrf, FriendsCharacterController keyFrChCtrl )
    {
      // Pausing first stops motion and gravity before the object is hidden under the trash parent.
      keyFrChCtrl.Pause = true;
      frTrf.SetParent(TrashTrf);
      frTrf.localPosition = Vector3.zero;
      var frBoxCollider = frTrf.GetComponent<BoxCollider>();
      if( frBoxCollider != null ) frBoxCollider.enabled = false;
      // Each name is appended once with a trailing semicolon, e.g. "Cat;" is not added again if
      // already present.
      if (resultFriendsStr.IndexOf($"{frTrf.name};", System.StringComparison.Ordinal) == -1)
        resultFriendsStr = resultFriendsStr + frTrf.name + ";";
    }

    private void OnTriggerEnter(Collider other)
    {
      if (isDebug && other.CompareTag("Untagged") == false)
          print(yMagenta($"Friend '{name}' Enter : {other.tag}"));
      // Touching a non-friend background object or a climb surface counts as ground.
      if ((other.gameObject.layer == backgroundLayer && !other.gameObject.CompareTag("Friend")) || other.gameObject.layer == climbLayer) grounded = true;

      if (other.CompareTag("Player"))
      {
        var otherParent = other.transform.parent;
        if (otherParent != null)
        {
          if( playerChSet == null )
          {
            Debug.LogWarning("! No CharacterSettings !!!");
            return;
          }

          // Records the reverse of the current direction, e.g. velocity.x = 3 gives -1, so on exit
          // the friend walks back; zero speed gives 1.
          directionX_OnEnter = velocity.x > 0 ? -1 : 1;
          directionY_OnEnter = velocity.y > 0 ? -1 : 1;
          if (thisChSet.isLocked)
          {
            if( spriteAnimator != null )
            {
              var rchs = otherParent.GetComponent<RaycastCharacterController>();
              // If the player overtakes in the friend's walking direction, the sprite is turned to
              // face the player before the friend stops.
              if (rchs.Velocity.x > 0) {
                if (velocity.x > 0)
                {
                  if (rchs.Velocity.x > velocity.x)
                    spriteAnimator.Sprite.scale = new Vector3(1f, 1f, 1f);
                }
              }
              else if (rchs.Velocity.x < 0) {
                if (velocity.x < 0)
                {
                  if (rchs.Velocity.x < velocity.x)
                    spriteAnimator.Sprite.scale = new Vector3(-1f, 1f, 1f);
                }
              }
            }
            
            // A locked friend stops dead while the player is in contact.
            velocity.x         = 0f;
            velocity.y         = 0f;
            gameObject.layer = backgroundLayer;
          }
          else
            gameObject.layer = ignoreLayer;

          // && binds tighter than ||: either the player carries exactly this friend's key, or
          // debug mode is on, the player has no key and this friend is not a key.
          if( playerChSet != null && thisChSet.key != null && playerChSet.key != null && thisChSet.key == playerChSet.key ||
              playerChSet.key         == null && isDebugMode && !thisChSet.isKey )
          {
            if (!thisChSet.isPickImmediatly && !string.IsNullOrEmpty(thisChSet.Text))
            {
              playerChSet.enterInstanceId = gameObject.GetInstanceID();
              print(yYellow(" playerChSet.enterInstanceId & Throw" + playerChSet.enterInstanceId));
            }
            var key = playerChSet.key;
            // In debug mode without a carried key, this friend's own key is thrown, which then
            // unlocks it on contact.
            if (key == null && isDebugMode) key = thisChSet.key;

            if( key != null )
              key.GetComponent<FriendsCharacterController>().Throw();
          }

          if( thisChSet.isPickImmediatly )
            PickUpToScore();

          else
          {
            if( thisChSet.newMusicClip != null )
            {
              PlayMusic( thisChSet.newMusicClip, thisChSet.musicVolume );
              resultMusicStr = thisChSet.name;
            }

            if( !string.IsNullOrEmpty( thisChSet.Text ) )
            {
              // A thrown key landing on the player does not claim the bubble ownership.
              if (!wasThrow)
              {
                playerChSet.enterInstanceId = gameObject.GetInstanceID();
                print(yYellow("playerChSet.enterInstanceId " + playerChSet.enterInstanceId));
              }

              if( thisChSet.isKey )
              {
                PlayOneShot(audioClips.clip_Select, thisChSet.helloAudioClip);

                // The pickup happens only when the bubble callback fires; health and point rewards
                // are paid once and then zeroed.
                if (!wasThrow)
                {
                  bubbleText.ShowBubble(thisChSet, false, thisChSet.Text, 
                                        _ => { PickUpToInventory(); });
                  if (thisChSet.healthScore > 0)
                  {
                    HealthHandler.AddPoints(thisChSet.healthScore);
                    thisChSet.healthScore = 0;
                  }

                  if (thisChSet.point > 0)
                  {
                    ScoreHandler.AddPoints(thisChSet.point);
                    thisChSet.point       = 0;
                  }
                }
              }
              else
              {
                if (thisChSet.isWasLocked)
                {
                  bubbleText.ShowBubble(thisChSet, false, thisChSet.thanksText);
                  Debug.Log(yGreen("OnTriggerEnter isWasLocked -  ShowBubble"));
                  PlayOneShot(thisChSet.thanksAudioClip);
                }
                else
                {
                  bubbleText.ShowBubble(thisChSet, true, thisChSet.Text);
                  Debug.Log(yGreen("OnTriggerEnter !isWasLocked -  ShowBubble"));
                  PlayOneShot(thisChSet.helloAudioClip, thisChSet.helloAudioClip);
                  // Debug shortcut: a locked friend with a key is unlocked as soon as it is
                  // greeted.
                  if (isDebugMode && thisChSet.key != null) UnLockKey();
                }
              }
            }
          }

          // Reaching an angel records it once in resultAngelStr, triggers the save callback and
          // plays a star effect.
          if (transform.name.IndexOf("Animated_Angel", System.StringComparison.InvariantCulture) > -1)
          {
            Debug.Log(yGreen(" ----> Angel is REACH name = " + name));
            for (var i = 0; i < Angels.Length; i++)
              if (Angels[i].name == transform.name)
              {
                Angels[i].isReach = true;
                var angel = Angels[i].name + ";";
                if (resultAngelStr.IndexOf(angel, System.StringComparison.Ordinal) == -1)
                  resultAngelStr = resultAngelStr + angel;
                if (MainController.OnSaveNewResult != null)
                  MainController.OnSaveNewResult();

                mainController.StarsEffect( transform, new Vector3( 0f, 0f, -0.1f ) );

                Debug.Log(yGreen(" ----> REACH name = " + transform.name));
                break;
              }
          }
        }
      }
      else if (other.CompareTag("Friend") && thisChSet.key != null && thisChSet.key.name == other.transform.name)
      {
        Debug.Log(yYellow(" ----> open KEY !"));
        UnLockKey();
      }
    }

    private void OnTriggerStay(Collider other)
    {
      if( IsGamePause )
        return;
      if( other.CompareTag( "Player" ) )
      {
        // Negative health drains at most once every 2 real seconds, independent of time scale;
        // e.g. -5 costs 5 points each 2 s of contact.
        if (thisChSet.healthScore < 0 && Time.realtimeSinceStartup - startReduceHealth > 2f)
        {
          HealthHandler.AddPoints(thisChSet.healthScore);
          startReduceHealth = Time.realtimeSinceStartup;
        }

        if(bubbleText.IsShown) bubbleText.UpdatePosition();
        // Claims bubble ownership if no friend holds it, so a friend already overlapping when
        // another one leaves takes over.
        if (playerChSet.enterInstanceId == -1 && !string.IsNullOrEmpty(thisChSet.Text) && !wasThrow)
        {
          playerChSet.enterInstanceId = gameObject.GetInstanceID();
          if (isDebug) print(yRed("Friend '" + name + "' Stay : " + other.tag));
        }
      }
      // && binds tighter than ||, so the climb layer sets grounded regardless of its current
      // value.
      if (grounded == false && other.gameObject.layer == backgroundLayer || other.gameObject.layer == climbLayer) grounded = true;
    }
    
    private void OnTriggerExit( Collider other )
    {
      if (isDebug && other.CompareTag("Untagged") == false)
          print(yGreen($"Friend '{name}' Exit : {other.tag}"));
      // Only the friend owning the bubble reacts to the player leaving.
      if (other.CompareTag("Player") && gameObject.GetInstanceID() == playerChSet.enterInstanceId)
      {
        if (!thisChSet.isKey || !wasThrow)
        {
          bubbleText.HideBubble();
          Debug.Log( yCyan( "OnTriggerExit() if tag == Player -  HideBubble" ) );
          playerChSet.enterInstanceId = -1;

          // A stopped friend resumes walking in the direction recorded on entry; a walk speed of 0
          // leaves it still.
          if (movement.isVertical)
          {
            if (velocity.y == 0 && movement.walkSpeed > 0f) velocity.y = movement.walkSpeed * directionY_OnEnter;
          }
          else
          {
            if (velocity.x == 0 && movement.walkSpeed > 0f) velocity.x = movement.walkSpeed * directionX_OnEnter;
          }
          // Returning here skips the ground check below, which only concerns leaving background or
          // climb surfaces.
          return;
        }
      }
      else
      if (other.CompareTag("Friend"))
        return;
      if ((other.gameObject.layer == backgroundLayer && !other.gameObject.CompareTag("Friend")) || other.gameObject.layer == climbLayer) grounded = false;
    
    }

    /// <summary>
    /// Restarts walking only when stopped; dirX = -1 gives -walkSpeed, and an already moving friend
    /// is left alone.
    /// </summary>
    public void ReleaseFriend(int dirX)
    {
      if (velocity.x == 0)
      {
        velocity.x = movement.walkSpeed * dirX;
      }
    }
  }
}
