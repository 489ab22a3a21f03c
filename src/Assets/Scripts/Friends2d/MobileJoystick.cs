using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
  // The on-screen joystick of the game camera (children "Joystick" and "Joystick/Stick"): dragging the stick from its
  // base moves the player (RaycastCharacterInput's left/right/up/down inputs), the JumpButton beside it jumps.
  public class MobileJoystick : MCtrl
  {
    public float radius   = 1.5f;  // how far the stick goes from the middle of its base (world units)
    public float deadZone = 0.3f;  // part of the radius that does not move the player

    private Transform             baseTrf;
    private Transform             stickTrf;
    private Transform             jumpTrf;
    private RaycastCharacterInput input;
    private bool                  isDragging;
    private Vector2               dir;

    private void Awake()
    {
      baseTrf  = transform.Find("Joystick");
      if (baseTrf == null) baseTrf = transform;
      stickTrf = baseTrf.Find("Stick");
      jumpTrf  = transform.Find("JumpButton");
    }

    // bottom left for the stick, bottom right for the jump button
    public void InitOnOrient(bool isPortrait)
    {
      var border = radius + padding * (isPortrait ? 4f : 6f);
      baseTrf.localPosition = new Vector3(-ScreenWidth * 0.5f + border, -ScreenHeight * 0.5f + border, baseTrf.localPosition.z);
      if (jumpTrf != null)
        jumpTrf.localPosition = new Vector3(ScreenWidth * 0.5f - border, -ScreenHeight * 0.5f + border, jumpTrf.localPosition.z);
      ResetStick();
    }

    // shows the player the stick at the start of the game: it goes right and back
    public void DemoAnim()
    {
      if (stickTrf == null) return;
      stickTrf.DOKill();
      stickTrf.localPosition = new Vector3(0f, 0f, stickTrf.localPosition.z);
      stickTrf.DOLocalMoveX(radius, 0.5f).SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo);
    }

    private void Update()
    {
      if (IsGamePause || f_camera == null)
      {
        if (isDragging) Release();
        return;
      }

      if (input == null && playerChSet != null)
        input = playerChSet.GetComponent<RaycastCharacterInput>();

      var pointer = transform.InverseTransformPoint(f_camera.ScreenToWorldPoint(Input.mousePosition));
      var delta   = (Vector2)(pointer - baseTrf.localPosition);
      if (Input.GetMouseButtonDown(0) && delta.magnitude <= radius * 1.5f)
        isDragging = true;

      if (isDragging)
      {
        if (!Input.GetMouseButton(0))
          Release();
        else
        {
          dir = delta / radius;
          if (dir.magnitude > 1f) dir /= dir.magnitude;
          if (stickTrf != null)
            stickTrf.localPosition = new Vector3(dir.x * radius, dir.y * radius, stickTrf.localPosition.z);
        }
      }

      if (input == null) return;

      if (dir.x > deadZone) input.isRightInput = true;
      else if (dir.x < -deadZone) input.isLeftInput = true;
      if (dir.y > deadZone) input.isUpInput = true;
      else if (dir.y < -deadZone) input.isDownInput = true;
      input.isJumpUp = JumpButton.isJump;
    }

    private void Release()
    {
      isDragging = false;
      ResetStick();
    }

    private void ResetStick()
    {
      dir = Vector2.zero;
      if (stickTrf != null)
      {
        stickTrf.DOKill();
        stickTrf.localPosition = new Vector3(0f, 0f, stickTrf.localPosition.z);
      }
    }
  }
}
