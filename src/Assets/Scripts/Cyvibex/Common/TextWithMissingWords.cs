/*
 * Shows a text whose bracketed words, written as [word], appear as colored gaps with a row of
 * letter tiles over each. CreateInstance copies the options, and InitArea sizes the area from the
 * parent's collider. CreateDescriptionTextMesh then builds everything in a fixed order:
 * ProcessMissingWords fills words and turns each gap into em-dashes, CreateDcrWordsObjs finds
 * those dash runs in the laid-out text to fill wordsPositions, and CreateDcrLetterObjs puts one
 * tile per letter at each position. words, wordsPositions and goDcrWords share one index per gap.
 * SetWordDescriptions scrolls a gap into view and fills its tiles, tagging them "item".
 */
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.Common
{
	using Cyvibex.Handlers;

	public class TextWithMissingWords : CyvibexController
    {
        /// <summary>
        /// Hidden words, upper-cased, in the order their gaps appear in the text.
        /// </summary>
        public string[] words;
		private GameObject[] goDcrWords;
		Vector3[] wordsPositions;
        private bool isScrollable;
        private ScrollingHandler scroller;
		private bool isShowWords;
		private bool isShowFirstLetter;
		private Vector3 wordsMeshPos = Vector3.zero;
		private float windowScrollAreaHeight;
		/// <summary>
		/// Y bounds of the visible band, compared with the world Y of letter tiles to decide
		/// scrolling.
		/// </summary>
		private float windowScrollAreaYpos_top;
		private float windowScrollAreaYpos_bottom;
		private Vector2 areaSize;
		private string bibleLinkColorStr = "#ffffffff";

		/// <summary>
		/// The default textColor equals Color.clear, which CreateDescriptionTextMesh replaces with
		/// defaultBlackColor. The flags must be stored before InitArea, because building the text
		/// and tiles reads them.
		/// </summary>
		public static TextWithMissingWords CreateInstance(Transform parentTrf, string text, bool isScrollable, float paddingX, Anchor textAlignment = Anchor.MiddleCenter, string bibleLinkColorStr = "#00ffffff", Color textColor = new Color(), bool isShowFirstLetter = false, bool isShowWords = false)
		{
			var go = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/BlankBackground"));
			var script = go.AddComponent<TextWithMissingWords>();
			script.gameObject.name = "TextWithMissingWords";
			script.transform.SetParent(parentTrf);
			script.isScrollable = isScrollable;
			script.bibleLinkColorStr = bibleLinkColorStr;
			script.isShowFirstLetter = isShowFirstLetter;
			script.isShowWords = isShowWords;
			script.InitArea(parentTrf, text, paddingX, textAlignment, textColor);

			return script;
		}

		void InitArea(Transform parentTrf, string text, float paddingX, Anchor textAlignment, Color textColor)
		{
			var parentAreaBc = parentTrf.GetComponent<BoxCollider>();
			// The parent needs a BoxCollider or, failing that, a BoxCollider2D; the 3D one wins
			// when both exist.
			areaSize = parentAreaBc == null ? parentTrf.GetComponent<BoxCollider2D>().size : (Vector2)parentAreaBc.size;

			var windowScrollAreaHeightBottom = areaSize.y;
			// Example: area height 600 and padding 20 give a 580-high visible band whose top is
			// the parent's Y plus 300 and whose bottom is 580 below that.
			windowScrollAreaHeight = areaSize.y - padding;

			gameObject.GetComponent<tk2dSlicedSprite>().dimensions = areaSize;
			gameObject.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 0);
			gameObject.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;
			transform.localPosition = new Vector3(0, windowScrollAreaHeightBottom * 0.5f, -1);

			windowScrollAreaYpos_top = (parentTrf.localPosition.y + (windowScrollAreaHeightBottom * 0.5f));
			windowScrollAreaYpos_bottom = windowScrollAreaYpos_top - windowScrollAreaHeight;

			CreateDescriptionTextMesh(text, windowScrollAreaHeight, paddingX, textAlignment, textColor);
		}

		void CreateDescriptionTextMesh(string text, float windowScrollAreaHeight, float paddingX, Anchor textAlignment, Color textColor)
		{
			// paddingX is a percentage of ScreenWidth: area width 800, paddingX 10 and ScreenWidth
			// 1080 leave 800 - 108 = 692 for the text.
			float areaTextWidth = areaSize.x - (paddingX * ScreenWidth / 100);
			var wordsTextMesh = UTextCreate.CreateUiTextGO(gameObject, "wordsMesh", true);
			wordsTextMesh.alignByGeometry = false;
			// isUc is true for any centered column and only picks horizontal alignment; isMc, true
			// for any middle row, drives the vertical offset further down.
			bool isUc = textAlignment == Anchor.UpperCenter || textAlignment == Anchor.MiddleCenter || textAlignment == Anchor.LowerCenter;
			bool isMc = textAlignment == Anchor.MiddleLeft || textAlignment == Anchor.MiddleCenter || textAlignment == Anchor.MiddleRight;
			wordsTextMesh.alignment = isUc ? TextAnchor.UpperCenter : TextAnchor.UpperLeft;
			wordsTextMesh.lineSpacing = defaultFontLineSpacing * 1.4f;
			wordsTextMesh.color = textColor == Color.clear ? defaultBlackColor : textColor;
			wordsTextMesh.Pivot = new Vector2(0.5f, 1);
			wordsTextMesh.TextContainerSize = new Vector2(areaTextWidth, 0);

			var fSize = 27;
			wordsTextMesh.FontSize(fSize);
			wordsTextMesh.TextLinkColor = bibleLinkColorStr;
			wordsTextMesh.NotBoxColliderForAllTextOnTextLink = true;
			wordsTextMesh.text = ProcessMissingWords(text, fSize);	

			// Forcing the mesh update makes preferredHeight and the character info read by
			// CreateDcrWordsObjs match the new text.
			wordsTextMesh.ForceMeshUpdate();
			var preferredHeightValue = wordsTextMesh.preferredHeight;
			
			Vector2 dimensions = Vector2.zero;
			float preferredHeight = 0;
			// When not scrollable, dimensions and preferredHeight stay zero, so the middle-row
			// centering below never applies.
			if (isScrollable)
			{
				dimensions = new Vector2(areaSize.x, windowScrollAreaHeight);
				preferredHeight = preferredHeightValue + padding;
			}

			//purposfully reset x position in case the container is wider
			//than the dimensions of the window..
			//.. in this case the text will be centered automatically 
			var localPos = wordsTextMesh.rectTransform.localPosition;
			localPos.x = 0;
			localPos.y = 0;
			float topYoffset = 0;
			if (isMc && preferredHeight < dimensions.y)
			{
				// Example: a window 580 high, text 200 high and padding 20 give -290 + 100 + 20 =
				// -170.
				topYoffset = -dimensions.y / 2 + preferredHeightValue / 2 + padding;
			}
			wordsTextMesh.rectTransform.localPosition = new Vector3(localPos.x, topYoffset, localPos.z);

			CreateDcrWordsObjs(wordsTextMesh, areaTextWidth, localPos.y);

			CreateDcrLetterObjs(fSize);

			if (isScrollable)
			{
				scroller = gameObject.AddComponent<ScrollingHelper>().SetScrollController(DirectionMode.Vertical, dimensions, true, true, padding); 
			}
		}

		private string ProcessMissingWords(string text, float fontSize)
		{
			string processedText = "";
			// Appending a space keeps a chunk after a final ']': for "a [b]" the split gives "a
			// [b" and " ", so words gets one slot instead of none.
			text = text.LastIndexOf("]") == text.Length - 1 ? text + " " : text; //на случай пропуска слова в конце предложения
			text = text.Replace("'", "");

			var chunks = text.Split(new char[] { ']' }, System.StringSplitOptions.RemoveEmptyEntries);
			words = new string[chunks.Length - 1];

			for (int i = 0; i < chunks.Length; i++)
			{
				if (i < chunks.Length - 1)
				{
					// The word is everything after the last '[' in the chunk.
					words[i] = chunks[i].Substring(chunks[i].LastIndexOf('[') + 1).ToUpperS();
				}

				if (i == 0)
				{
					processedText = chunks[i];
				}
				else
				{
					// Letters glued to the closing bracket are upper-cased up to the first
					// punctuation or separator, so "[b]s cat" continues as "S cat" while " cat"
					// stays unchanged.
					var charInxToUp = 0;
					var checkindElem = chunks[i];
					for (int ch = 0; ch < checkindElem.Length; ch++)
					{
						var c = checkindElem[ch];
						if (char.IsPunctuation(c) || char.IsSeparator(c))
						{
							break;
						}

						charInxToUp += 1;
					}

					processedText += "]";
					if (charInxToUp > 0)
					{
						processedText += chunks[i].Substring(0, charInxToUp).ToUpperS() + chunks[i].Substring(charInxToUp);
					}
					else
					{
						processedText += chunks[i];
					}
				}
			}

			// Each innermost [..] becomes one dashEm per character inside it, wrapped in a color
			// tag, so "[cat]" becomes three dashes.
			string pattern = @"\[[^\[\]]+?\]";
			return Regex.Replace(processedText, pattern, match =>
			{
				var withMark = match.Captures[0].Value.Replace("[", "").Replace("]", "");
				var wordLenth = "";
				for (int i = 0; i < withMark.Length; i++)
				{
					wordLenth += Utils.TextUtils.dashEm;
				}
				return UTextCreate.ColorOpenTag + "#00ff0000>" + wordLenth + UTextCreate.ColorCloseTag;
			});
		}

		/// <summary>
		/// Walks the laid-out characters; each maximal run of dashEm is one gap, assigned to the
		/// next word index in order.
		/// </summary>
		private void CreateDcrWordsObjs(ISunText wordsTextMesh, float areaTextWidth, float lposY = 0)
		{
			wordsPositions = new Vector3[words.Length];

			wordsTextMesh.SetCharsInfo();
			var characterInfo = wordsTextMesh.TextInfo.characterInfo;
			var wordInx = 0;
			int indFrom = -1;
			int indTo = -1;
			for (int i = 0; i < characterInfo.Length; i++)
			{
				if (indFrom == -1 && characterInfo[i].character == Utils.TextUtils.dashEm)
				{
					indFrom = i;
				}
				// A run is closed only by a later non-dash character; for a gap at the very end of
				// the text, the space added in ProcessMissingWords supplies it.
				if (indFrom != -1 && indTo == -1 && characterInfo[i].character != Utils.TextUtils.dashEm)
				{
					indTo = i - 1;
				}

				if (indTo != -1)
				{
					var wordBounds = wordsTextMesh.GetPhraseBounds(indFrom, indTo);
					// Y is the gap's vertical center above base lposY, lowered by 5% of the font
					// size; X starts at the gap's left edge and moves in by half the font size.
					wordsPositions[wordInx].y = lposY + wordBounds.center.y - wordsTextMesh.fontSize * 0.05f;
					wordsPositions[wordInx].x = wordsMeshPos.x + wordBounds.center.x - wordBounds.size.x / 2 + wordsTextMesh.fontSize / 2;
					wordsPositions[wordInx].z = -1.5f;

					wordInx += 1;
					indTo = -1;
					indFrom = -1;
				}
			}

		}

		/// <summary>
		/// All tiles go into one flat array, and counter advances by each word's length, so every
		/// word owns a contiguous slice: for "AB" and "CDE" there are 5 slots and the second word
		/// starts at slot 2.
		/// </summary>
		private void CreateDcrLetterObjs(float fontSize)
		{
			var prefLetter = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetter2");
			float fSizeLocal = fontSize;
			var letLength = 0;
			for (int i = 0; i < words.Length; i++)
			{
				letLength += words[i].Length;
			}
			var dletters = new GameObject[letLength]; //на случай если несколько слов, создаем заранее фиксированное количество объектов
			goDcrWords = new GameObject[words.Length];

			var col = ColorUtils.HexToColor("#f15a24");
			var counter = 0;
			for (int wi = 0; wi < words.Length; wi++)
			{
				goDcrWords[wi] = new GameObject("word_dcr");
				goDcrWords[wi].transform.SetParent(transform);
				goDcrWords[wi].transform.localPosition = wordsPositions[wi];

				int i = 0;
				for (i = 0; i < words[wi].Length; i++)
				{
					dletters[counter + i] = Instantiate(prefLetter);
					dletters[counter + i].GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(fSizeLocal, fSizeLocal);
					dletters[counter + i].transform.SetParent(goDcrWords[wi].transform);
					// Tiles are square at the font size and spaced one font size apart, so a
					// word's row is as wide as its letters.
					dletters[counter + i].transform.localPosition = new Vector3(fSizeLocal * i, 0, -0.5f);

					ISunText charMesh = UTextCreate.CreateUiTextGO(dletters[counter + i], "letMesh", true);
					charMesh.transf.localPosition = new Vector3(0, UTextCreate.isSTM ? 0 : 1, -0.5f); 
					charMesh.alignByGeometry = false;
					charMesh.verticalOverflow = VerticalWrapMode.Overflow;
					charMesh.horizontalOverflow = HorizontalWrapMode.Overflow;
					charMesh.TextContainerSize = dletters[counter + i].GetComponent<tk2dSlicedSprite>().dimensions * 1.2f;
					charMesh.color = col;
					charMesh.FontSize((int)fontSize);

					// isShowWords takes precedence; isShowFirstLetter shows only the first letter;
					// otherwise every tile shows "-".
					if (isShowWords)
					{
						charMesh.text = words[wi].Substring(i, 1);
					}
					else if (isShowFirstLetter)
					{
						if (i == 0)
						{
							charMesh.text = words[wi].Substring(i, 1);
						}
						else
						{
							charMesh.text = "-";
						}
					}
					else
					{
						charMesh.text = "-";

					}
				}
				counter += i;
			}
		}

		public void UpdateScroll()
		{
			if (scroller != null)
			{
				scroller.ScrollController();
			}
		}


		/// <summary>
		/// The first tile's height serves as the letter size. The word's band reaches a quarter
		/// tile below and half a tile above its Y, each widened by one percent of ScreenHeight. A
		/// band below the window moves the scroller up by the gap over 0.4 s: window bottom -300
		/// and band bottom -340 move it up 40. A band above the window moves it down the same way.
		/// </summary>
		public void SetWordDescriptions(int inxW, bool isLoadingResult)
		{
			tk2dBaseSprite[] dwlets = goDcrWords[inxW].GetComponentsInChildren<tk2dBaseSprite>();
			float lposY = goDcrWords[inxW].transform.position.y;

			float fSizeLocal = dwlets[0].GetComponent<tk2dSlicedSprite>().dimensions.y;

			float wordPY_local = lposY - (fSizeLocal / 4) - (ScreenHeight / 100) * 1;
			float wordPY_local_top = lposY + (fSizeLocal / 2) + (ScreenHeight / 100) * 1;

			//ПРОВЕРКА ПЕРЕД НАЧАЛОм И ЕСЛИ НАДО, СДВИГАЕМ ВИДИМАЯ ЧАСТЬ ВНИЗ ИЛИ ВВЕРХ
			var newLocPosition = scroller != null ? scroller.transform.position : Vector3.zero;
			if (scroller != null && wordPY_local < windowScrollAreaYpos_bottom)
			{
				float offset = windowScrollAreaYpos_bottom - wordPY_local;
				scroller.transform.DOMove(new Vector3(newLocPosition.x, newLocPosition.y + offset, newLocPosition.z), 0.4f);
			}
			else if (scroller != null && wordPY_local_top > windowScrollAreaYpos_top)
			{
				float offset = wordPY_local_top - windowScrollAreaYpos_top;
				scroller.transform.DOMove(new Vector3(newLocPosition.x, newLocPosition.y - offset, newLocPosition.z), 0.4f);
			}

			//эффект печати буквы
			if (isLoadingResult)
			{
				TypeLetters(inxW);
			}
			else
			{
				StartCoroutine(RunTypeLettersEffect(inxW));
			}

		}

		/// <summary>
		/// Clears the alpha of every tile's text, then writes each letter in the reveal color and
		/// tags the tile "item"; tile i takes character i of words[inxW].
		/// </summary>
		private void TypeLetters(int inxW)
		{
			var dwordletters = goDcrWords[inxW].GetComponentsInChildren<tk2dBaseSprite>();
			var col = dwordletters[0].GetComponentInChildren<ISunText>().color;
			col.a = 0;
			for (int i = 0; i < dwordletters.Length; i++)
			{
				dwordletters[i].GetComponentInChildren<ISunText>().color = col;
			}

			col = ColorUtils.HexToColor("#448294FF");
			for (int i = 0; i < dwordletters.Length; i++)
			{
				dwordletters[i].GetComponentInChildren<ISunText>().text = words[inxW].Substring(i, 1);
				dwordletters[i].GetComponentInChildren<ISunText>().color = col;
				dwordletters[i].tag = "item";
			}
		}

		/// <summary>
		/// With dur 0.14 there is one wait after hiding, two per letter (grow to double scale,
		/// shrink back) and a final one, so a 4-letter word takes 10 × 0.14 = 1.4 s before
		/// OnEndType.
		/// </summary>
		private IEnumerator RunTypeLettersEffect(int inxW)
		{
			if (OnStartType != null)
			{
				OnStartType();
			}


			float scaleDef = 1;
			float dur = 0.14f;
			var dwordletters = goDcrWords[inxW].GetComponentsInChildren<tk2dBaseSprite>();
			var col = dwordletters[0].GetComponentInChildren<ISunText>().color;
			col.a = 0;
			for (int i = 0; i < dwordletters.Length; i++)
			{
				dwordletters[i].GetComponentInChildren<ISunText>().color = col;
			}

			yield return new WaitForSeconds(dur);

			col = ColorUtils.HexToColor("#448294FF");
			for (int i = 0; i < dwordletters.Length; i++)
			{
				dwordletters[i].GetComponentInChildren<ISunText>().text = words[inxW].Substring(i, 1);
				dwordletters[i].GetComponentInChildren<ISunText>().color = col;
				dwordletters[i].tag = "item";
				scaleDef = dwordletters[i].GetComponentInChildren<ISunText>().transf.localScale.x;

				var trTmesh = dwordletters[i].GetComponentInChildren<ISunText>().rectTransform;
				trTmesh.DOScale(new Vector3(scaleDef * 2, scaleDef * 2, scaleDef * 2), dur);
				yield return new WaitForSeconds(dur);
				trTmesh.DOScale(new Vector3(scaleDef, scaleDef, scaleDef), dur);
				yield return new WaitForSeconds(dur);
			}
			yield return new WaitForSeconds(dur);

			if (OnEndType != null)
			{
				OnEndType();
			}
		}

		Action OnStartType;
		Action OnEndType;
		public void SubscribOnStartTypeEffect(Action callback)
		{
			OnStartType = callback;
		}
		/// <summary>
		/// Null is ignored here, so once set the end callback cannot be cleared, unlike the start
		/// callback.
		/// </summary>
		public void SubscribOnEndTypeEffect(Action callback)
		{
			if (callback != null)
			{
				OnEndType = callback;
			}
		}

		/// <summary>
		/// The first pass returns when some unrevealed word already lies fully inside the window,
		/// using word 0's tile height for every word. Otherwise the second pass scrolls the first
		/// unrevealed word into view.
		/// </summary>
		public void SetWordDescrPositionInVisibleArea()
		{
			//ПРОВЕРКА И ЕСЛИ НАДО, СДВИГАЕМ ВИДИМАЯ ЧАСТЬ ВНИЗ ИЛИ ВВЕРХ
			if (scroller == null)
			{
				return;
			}
			tk2dBaseSprite[] dwlets;
			float wordPY_local;
			float wordPY_local_top;
			float fSizeLocal = 0;
			for (int wi = 0; wi < goDcrWords.Length; wi++)
			{
				dwlets = goDcrWords[wi].GetComponentsInChildren<tk2dBaseSprite>();
				float lposY = goDcrWords[wi].transform.position.y;
				if (wi == 0)
					fSizeLocal = dwlets[0].GetComponent<tk2dSlicedSprite>().dimensions.y;
				wordPY_local = lposY - (fSizeLocal / 4) - (ScreenHeight / 100) * 1;
				wordPY_local_top = lposY + (fSizeLocal / 2) + (ScreenHeight / 100) * 1;
				// Tag "item" marks a word already revealed by TypeLetters or RunTypeLettersEffect.
				if (wordPY_local > windowScrollAreaYpos_bottom && wordPY_local_top < windowScrollAreaYpos_top && dwlets[0].tag != "item")
				{
					return;
				}
			}

			for (int wi = 0; wi < goDcrWords.Length; wi++)
			{
				dwlets = goDcrWords[wi].GetComponentsInChildren<tk2dBaseSprite>();
				float lposY = goDcrWords[wi].transform.position.y;
				if (dwlets[0].tag != "item")
				{
					wordPY_local = lposY - (fSizeLocal / 4) - (ScreenHeight / 100) * 1;
					wordPY_local_top = lposY + (fSizeLocal / 2) + (ScreenHeight / 100) * 1;
					var newLocPosition = scroller.transform.position;

					if (wordPY_local < windowScrollAreaYpos_bottom)
					{
						float offset = windowScrollAreaYpos_bottom - wordPY_local;
						scroller.transform.DOMove(new Vector3(newLocPosition.x, newLocPosition.y + offset, newLocPosition.z), 0.4f);
						return;
					}
					else if (wordPY_local_top > windowScrollAreaYpos_top)
					{
						float offset = wordPY_local_top - windowScrollAreaYpos_top;
						scroller.transform.DOMove(new Vector3(newLocPosition.x, newLocPosition.y - offset, newLocPosition.z), 0.4f);
						return;
					}
					else
					{
						break;
					}
				}
			}
		}
	}

}
