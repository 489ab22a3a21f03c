/*
 * Wraps Unity's Input so that callers read mouse buttons, cursor position and typed text from the
 * real device, or from values injected through the Set methods while simulation mode is on. The
 * Set methods only store values while IsSimulationMode is true, so simulation must be switched on
 * first. Real typed text or left-button activity, or any touch, ends simulation and runs the
 * single registered interrupt callback. This is checked every frame in Update and also when
 * GetMouseButtonDown, mousePosition or inputString is read. Real presses, and simulated presses
 * under Settings.AutoTest, call NeverSleep.SetNeverSleep.
 */
using System;
using Cyvibex;
using Cyvibex.Common;
using UnityEngine;

public class InputS:MonoBehaviour
{
  #region Simulation

  /// <summary>
  /// Shared by every reader; InterruptSim is the only code here that turns it off.
  /// </summary>
  private static bool isSimulationMode = false;
  /// <summary>
  /// Two entries each, so in simulation mode only buttons 0 and 1 are valid; any other index throws
  /// IndexOutOfRangeException.
  /// </summary>
  static private bool[] _mouseButtonDown = new bool[2];
  static private bool[] _mouseButtonUp = new bool[2];
  static private bool[] _mouseButton = new bool[2];
  private static Vector3 _mousePosition;
  private static string _inputString = "";
  /// <summary>
  /// Holds one callback only; subscribing again replaces the previous one.
  /// </summary>
  private static Action OnInterrupt;

  public static bool GetMouseButtonDown(int button)
  {
    // Runs before the read, so a real click during simulation ends it and the real value is
    // returned below.
    CheckOnSimulation();
    var mouseButtonDown = Input.GetMouseButtonDown(button);
    if (mouseButtonDown) // if clicked somewhere
      NeverSleep.SetNeverSleep();
    // A simulated press keeps the device awake only when Settings.AutoTest is also on.
    if (isSimulationMode && Settings.AutoTest && _mouseButtonDown[button]) // if auto test mode
      NeverSleep.SetNeverSleep();
    if (!isSimulationMode) 
      return mouseButtonDown;
    return _mouseButtonDown[button];
  }

  public static bool GetMouseButton(int button)
  {
    if (!isSimulationMode) 
      return Input.GetMouseButton(button);
    return _mouseButton[button];
  }

  private static int clicked = 0;
  private static float clicktime = 0;
  private static float clickdelay = 0.5f;
  /// <summary>
  /// Reads Unity's Input directly, so simulated presses never count, and the counters are shared
  /// across all buttons. For example, presses at 0.0 s and 0.3 s make clicked 2 within the 0.5 s
  /// delay, so this returns true and resets. Presses at 0.0 s and 0.7 s leave clicked at 2 until
  /// more than 1 s has passed, or until a third press pushes it above 2.
  /// </summary>
  public static bool DoubleClick(int button)
  {
    if (Input.GetMouseButtonDown(button)) {
      clicked++;
      if (clicked == 1) clicktime = Time.time;
    }

    if (clicked > 1 && Time.time - clicktime < clickdelay) {
      clicked = 0;
      clicktime = 0;
      return true;
    }

    if (clicked > 2 || Time.time - clicktime > 1)
      clicked = 0;

    return false;
  }

  public static bool GetMouseButtonUp(int button)
  {
    if (!isSimulationMode)
      return Input.GetMouseButtonUp(button);
    return _mouseButtonUp[button];
  }

  public static Vector3 mousePosition {
    get{ 
      CheckOnSimulation();
      if (!isSimulationMode){
        var pos = Input.mousePosition;
        // Clamps to the last pixel, so a cursor outside the window reads as the nearest edge; z is
        // always 0.
        return new Vector3(Mathf.Clamp(pos.x, 0, Screen.width-1), 
                            Mathf.Clamp(pos.y, 0, Screen.height-1), 0);
      }
      return _mousePosition;
    }
  }

  public static String inputString {
    get{
      CheckOnSimulation();
      if (!isSimulationMode)
        return Input.inputString;
      return _inputString;
    }
  }

  public static bool IsSimulationMode
  {
    get { return isSimulationMode; }
    set { isSimulationMode = value; }
  }

  public static void SetMouseButtonDown(int button, bool value)
  {
    if (isSimulationMode)
    {
      _mouseButtonDown[button] = value;
      // Recording a simulated press also clears any simulated text.
      _inputString = "";
    }
  }
  
  public static void SetMouseButton(int button, bool value)
  {
    if (isSimulationMode)
      _mouseButton[button] = value;
  }

  public static void SetMouseButtonUp(int button, bool value)
  {
    if (isSimulationMode)
      _mouseButtonUp[button] = value;
  }

  public static void SetMousePosition(Vector2 position)
  {
    if (isSimulationMode) {
      // Takes a world position and converts it through the main camera, so simulated mousePosition
      // is in screen pixels like the real one.
      _mousePosition = CyvibexController.mainCamera.WorldToScreenPoint(position);
    }
  }

  public static void SetInputString(String value)
  {
    if (isSimulationMode)
      _inputString = value;
  }

  static bool CheckOnSimulation()
  {
    // Only the left button, text and touches are checked, so real right-button use does not end
    // simulation.
    if (isSimulationMode)
      if (Input.inputString != string.Empty || Input.GetMouseButtonDown(0) 
          || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) || Input.touchCount > 0)
      {
        InterruptSim();
        return false;
      }
    return true;
  }

  public static void InterruptSim()
  {
    if (isSimulationMode) {
      isSimulationMode = false;
      // Button arrays and position keep their values but are not read while simulation is off.
      _inputString = "";

      if (OnInterrupt != null)
        OnInterrupt();
    }
  }

  void Update()
  {
    // Polling every frame ends simulation on real input even when no code reads input that frame.
    CheckOnSimulation();
  }

  public static void SubscribeOnInterruptEvent(Action callback) 
  {
    OnInterrupt = callback;
  }

  public static void UnsubscribeOnInterruptEvent() 
  {
    OnInterrupt = null;
  }

    public static bool IsMouseInsideOfView()
    {
        Vector3 viewportPos = CyvibexController.mainCamera.ScreenToViewportPoint(Input.mousePosition);
        // True only when both viewport coordinates are within 0 to 1, meaning the real cursor is
        // over the main camera's view; simulated position is ignored.
        return viewportPos.x < 0 || viewportPos.x > 1 || viewportPos.y < 0 || viewportPos.y > 1 ? false : true;
    }
    
  #endregion
}
