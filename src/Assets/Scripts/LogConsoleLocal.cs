/*
 * Shows an on-screen log overlay drawn with IMGUI and kept as a lazily created singleton. AddLog
 * appends to a static text buffer and makes the overlay visible. OnGUI draws the text either as a
 * plain label over a black offset copy, or, after an AddLog with isBgd true, as a coloured box
 * under HIDE, HIDE_Ex and CLEAR buttons. HIDE_Ex sets HideOnSession, which stops all drawing until
 * it is set back to false.
 */
using UnityEngine;

public class LogConsoleLocal : MonoBehaviour {
    private static LogConsoleLocal instance = null;
    /// <summary>
    /// Static, so the text outlives any single instance.
    /// </summary>
    private static string logLocal = "";
    private bool visibleLog = true;
    private bool hideOnSession = false;
    private Color _color =  Color.yellow;
    private GUIStyle boxStyle;
    private GUIStyle labelStyle;
    private GUIStyle buttonStyle;

    public static LogConsoleLocal Instance {
        get {
            if (instance == null) {
                GameObject go = new GameObject("logConsoleObj");
                instance = go.AddComponent<LogConsoleLocal>();
            }
            return instance;
        }
    }

    public static bool IsInstance {
        get {
            return instance != null;
        }
    }

    private void Awake() {
        if (instance != null) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    private bool _isBgd = false;

    /// <summary>
    /// Each call sets the mode from its own isBgd, so the last call decides between boxed and plain
    /// drawing.
    /// </summary>
    public void AddLog(string text, bool isBgd = false) {
        logLocal = logLocal + text + "\n";
        Hide = false;
        _isBgd = isBgd;
    }

    public string Text {
        get {
            return logLocal;
        }
    }

    public bool HideOnSession {
        get {
            return hideOnSession;
        } set {
            hideOnSession = value;
        }
    }

    /// <summary>
    /// Setting Hide to true stops drawing and false resumes it.
    /// </summary>
    public bool Hide {
        get {
            return visibleLog;
        } set {
            visibleLog = !value;
        }
    }

    /// <summary>
    /// TaskUtils.colorZero is ignored and keeps the current colour.
    /// </summary>
    public Color Color {
        set {
            if (value != Cyvibex.TaskScripts.Common.TaskUtils.colorZero) {
                _color = value;
            }
        }
    }

    /// <summary>
    /// Hides the overlay, empties the text and restores yellow.
    /// </summary>
    public void Clear() {
        Hide = true;
        logLocal = string.Empty;
        _color = Color.yellow;
    }

    void OnGUI() {
        if (visibleLog == false || hideOnSession == true) {
            return;
        }
        
        // Font sizes follow the screen height: at 1080 pixels, buttons get 22 and the label and
        // box get 21.
        buttonStyle = boxStyle = new GUIStyle(GUI.skin.button);
        buttonStyle.fontSize = (int)(Screen.height * 0.021f);

        labelStyle = new GUIStyle(GUI.skin.label);
        labelStyle.fontSize = (int)(Screen.height * 0.02f);
        
        boxStyle = new GUIStyle(GUI.skin.box);
        boxStyle.fontSize = (int)(Screen.height * 0.02f);
        boxStyle.wordWrap = true;
        boxStyle.alignment = TextAnchor.UpperLeft;

        if (_isBgd) {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("HIDE", buttonStyle)) {
                Hide = true;
            }
            if (GUILayout.Button("HIDE_Ex", buttonStyle)) {
                HideOnSession = true;
            }
            if (GUILayout.Button("CLEAR", buttonStyle)) {
                Clear();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical();
            GUI.color = _color;
            GUILayout.Label(logLocal, boxStyle);
            GUILayout.EndVertical();
        }
        else {
            GUI.color = Color.black;
            // The black copy is offset by 5% of the font size, about 1 pixel at size 21, to act as
            // a shadow.
            GUI.Label(new Rect((labelStyle.fontSize * 0.05f), (labelStyle.fontSize * 0.05f), Screen.width, Screen.height), logLocal, labelStyle);
            GUI.color = _color;
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height), logLocal, labelStyle);
        }
    }
}
