/*
 * The contract for the app's text objects. It covers the text's content and style, its box and
 * fit, measures of the laid-out text, the game object and transforms that carry it, and the
 * positions and bounds of characters and phrases. Callers create one with
 * UTextCreate.CreateUiTextGO, then size it with Init or FontSize and place it through transf.
 */
using System;
using UnityEngine;

/// <summary>
/// Text object of the app (UiText over UnityEngine.UI.Text): what the scenes and tasks use to show and lay out a text.
/// </summary>
public interface ISunText
{
    string text { get; set; }
    Color color { get; set; }
    TextAnchor alignment { get; set; }
    HorizontalWrapMode horizontalOverflow { get; set; }
    VerticalWrapMode verticalOverflow { get; set; }
    bool alignByGeometry { get; set; }
    float lineSpacing { get; set; }
    float characterSpacing { get; set; }
    /// <summary>
    /// This is read-only here; the size is set through Init or FontSize.
    /// </summary>
    float fontSize { get; }
    Vector2 TextContainerSize { get; set; }
    Vector2 Pivot { get; set; }
    SunTextBase.TextFitMode FitMode { get; set; }
    bool Visible { get; set; }
    bool EnableCanvas { get; set; }
    bool canvasOverrideSorting { get; set; }
    string TextLinkColor { get; set; }
    bool NotBoxColliderForAllTextOnTextLink { get; set; }

    float preferredHeight { get; }
    float preferredWidth { get; }
    float renderedHeight { get; }
    UiText.TextInfoS TextInfo { get; }

    GameObject gameObj { get; }
    Transform transf { get; }
    Transform rectTransform { get; }

    /// <summary>
    /// This overload takes a size range with the minimum first; the next one takes a single size.
    /// </summary>
    void Init(Vector2 textContainerSize, float FontSizeMin, float FontSizeMax, Color fontColor, string textStr, TextAnchor textAlignment = TextAnchor.MiddleCenter, Vector2 pivot = new Vector2());
    void Init(Vector2 textContainerSize, float fontSize, Color fontColor, string text, TextAnchor textAlignment = TextAnchor.MiddleCenter, Vector2 pivot = new Vector2());
    void FontSize(float size = 0);
    /// <summary>
    /// Unlike Init, the maximum comes first, as in FontSize(45f, 20f).
    /// </summary>
    void FontSize(float fontSizeMax, float fontSizeMin);
    void SetFont(string name);
    void SetShadow(Color color, Vector2 offset = default);
    void SetOutline(Color color);
    void DoColor(Color hideColor, float duration, Action callback = null);
    void DoColorKill();
    void ForceMeshUpdate();

    Vector2 GetPreferredValues(string textStr);
    string GetParsedText();
    string GetHyphenedText();
    string SetHyphenedText();
    void SetCharsInfo();
    Vector3 GetCharPosition(int charIndex);
    Bounds GetPhraseBounds(int firstCharacterIndex, int lastCharacterIndex);
    Bounds GetPhraseBoundsFromVertex(int firstCharacterIndex, int lastCharacterIndex);
    BoxCollider AddBoxCollider();
}
