using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;

namespace Cyvibex.TaskScripts.Common {
	public class StarScorePanel : ScorePanel
	{
		private static StarScorePanel instance;

		public static StarScorePanel Instance
		{
			get
			{
				if (instance == null)
				{
					// Awake sets instance during Instantiate, so this assignment stores the same
					// component. Nothing is loaded while a panel exists.
					instance = (Instantiate(Resources.Load("Prefabs/Tasks/Common/star_frame")) as GameObject).GetComponent<StarScorePanel>();
				}
				return instance;
			}
		}

		// added so we can unlock achievements without checking every time the score is updated
		private static bool achievementUnlocked = false;

		// button script to be able to handle taps
		private static Cyvibex.Handlers.ButtonS bs;
		public static Cyvibex.Handlers.ButtonS ButtonScript {
			get {
				if (bs != null) {
					return bs;
				}
				// Reading this goes through Instance, so it creates the panel if there is none.
				// The ButtonS found here is the one Awake adds.
				return Instance.GetComponent<Cyvibex.Handlers.ButtonS>();
			}
		}
		// expose subscribe methods to call from TasksManager to handle button taps for switching to/from rewards
		public static void SubscribeOnClick(System.Action<int> onClick) {
			// Touching Instance here can build the panel, so subscribing alone is enough to create
			// it.
			if (Instance != null && ButtonScript != null) {
				ButtonScript.SubscribeOnButtonClick(onClick);
			}
		}
		
		private Transform scLgGroupTrf;
		private Transform panelBgr;
		private float shownPosY;
		private float hiddenPosY;
		private bool isShownScLgPanel = false;
		private Tweener scPanelTw;
		private tk2dUIMask panelMask;
		private ScrollingHelper scrollingHelper;
		private Hashtable scoreLangTrfs = new Hashtable();
		private Coroutine autoHideCo;
		private string langLast = string.Empty;
		
		public static void DestroyInstance()
		{
			if (instance != null)
			{
				// Disabled first, so the component does no more work before the destroy takes
				// effect.
				instance.enabled = false;
				if (instance.transform != null)
				{
					TaskUtils.DestroyTrf(instance.transform);
				}
				// The top bar is removed along with the panel and cleared, so a later panel starts
				// without it.
				if (topbarObj != null)
				{
					if (topbarObj.transform != null)
					{
						TaskUtils.DestroyTrf(topbarObj.transform);
					}
					topbarObj = null;
				}
				// Clearing the field makes the next Instance access load a fresh prefab.
				instance = null;
			}
		}
		
		
		private void Awake()
		{
      base.OnAwake();
			
			instance = this;
			spineName = base.name = "star_score";

			DirectionToShiftScoreBoard = 1;

			// The collider lets taps reach the ButtonS added on the next line.
			instance.gameObject.AddComponent<BoxCollider>();
			instance.gameObject.AddComponent<Handlers.ButtonS>();

			isStars = true;
		}

		public override void AddAdditionalScore(int scoreToAdd) {
			base.AddAdditionalScore(scoreToAdd);
			if (CyvibexController.achievementHandler != null) {
				Utils.Dbg.LogDebug("---- star count: " + Scores.TotalScores.ToString());
			}
			// achievement - get 500 stars
			if (achievementUnlocked != true &&
				CyvibexController.achievementHandler != null && 
				Scores.TotalScores >= 500
			) {
				// unlock platform achievement or save it to be synced later
				if (PlayGamesScript.signedIn) {
					PlayGamesScript.UnlockAchievement("ACHIEVEMENT_ID_STARS_500");
				}
				CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Stars500, PlayGamesScript.signedIn);
				// The flag is static, so it survives DestroyInstance. The unlock runs at most once
				// per process, even if the total later drops and rises past 500 again.
				achievementUnlocked = true;
			}
		}

		// update only the score value, not the actual display
		// used for testing pcg functions in special rules mode
		public void UpdateScoreOnly() {
			actualScore = Scores.TotalScores;
		}

		// override to update overall score
		public override void UpdateScore() {
			actualScore = Scores.TotalScores;

            base.UpdateScore();
		}
		
		public override void SetScoreText(int score = 0, bool animate = true)
		{
      base.SetScoreText(score, animate);
			// Every score change rebuilds the language panel. That rebuild always leaves it
			// hidden, so an open panel closes on each update.
			UpdateScoreLangPanel();
		}

