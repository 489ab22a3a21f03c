/*
 * Builds and drives one media tile in a vertical list: a framed thumbnail with title, description,
 * price badge, lock, share button, play-count badge, unlistened marker and a status button that
 * fans out replay and rewind controls. CreateIcon runs CreateIconPrefab to build the object tree,
 * then InitIcon to load the image and wire the play controls. Setting Status swaps the status
 * sprite and opens or closes those controls through UnfoldPlayControl. Play counts are kept in one
 * static dictionary shared by every icon, keyed by media file name and written to storage in full
 * on each change. UpdatePlayProgress feeds the circular timer and bumps the visible count once per
 * play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.IO;


namespace Cyvibex.Controllers
{
	public class MediaIcon : CyvibexController
	{

        /// <summary>
        /// Index passed to the replay and rewind callbacks so a listener can tell which icon was
        /// clicked.
        /// </summary>
        public int iconIdx = -1;
		public int shareIconIdx = -1;

        /// <summary>
        /// Storage path of the binary play-count file read by LoadPlaysCount and rewritten by
        /// SavePlaysCount.
        /// </summary>
        private static readonly string dataFileName = "/mediaPlaysCount.byte";

		public enum StatusA
		{
			Stop,
			Play,
			Pause
		}

		private StatusA status;

		/// <summary>
		/// Static, so every MediaIcon reads and writes the same counts; LoadPlaysCount replaces its
		/// contents, and each SetPlayCount saves it to disk.
		/// </summary>
		private static Dictionary<string, uint> playsCountDic = new Dictionary<string, uint>();

		private GameObject scoreObj;
		private GameObject statusObj;
		private GameObject downloadObj;
		private SunSprite discountLabel;

		private CircleTimerScript circleTimerScript;

		private ButtonS_UI replayBtn;
		private ButtonS_UI rewindDownBtn;
		private ButtonS_UI rewindUpBtn;
		public ButtonS_UI shareBtn;
		private ISunText playsCounter;
		private SunSprite unlistenedMarker;

		public Vector2 prefSize;
		/// <summary>
		/// Scales the unscaled prefSize by the x scale alone, so with prefSize 300x300 and x scale
		/// 0.5 this gives 150x150 even if y is scaled differently.
		/// </summary>
		public Vector2 Size { get { return this.prefSize * transform.localScale.x; } }
		public bool isDownloded = false;
		public bool isPuchcased = false;

		private string id = null;
		public  string Id {
			get {
				return id;
			}
		}
		public string mediaPath;
		public bool IsDownloaded
		{
			get
			{
				// Asks storage each time instead of trusting a flag; UnfoldPlayControl reads the
				// separate isDownloded field, not this property.
				return !string.IsNullOrEmpty(mediaPath) && Storage.FileExists(mediaPath);
			}
		}
        public bool isPurchased;
        public float pausedAt;

		private ISunText title;
		private ISunText description;
		public	ISunText scoreText;
		private Sequence sequence;

		public ButtonS iconButton;
		private SunSprite iconImage;

		private const float IconSizeDef = 300f;

		private GameObject simpleTimerObj;

		public string TitleText
		{
			get
			{
				return title.text;
			}
		}
		public string DescriptionText
		{
			get
			{
				return description.text;
			}
		}

		public void SetTexts ( string titleStr, string descriptionStr )
		{
			title.Pivot = new Vector2(0.5f, 0f);
            title.color = ColorUtils.cyvibexColors[CyvibexColors.MediaIconTitle];
            // Width is screen width less four paddings, divided by the icon's scale so the text
            // fits the screen after scaling.
            var size = new Vector2((CyvibexController.ScreenWidth - padding*4)/transform.localScale.x, 56);
            title.TextContainerSize = size;
			title.FontSize(40, 15);

			description.Pivot = new Vector2(0.5f, 0f);
            description.color = ColorUtils.cyvibexColors[CyvibexColors.MediaIconDescription];
			size = new Vector2((CyvibexController.ScreenWidth - padding*4)/transform.localScale.x, 26);
			description.TextContainerSize = size;
			description.FontSize(40, 15);

			// With a description the title sits 40 units above the top edge, leaving room for the
			// description at 13 units; with none it takes the 13 slot. For prefSize.y 300 that is
			// y 190 or 163.
			title.transf.localPosition = new Vector3(0f, prefSize.y/2 + (string.IsNullOrEmpty(descriptionStr) ? 13 : 40), -1f);
			description.transf.localPosition = new Vector3(0f, prefSize.y/2 + 13f, -1f);
			
			title.text = titleStr;
			description.text = descriptionStr;
		}

        public static int GetPlayCount(string key)
        {
            // Keys never stored count as zero plays.
            if (!playsCountDic.ContainsKey(key))
            {
                return 0;
            }

            return (int)playsCountDic[key];
           
        }

        public static void SetPlayCount(string key, int val)
        {
            if (playsCountDic.ContainsKey(key))
            {
                // Stored as uint, so a negative value wraps to a large count.
                playsCountDic[key] = (uint)val;
						}
            else
            {
                playsCountDic.Add(key, (uint)val);
            }

			// Every call rewrites the whole file, so batch changes cost one write each.
			SavePlaysCount();
		}

		public static void SavePlaysCount()
        {
            var offset = 0L;
            var count = 0L;
            foreach (var entry in playsCountDic)
            {
                // Each record is a 2-byte key length, the key as ASCII at one byte per char, then
                // a 4-byte count. Key "ab" with count 3 takes 2+2+4 = 8 bytes.
                count += 2 + entry.Key.Length + 4;
            }
            Byte[] bytes = new Byte[count];

            foreach (var entry in playsCountDic)
            {
                try
                {
                    // Empty keys write no record but were still counted in the buffer size,
                    // leaving zero bytes at the end.
                    if (String.IsNullOrEmpty(entry.Key))
                    {
                        continue;
                    }
                    // BitConverter uses the machine's byte order, so the file is read back with
                    // the same converter rather than a fixed order.
                    BitConverter.GetBytes((UInt16)entry.Key.Length).CopyTo(bytes, offset);
                    offset += 2;
                    System.Text.Encoding.ASCII.GetBytes(entry.Key).CopyTo(bytes, offset);
                    offset += entry.Key.Length;
                    BitConverter.GetBytes(entry.Value).CopyTo(bytes, offset);
                    offset += 4;
                }
                catch (IndexOutOfRangeException e)
                {
                    UnityEngine.Debug.Log("SaveLessonSizeDict: " + e.Message);
                }
            }
            // Writes the whole buffer even if some entries hit the catch above.
            Storage.WriteBytes(dataFileName, bytes);
        }

        /// <summary>
        /// Returns false only when no file could be read; a file with bad records still returns
        /// true after loading what it could.
        /// </summary>
        public static bool LoadPlaysCount()
        {
            var bytes = Storage.ReadBytes(dataFileName);
            if (bytes != null)
            {
                var offset = 0;
                // Cleared before parsing, so loaded values replace in-memory counts rather than
                // merging with them.
                playsCountDic.Clear();
                // Needs at least the 2 length bytes to start a record; bytes left over that are
                // fewer than that are ignored.
                while (offset + 2 <= bytes.Length)
                {
                    try
                    {
                        var keyLen = BitConverter.ToUInt16(bytes, offset);
                        offset += 2;
                        var key = System.Text.Encoding.ASCII.GetString(bytes, offset, keyLen);
                        offset += keyLen;
                        var val = BitConverter.ToUInt32(bytes, offset);
                        offset += 4;
                        // Add throws ArgumentException on a duplicate key, as do the converters
                        // and GetString on a truncated record; the catch below logs and the loop
                        // goes on.
                        playsCountDic.Add(key, val);
                    }
                    catch (System.ArgumentException e)
                    {
                        UnityEngine.Debug.Log("lessonSizes.byte file has wrong size: " + e.Message);
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Needs the buttons and sequence from InitIcon; before that it returns at once. Opening
		/// happens only when isDownloded is set; otherwise the controls close.
		/// </summary>
		public void UnfoldPlayControl(bool unfold)
		{
			if (replayBtn == null || rewindDownBtn == null || rewindUpBtn == null || sequence == null)
			{
				return;
			}

			var time = 0.25f;
			
			if (sequence.IsPlaying())
			{
				// Killing with complete set to true jumps the old tweens to their ends and runs
				// their callbacks, so a half-finished close still hides its buttons before the new
				// tweens start.
				sequence.Kill(true);
			}
			
			sequence = DOTween.Sequence();
			if (unfold && isDownloded)
			{	
				replayBtn.isVisible = true;
				replayBtn.transform.localScale = Vector3.one;

                if (!disableAudioRewind)
                {
                    rewindDownBtn.isVisible = true;
                    rewindUpBtn.isVisible = true;
				    rewindDownBtn.transform.localScale = Vector3.one;
				    rewindUpBtn.transform.localScale = Vector3.one;
                }

				// DOMoveX sets world X. With Size.x 300, replay goes to -108, or -75 when rewind
				// is disabled, and the rewind buttons to -60 and 60. The rewind tweens are added
				// even when rewind is disabled, but those buttons stay hidden.
				sequence.Append(replayBtn.transform.DOMoveX(disableAudioRewind ? -0.25f * Size.x : -0.36f * Size.x, time));
				sequence.Join(rewindDownBtn.transform.DOMoveX(-0.2f * Size.x, time));
				sequence.Join(rewindUpBtn.transform.DOMoveX(0.2f * Size.x, time));
			}
			else
			{
				if (sequence.IsPlaying())
				{
					sequence.Kill(true);
				}

				// Each button slides back to X 0 and only hides once its own tween completes, so
				// the close animation stays visible.
				sequence.Append(replayBtn.transform.DOMoveX(0, time).OnComplete(()=>{ replayBtn.isVisible = false;}));
				sequence.Join(rewindDownBtn.transform.DOMoveX(0, time).OnComplete(()=>{ rewindDownBtn.isVisible = false;}));
				sequence.Join(rewindUpBtn.transform.DOMoveX(0, time).OnComplete(()=>{ rewindUpBtn.isVisible = false;}));
			}
		}

		/// <summary>
		/// Builds the child tree that the rest of the class finds by name or stored reference:
		/// "Frame", "Frame/Status", "Frame/Counter", score, lock, title, description, marker and
		/// share button. It must run before InitIcon.
		/// </summary>
		private void CreateIconPrefab()
		{
			prefSize = Vector2.one*IconSizeDef;

			var collider = gameObject.AddComponent<BoxCollider>();
			// The clickable area is one padding smaller than the tile on each axis.
			collider.size = prefSize - new Vector2(padding, padding);
			
			iconButton = gameObject.AddComponent<ButtonS>();
			iconButton.ScaleDef = 1f;
			iconButton.SetNotScaleOnClick = true;
			iconButton.muteClickSound = true;
			
			var rt = gameObject.AddComponent<RectTransform>();
			rt.sizeDelta = prefSize;

			var c = gameObject.AddComponent<Canvas>();
			c.renderMode = RenderMode.WorldSpace;
			c.pixelPerfect = false;
			c.overrideSorting = true;
			// A world-space canvas with sorting override so UI text children render with this tile
			// in 3D space.
			c.additionalShaderChannels = AdditionalCanvasShaderChannels.Normal
				| AdditionalCanvasShaderChannels.TexCoord1
                | AdditionalCanvasShaderChannels.Tangent;

			downloadObj = new GameObject("Download");
			downloadObj.transform.SetParent(transform);
			downloadObj.transform.localPosition = new Vector3(0f, 0f, 1.1f);
			
			// Download progress ring; UpdateProgress forwards values to it.
			radialProgress = downloadObj.AddComponent<RadialProgress>();
			
			//Frame
			var frame = SunSprite.CreateSpriteFromCollection(
				"Frame",
				transform,
				prefSize,
				"Icon1Collection",
				"thumbBorder");
			frame.transform.localPosition = new Vector3(0f, 0f, -1f);

			// replay
			var replayBtn = ButtonS_UI.CreateButtonS(frame.transform, new Vector3(0f, -prefSize.y/2 + 55, -3f),
                ButtonTypes.Play, ButtonColors.Red);
            var status = SunSprite.CreateSpriteFromCollection(
				"Status",
				frame.transform,
				new Vector2(70f, 70f),
				"ButtonIconCollection",
				"button2",
                false, false, 0.5f, 0.875f);
			var icon = replayBtn.IconSprite;
			GameObject.Destroy(replayBtn.gameObject);
			icon.transform.SetParent(status.transform);
			icon.transform.localPosition = new Vector3(0f, 0f, -0.1f);
            icon.color = ColorUtils.cyvibexColors[CyvibexColors.Black];

			// SetSpriteForStatus later changes the sprite found under statusObj, and InitIcon
			// fetches this timer from it.
			var statusC = status.gameObject.AddComponent<CircleTimerScript>();
			status.transform.localPosition = new Vector3(0f, -prefSize.y/2 + 55, -1.5f);
			
			statusObj = status.gameObject;
			
			//Icon
			iconImage = SunSprite.CreateSpriteFromTexture(
				"Icon",
				transform,
				prefSize*0.95f,
				new Texture2D(2, 2), false);
			iconImage.transform.localPosition = new Vector3(0f, 0f, 0.1f);
			
			// play counter
            var counterFrame = SunSprite.CreateSpriteFromCollection(
                "Counter",
				frame.transform,
				new Vector2(50f, 50f),
				"ButtonIconCollection",
				"circleR40",
                false, false, 0.5f, 0.625f);
			// Top-right corner, 25 units in, which is half the badge's 50-unit size; InitIcon
			// finds this object by the path "Frame/Counter".
			counterFrame.transform.localPosition = new Vector3(prefSize.x/2 - 25, prefSize.y/2 - 25, -1f);

			// score
			var scoreFrameSize = new Vector2(100f, 30f);
			var scoreFrame = SunSprite.CreateSpriteFromCollection(
                "Score",
				frame.transform,
                scoreFrameSize,
				"ButtonIconCollection",
                "circleR40",
                false, false, 0.5f, scoreFrameSize.y / 80f);
			scoreFrame.transform.localPosition = new Vector3(0f, -prefSize.y/2 - 3, -1f);
			scoreObj = scoreFrame.gameObject;
			
			// score diamond
			var diamondFrameSize = new Vector2(45f, 45f);
			Component scoreTextSpr = SunSprite.CreateSpriteFromTexture(
				"diamond",
				scoreFrame.transform,
				diamondFrameSize,
                "Textures/diamond_100");
			// The diamond sits on the left edge of the score pill, tilted 11 degrees.
			scoreTextSpr.transform.localPosition = new Vector3(-scoreFrameSize.x/2, 0, -0.1f);
			scoreTextSpr.transform.eulerAngles = new Vector3(0f, 0f, 11f);

            scoreText = UTextCreate.CreateUiTextGO(scoreFrame.gameObject, "Text");
            scoreText.transf.localPosition = new Vector3(padding/2, 0f, -1f);
            scoreText.TextContainerSize = scoreFrameSize;
            scoreText.FontSize(25);
            scoreText.color = ColorUtils.cyvibexColors[CyvibexColors.Black];

			// lock
			var lockIconSize = new Vector2(60f, 72f);
			var lockIcon = SunSprite.CreateSpriteFromCollection(
				"lock",
				scoreFrame.transform,
				lockIconSize,
				"Icon1Collection",
				(AppConfig.flavor == AppConfig.Flavor.God4Kids) ? "padlock" : "icon-lock",
                false, false, 0.0f, 1 );
			lockIcon.transform.localPosition = new Vector3(prefSize.x/2 - lockIconSize.x/2, prefSize.y - 20, -1f);
			
            title = UTextCreate.CreateUiTextGO(gameObject, "Title", true);
            description = UTextCreate.CreateUiTextGO(gameObject, "Discript", true);

			// unlistened marker
			Vector2 unlistenedMarkerSize = new Vector2(80, 80)*0.6f;
			unlistenedMarker = SunSprite.CreateSpriteFromCollection(
				"UnlistenedMarker",
				transform,
				unlistenedMarkerSize,
				"ButtonIconCollection",
                "circleR40",
                false, false, 0.0f, 0.5f);
			unlistenedMarker.transform.localPosition = new Vector3(prefSize.x/2 - unlistenedMarkerSize.x/2, prefSize.y/2 - unlistenedMarkerSize.y/2, -2f);
            var unlistenedMarkerColor = SunSprite.CreateSpriteFromCollection(
                "UnlistenedMarkerColor",
                unlistenedMarker.transform,
                unlistenedMarkerSize * 0.75f,
                "ButtonIconCollection",
                "circleR40",
                false, false, 0.0f, 0.5f);
            unlistenedMarkerColor.Color = ColorUtils.cyvibexColors[CyvibexColors.Red];
			unlistenedMarkerColor.transform.localPosition = new Vector3(0, 0, -0.1f);

			ButtonTypes btnType;
			// The share button's icon type depends on the platform: Facebook on Android, Google
			// elsewhere.
			if (Application.platform == RuntimePlatform.Android)
			{
				btnType = ButtonTypes.Facebook;
			}
			else
			{
				btnType = ButtonTypes.Google;
			}
			Vector2 btnSize = Vector2.one*padding*4;
			// A square of four paddings in the top-left corner, drawn slightly in front of the
			// tile.
			Vector3 btnPos = new Vector3(-prefSize.x*0.5f + (btnSize.x*0.5f), prefSize.y*0.5f - (btnSize.y*0.5f), -CyvibexController.padding*0.1f);
			shareBtn = ButtonS_UI.CreateButtonS(transform, btnPos, btnType, btnSize, ButtonColors.Red, "", 0, 45);
            shareBtn.ButtonSprite.color = ColorUtils.cyvibexColors[CyvibexColors.White];
            shareBtn.ButtonSprite.SetSprite("circleR40");
            shareBtn.IconSprite.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
			shareBtn.name = "shareBtn";
			// Hidden until CanBeShared is called.
			shareBtn.isVisible = false;
		}	
		
		/// <summary>
		/// The order matters: CreateIconPrefab makes the objects InitIcon uses, and id is set
		/// between them.
		/// </summary>
		public static MediaIcon CreateIcon(string id, string imagePath)
		{
			var obj =  new GameObject("MusicIconUI");
			var icon = obj.AddComponent<MediaIcon>();
			icon.CreateIconPrefab();
			icon.id = id;
			icon.InitIcon(imagePath);
			return icon;
		}	
		
		private RadialProgress radialProgress;
		public RadialProgress RadialProgress {
			get {
				return this.radialProgress;
			}
		}
		
		/// <summary>
		/// Starts the async thumbnail load, creates the play-count text once, and builds the replay
		/// and rewind buttons hidden under the status object.
		/// </summary>
		private void InitIcon(string imagePath)
		{
			sequence = DOTween.Sequence();

			// Hidden until UpdatePlaysCounter knows the count.
			unlistenedMarker.gameObject.SetActive(false);
			Storage.GetTexture(imagePath, delegate (Texture2D tex)
			{
				if (tex)
				{

					// The callback may run after the icon is destroyed; Unity's overloaded null
					// check catches that before iconImage is used.
					if (this == null)
					{
						return;
					}
					var sprRenderer = iconImage.SprRenderer;
					if (sprRenderer != null)
					{
						sprRenderer.material.mainTexture = tex;
					}
				}
			});
			if (playsCounter == null)
			{
				var counterTextFrame = transform.Find("Frame/Counter").gameObject;
                this.playsCounter = UTextCreate.CreateUiTextGO(counterTextFrame.gameObject, "CounterText", true);
				this.playsCounter.TextContainerSize = new Vector2(40, 20);
                this.playsCounter.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
				this.playsCounter.FontSize (20, 14);
			}
			// The badge's visibility follows the rewind/counter settings flag here;
			// UpdatePlaysCounter later also requires a count above zero.
			playsCounter.transf.parent.gameObject.SetActive(!disableAudioPlaysCounter);


			//create play control
			{	
				var btnSz = new Vector2(40f, 40f);
				// All three buttons start stacked at the status centre; UnfoldPlayControl slides
				// them apart on X.
				var btnPos = new Vector3(0f, 0f, 1.5f);
				replayBtn = ButtonS_UI.CreateButtonS(statusObj.transform, btnPos,
                    ButtonTypes.Replay, btnSz, ButtonColors.Blue, "", 0, 45);
                replayBtn.ButtonSprite.color = ColorUtils.cyvibexColors[CyvibexColors.White];
                replayBtn.IconSprite.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
				// The click hands over iconIdx, not the button name, to whichever single callback
				// is subscribed.
				replayBtn.SubscribeOnButtonClick((string n) => {
                    if (OnReplayClick != null)
                    {
						OnReplayClick(this.iconIdx);
					}
				});
				replayBtn.isVisible = false;
				
                rewindUpBtn = ButtonS_UI.CreateButtonS(statusObj.transform, btnPos,
                    ButtonTypes.Rewind, btnSz, ButtonColors.Blue, "", 0, 45);
                rewindUpBtn.ButtonSprite.color = ColorUtils.cyvibexColors[CyvibexColors.White];
                rewindUpBtn.IconSprite.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
				// The hit box grows by 30% plus 20 units and is shifted 10 units right, giving a
				// larger target on the outer side; the down button grows only vertically.
				rewindUpBtn.GetComponent<BoxCollider>().size *= 1.3f;
				rewindUpBtn.GetComponent<BoxCollider>().size += new Vector3(20, 20, 0);
				rewindUpBtn.GetComponent<BoxCollider>().center = new Vector3(10, 0, 0);
				rewindUpBtn.SubscribeOnButtonClick((string n) => {
                    if (OnRewindUpClick != null)
                    {
						OnRewindUpClick(this.iconIdx);
					}
				});
				rewindUpBtn.isVisible = false;

                rewindDownBtn = ButtonS_UI.CreateButtonS(statusObj.transform, btnPos,
                ButtonTypes.Rewind, btnSz, ButtonColors.Blue, "", 0, 45);
                rewindDownBtn.ButtonSprite.color = ColorUtils.cyvibexColors[CyvibexColors.White];
                rewindDownBtn.IconSprite.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
				rewindDownBtn.GetComponent<BoxCollider>().size *= 1.3f;
				rewindDownBtn.GetComponent<BoxCollider>().size += new Vector3(0, 20, 0);
				// The same rewind icon is mirrored to point backward.
				rewindDownBtn.IconSprite.FlipX = true;
				rewindDownBtn.SubscribeOnButtonClick((string n) => {
                    if (OnRewindDownClick != null)
                    {
						OnRewindDownClick(this.iconIdx);
					}
				});
				rewindDownBtn.isVisible = false;

				circleTimerScript = statusObj.GetComponentInChildren<CircleTimerScript>();
                // The numeric arguments belong to CircleTimerScript and are passed as they stand.
                circleTimerScript.SetShowMode(false, false, 0.95f, 14f, 
                    ColorUtils.cyvibexColors[CyvibexColors.Yellow], 35);
			}
			
		}
		
		public Texture2D GetTextureForShare()
		{
			Texture2D result = null;
			
			var sprRenderer = iconImage.SprRenderer;
			if (sprRenderer != null)
			{
				// Whatever texture the async load put on the material, or the 2x2 placeholder if
				// it has not finished.
				result = (Texture2D)sprRenderer.material.mainTexture;
			}
			else
			{
				// With no sprite renderer at all, returns a new grey 2x2 texture.
				result = TaskUtils.CreateTexture2x2(Color.gray);
			}
			return result;
		}

        /// <summary>
        /// Makes sure one play adds to the visible count only once; it is cleared when progress
        /// goes back to 0.
        /// </summary>
        bool counterUpdated = false;

		public void UpdatePlayProgress(int progress)
		{
			// A negative value tells the timer -1 and then counts as 0, so it also resets
			// counterUpdated below.
			if(progress < 0)
			{
                circleTimerScript.UpdateProgress(-1);
			    progress = 0;
            }
            else if (progress <= 100)
			{
                circleTimerScript.UpdateProgress(progress);
                // Progress past ListenedThreshold counts as a listen, once per play. Values over
                // 100 are ignored and do not reset the flag.
                if (progress > AudioControlBase.ListenedThreshold && !counterUpdated)
                {
                    this.UpdatePlaysCounter();
                    counterUpdated = true;
                }
			}
            if (progress == 0)
            {
                counterUpdated = false;
            }
		}

		public void UpdatePlaysCounter()
        {
            // The key is the file name without folders or query string, so "a/b/song.mp3?v=2"
            // becomes "song.mp3". A "?" at index 0 is not stripped. mediaPath must be set.
            var path = mediaPath.Substring(mediaPath.LastIndexOf('/') + 1);
            var iIndex = path.IndexOf("?");
            if (iIndex > 0)
                path = path.Substring(0, iIndex);
            // A PlayerPrefs value under the same key wins; the shared dictionary is read only when
            // that is zero or missing.
            var count = PlayerPrefs.GetInt(path, 0);
            if (count <= 0)
            {
                count = GetPlayCount(path);
            }
            if (playsCounter != null)
            {
                playsCounter.text = count.ToString(); 
                if (!playsCounter.transf.parent.gameObject.activeSelf)
                {
                    // A badge that was hidden starts near zero scale so the DOScale below pops it
                    // in.
                    playsCounter.transf.parent.localScale = nearZeroVector;
                }
				playsCounter.transf.parent.gameObject.SetActive (!disableAudioPlaysCounter && count > 0);
				unlistenedMarker.gameObject.SetActive (count == 0);
                if (playsCounter.transf.parent.gameObject.activeSelf)
                {
					playsCounter.transf.parent.DOScale(Vector3.one, 0.3f);
				}
			}
			// Overrides the line above: the marker shows only for a zero count while the score
			// badge is hidden, so unpaid tiles never show it.
			unlistenedMarker.gameObject.SetActive (count == 0 && !scoreObj.activeSelf);
		}

		public void SetScore(string text) {
			scoreText.text = text;
		}

		public string GetScore() {
			return scoreText.text;
		}

		public void CanBeShared () {
			shareBtn.isVisible = true;
		}

		/// <summary>
		/// Hiding the score badge first lets UpdatePlaysCounter show the unlistened marker for an
		/// unplayed item.
		/// </summary>
		public void Paid() {
			this.isPuchcased = true;
			scoreObj.SetActive(false);
			this.UpdatePlaysCounter();
		}

		/// <summary>
		/// Creates the discount badge once, beside the right edge of the score pill, and leaves it
		/// as is on later calls.
		/// </summary>
		public void DiscountLable(bool enable = false)
		{
			if (discountLabel == null)
			{
				SunSprite scoreSpr = scoreObj.GetComponent<SunSprite>();
				discountLabel = SunSprite.CreateSpriteFromCollection (
					"DiscountLabel",
					scoreObj.transform,
					new Vector2(60f, 30f),
					"ButtonIconCollection",
					"discount_50",
					false, false, 0f, 1f);
				discountLabel.transform.localPosition = new Vector3 (scoreSpr.Size.x / 2 + 12, -8, -1);
				discountLabel.transform.eulerAngles = new Vector3 (0f, 0f, -17f);
                discountLabel.Color = ColorUtils.cyvibexColors[CyvibexColors.Yellow];
			}
		}

		public StatusA Status {
			get {
				return status;
			}

			// Every assignment refreshes the sprite and controls, even if the value did not
			// change.
			set {
				this.status = value;
				this.SetSpriteForStatus(this.status);
			}
		}
		
		private void SetSpriteForStatus(StatusA value)
		{
			var sprite = this.statusObj.GetComponentInChildren<tk2dSprite>();
			if (value == StatusA.Stop)
			{
				sprite.SetSprite("playIcon");
                UnfoldPlayControl(false);
			}
			else if (value == StatusA.Play)
			{
				sprite.SetSprite("pauseIcon");
				// Play and Pause open the controls only for purchased items (isPuchcased); Stop
				// always closes them.
				UnfoldPlayControl(isPuchcased);
			}
			else if (value == StatusA.Pause)
			{
				sprite.SetSprite("playIcon");
				UnfoldPlayControl(isPuchcased);
			}
		}

		/// <summary>
		/// Shows a SimpleTimer while polling storage every 0.1 s for the file, for up to 90000
		/// tries (about 9000 s), then removes the timer.
		/// </summary>
		private IEnumerator TestOnFileExist(string path)
        {
            if (simpleTimerObj == null) {
                simpleTimerObj = SimpleTimer.CreateInstance (this.transform);
            }

			for(int i = 0; i < 90000 && !Storage.FileExists(path); i++)
            {
				yield return new WaitForSeconds(0.1f);
			}
			if (simpleTimerObj != null) {
				GameObject.Destroy (simpleTimerObj);
			}
		}

		private void AnimateDownloadIcon(bool animate)
		{
			var icon = transform.Find("Frame/Status/Download/arrow_down");
			if (icon != null)
			{
				// Finishes any running tween on the arrow first so loops don't stack and the scale
				// starts from a known value.
				icon.DOComplete();
				if (animate)
				{
					// A loop count of -1 yoyos the arrow between its scale and 1.25 until the next
					// call stops it.
					icon.DOScale(1.25f, 0.2f).SetLoops(-1, LoopType.Yoyo);
				}
				else
				{
					icon.localScale = new Vector3(1f, 1f, 1f);
				}
			}
		}

		private Action<int> OnReplayClick;
		private Action<int> OnRewindDownClick;
		private Action<int> OnRewindUpClick;

		public void SubscribeOnReplayClick (Action<int> callback)
		{
			// Each Subscribe method keeps only the newest callback; an earlier subscriber is
			// replaced, not added to.
			this.OnReplayClick = null;
			this.OnReplayClick = callback;
		}

		public void SubscribeOnRewindDownClick (Action<int> callback)
		{
			this.OnRewindDownClick = null;
			this.OnRewindDownClick = callback;
		}

		public void SubscribeOnRewindUpClick (Action<int> callback)
		{
			this.OnRewindUpClick = null;
			this.OnRewindUpClick = callback;
		}

		public void UpdateProgress (float progress)
		{
			if (this.radialProgress != null)
			{
				// The float is truncated toward zero, so 99.9 shows as 99.
				radialProgress.UpdateProgress((int)progress);
			}
		}

		/// <summary>
		/// Layout shows one icon per row.
		/// </summary>
		public static int IconsColumnCount {
			get {
				return 1;
			}
		}

		/// <summary>
		/// Level 2, resolution 256, number 7 gives "/lessons/icons/level2/raster/256/7.png".
		/// </summary>
		public static string GetIconPathForLesson(Lesson lesson_, int resolution) {
			//hard code here
			return "/" + "lessons/icons" + "/" + "level" + lesson_.level.ToString() + "/" + "raster" + "/" + resolution.ToString() + 
				"/" + lesson_.number.ToString() + ".png";
		}
	}
}
