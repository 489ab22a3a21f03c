using UnityEngine;
using Cyvibex.Controllers;

/// <summary>
/// Base of the text objects (UiText): how a text fits its container and how its links (Bible references in braces) are shown.
/// </summary>
public class SunTextBase : MonoBehaviour
{
    public enum TextFitMode
    {
        Default,
        /// <summary>Each line of the text stays one line: the font gets smaller rather than wrap a line.</summary>
        FitEachLine
    }

    /// <summary>Colour of the links of the text ("#RRGGBBAA"), empty for the default one.</summary>
    public string TextLinkColor { get; set; } = string.Empty;

    /// <summary>A text with links gets a collider over all of it that opens its first link, unless this is set: then only
    /// the links themselves can be clicked.</summary>
    public bool NotBoxColliderForAllTextOnTextLink { get; set; }

    private bool processingLinks;

    /// <summary>
    /// Shows the links written in braces in the text just set ({Gen 1:1}) in the link colour and puts the clickable link
    /// objects over them (removes those of a former text).
    /// </summary>
    protected void ProcessTextLinkTags(ISunText sunText)
    {
        // Guards against a nested call while SetLinks runs, so links are set only once per text.
        if (processingLinks)
            return;
        var linksCtrl = GetComponent<TextLinkObjsController>();
        // An existing controller is always called, even for a text without braces, so the links of
        // a former text get removed.
        if (linksCtrl == null)
        {
            // No controller and no opening brace means no links, so a plain text gets no
            // component.
            if (sunText.text.IndexOf(TextLinkObjsController.linkOpenChar) < 0)
                return;
            linksCtrl = gameObject.AddComponent<TextLinkObjsController>();
        }
        processingLinks = true;
        linksCtrl.SetLinks(sunText, TextLinkColor, NotBoxColliderForAllTextOnTextLink);
        processingLinks = false;
    }
}