		/// <summary>
		/// Switches the score language panel. If autoHide is true and forceHide is false, autohide will be called. 
		/// If forceHide is true, no more calls for autoHide will be made. If force hide is true and panel is already hidden, 
		/// Call will be ignored
		/// </summary>
		/// <param name="forceHide">Force hide will cause panel to be hidden, no matter its current state</param>
		/// <param name="autoHide">If true, panel will disappear after 2.5 seconds</param>
		public void SwitchScoreLangPanel(bool forceHide = false, bool autoHide = true) {
			// The rows are rebuilt from scratch only when opening. Clearing scoreLangTrfs makes
			// UpdateScoreLgObjs create every row again.
			if (isShownScLgPanel == false && forceHide == false)
			{
				if (scLgGroupTrf != null) {
					TaskUtils.DestroyTrf(scLgGroupTrf);
					scLgGroupTrf = null;
					scoreLangTrfs.Clear();
				}
				CreateScoreLangPanel();
			}
			if (panelBgr != null)
			{
				// A new tween starts only when none is playing. forceHide is the exception: it
				// interrupts a running tween.
				if ((scPanelTw == null || !scPanelTw.IsPlaying()) || forceHide)
				{
					scPanelTw = panelBgr.DOLocalMoveY((isShownScLgPanel || forceHide) ? hiddenPosY : shownPosY, 0.3f).OnComplete(() => 
					{
						// The state flips only when the move completes, so a hide that gets
						// interrupted never toggles it.
						isShownScLgPanel = !isShownScLgPanel;
						// if we are calling forced hide, something external should work with the state, so lets lock the state to false
						if (forceHide) {
							isShownScLgPanel = false;
						}
						// lets start a coroutine to autohide panel after 2.5
						if (isShownScLgPanel && autoHide) {
							if (autoHideCo != null) {
								StopCoroutine(autoHideCo);
							}
							autoHideCo = StartCoroutine(AutoHideScoreLangPanel());
						}
					});
				}
			}
		}

		// call to hide panel later
		IEnumerator AutoHideScoreLangPanel() {
			yield return new WaitForSeconds(2.5f);
			// hide if panel is still displayed
				SwitchScoreLangPanel(true, true);
				// The extra 0.5 s covers the 0.3 s hide tween before the handle is cleared.
				yield return new WaitForSeconds(0.5f);
			// end of coroutine, nullify it, might not be nesessary since called os SwitchScoreLangPanel already does it, but anyways
			autoHideCo = null;
			yield return null;
		}

		public void CreateScoreLangPanel()
		{
			UpdateScoreLangPanel();
		}

