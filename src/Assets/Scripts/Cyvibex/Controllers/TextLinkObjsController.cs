using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.Utils;

namespace Cyvibex.Controllers
{
	/// <summary>
	/// The links of a text object: a Bible reference written in braces ({Gen 1:1}) is shown without its braces in the
	/// link colour and gets a TextLinkObj over it; clicking it (or the whole text, when the text got its own collider)
	/// opens the reference in the Bible hint panel.
	/// </summary>
	public class TextLinkObjsController : MonoBehaviour
	{
		public const char linkOpenChar = '{';
		public const char linkCloseChar = '}';
		private const string colorSample = "#RRGGBBAA";

		/// <summary>Characters a link gains in the shown text: its two braces become the colour tags.</summary>
		public static int linkTagLength
		{
			get { return UTextCreate.ColorOpenTag.Length + colorSample.Length + 1 + UTextCreate.ColorCloseTag.Length; }
		}

		private struct Link
		{
			public int firstCharIdx;
			public int lastCharIdx;
			public string reference;
		}

		private ISunText sunText;
		private readonly List<Link> links = new List<Link>();
		private readonly List<TextLinkObj> linkObjs = new List<TextLinkObj>();
		private Color linkColor;
		private bool ownCollider;
		private string builtFor;

		/// <summary>
		/// Replaces the braces of the links in the text of sunText by the colour tags and keeps where the links are; the link
		/// objects are placed at the end of the frame, once the text is laid out.
		/// </summary>
		public void SetLinks(ISunText sunText, string linkColorStr, bool notBoxColliderForAllText)
		{
			this.sunText = sunText;
			links.Clear();
			ClearLinkObjs();
			builtFor = null;
			linkColor = string.IsNullOrEmpty(linkColorStr) ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow] : ColorUtils.HexToColor(linkColorStr);
			string openTag = UTextCreate.ColorOpenTag + ColorUtils.ColorToHex(linkColor) + ">";
			string closeTag = UTextCreate.ColorCloseTag;

			string srcText = sunText.text;
			var res = new StringBuilder(srcText.Length);
			int pos = 0;
			while (pos < srcText.Length)
			{
				int open = srcText.IndexOf(linkOpenChar, pos);
				int close = open < 0 ? -1 : srcText.IndexOf(linkCloseChar, open + 1);
				if (close < 0)
				{
					res.Append(srcText, pos, srcText.Length - pos);
					break;
				}
				res.Append(srcText, pos, open - pos);
				res.Append(openTag);
				var link = new Link();
				link.reference = srcText.Substring(open + 1, close - open - 1);
				link.firstCharIdx = res.Length;
				res.Append(link.reference);
				link.lastCharIdx = res.Length - 1;
				res.Append(closeTag);
				if (link.reference.Length > 0)
					links.Add(link);
				pos = close + 1;
			}
			string shownText = res.ToString();
			if (shownText != srcText)
				sunText.text = shownText;

			ownCollider = !notBoxColliderForAllText && links.Count > 0 && (ownCollider || GetComponent<Collider>() == null);
		}

		private void LateUpdate()
		{
			if (sunText == null || links.Count == 0)
				return;
			string layoutKey = sunText.text + "|" + sunText.TextContainerSize + "|" + sunText.fontSize + "|" + sunText.Pivot;
			if (layoutKey == builtFor)
				return;
			Transform trf = sunText.transf;
			Vector3 offset = trf.localPosition;
			Vector3 scale = trf.localScale;
			if (scale.x == 0 || scale.y == 0)
				return;
			builtFor = layoutKey;

			ClearLinkObjs();
			if (ownCollider)
				sunText.AddBoxCollider();
			string plainText = sunText.GetParsedText();
			foreach (Link link in links)
			{
				Bounds bounds = sunText.GetPhraseBounds(link.firstCharIdx, link.lastCharIdx);
				if (bounds.size == Vector3.zero)
					continue;
				// The bounds are in the space of the text's parent: the link objects are children of the text.
				var lpos = new Vector3((bounds.center.x - offset.x) / scale.x, (bounds.center.y - offset.y) / scale.y, 0);
				var size = new Vector2(bounds.size.x / Mathf.Abs(scale.x), bounds.size.y / Mathf.Abs(scale.y));
				TextLinkObj linkObj = TextLinkObj.CreateInstance(trf, size, lpos, linkColor, plainText);
				linkObj.SearchRef = link.reference;
				linkObj.SubscrOnClick(OpenLink);
				linkObjs.Add(linkObj);
			}
		}

		/// <summary>A click on the collider of the whole text opens its first link.</summary>
		private void OnMouseDown()
		{
			if (ownCollider && links.Count > 0)
				OpenLink(sunText.GetParsedText(), links[0].reference);
		}

		private void OpenLink(string text, string reference)
		{
			if (CyvibexController._LessonScene == null || CyvibexController._LessonScene.lesson == null || !BibleHintPanel.IsInstance)
				return;
			BibleHintPanel panel = BibleHintPanel.Instance;
			panel.SetBibleTexts(CyvibexController._LessonScene.lesson.bibleTexts, text, reference);
			panel.openReasonTag = "textLink";
			panel.AnimToShowPanel(0.5f, false);
		}

		private void ClearLinkObjs()
		{
			foreach (TextLinkObj linkObj in linkObjs)
			{
				if (linkObj != null)
					Destroy(linkObj.gameObject);
			}
			linkObjs.Clear();
		}
	}
}
