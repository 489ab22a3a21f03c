/*
 * Lays out a question and an optional answer text over a sliced-sprite background on the same
 * object, sets the background's height to fit them and returns that height. SetTexts drives the
 * two helpers, which set the text, apply either the default scale or 80% of it, and report the
 * rendered height.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts
{
	public class BubbleTexts : MonoBehaviour
	{

		/// <summary>
		/// Scales captured on first use, so the 80% shrink always applies to the original scale,
		/// not to an earlier result.
		/// </summary>
		Vector3 defScaleQ = Vector3.zero;
		Vector3 defScaleA = Vector3.zero;

		public float SetTexts(string sQuestText, string sAnswerText, bool bScale)
		{
			Transform questTextInst = gameObject.transform.Find("questText");
			float fQustLen = SetTextQuest(sQuestText, questTextInst, bScale);
			float answTextInstLen = 0;
			Transform answTextInst = gameObject.transform.Find("answerText");
			if (sAnswerText.Length > 0)
			{
				if (sAnswerText[0] == '\n') sAnswerText = sAnswerText.Substring(1);
				answTextInstLen = SetTextAnswer(sAnswerText, answTextInst, bScale);
				// The answer goes below the question by the question's height plus half the
				// question's distance from the parent's origin.
				answTextInst.localPosition = new Vector3(answTextInst.localPosition.x, questTextInst.localPosition.y - fQustLen - Mathf.Abs(questTextInst.localPosition.y) / 2, answTextInst.localPosition.z);
			}
			else
			{
				SetTextAnswer(sAnswerText, answTextInst, bScale);

			}
			tk2dSlicedSprite textBackgrImage = gameObject.GetComponent<tk2dSlicedSprite>();
			float answSpace = 0;
			if (answTextInstLen > 0)
			{
				// Extra gap only when an answer took up height, e.g. a screen height of 1050 gives
				// 70.
				answSpace = CyvibexController.ScreenHeight / 15;
			}
			// Width is kept; height is a base of ScreenHeight / 3.5 (300 for 1050) plus both text
			// heights and the gap.
			textBackgrImage.dimensions = new Vector2(textBackgrImage.dimensions.x, CyvibexController.ScreenHeight / 3.5f + fQustLen + answTextInstLen + answSpace);
			return textBackgrImage.dimensions.y;
		} // SetTexts

		/// <summary>
		/// Возвращает размер (высоту) задействованной строки
		/// </summary>
		/// <returns>The text quest.</returns>
		/// <param name="sText">S text.</param>
		/// <param name="bScale">If set to <c>true</c> b scale.</param>
		private float SetTextQuest(string sText, Transform textTransf, bool bScale)
		{
			var txt = textTransf.GetComponent<ISunText>();

			if (defScaleQ == Vector3.zero)
			{
				defScaleQ = txt.rectTransform.localScale;
			}
			txt.text = sText;
			if (bScale) txt.rectTransform.localScale = defScaleQ * 0.8f;
			else txt.rectTransform.localScale = defScaleQ;
			txt.ForceMeshUpdate();

			return txt.renderedHeight + txt.lineSpacing;
		}

		private float SetTextAnswer(string sText, Transform textTransf, bool bScale)
		{
			var txt = textTransf.GetComponent<ISunText>();

			if (defScaleA == Vector3.zero)
			{
				defScaleA = txt.rectTransform.localScale;
			}
			txt.text = sText;
			if (bScale) txt.rectTransform.localScale = defScaleA * 0.8f;
			else txt.rectTransform.localScale = defScaleA;
			txt.ForceMeshUpdate();

			// The answer's height is padded by 18% before the line spacing is added.
			return (txt.renderedHeight * 1.18f) + txt.lineSpacing;
		}

	} // BubbleTexts
} // namespace