		// Update score language panel
		public void UpdateScoreLangPanel()
		{
			// flag images padding
			float scLgImgPadding = CyvibexController.padding * 3;
			// text objects padding
			float textPadding = CyvibexController.padding * 5;

			string currLang = Cyvibex.Common.Settings.Language;
			// display dimensions
			Vector2 spriteDims = this.transform.GetComponent<tk2dSlicedSprite>().dimensions;
			// size of text object
			Vector2 textSize = new Vector2(spriteDims.x/2, CyvibexController.padding * 2.5f);

			bool groupCreated = scLgGroupTrf == null;
			if (scLgGroupTrf == null)
			{
				scLgGroupTrf = new GameObject("ScoreLgGroupObj").transform;
                scLgGroupTrf.SetParent(transform);
				scLgGroupTrf.localPosition = Vector3.zero;
			}

			int scComponentsNumber = 0;
			// if there is reward score > 0, place it firts
			float scLgYpos = -textPadding - scLgImgPadding * scComponentsNumber;
			scComponentsNumber += UpdateScoreLgObjs(Scores.rewardKeyName,
				scLgGroupTrf, textSize, scLgYpos);
			// now score for currently selecte language, even if it is zero
			scLgYpos = -textPadding - scLgImgPadding * scComponentsNumber;
			scComponentsNumber += UpdateScoreLgObjs(
				currLang, scLgGroupTrf, textSize, scLgYpos);
			// see if we just started with the same app language, in that case positions do not need update, just a text size
			// happen when there are new values in score, else its too complicated.
			bool noPositionChange = (currLang == langLast) && !groupCreated;
			if (currLang != langLast) {
				langLast = currLang;
			}


			// get all available language codes and display their scores, if we have any.
			string[] allLangCodes = Cyvibex.L10n.Localization.GetAvailableLangShortCodes();
			for (int i = 0; i < allLangCodes.Length; i++)
			{
				string sCLang = allLangCodes[i];
				// skip current language, we did it above
				if (sCLang == currLang) {
					continue;
				}
				// positioning
				scLgYpos = -textPadding - scLgImgPadding * scComponentsNumber;
				var addedObjects = 0;
				// if no postion change, lets just set new values and sizes, else - create/update all
				if (noPositionChange == true) {
					addedObjects = UpdateTextSizeAndPosOnly(sCLang, textSize, scLgYpos);
				}
				else {
					addedObjects = UpdateScoreLgObjs(sCLang, 
						scLgGroupTrf, textSize, scLgYpos);
				}
						scComponentsNumber += addedObjects;

				// If the last language added no row, scLgYpos points at an empty slot. Stepping
				// back one row keeps that slot out of the panel height.
				if (i == allLangCodes.Length - 1 && addedObjects == 0) {
					scLgYpos += scLgImgPadding;
				}
			}//for
			float panelWidth = spriteDims.x - CyvibexController.padding/4;
			// Height is the lowest row offset plus 2 × padding. For example, three rows at padding
			// 10 give 110 + 20 = 130.
			float panelHeight = Mathf.Abs(scLgYpos) + CyvibexController.padding * 2;
			// fit screen height if needed.
			float panelMaxHeight = panelHeight > CyvibexController.ScreenHeight ? CyvibexController.ScreenHeight / 2 : panelHeight;
			var panelSize = new Vector2(
				panelWidth,
				panelMaxHeight
			);

			if (panelBgr == null)
			{
				panelBgr = TaskUtils.CreateCustomPanel(transform, Vector3.zero, panelSize,
						"panelCircle", 0.3f).transform;
				panelBgr.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;
				panelBgr.name = "panelBgr";

				panelMask = TaskUtils.CreateTK2DMask("ScLgPanelMask", transform, new Vector2(spriteDims.x, CyvibexController.padding * 6), 
					new Vector3(0, 0, 16f), 
					10f, tk2dBaseSprite.Anchor.LowerCenter, false, default(Color), TaskUtils.Anchor.UpperCenter);
			}
			else {
				// Divided by scale because sprite dimensions are in unscaled units.
				panelBgr.GetComponent<tk2dSlicedSprite>().dimensions = panelSize /
					panelBgr.GetComponent<tk2dSlicedSprite>().scale.x;
				panelMask.size = new Vector2(spriteDims.x, CyvibexController.padding * 6);
				panelMask.Build();
			}//else if panelBgr null 
			// Parenting the rows under the background makes them move with its tween.
			scLgGroupTrf.SetParent(panelBgr);
			scLgGroupTrf.localPosition = new Vector3(0, 
				-CyvibexController.padding,
				0);
			panelBgr.localPosition = new Vector3(0,
				0,
				10f
			);

			// set scroll if needed
			if (panelMaxHeight != panelHeight) {
				// we need to leave some space for top scroll, since its in the middle of the rewards display
                var viewSize = new Vector2(panelSize.x,
						panelSize.y - CyvibexController.padding);
				var contentSize = new Vector2(panelWidth, panelHeight);
                if (scrollingHelper == null) {
                    scrollingHelper = panelBgr.gameObject.AddComponent<ScrollingHelper>();
					scrollingHelper.SetScrollController(scLgGroupTrf,
						contentSize, CyvibexController.DirectionMode.Vertical, 
						viewSize, true, true, CyvibexController.padding * 0.1f);
				}
				else {
					scrollingHelper.UpdateViewSize(viewSize);
					scrollingHelper.UpdateContentSize(contentSize);
					scrollingHelper.UpdateMask(viewSize);
				}
			}

			// make background disappear
			hiddenPosY = panelSize.y;
			var tPos = panelBgr.localPosition;
			tPos.y = hiddenPosY;
			panelBgr.localPosition = tPos;
			isShownScLgPanel = false;
		}

