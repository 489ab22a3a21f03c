/*
 * Controls one point of a drawn path and the line sprite drawn from it. Each dot links forward to
 * nextPoint. Changing Selected moves the pulsing highlight onto that next dot, may reveal it, and
 * switches whether raycasts can hit it. Pulsing, showing and hiding all go through RaisePoint,
 * which moves the dot in z so it sorts above the rest of the picture. LineTo turns and stretches
 * the line sprite toward a world position.
 */
using DG.Tweening;
using UnityEngine;

public class DrawingDot : MonoBehaviour {
    public enum Mode {
        PingPong,
        Scale
    }

    public Mode highlightMode;

    public byte pathId;
    public short imageIdx;
    public short pathIdx;
    public bool first, last, lastClosed;

    private bool _selected;
    public bool Selected {
        get { return _selected; }
        set {
            _selected = value;

            // Without a next point the flag is only stored, and nothing visible changes.
            if (nextPoint != null) {
                if (nextPoint.last && !nextPoint.lastClosed)
                    nextPoint.gameObject.layer = LayerMask.NameToLayer(_selected ? "Default" : "Ignore Raycast");
                if (highlightMode == Mode.Scale && !last) ShowNextPoint(_selected || _connected);

                // isPingPong is first forced to the opposite value so that the PingPong setter
                // below always takes its start or stop branch. The tween is then restarted or
                // killed even if the next dot was already in that state.
                nextPoint.isPingPong = !_selected;
                nextPoint.PingPong = _selected;
                PingPong = !_selected && !_connected;
            }
        }
    }

    private bool _connected;
    public bool Connected {
        get { return _connected; }
        set {
            _connected = value;
        }
    }

    public Vector2 pos;

    public Vector3 targetPos;
    public DrawingDot nextPoint;

    private GameObject point;
    public tk2dSlicedSprite dot, line;
    private Transform svgBase, zoomBase;
    private SphereCollider dotCollider;

    private bool isPingPong, raised;

    public bool ColliderEnabled {
        set { dotCollider.enabled = value; }
    }

    public Color SetColor {
        set {
            dot.color = value;
            line.color = value;
        }
    }

    /// <summary>
    /// Needs children named dot and line, a SphereCollider, and both a parent and a grandparent,
    /// whose scales LineTo divides by.
    /// </summary>
    private void Awake() {
        point = gameObject;
        dot = point.transform.Find("dot").GetComponent<tk2dSlicedSprite>();
        line = point.transform.Find("line").GetComponent<tk2dSlicedSprite>();

        dotCollider = point.GetComponent<SphereCollider>();

        svgBase = point.transform.parent.transform;
        zoomBase = svgBase.parent.transform;
    }

    public void HideLine() {
        LineTo(transform.position);
    }

    public void ShowLine() {
        LineTo(targetPos);
    }

    public void ShowPoint(bool show = true) {
        if (show) {
            transform.DOScale(Vector3.one, .3f).SetEase(Ease.OutElastic);
            RaisePoint(true);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bubbleApear);
        }
        else {
            RaisePoint(false);
            transform.DOScale(CyvibexController.nearZeroVector, .2f);
        }
    }

    public void ShowNextPoint(bool show = true) {
        RaisePoint(!show);
        if (nextPoint != null) nextPoint.ShowPoint(show);
    }

    public void LineTo(Vector3 pos) {
        if (line != null) {
            // Vector2.Angle is unsigned, so the sign comes from whether the target lies to the
            // right (negative, clockwise) or to the left of the line.
            var a = Vector2.Angle(pos - line.transform.position, Vector2.up);
            line.transform.localEulerAngles = new Vector3(0, 0,
                line.transform.position.x < pos.x ? -a : a);
            // The length turns world distance into the sprite's own units. A distance of 200 with
            // line scale 1, parent scale 0.5 and grandparent scale 2 gives 200 / 0.5 / 2 = 200.
            line.dimensions = new Vector2(80,
                Vector2.Distance(point.transform.position, pos) / (line.scale.x * svgBase.localScale.x) / zoomBase.localScale.x);
        }
    }

    public bool PingPong {
        set {
            if (value && !isPingPong) {
                dot.transform.DOScale(Vector3.one * 2, .3f).SetLoops(-1, LoopType.Yoyo);
                RaisePoint(true);
            }
            else if (!value && isPingPong) {
                // Stopping kills the endless scale loop and puts the dot's scale back to one.
                dot.transform.DOKill(true);
                dot.transform.localScale = Vector3.one;
                RaisePoint(false);
            }

            isPingPong = value;
        }
    }

    // Raise in sorting inside svg
    public void RaisePoint(bool raise) {
        // The raised flag keeps the 100-unit z offset from stacking, so repeated raises or lowers
        // after the first do nothing.
        if (!raised & raise) {
            Vector3 newPos = transform.position;
            newPos.z -= 100;
            transform.position = newPos;
            raised = true;
        }
        else if (raised && !raise) {
            Vector3 newPos = transform.position;
            newPos.z += 100;
            transform.position = newPos;
            raised = false;
        }
    }
}
