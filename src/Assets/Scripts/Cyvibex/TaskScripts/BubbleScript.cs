/*
 * Builds a speech bubble from a prefab and fits a title and an optional answer text into a given
 * rect. Init creates and places the bubble, then calls bubbleUpdate, which sets the text wrap
 * width and the background scale from the rect and runs setTexts. setTexts lays out both texts
 * through SetTextTitle and SetTextAnswer, sizes the background to the text height, and lowers the
 * text scale by 1% and retries while the bubble is taller than the rect. Every method works on the
 * bubble that Init stores.
 */
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.TaskScripts
{
	public class BubbleScript : MonoBehaviour
	{
		public float titleScale = 0.7f;
		GameObject oBubble;
		float bubbleHightMax;
		float bubbleWidthText;
		/// <summary>
		/// Text scales captured on the first layout; each later scaling multiplies these, so
		/// repeated shrinking does not compound.
		/// </summary>
		Vector3 defScaleQ = Vector3.zero;
		Vector3 defScaleA = Vector3.zero;
		/// <summary>
		/// Running shrink factor for the current layout: bubbleUpdate resets it to 1 and setTexts
		/// lowers it.
		/// </summary>
		float fSumScale;

		public GameObject Init(string titleText, Rect fitRect, GameObject prefBubble, Transform parent, float posZ)
		{

			oBubble = Instantiate(prefBubble, Vector3.zero, Quaternion.identity);
			oBubble.name = "Bubble";
			oBubble.transform.parent = parent;
			oBubble.GetComponentInChildren<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.MiddleCenter;
			// This scale is set before the first layout, so it becomes the title's captured
			// default scale.
			oBubble.transform.Find("titleText").GetComponent<ISunText>().rectTransform.localScale = new Vector3(titleScale, titleScale, 1);
			var v = oBubble.transform.localPosition;
			v.z = posZ;
			oBubble.transform.localPosition = v;

			bubbleUpdate(titleText, "", fitRect);
			return oBubble;
		}

		public void bubbleUpdate(string titleText, string answerText, Rect fitRect)
		{
			var textBackgrImage = oBubble.GetComponentInChildren<tk2dSlicedSprite>();
			// Text wraps at 90% of the rect width, e.g. a width of 200 gives 180.
			bubbleWidthText = fitRect.width - (fitRect.width / 10);
			// Stretches the sprite's own width to the rect width, e.g. a rect of 300 over a sprite
			// 150 wide gives 2.
			float fScaleX = fitRect.width / textBackgrImage.dimensions.x;
			textBackgrImage.gameObject.transform.localScale = new Vector3(fScaleX, oBubble.transform.localScale.y, oBubble.transform.localScale.z);
			bubbleHightMax = fitRect.height;
			// Each update starts from the default text scale rather than from the last shrunken
			// one.
			fSumScale = 1;

			setTexts(titleText, answerText, fSumScale);
			oBubble.transform.localPosition = new Vector3(0, 0, oBubble.transform.localPosition.z);
		}


		/// <summary>
		/// Расставляет тексты.
		/// возвращает габариты текстового окна по высоте
		/// </summary>
		/// <param name="titleText">Title text.</param>
		/// <param name="answerText">Answer text.</param>
		private float setTexts(string titleText, string answerText, float fScale)
		{
			Transform textInst = oBubble.transform.Find("titleText");
			float fQustLen = SetTextTitle(titleText, textInst, fScale);
			var textBackgrImage = oBubble.GetComponentInChildren<tk2dSlicedSprite>();

			float answTextInstLen = 0;
			Transform answTextInst = oBubble.transform.Find("answerText");

			if (answerText.Length > 0)
			{
				// A leading newline is dropped so the answer does not open with an empty line.
				if (answerText[0] == '\n') answerText = answerText.Substring(1);
				answTextInstLen = SetTextAnswer(answerText, answTextInst, fScale);
			}
			else
			{
				// Still called with the empty string so an earlier answer is cleared, but its
				// height is not counted.
				SetTextAnswer(answerText, answTextInst, fScale);
			}

			//расчет размера окна по содержимому

			float allText = fQustLen + answTextInstLen;
			// Height is 1.3 times the text height, e.g. 100 gives 10 + 100 + 20 = 130.
			float bubbleHight = (allText) / 10 + allText + allText / 5;
			if (bubbleHight > bubbleHightMax)
			{

				// Too tall: shrink both texts by 1% and lay out again until the height fits the
				// rect.
				fSumScale *= 0.99f;
				return setTexts(titleText, answerText, fSumScale);
			}
			textBackgrImage.dimensions = new Vector2(textBackgrImage.dimensions.x, bubbleHight);

			Vector3 vQuestInstPos = textInst.localPosition;
			// Puts the title near the top of the centred background, e.g. height 130 with text 100
			// gives y = 65 - 6.67 = 58.33.
			vQuestInstPos.y = 0 + textBackgrImage.dimensions.y / 2 - ((allText) / 15);
			textInst.localPosition = vQuestInstPos;

			// The answer sits one title height below the title.
			answTextInst.localPosition = new Vector3(answTextInst.localPosition.x, textInst.localPosition.y - fQustLen, answTextInst.localPosition.z);

			return textBackgrImage.dimensions.y;

		} // setTexts

		/// <summary>
		/// Возвращает размер (высоту) задействованной строки
		/// </summary>
		/// <returns>The text quest.</returns>
		/// <param name="sText">S text.</param>
		private float SetTextTitle(string sText, Transform textTransf, float fScale)
		{
			var txt = textTransf.GetComponent<ISunText>();
			txt.TextContainerSize = new Vector2((int)bubbleWidthText, txt.TextContainerSize.y);

			if (defScaleQ == Vector3.zero)
			{
				defScaleQ = txt.rectTransform.localScale;
			}
			txt.text = sText;
			if (fScale != 1) txt.rectTransform.localScale = new Vector3(defScaleQ.x * fScale, defScaleQ.y * fScale, txt.rectTransform.localScale.z);
			else txt.rectTransform.localScale = defScaleQ;
			txt.ForceMeshUpdate();

			return txt.renderedHeight + txt.lineSpacing;
		}

		private float SetTextAnswer(string sText, Transform textTransf, float fScale)
		{
			var txt = textTransf.GetComponent<ISunText>();
			txt.TextContainerSize = new Vector2((int)bubbleWidthText, txt.TextContainerSize.y);

			if (defScaleA == Vector3.zero)
			{
				defScaleA = txt.rectTransform.localScale;
			}
			txt.text = sText;
			if (fScale != 1) txt.rectTransform.localScale = new Vector3(defScaleA.x * fScale, defScaleA.y * fScale, txt.rectTransform.localScale.z);
			else txt.rectTransform.localScale = defScaleA;
			txt.ForceMeshUpdate();

			return (txt.renderedHeight * 1.18f) + txt.lineSpacing;
		}

	} // BubbleScript
} // namespace