		int UpdateScoreLgObjs(string superKey, Transform parentTrf, 
			Vector2 textSize, float posY) {
			Transform scoreLangTf = null;
			int scoreVal = 0;
			if (superKey == Scores.rewardKeyName) {
				scoreVal = Scores.RewardScores;
			}
			else if (superKey == Cyvibex.Common.Settings.Language) {
				scoreVal = Scores.currLangScores.CurrentLangTotalScore;
			}
			else if (Scores.langScoresList.ContainsKey(superKey)) {
				// Entries in langScoresList are expected to be Scores instances.
				scoreVal = ((Scores)Scores.langScoresList[superKey]).CurrentLangTotalScore;
			}

			if (scoreLangTrfs.ContainsKey(superKey) == false) {
				// create new score flag and text objects only if score is > 0 or default for language
				if (scoreVal > 0 || (scoreVal == 0 && superKey == Cyvibex.Common.Settings.Language)) {	
					scoreLangTf = new GameObject("ScoreLang-" + superKey).transform;
					scoreLangTf.SetParent(parentTrf);
					// creating text object in a group
					ISunText scoreLangText = UTextCreate.CreateUiTextGO(scoreLangTf.gameObject, "ISunText", true);
					scoreLangText.TextContainerSize = textSize;
					scoreLangText.FontSize(30, 8);
					scoreLangText.color = Utils.ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
					scoreLangText.alignment = TextAnchor.MiddleLeft;
					scoreLangText.text = scoreVal.ToString();
					// Centring the text at half its width puts its left edge at the row origin.
					// The flag sits 2 × padding to the left.
					scoreLangText.transf.localPosition = new Vector3(textSize.x * 0.5f, 0, 0);

					var scImgFlagObj = CreateScImageFlagObj(superKey, scoreLangTf, CyvibexController.padding * 2);
					scImgFlagObj.localPosition = new Vector3(-CyvibexController.padding * 2f, 0, 0);
					scoreLangTf.localPosition = new Vector3(0, posY, -1);
					scoreLangTrfs.Add(superKey, scoreLangTf);
				}
			}
			else {
				// update the object if it already exists
				scoreLangTf = UpdateScoreTextObj(superKey, scoreVal, textSize, posY);
			}

			// The 1 or 0 returned here is counted as a used row slot by the caller.
			return scoreLangTf != null ? 1 : 0;
		}

		Transform UpdateScoreTextObj(string key, int score, Vector2 textSize, float posY) {
			var scoreLangTf = (Transform)scoreLangTrfs[key];
			scoreLangTf.localPosition = new Vector3(0, posY, -1);
			var scoreLangText = scoreLangTf.GetComponentInChildren<ISunText>();
			scoreLangText.TextContainerSize = textSize;
			// A negative score, as passed by UpdateTextSizeAndPosOnly, leaves the shown text
			// unchanged.
			if (score >= 0) {
				scoreLangText.text = score.ToString();
			}
			scoreLangText.transf.localPosition = new Vector3(textSize.x * 0.5f, 0, 0);
			return scoreLangTf;
		}

		int UpdateTextSizeAndPosOnly(string superKey, Vector2 textSize, float posY) {
			var updated = scoreLangTrfs.ContainsKey(superKey) ? UpdateScoreTextObj(superKey, -1, textSize, posY) : null;
			// since we are only updating size and posponing, no score value is passed
			return updated != null ? 1 : 0;
		}

		/// <summary>
		/// Creates moving image flag object to separate lang score
		/// </summary>
		/// <param name="imgName">Language score id</param>
		/// <param name="parentTrf">Parent lang group transform</param>
		/// <param name="imgHeight">Image height</param>
		Transform CreateScImageFlagObj(string imgName, Transform parentTrf, float imgHeight) {
			Texture2D tex = imgName == Scores.rewardKeyName ?
				Resources.Load<Texture2D>("Textures/starsForAchievements") : 
				TaskUtils.GetLangFlagTexture(imgName);
			// Width is height divided by this ratio. A 64×32 texture gives 0.5, so a 2 × padding
			// height becomes 4 × padding wide. A zero width falls back to a square.
			float aspectRatio = tex.width > 0 ? (float)tex.height / tex.width : 1;
			Vector2 dims = new Vector2(imgHeight / aspectRatio, imgHeight);
			var scImgFlagObj = TaskUtils.CreateSpriteQuad(tex, dims, null, "");
			scImgFlagObj.transform.SetParent(parentTrf);
			return scImgFlagObj.transform;
		}
	}
}
