/*
 * Builds a vertically scrolling text panel from a marked-up string and lets the user select words
 * on it with coloured highlight sprites. Create stores the settings and calls
 * CreateTextViewerObject, which makes the background panel, lays out text blocks, images and Spine
 * items through CreateContent, and then attaches a ScrollingHelper sized to the result.
 * CreateContent fills paragraphsList through AddParagraph, recording for each body paragraph its
 * word character ranges, per-line word bounds and verse ranges. The owner must call
 * UpdateTextViewer every frame; it drives scrolling, Spine tap animations and tap, hold, drag and
 * double-click selection. Selection state (paragraphToMark, markFrom, markTo, isSelect) is shared
 * by UpdateTextViewer, SelectWords, UpdateMarks, AddMark and Search, and markColor is static, so
 * it is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Cyvibex.TaskScripts.Common;
using Spine.Unity;
using Spine;
using Cyvibex.Utils;

namespace Cyvibex
{

	class TextViewer : CyvibexController
	{
        /// <summary>
        /// Bit flags that can be combined; DefaultBible is WithSpaces | ConvertToSuperscript |
        /// SelectVerses (value 7). ConvertToSuperscript only affects layout, so changing it after
        /// Create has no effect on text already built. WithSpaces widens each mark by one
        /// character, SelectVerses makes a double-click select a whole verse, and MultiSearch keeps
        /// existing marks when new ones are drawn.
        /// </summary>
        [Flags]public enum Flag
        {
            None                  = 0,
            WithSpaces            = 1,
            ConvertToSuperscript  = 1 << 1,
            SelectVerses          = 1 << 2,
            DefaultBible          = WithSpaces | ConvertToSuperscript | SelectVerses,
            DisableSelection      = 1 << 3,
            HideSlider            = 1 << 4,
            MultiSearch           = 1 << 5,
        }


		/// <summary>
		/// Animation settings for one Spine item, parsed from additionalData. After layout,
		/// spineName is replaced with the item's "contentItem..." object name so the tap handler
		/// can find it by collider name.
		/// </summary>
		struct animNames {
			public string spineName;
			public string onIdle;
			public string onTap;
		}

		private Flag                            _flags = Flag.DefaultBible;

		private UnityEngine.Transform           _tr;
		private tk2dSlicedSprite                sprite;
		private ScrollingHelper                 scrollingHelper;

		private List<Paragraph>                 paragraphsList = new List<Paragraph>();
		private List<ISunText>                  headersList = new List<ISunText>();

		private UnityEngine.Vector2             _viewSize;
		private UnityEngine.Vector2             _contentSize;
        private UnityEngine.Vector2				_contentExtends;
		private float                           _contentWidth;
		private float                           _fontSizeMultiplyer = 1;
		private List<animNames>                 _spineAnimationNames = new List<animNames> ();

		private bool                            isArial = true;
		private bool                            enableScrolling = true;

		/// <summary>
		/// markColor is static, so the colour picked by the latest SelectWords call on any instance
		/// is used for the next marks drawn by every instance.
		/// </summary>
		private static UnityEngine.Color        defColor = ColorUtils.HexToColor ("FFE699");
		private static UnityEngine.Color		markColor = defColor;
		private UnityEngine.Color               definedMarkColor;

		/// <summary>
		/// Seconds a press on a word must be held before dragging starts marking.
		/// </summary>
		private static readonly float           markSensetivityTime = 0.55f;

		public              bool                didScrolling;
		private             bool                doMarking;
		private             bool                tapOnParagraph;
		private             float               tapTime;

		/// <summary>
		/// Selection state written by UpdateTextViewer and Search and read by SelectWords,
		/// UpdateMarks and AddMark. markFrom and markTo are word indices into
		/// paragraphToMark.words, and markTo is -1 until a drag reaches a word. isSelect decides
		/// whether the range is selected or deselected.
		/// </summary>
		private             Paragraph           paragraphToMark;
		private             int                 markFrom;
		private             int                 markTo;
		private             bool                isSelect = true;

		/// <summary>
		/// Search words that the last Search could not place, each followed by ';'.
		/// </summary>
		string                                  missingWords = String.Empty;


        public Flag  Flags { get { return _flags; } set { _flags = value; } }
		/// <summary>
		/// The getter returns 0 before the scroller exists. The setter animates to the target over
		/// 0.2 s instead of jumping.
		/// </summary>
		public float ScrollPosition { get { return scrollingHelper != null ? scrollingHelper.Position.y : 0f; } set { if (scrollingHelper != null) scrollingHelper.AnimToPos(new UnityEngine.Vector2(0, value), 0.2f);}}
        /// <summary>
        /// Moves the scroller at once, with no animation.
        /// </summary>
        public float SetScrollPos { set { scrollingHelper.Position = new UnityEngine.Vector2(0, value); } }
		public UnityEngine.Vector2 ViewSize { get { return _viewSize; } }
        public UnityEngine.Vector2 ContenSize { get { return _contentSize; } }
		public List<Paragraph> ParagraphsList { get { return paragraphsList; } }
		public List<ISunText> HeadersList { get { return headersList; } }
		/// <summary>
		/// Used by SelectWords when no explicit colour is passed; an all-zero colour falls back to
		/// defColor.
		/// </summary>
		public UnityEngine.Color MarkColor { set { definedMarkColor = value; } }
		public UnityEngine.Vector2 SliderConstraints { set { if (scrollingHelper != null) scrollingHelper.SliderConstraints = value; } }

		/// <summary>
		/// Has no effect until CreateTextViewerObject has added the scroller.
		/// </summary>
		public void SubscribeOnBottomReached(Action callback) {
			if (scrollingHelper != null)
				scrollingHelper.Handler.SubscribeOnScrollToBottom (callback);
		}

		/// <summary>
		/// Paragraph is a struct, but its three lists are references, so the returned copy and the
		/// stored entry share them. Callers fill words and verses through the copy. id is the list
		/// index at insertion. The "contentItem" name prefix is what the raycast filter in
		/// UpdateTextViewer looks for.
		/// </summary>
		private Paragraph AddParagraph(ParagraphType type, UnityEngine.GameObject o) {
			Paragraph p;
			p.words = new List<ParagraphWord>();
			p.markSelections = new List<Mark>();
			p.verses = new List<ParagraphVerse>();
			p.type = type;
			p.obj = o;
			p.id = paragraphsList.Count;

            p.obj.name = "contentItem" + p.id + "_" + type;

			paragraphsList.Add(p);

			return p;
		}

        /// <summary>
        /// Factory that builds the viewer under pTrfm at lPos and lays out text at once. Passing
        /// createColliders false also sets DisableSelection.
        /// </summary>
        public static TextViewer Create(UnityEngine.Transform pTrfm, UnityEngine.Vector3 lPos, UnityEngine.Vector2 viewSize, string text, float contentWidth = 0, 
			UnityEngine.GameObject[] items = null, UnityEngine.Vector2 contenExtends = default(UnityEngine.Vector2), Flag flags = Flag.DefaultBible, float fontSizeMultiplyer = 1, 
			UnityEngine.Color bgColor = default(UnityEngine.Color), UnityEngine.Color fontColor = default(UnityEngine.Color), 
			bool createColliders = true, string additionalData = "")
		{
			UnityEngine.GameObject tvObject = new UnityEngine.GameObject ("TextViewer");
			tvObject.transform.SetParent (pTrfm);

			TextViewer tv = tvObject.AddComponent<TextViewer> ();
            tv._flags = flags;
            if (!createColliders)
                tv._flags |= Flag.DisableSelection;
            tv._viewSize = viewSize;
            // A width of 0 or less means viewSize.x minus three paddings.
            tv._contentWidth = contentWidth > 0 ? contentWidth : viewSize.x - 3f * padding;
            tv._contentExtends = contenExtends;
            // Example: a multiplier of 3 becomes 2, and 0.2 becomes 0.5.
            tv._fontSizeMultiplyer = UnityEngine.Mathf.Clamp (fontSizeMultiplyer, 0.5f, 2f);

			// When the first entry is "spine", each following entry is "name;idle;tap", and
			// missing parts become empty strings. Example: "HERO;wave" gives spineName HERO,
			// onIdle wave and onTap "". Names are matched against the upper-cased item keys in
			// CreateContent, so they must be upper case to match.
			string [] an = additionalData.Split (new[] { TextUtils.spaceNewLine }, StringSplitOptions.RemoveEmptyEntries);
			if (an.Length > 0 && an[0] == "spine") {
				for (int n = 1; n < an.Length; n++) {
					animNames a;
					string [] strArray = an [n].Split (';');
					a.spineName = (strArray != null && strArray [0] != null) ? strArray [0] : "";
					a.onIdle = (strArray != null && strArray.Length > 1 && strArray [1] != null) ? strArray [1] : "";
					a.onTap = (strArray != null && strArray.Length > 2 && strArray [2] != null) ? strArray [2] : "";

					tv._spineAnimationNames.Add (a);
				}
			}


			tv.CreateTextViewerObject (lPos, text, items, bgColor, fontColor, createColliders);

			return tv;
		}

		/// <summary>
		/// Content is parented to the background sprite, so the scroller moves it by moving the
		/// sprite's children. The content is measured before the scroller is added because
		/// UpdateContentSize needs the final size.
		/// </summary>
		void CreateTextViewerObject(UnityEngine.Vector3 lPos, string text, UnityEngine.GameObject[] items, UnityEngine.Color bgColor, UnityEngine.Color fontColor, bool createColliders) 
		{
			_tr = transform;
			_tr.localPosition = lPos;

			sprite = TaskUtils.CreatePanel(_tr, new UnityEngine.Vector3(0, _viewSize.y / 2, -51f), _viewSize, 0.1f, CyvibexColors.ShadeWhite, 0, CyvibexColors.Red).
				GetComponent<tk2dSlicedSprite> ();
			sprite.anchor = tk2dBaseSprite.Anchor.UpperCenter;
            // An all-zero colour (the parameter default) selects the built-in background colour.
            sprite.color = bgColor != default(UnityEngine.Color)? bgColor : ColorUtils.HexToColor("FCF9F2");
			sprite.name = "tr_background";
            sprite.gameObject.AddComponent<UnityEngine.Canvas>().overrideSorting = true;

			_contentSize = CreateContent(sprite.transform, text, items, fontColor, createColliders);
			// When content is shorter than the view, the scroller is still created, but
			// UpdateTextViewer never calls its update.
			if (_contentSize.y < _viewSize.y)
				enableScrolling = false;

			scrollingHelper = sprite.gameObject.AddComponent<ScrollingHelper>();
			scrollingHelper.SetScrollController(DirectionMode.Vertical, _viewSize, true, true, 2f * padding, 0f, null, false, false, default(UnityEngine.Color));
			scrollingHelper.UpdateContentSize(_contentSize, false, 0f, 0f);

            // UpdateTextViewer applies this flag again on every frame it scrolls.
            if (_flags.HasFlag(Flag.HideSlider))
                scrollingHelper.ShowSlider = false;
		}

		/// <summary>
		/// The string is split into blocks on TextUtils.spaceNewLine, with empty blocks dropped,
		/// and the blocks are laid out top to bottom. A "[KEY]" block is an item; '&gt;' at the
		/// start centres short text, '&lt;' at the start aligns left, and '&gt;' at the end aligns
		/// right. A '#' prefix makes a larger header and a '*' prefix a smaller header, "~HEX~"
		/// sets a colour, and "{...}" keeps its spaces unbroken and its digits plain. yPos goes
		/// down from the top while contentSize.y grows; their starting offsets differ by
		/// _contentExtends.x.
		/// </summary>
		UnityEngine.Vector2 CreateContent(UnityEngine.Transform pTrfm, string s, UnityEngine.GameObject[] items, UnityEngine.Color fontColor, bool createColliders) {
			float fontSize = 26f * _fontSizeMultiplyer;

			UnityEngine.Vector2 contentSize = new UnityEngine.Vector2 (_viewSize.x, 0);
			float yPos = -2f * padding - _contentExtends.x;

			string[] words = s.Split (new[] { TextUtils.spaceNewLine }, StringSplitOptions.RemoveEmptyEntries);

			contentSize.y += padding;
			yPos -= padding;

			for (int w = 0; w < words.Length; w++) {
				// The item branch runs only when items were supplied; otherwise a bracketed block
				// is laid out as text.
				if (words[w].Contains ("[") && items != null) { // images
					words [w] = words [w].Replace ("[", "").Replace ("]", "");
					// Items are matched by exact GameObject name against the upper-cased key, so
					// "[hero]" finds an item named "HERO".
					string key = words [w].Trim ().ToUpperInvariant();
					bool isKeyExisted = false; 
					for (int i = 0; i < items.Length; i++) {
						if (items [i].name == key) {
							isKeyExisted = true;
							yPos -= 2f * padding;
							contentSize.y += 2f * padding;

							UnityEngine.BoxCollider2D bc;

							ParagraphType type = ParagraphType.Image;
							SkeletonAnimation sa = items [i].GetComponent<SkeletonAnimation> ();
							int a = -1;
							if (sa != null) {
								bc = items [i].GetComponentInChildren<UnityEngine.BoxCollider2D> ();
								if (bc == null) {
									bc = items [i].AddComponent<UnityEngine.BoxCollider2D> ();
									bc.size = items [i].GetComponent<UnityEngine.MeshFilter> ().mesh.bounds.size;
								}

								// Example: a collider 20 wide with a content width of 10 scales
								// the item to 0.5.
								if (bc.size.x > _contentWidth) {
									items [i].transform.localScale = UnityEngine.Vector3.one * _contentWidth / bc.size.x;
								}
								if (items [i].transform.localScale.x == 0) {
									items [i].transform.localScale = UnityEngine.Vector3.one;
								}

								a = _spineAnimationNames.FindIndex (item => item.spineName == key);
								// Plays the configured idle animation looped on track 0, or the
								// skeleton's own AnimationName if none is set.
								sa.state.SetAnimation(0, (a >= 0 && _spineAnimationNames[a].onIdle != "") ? _spineAnimationNames[a].onIdle : sa.AnimationName, true);
								sa.timeScale = 1f;
								sa.loop = true;

								type = ParagraphType.Spine;
							} else {
								bc = items [i].GetComponent<UnityEngine.BoxCollider2D> ();
								if (bc == null) {
									bc = items [i].AddComponent<UnityEngine.BoxCollider2D> ();
									bc.size = items [i].GetComponent<UnityEngine.MeshRenderer> ().bounds.size;
								}
							}

							items [i].transform.SetParent (pTrfm);

                        	// The centre sits half the collider height below yPos, so the item's
                        	// top edge lines up with yPos.
                        	items[i].transform.localPosition = new UnityEngine.Vector3(0, yPos - bc.size.y / 2f, -0.5f);
							yPos -= bc.size.y + padding;
							contentSize.y += bc.size.y + padding;

							var p = AddParagraph (type, items [i]);
							var n = p.obj.name;

							// Replaces the key with the paragraph object name, because taps look
							// up the animation by collider name.
							if (sa != null && a >= 0) {
								var an = _spineAnimationNames [a];
								an.spineName = n;
								_spineAnimationNames [a] = an;
							}

							break;
						}	
					}

					// The brackets were already stripped from words[w], so repeating this index
					// sends the unknown key through the text branch, and it is printed as plain
					// text.
					if (!isKeyExisted)
						w--;
				} else {
					// Each text block gets a gap of 1.8·padding·multiplier above it.
					contentSize.y += 1.8f * padding * _fontSizeMultiplyer;
					yPos -= 1.8f * padding * _fontSizeMultiplyer;
					// After the split drops empty entries, an empty block can only come from "[]"
					// with no matching item; it adds extra space and creates no text.
					if (words [w] == "") {
						contentSize.y += 1.2f * padding * _fontSizeMultiplyer;
						yPos -= 1.2f * padding * _fontSizeMultiplyer;
					} else {
						bool bold = false;
						ISunText t = UTextCreate.CreateUiTextGO (pTrfm.gameObject, "Text", false);
						t.NotBoxColliderForAllTextOnTextLink = true;
						t.TextContainerSize = new UnityEngine.Vector2 (_contentWidth, 60);
						t.Pivot = new UnityEngine.Vector2 (0.5f,1);

						bool isAlignmentChanged = false;

						// Example: ">Title" is centred because it has fewer than 150 non-space
						// characters. A longer block is aligned left, and the marker is removed
						// either way.
						if (words[w][0] == '>') {
							t.alignment = words [w].Replace (" ", "").Length < 150 ? UnityEngine.TextAnchor.UpperCenter : UnityEngine.TextAnchor.UpperLeft;
							words [w] = words [w].Remove (0, 1);

							isAlignmentChanged = true;
						} else if (words[w][0] == '<') {
							t.alignment = UnityEngine.TextAnchor.UpperLeft;
							words [w] = words [w].Remove (0, 1);

							isAlignmentChanged = true;
						} else if (words[w][words[w].Length - 1] == '>') {
							t.alignment = UnityEngine.TextAnchor.UpperRight;
							words [w] = words [w].Remove (words [w].Length - 1, 1);

							isAlignmentChanged = true;
						} else {
							t.alignment = UnityEngine.TextAnchor.UpperLeft;
						}

						// Counts up to five leading '#' characters. Example: "### Psalm" gives
						// level 3, a font size of 26·multiplier + 6, and centring unless an
						// alignment marker was given. Every '#' in the block is removed, not only
						// the leading ones.
						if (words [w] [0] == '#') {
							int hLvl = 0;
							for (int i = 0; i < UnityEngine.Mathf.Clamp (words [w].Length, 1, 5); i++) {
								if (words [w] [i] != '#')
									break;
								
								hLvl++;
							}

							// Headers are bold, so they get no collider and no paragraph entry,
							// and they cannot be selected or searched.
							if (hLvl >= 3 && !isAlignmentChanged)
								t.alignment = UnityEngine.TextAnchor.UpperCenter;

							bold = true;
							words [w] = words [w].Replace ("#", "").Trim ();
							t.FontSize (fontSize + 2 * hLvl);
							t.lineSpacing = customFontLineSpacing;
							t.gameObj.name = "header" + hLvl + "_" + paragraphsList.Count;

							headersList.Add (t);

						} else if (words [w] [0] == '*') {
							int hLvl = 0;
							for (int i = 0; i < UnityEngine.Mathf.Clamp (words [w].Length, 1, 5); i++) {
								if (words [w] [i] != '*')
									break;
								hLvl++;
							}
							bold = true;
							words [w] = words [w].Replace ("*", "").Trim ();
							t.FontSize (fontSize - hLvl);
							t.lineSpacing = customFontLineSpacing;
							t.gameObj.name = "header" + hLvl + "_" + paragraphsList.Count;

							headersList.Add (t);
						
						} else {
							if(isArial)
								t.SetFont ("Arial.ttf");

							t.FontSize (fontSize);
                            t.lineSpacing = isArial ? 1.5f : defaultFontLineSpacing;
							words[w] = TypographTextProc (words[w]);

							bool parasing = false;
							char[] mt = words [w].ToCharArray ();
							int mtLen = mt.Length;
							StringBuilder strippedWord = new StringBuilder (mtLen);

							// Braces are dropped from the output. Inside braces, spaces become the
							// no-break character. Outside braces, with ConvertToSuperscript set,
							// digits become superscript digits, and a dash or colon that follows a
							// superscript digit becomes the superscript form. Example: "3:16"
							// becomes superscript 3, colon, 1, 6.
							for (int i = 0; i < mtLen; i++) {
								if (mt [i] == '{') {
									parasing = true;
								} else if (mt [i] == '}') {
									parasing = false;
								}	else {
									bool superDigit = false;
									if (parasing && mt [i] == ' ') {
										mt [i] = TextUtils.spaceNoBreake;
									} else if (_flags.HasFlag (Flag.ConvertToSuperscript) && !parasing && (Char.IsDigit(mt [i]))) {
										mt [i] = TextUtils.ToSuperscriptDigit (mt [i]);
										superDigit = true;
									} else if (_flags.HasFlag (Flag.ConvertToSuperscript) && !parasing && i > 0 && TextUtils.IsHyphenDashMark(mt [i]) && TextUtils.IsSuperscriptDigit(mt [i-1])) {
										mt [i] = TextUtils.superscriptMinus;
									} else if(_flags.HasFlag (Flag.ConvertToSuperscript) && !parasing && i > 0 && mt [i] == ':' && TextUtils.IsSuperscriptDigit(mt [i-1])) {
										mt [i] = TextUtils.superscriptColon;
									}

									if (!superDigit || !(TextUtils.IsSpaceMark(mt[i])))
										strippedWord.Append (mt [i]);
								}
							}
							words[w] = strippedWord.ToString ();
						}

						UnityEngine.Color wordColor = new UnityEngine.Color ();
						// A "~RRGGBB~" prefix sets this block's colour and is removed. A closing
						// '~' is expected after the first character.
						if(words[w][0] == '~')
						{
							int tagEnd = words [w].IndexOf('~', 1);
							string s2 = words [w].Substring (1, tagEnd - 1);
							words[w] = words[w].Remove(0, tagEnd+1);
							wordColor = ColorUtils.HexToColor(s2);
						}


                        t.text = words[w];

						// A bold line that fills at least 95% of the width is forced to left
						// alignment, which overrides centring.
						if(t.preferredWidth >= 0.95f * _contentWidth && bold)
							t.alignment = UnityEngine.TextAnchor.UpperLeft;
                        
						// Colour priority: the block's ~tag~, then the fontColor argument, then
						// the default text colour; an all-zero colour counts as unset.
						t.color = wordColor != new UnityEngine.Color () ? wordColor : (fontColor != new UnityEngine.Color () ? fontColor : ColorUtils.cyvibexColors[CyvibexColors.TextDefault]);
                        t.transf.localPosition = new UnityEngine.Vector3(0, yPos, -0.5f);

                        // The container height is 60 until the text is set, and then it becomes
                        // the measured height.
                        t.TextContainerSize = new UnityEngine.Vector2(_contentWidth, t.preferredHeight);

						// WORDS

						if (!bold) {
							if (createColliders) {
								UnityEngine.BoxCollider2D bc = t.gameObj.AddComponent<UnityEngine.BoxCollider2D> ();
								// The size is divided by the object's scale to give local units.
								// The offset moves the box down by half its height because the
								// pivot is at the top.
								bc.size = t.TextContainerSize / t.gameObj.transform.localScale.y;
								bc.offset = new UnityEngine.Vector3 (0, -bc.size.y / 2f, 0);
							}

							var p = AddParagraph(ParagraphType.Text, t.gameObj);
							List<ParagraphWord> wordPositions = p.words;
							List<ParagraphVerse> versePositions = p.verses;

							// Walks the text one character at a time, and wordNum is the character
							// index. A word ends at a separator or the last character and records
							// startIdx, endIdx and bounds. A word that wraps onto a new line is
							// split into one bounds entry per line. A digit that follows a space
							// or newline starts a new verse, so any number after a space counts as
							// a verse start.
							int start = 0;
							int wordNum = 0;
							bool isSpaceContinue = false;
							ParagraphWord wp = new ParagraphWord();
							wp.boundsList = new List<UnityEngine.Bounds> ();

							ParagraphVerse vp = new ParagraphVerse();

							float curYpos = t.GetPhraseBounds (0, 0).center.y;
							char bufPrevChar = '\0';
							foreach (char c in words[w]) {
								float newYpos = t.GetPhraseBounds (wordNum, wordNum).center.y;

								// Example: for "In the", at index 2 (the space) word 0 gets
								// startIdx 0, endIdx 1 and the bounds of characters 0 to 2.
								// isSpaceContinue stops a run of separators from adding empty
								// words.
								if ((Char.IsSeparator (c) || wordNum == words[w].Length-1) && !isSpaceContinue) {
									isSpaceContinue = true;

									if (wp.boundsList.Count == 0)
										wp.startIdx = start;
									wp.endIdx = wordNum - 1;
									wp.boundsList.Add (t.GetPhraseBounds (start, wordNum));
									// Adding the struct stores a copy, so a new bounds list is
									// made at once. Without it, the next word would share this
									// word's list.
									wordPositions.Add (wp);
									wp.boundsList = new List<UnityEngine.Bounds> ();
								} else if (curYpos != newYpos && !Char.IsSeparator(bufPrevChar)) {
									if (wp.boundsList.Count == 0)
										wp.startIdx = start;									
									wp.boundsList.Add (t.GetPhraseBounds (start, wordNum-1));
									start = wordNum;
								}
								if (!Char.IsSeparator(c) && isSpaceContinue) {
									start = wordNum;
									isSpaceContinue = false;
								}
								if((TextUtils.IsSuperscriptDigit(c) || Char.IsDigit(c))) {
									// The open verse ends at the last recorded word, and the next
									// verse starts at the next word index.
									if (bufPrevChar == ' ' || bufPrevChar == '\n') {
										vp.endIdx = wordPositions.Count-1;
										versePositions.Add (vp);

										vp.startIdx = wordPositions.Count;
									}
								}
									
								wordNum++;
								curYpos = newYpos;
								bufPrevChar = c;
							}

							// Closes the last verse with all the remaining words.
							vp.endIdx = wordPositions.Count-1;
							versePositions.Add (vp);
							
							// Body paragraphs get 2·padding·multiplier more space below them;
							// headers do not.
							contentSize.y += padding * 2f * _fontSizeMultiplyer;
							yPos -= padding * 2f * _fontSizeMultiplyer;
						}

						contentSize.y += t.preferredHeight;
						yPos -= t.preferredHeight;


					}
				}
			}
			// _contentExtends.y adds empty space at the bottom, and _contentExtends.x pushes the
			// content down at the top.
			contentSize.y += _contentExtends.y;

			return contentSize;
		}

		/// <summary>
		/// Only the panel and the scroller's view size change; the content is not laid out again,
		/// and the width stays as it was. The sprite dimensions are given at ten times the view
		/// size.
		/// </summary>
		public void Resize(UnityEngine.Vector2 size) {
			if (sprite != null) {
				_viewSize = size;
				sprite.dimensions = size * 10f;

				scrollingHelper.UpdateViewSize (_viewSize);
			}
		}

		/// <summary>
		/// The string is trimmed, and its first and last characters are copied unchanged. In
		/// between: a no-break space before a digit becomes a plain space, a space after a digit
		/// becomes a no-break space, and Chinese punctuation is followed by a hair space. Short
		/// function words are then tied to the next word, and a right single quote between word
		/// characters becomes a modifier-letter apostrophe.
		/// </summary>
		public static string TypographTextProc(string t) {
			t = t.Trim ();
			int tLen = t.Length;

			StringBuilder str = new StringBuilder (tLen);
			if (tLen > 0) {
				str.Append (t [0]); // first symbol
				for (int i = 1; i < tLen - 1; i++) {
					if(t[i] == TextUtils.spaceNoBreake && Char.IsDigit(t[i+1])) {
						str.Append (TextUtils.spaceChar);
						continue;
					}

					if ((TextUtils.IsSuperscriptDigit (t [i - 1]) || Char.IsDigit (t [i - 1])) && TextUtils.IsSpaceMark (t [i])) {
						str.Append (TextUtils.spaceNoBreake);
						continue;
					}

					if(TextUtils.IsChinesePunctuation(t[i])) {
						str.Append (t[i]).Append (TextUtils.spaceHair);
						continue;
					}

					str.Append (t [i]);
				}
				str.Append (t [tLen-1]); // last symbol
			}

			string s = str.ToString();
			string pattern = String.Empty;

			// Only the "ru" and "ua" language settings have a list of short words; other languages
			// skip this step.
			switch (Cyvibex.Common.Settings.Language) {
				case "ru":
					pattern = @"(\W|^)(а|без|безо|в|во|вне|да|для|до|ее|её|ещё|еще|и|или|из|изо|или|их|за|к|как|ко|меж|между|на|над|надо|не|ни|но|о|об|обо|от|ото|перед|передо|по|под|подо|пред|предо|при|про|около|с|сквозь|со|то|там|у|уж|что|через|я)\u0020" ;
					break;
				case "ua":
				pattern = @"(\W|^)(а|без|в|від|во|вне|да|для|до|ее|и|i|или|из|изо|или|их|з|за|к|как|ко|коло|край|крім|між|місто|на|не|ни|ніж|но|о|об|обо|от|ото|по|під|при|про|с|со|то|та|там|те|ті|у|уж|що|як|ці|це|через)\u0020" ;
					break;
				default:
					break;
			}
			if (pattern != String.Empty) {
				// The match includes the preceding non-word character or the start of the string.
				// Its trailing space is swapped for a no-break space, so "в доме" becomes "в", a
				// no-break space and "доме", and the short word cannot end a line.
				s = Regex.Replace (s, pattern, m => (m.Captures [0].Value.TrimEnd (' ') + TextUtils.spaceNoBreake), RegexOptions.IgnoreCase);
			}

			pattern = @"\w" + TextUtils.quotationRightSinglePaw.ToString() + @"\w";
			s = Regex.Replace (s, pattern, m => (m.Captures [0].Value.Replace (TextUtils.quotationRightSinglePaw.ToString (), TextUtils.apostropheModLetter.ToString())));

			return s.ToString ();
		}

		/// <summary>
		/// Call once per frame. The scroller is updated only while scrolling is enabled and no
		/// marking is in progress. A press on a word starts a possible selection, holding it past
		/// markSensetivityTime starts marking, dragging extends a temporary selection, and
		/// releasing makes it permanent. Returns whether the content scrolled this frame.
		/// </summary>
		public bool UpdateTextViewer() {
            if (enableScrolling && scrollingHelper != null && !doMarking)
            {
                didScrolling = scrollingHelper.UpdateScrolling();
                // Any scroll cancels a pending tap, so a drag that scrolls never turns into
                // marking.
                tapOnParagraph = tapOnParagraph && !didScrolling;

                if (_flags.HasFlag(Flag.HideSlider))
                    scrollingHelper.ShowSlider = false;
                else
                    scrollingHelper.ShowSlider = true;
            }

			if (InputS.GetMouseButtonDown (0)) {
				UnityEngine.Vector2 rayOrigin = mainCamera.ScreenToWorldPoint (InputS.mousePosition);
				UnityEngine.RaycastHit2D hit2d = UnityEngine.Physics2D.Raycast (rayOrigin, UnityEngine.Vector2.zero);

				if (hit2d.collider != null && hit2d.collider.name.Contains("contentItem")) {
					// paragraphToMark is a struct copy of the entry, but it shares that entry's
					// lists. If no entry matches, it is the default value, with null lists.
					paragraphToMark = paragraphsList.Find (n => n.obj == hit2d.collider.gameObject);

					// Spine taps clear the tracks, play the tap animation once on track 1, and
					// return to the looped idle animation when it completes. The animation entry
					// is found by collider name, which is why spineName was renamed during layout.
					if (paragraphToMark.type == ParagraphType.Spine && _spineAnimationNames.Count > 0) {
						SkeletonAnimation sa = paragraphToMark.obj.GetComponent<SkeletonAnimation> ();
						var an = _spineAnimationNames.Find (item => item.spineName == hit2d.collider.name);
						sa.state.ClearTracks ();
						sa.state.SetAnimation (1, (an.onTap != "") ? an.onTap : sa.AnimationName, false);
						sa.AnimationState.Complete += (a) => {
							sa.state.ClearTracks();
							sa.state.SetAnimation(1, (an.onIdle != "") ? an.onIdle : sa.AnimationName, true);
						};
					} else {
						if (paragraphToMark.words != null && !_flags.HasFlag(Flag.DisableSelection)) {
							UnityEngine.Vector2 mp = rayOrigin;
                            // Moves the pointer's y by the scroll offset, the panel position and
                            // half the view height, so it can be compared with the stored word
                            // bounds.
                            mp.y += -scrollingHelper.Position.y - _tr.position.y - _viewSize.y / 2f;

							for (int i = 0; i < paragraphToMark.words.Count; i++) {
								foreach (UnityEngine.Bounds b in paragraphToMark.words [i].boundsList) {
									if (b.Contains (mp)) {
										tapOnParagraph = true;
										tapTime = 0;
										// Tapping a word that is already selected makes the
										// following drag deselect words.
										isSelect = !paragraphToMark.words [i].selected;
										markFrom = i;
										// markTo of -1 means no drag target yet, so a release
										// without a drag commits nothing.
										markTo = -1;
										break;
									}
								}
							}
						}
					}
				}

			} else if(InputS.GetMouseButton(0)) {
				if (tapOnParagraph && !_flags.HasFlag(Flag.DisableSelection)) {
					tapTime += UnityEngine.Time.deltaTime;
					if (tapTime > markSensetivityTime)
						doMarking = true;
				}
			} else if(InputS.GetMouseButtonUp(0)) {
				// The final call with tmp false writes the range into the committed selected
				// flags.
				if (doMarking && markTo >= 0)
					SelectWords (markFrom, markTo, false);
				doMarking = false;
				tapOnParagraph = false;
			}

			// Double-click uses markFrom from the press. With SelectVerses set, it commits the
			// whole verse that contains that word; otherwise it starts marking at once.
			if (InputS.DoubleClick (0) && !_flags.HasFlag(Flag.DisableSelection)) {
				if (_flags.HasFlag(Flag.SelectVerses) && paragraphToMark.verses != null) {
					foreach (ParagraphVerse pv in paragraphToMark.verses) {
						if (pv.startIdx <= markFrom && pv.endIdx >= markFrom) {
							SelectWords (pv.startIdx, pv.endIdx, false);
						}
					}
				} else {
					doMarking = true;
				}
			}
			// While marking, finds the word under the pointer and redraws the temporary selection
			// only when that word changes.
			if (doMarking && paragraphToMark.words != null) {
				UnityEngine.Vector2 mp = mainCamera.ScreenToWorldPoint (InputS.mousePosition);
                mp.y += -scrollingHelper.Position.y - _tr.position.y - _viewSize.y / 2f;

				for (int i = 0; i < paragraphToMark.words.Count; i++) {
					foreach (UnityEngine.Bounds b in paragraphToMark.words [i].boundsList) {
						if (b.Contains (mp)) {
							if (markTo == i)
								break;
							markTo = i;
							SelectWords (markFrom, markTo, true);
							break;
						}
					}
				}
			}
			return didScrolling;
		}

		/// <summary>
		/// Sets the target paragraph first, because the private overload and UpdateMarks work on
		/// paragraphToMark.
		/// </summary>
		public void SelectWords(Paragraph p, int from, int to, bool tmp = false, UnityEngine.Color c = new UnityEngine.Color()) {
            paragraphToMark = p;
            SelectWords(from, to, tmp, c);
        }

		/// <summary>
		/// Does nothing when the paragraph has no words or either index is out of range. The
		/// indices may come in either order: from 5 to 2 affects words 2 to 5. With tmp set, every
		/// word's tmpSel is first reset to its committed value, so the preview shows the committed
		/// selection plus the current range. Words in the range are then moved toward isSelect, and
		/// UpdateMarks redraws the marks.
		/// </summary>
		private void SelectWords(int from, int to, bool tmp = true, UnityEngine.Color c = new UnityEngine.Color()) {
			if (paragraphToMark.words == null || from < 0 || to < 0 || from >= paragraphToMark.words.Count || to >= paragraphToMark.words.Count) {
				return;
            }
			markColor = c != new UnityEngine.Color() ? c : (definedMarkColor != new UnityEngine.Color() ? definedMarkColor : defColor);

			int min = UnityEngine.Mathf.Min (from, to);
			int max = UnityEngine.Mathf.Max (from, to);

			if (tmp) {
				for (int i = 0; i < paragraphToMark.words.Count; i++) {
					ParagraphWord w = paragraphToMark.words [i];
					if (isSelect) {
						w.tmpSel = w.selected ? true : false;
					} else {
						w.tmpSel = w.selected ? true : false;
					}
					paragraphToMark.words[i] = w;
				}
			}

			for (int i = min; i < max+1; i++) {
				ParagraphWord w = paragraphToMark.words [i];
				if (tmp) {
					if (!isSelect && w.tmpSel) {
						w.tmpSel = false;
					} else if (isSelect && !w.tmpSel) {
						w.tmpSel = true;
					}	
				} else {
					if (!isSelect && w.selected) {
						w.selected = false;
					} else if (isSelect && !w.selected) {
						w.selected = true;
					}
				}
				paragraphToMark.words[i] = w;
			}

			UpdateMarks (tmp);
		}

		/// <summary>
		/// With tmp set, only the preview flags are cleared and the committed selection is kept.
		/// The mark sprites are destroyed either way.
		/// </summary>
		public void ClearParapgraphSelection(Paragraph p, bool tmp = false) {
			for (int i = 0; i < p.words.Count; i++) {
				ParagraphWord w = p.words [i];
				w.tmpSel = false;
				if (!tmp) {
					w.selected = false;
				}
				p.words [i] = w;
			}
			ClearParapgraphMarks (p);
		}

		/// <summary>
		/// Destroys the sprites and empties the list that the stored paragraph shares.
		/// </summary>
		public void ClearParapgraphMarks(Paragraph p) {
			foreach (Mark m in p.markSelections) {
				if (m.markSprite != null)
					UnityEngine.Object.Destroy (m.markSprite.gameObject);
			}
			p.markSelections.Clear ();
		}

		/// <summary>
		/// Draws marks from tmpSel or selected. Flagged single-line words whose first bounds share
		/// a vertical centre are merged into one mark per line. Example: with words 2, 3 and 4
		/// selected, 2 and 3 on one line and 4 on the next, it draws one mark for 2 to 3 and one
		/// for 4. A wrapped word gets one sprite per line segment and does not join a run. Without
		/// MultiSearch, old marks are removed first.
		/// </summary>
		private void UpdateMarks(bool tmp = true) {
			int from = 0;
			int to = 0;
			bool addingProcess = false;
			UnityEngine.Bounds curBounds = new UnityEngine.Bounds ();

			if (!_flags.HasFlag (Flag.MultiSearch))
				ClearParapgraphMarks (paragraphToMark);

			for (int i=0; i<paragraphToMark.words.Count; i++) {
				ParagraphWord w = paragraphToMark.words[i];
				if (tmp ? w.tmpSel : w.selected) {
					if (w.boundsList.Count > 1) {
						foreach (UnityEngine.Bounds wordBounds in w.boundsList) {
							Mark m;
							m.startIdx = i;
							m.endIdx = i;
							m.markSprite = CreateMark (paragraphToMark.obj.transform, wordBounds);
							paragraphToMark.markSelections.Add (m);
						}
					} else if (!addingProcess) {
						addingProcess = true;
						from = to = i;
						curBounds = w.boundsList[0];
					} else if (curBounds.center.y == w.boundsList[0].center.y) {
						to = i;
					} else {
						AddMark (from, to);
						from = to = i;
						curBounds = w.boundsList[0];
					}
				} else {
					if (addingProcess) {
						AddMark (from, to);
						addingProcess = false;
					}
				}
			}
			if (addingProcess) {
				AddMark (from, to);
				addingProcess = false;
			}
        }

		/// <summary>
		/// Turns a word range into a character range, from the first word's startIdx to the last
		/// word's endIdx, plus one character when WithSpaces is set. This expects from to be no
		/// greater than to, which UpdateMarks ensures.
		/// </summary>
		private void AddMark(int from, int to) {
			Mark m;
			m.startIdx = UnityEngine.Mathf.Min (from, to);
			m.endIdx = UnityEngine.Mathf.Max (from, to);
			int f = paragraphToMark.words [from].startIdx;
			int t = paragraphToMark.words [to].endIdx + (_flags.HasFlag(Flag.WithSpaces) ? 1 : 0);

			m.markSprite = CreateMark(paragraphToMark, f, t);
            paragraphToMark.markSelections.Add(m);
		}
			
		/// <summary>
		/// Measures the character range on the paragraph's text component and builds the sprite
		/// from those bounds.
		/// </summary>
		private tk2dSlicedSprite CreateMark(Paragraph p, int from, int to) {
			ISunText st = p.obj.GetComponent<ISunText>();
			UnityEngine.Bounds wb = st.GetPhraseBounds(from, to);

			return CreateMark(st.transf, wb);
		}

		/// <summary>
		/// The mark is placed under the text's parent, with x offset by the text's local x. It is
		/// 1.35 times the text height and 0.3·padding wider than the text, and its BoxCollider is
		/// removed.
		/// </summary>
		private tk2dSlicedSprite CreateMark(UnityEngine.Transform pTrfm, UnityEngine.Bounds wb) {
			float x = pTrfm.localPosition.x + wb.center.x;
			float y = wb.center.y;
			UnityEngine.Vector3 s = wb.size;
			s.y *= 1.35f;
			s.x += 0.3f * padding;

			tk2dSlicedSprite sp = TaskUtils.CreatePanel(pTrfm.parent, new UnityEngine.Vector3(x, y, -0.1f), s, 0.2f, CyvibexColors.Yellow,
				0, CyvibexColors.Red).GetComponent<tk2dSlicedSprite>();
			sp.color = markColor;
			sp.name = "mark";
			UnityEngine.Object.Destroy (sp.gameObject.GetComponent<UnityEngine.BoxCollider> ());

			return sp;
		}

		public string MissingWords { get { return missingWords; } }

		/// <summary>
		/// Finds a passage by approximate matching. Patterns under 10 characters are rejected, and
		/// every existing selection is cleared. Each part is cleaned of verse numbers and
		/// non-letters and placed in a paragraph. Its words are then matched in order, and each run
		/// becomes a Find. Success needs at least one Find and missingWords shorter than half of
		/// searchLen; searchLen is the cleaned length of the last part at that point. On success
		/// the view scrolls to the first Find, and the Finds are drawn as a temporary selection.
		/// </summary>
		public bool Search(string search, bool highlight = true) {
			try {
				int searchLen = search.Length;
				if (searchLen < 10) {
					UnityEngine.Debug.Log ("Search: pattern: '" + search + "' is too short");
					return false;
				}

				foreach (Paragraph p in paragraphsList) {
					ClearParapgraphSelection (p);
				}

				string[] searchArray = search.Split (new[] { TextUtils.spaceNewLine }, StringSplitOptions.RemoveEmptyEntries);
				List<Find> findings = new List<Find> ();
				missingWords = String.Empty;

				foreach (string sa in searchArray) {
					string str = TypographTextProc (sa);
					// Removes references such as "16", "3:16" or "1-5" from the part.
					foreach (Match m in Regex.Matches(str, @"\d*(:|‐|-)?\d+")) {
						str = str.Replace(m.Value, String.Empty);
					}

					searchLen = str.Length;
					StringBuilder searchLettersStr = new StringBuilder (searchLen);

					for (int i = 0; i < searchLen; i++) {
						if (Char.IsLetter (str [i]) || Char.IsSeparator (str [i]) || TextUtils.IsApostropheMark(str[i]) || TextUtils.IsAccent(str[i])) {
							searchLettersStr.Append (str [i]);
						}
					}
					string [] searchLetters = searchLettersStr.ToString ().Split (new[] { TextUtils.spaceChar, TextUtils.spaceNoBreake, TextUtils.spaceHair }, StringSplitOptions.RemoveEmptyEntries);

					int paragraphIdx = -1;
					int wIdx = 0;
					// Shortens the part until a text paragraph contains it or it is 9 characters
					// or fewer. Example: in "alpha beta gamma delta" (22 characters), the first
					// space at or after index 11 is at 16, which leaves "alpha beta gamma". If
					// nothing is found, paragraph 0 is used.
					do {
						paragraphIdx = GetParagraphWithString (str);
						if (paragraphIdx < 0) {
							int p = str.IndexOf (TextUtils.spaceChar, str.Length/2);
							str = str.Substring(0, p > 0 ? p : str.Length/2);
						} else {
							wIdx = SearchWordIdx (str.Trim (), paragraphIdx);
						}
					} while (paragraphIdx < 0 && str.Length > 9);
					if (paragraphIdx < 0)
						paragraphIdx = 0;

					int curSearchIdx = -1;
					Find f = new Find ();
					f.from = -1;

					for (int j = 0; j < searchLetters.Length; j++) {
						bool finded = false;
						int curIdx = paragraphIdx;

						// wIdx is a character index in the paragraph's text. Searching from the
						// previous hit keeps the words in order.
						wIdx = SearchWordIdx (searchLetters[j], paragraphIdx, wIdx);
 
						if (wIdx >= 0) {
							curSearchIdx = wIdx;
							finded = true;
						} else if (j < searchLetters.Length - 1) {
							wIdx = SearchWordIdx (searchLetters [j + 1], paragraphIdx, curSearchIdx);
							if (wIdx > 0) {
								curSearchIdx = wIdx;
								j++;
								finded = true;
							} else {
								paragraphIdx = GetParagraphWithString (searchLetters [j], paragraphIdx + 1);
								if (paragraphIdx > curIdx) {
									finded = true;
									if (f.from >= 0) {
										f.paragraphId = paragraphsList [curIdx].id;
										findings.Add (f);	
									}
									f = new Find ();
									f.from = -1;
								}
							}
						}

						if (finded) {
							try {
								// Maps the character index to the word whose range covers it. The
								// first hit sets from and a band spanning the full view width.
								// Later hits set to and extend the band down to the new word's
								// first line.
								foreach (ParagraphWord pw in paragraphsList[paragraphIdx].words) {
									if (pw.startIdx <= wIdx && pw.endIdx >= wIdx) {
										int wordIdx = paragraphsList[paragraphIdx].words.FindIndex( x => x.startIdx <= wIdx && !(x.endIdx < wIdx));
										if (f.from < 0) {
											f.from = wordIdx;

											f.bounds = new UnityEngine.Bounds();
											f.bounds.SetMinMax(new UnityEngine.Vector3(-_viewSize.x/2, pw.boundsList [0].min.y, 0), 
												new UnityEngine.Vector3 (_viewSize.x/2, pw.boundsList [0].max.y, 0));

										} else {
											f.to = wordIdx;
											f.bounds.SetMinMax(new UnityEngine.Vector3(-_viewSize.x/2, pw.boundsList [0].min.y, 0), f.bounds.max);
										}
										break;
									}
								}
									
							} catch (ArgumentOutOfRangeException e) {
								Dbg.LogDevWarning ("Search exception: pIdx=" + paragraphIdx.ToString () + ", wIdx=" + wIdx.ToString (), e.ToString (), "TextViewer");
							}
						} else {
							// Words that cannot be placed are collected for the success check and
							// for MissingWords.
							missingWords += searchLetters [j] + ";";
						}
					}
					if (f.from >= 0 && paragraphIdx >= 0) {
						f.paragraphId = paragraphsList [paragraphIdx].id;
						findings.Add (f);	
					}
				}
					
				if (findings.Count > 0 && missingWords.Length < 0.5f * searchLen) {
					// Example: a band centred at -400 in a 600-high view with 2000 of content
					// gives sliderPos 400. The clamp keeps it at 400, and subtracting 300 scrolls
					// to 100. A band taller than 95% of the view is moved toward its top first.
					float yPos = findings [0].bounds.center.y;
					if (findings [0].bounds.size.y > 0.95f * _viewSize.y) {
						yPos += findings [0].bounds.extents.y - _viewSize.y / 2f + padding;
					}
					float sliderPos = -yPos;
					ScrollPosition = UnityEngine.Mathf.Clamp (sliderPos, 0, ContenSize.y - _viewSize.y / 2f) - _viewSize.y / 2f;

					// The highlight is a temporary selection that follows isSelect, so it draws
					// nothing if the last tap set isSelect to false.
					if (highlight) {
						foreach (Find item in findings) {
							Paragraph p = ParagraphsList.Find (x => x.id == item.paragraphId);
							SelectWords (p, item.from, item.to, true);
						}
					}
					return true;
				}
				return false;
			}
			catch (ArgumentOutOfRangeException e) {
				Dbg.LogDevWarning ("Search exception", e.ToString (), "TextViewer");
				return false;
			}
		}

		/// <summary>
		/// One matched run in a paragraph. from and to are word indices, and bounds is the vertical
		/// band used for scrolling.
		/// </summary>
		struct Find {
			public int paragraphId;
			public int from;
			public int to;
			public UnityEngine.Bounds bounds;
		}

		/// <summary>
		/// Returns the case-insensitive character index of word in the paragraph's text, at or
		/// after startIdx, or -1 if it is not there. A negative pIdx looks the paragraph up first.
		/// startIdx is clamped into the text, so -1 searches from the start.
		/// </summary>
		private int SearchWordIdx(string word, int pIdx, int startIdx = 0) {
			if (pIdx < 0)
				pIdx = GetParagraphWithString (word);
			if (pIdx < 0)
				return -1;
			
			string s = paragraphsList [pIdx].obj.GetComponent<ISunText> ().text;
			startIdx = UnityEngine.Mathf.Clamp (startIdx, 0, s.Length - 1);
			return s.IndexOf (word, startIdx, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Returns the index of the first Text paragraph from startFromIdx on whose text contains
		/// s, ignoring case, or -1 if none does. Image and Spine entries are skipped.
		/// </summary>
		private int GetParagraphWithString(string s, int startFromIdx = 0) {
			for (int p = startFromIdx; p < paragraphsList.Count; p++) {
				if (paragraphsList [p].type == ParagraphType.Text &&
				    paragraphsList [p].obj.GetComponent<ISunText>().text.IndexOf (s, StringComparison.InvariantCultureIgnoreCase) >= 0)
					return p;
			}
			return -1;
		}
 
        public struct Mark {
            public int startIdx;
            public int endIdx;
            public tk2dSlicedSprite markSprite;
        }
		/// <summary>
		/// startIdx and endIdx are character indices into the paragraph text. boundsList holds one
		/// entry per line the word covers. selected is the committed state and tmpSel the preview
		/// state. Because this is a struct, changes must be written back to the list.
		/// </summary>
		public struct ParagraphWord {
			public int startIdx;
			public int endIdx;
			public List<UnityEngine.Bounds> boundsList;
			public bool selected { get; set; }
			public bool tmpSel { get; set; }
		}
		/// <summary>
		/// Inclusive range of indices into the paragraph's words list.
		/// </summary>
		public struct ParagraphVerse {
			public int startIdx;
			public int endIdx;
		}

		public enum ParagraphType {
			Text,
			Image,
			Spine,
		};
		/// <summary>
		/// A struct whose lists are references, so every copy reads and changes the same words,
		/// verses and marks. id is the index in paragraphsList when the paragraph was added.
		/// </summary>
		public struct Paragraph {
			public int id;
			public ParagraphType type;
			public UnityEngine.GameObject obj;
			public List<ParagraphWord> words;
			public List<ParagraphVerse> verses;
			public List<Mark> markSelections;
		};
	}
}
