/*
 * Builds a text label panel above a placeholder and fades the panel and its text together.
 * CreatePanel sizes and places a panel, attaches a TextPanel component, and stores the panel's
 * sprite and its text child on it. DoFade either sets their alpha at once or starts a tween on
 * each, and DoFadeKill stops both.
 */
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using Cyvibex;
using DG.Tweening;

public class TextPanel : MonoBehaviour
{
    public static TextPanel CreatePanel(Transform parentTrf, Vector2 plholderSize, string text, Color textColor) {
        // Texts longer than 15 characters get double height, so a 20-character text gets padding *
        // 8 and a 10-character one padding * 4.
        var textPanel_Padding = ((text.Length > 15) ? CyvibexController.padding * 8 : CyvibexController.padding * 4);
        var panelSize = new Vector2(plholderSize.x, textPanel_Padding);
        // Lifts the panel so its bottom edge meets the placeholder's top edge: placeholder height
        // 100 and panel height 40 give y = 50 + 20 = 70.
        var panelPos = new Vector3(0, plholderSize.y / 2 + panelSize.y / 2, -3);
        var pan = TaskUtils.CreatePanel(parentTrf,
            panelPos,
            panelSize,
            0.3f, CyvibexController.CyvibexColors.ShadeWhite);
        pan.name = "TextPanel";
        pan.GetComponent<BoxCollider>().enabled = false;
        var textPanel = pan.AddComponent<TextPanel>();
        // The collider is disabled but still read here for its size.
        textPanel.Size = pan.GetComponent<BoxCollider>().size;
        textPanel.slicedSprite = pan.GetComponent<tk2dBaseSprite>();
        var panelText = UTextCreate.CreateUiTextGO(parentTrf.gameObject, "Text");
        panelText.FontSize(40, 15);
        panelText.color = textColor;
        panelText.transf.SetParent(pan.transform);
        panelText.TextContainerSize = panelSize * 0.97f;
        panelText.text = text;
        panelText.transf.localPosition = new Vector3(0, 0, -1);
        textPanel.sunText = panelText;
        return textPanel;
    }

    private ISunText sunText;
    public ISunText SunText { get { return sunText; } set { sunText = value; } }

    private tk2dBaseSprite slicedSprite;
    private Tween fadeTween;

    private Vector2 size;
    public Vector2 Size { get { return size; } set { size = value; } }

    public void DoFade(float endValue, float duration) {
        // A zero or negative duration sets the alpha at once and stores no tween.
        if (duration <= 0) {
            Color col = slicedSprite.color;
            col.a = endValue;
            slicedSprite.color = col;

            col = sunText.color;
            col.a = endValue;
            sunText.color = col;
            return;
        }
        Color colEnd = slicedSprite.color;
        colEnd.a = endValue;
        fadeTween = DG.Tweening.DOTween.To(() => { return slicedSprite.color; } ,
           x=> { slicedSprite.color = x; }, colEnd, duration);

        Color col1 = SunText.color;
        col1.a = endValue;
        sunText.DoColor(col1, duration);
    }
    /// <summary>
    /// The sprite tween is killed only while it is still active.
    /// </summary>
    public void DoFadeKill() {
        if (fadeTween != null && fadeTween.IsActive())
            fadeTween.Kill();
        SunText.DoColorKill();
    }

}
