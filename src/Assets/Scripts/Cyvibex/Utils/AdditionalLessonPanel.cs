/*
 * Builds a side panel that holds a star prefab, a translated label and an icon for an extra
 * lesson, and lets the panel be dragged horizontally between a hidden and a shown position.
 * CreateObj makes the game object, adds this component and calls CreatePrefab. CreatePrefab lays
 * the parts out from left to right and derives both drag positions from their widths.
 * AnimPositionUpdate moves those positions to the panel's current height, and the icon controller
 * is kept in a static field shared by all panels.
 */
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Controllers;

namespace Cyvibex.Utils
{
	public class AdditionalLessonPanel : PanelBase{

		Transform _tr;
		Transform scoreStarTrf;
        float addIconHeight;
		public static string nameObj = "AdditionalLessonPanelObj";
		/// <summary>
		/// Static, so each CreatePrefab call replaces it, and iconController and
		/// ProcessAdditionalLessonIconClick act on the icon of the panel created last.
		/// </summary>
		private static LessonIconController iconCtrl;
        public static LessonIconController iconController { get { return iconCtrl; } }
        Vector2 hiddenPanelPos;
        Vector2 shownPanelPos;
		
		public static AdditionalLessonPanel CreateObj(
            Transform parentTrf,
            Lesson additionalLesson,
			float panelHeight = 128f
            ) {
			AdditionalLessonPanel _comp;
			GameObject _go = CreateGO(nameObj, parentTrf, 128f);
			_comp = _go.AddComponent<AdditionalLessonPanel>();
			_comp.CreatePrefab(panelHeight, additionalLesson);
			return _comp;
		}
		
		/// <summary>
		/// Order matters: the text size is set before the icon is placed, because the icon's x and
		/// both drag positions are built from the circle width, the text width and the icon size.
		/// </summary>
		protected void CreatePrefab(float panelHeight, Lesson additionalLesson){
			base.CreatePrefab(panelHeight);
			_tr = transform;
			
			Transform circleTrf = _tr.Find("Circle");
			
			// Create score star
			GameObject scoreStar = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefStar"));
			scoreStarTrf = scoreStar.transform;
			scoreStarTrf.SetParent(circleTrf);
			scoreStarTrf.localPosition = new Vector3(0f, 0f, -1f);
			ISunText _scoreStarText = UTextCreate.CreateUiTextGO(scoreStar, "text");
			_scoreStarText.transf.localPosition = new Vector3(-1, -4, -1f);
			_scoreStarText.FontSize(30f);
			_scoreStarText.SetShadow(defaultBlackColor, Vector2.zero);
			_scoreStarText.TextContainerSize = scoreStar.GetComponent<tk2dSlicedSprite>().dimensions;
            Vector2 circleSlicedSpriteDimensions = circleTrf.GetComponent<tk2dSlicedSprite>().dimensions;

			// Create panel Text
			ISunText _panelText = UTextCreate.CreateUiTextGO(gameObject, "panelText");
			_panelText.color = defaultBlackColor; // Set Color
			_panelText.alignment = TextAnchor.MiddleCenter; // Set TextAnchor
			_panelText.Pivot = new Vector2(0.5f, 0.5f);
            // The text box is a third of the screen wide minus padding, and its centre is half a
            // padding plus half its own width to the right of the circle's width.
            _panelText.TextContainerSize = new Vector2(ScreenWidth / 3f - padding, panelHeight - padding * 2f);
            _panelText.rectTransform.localPosition = new Vector3(circleSlicedSpriteDimensions.x + padding / 2f + _panelText.TextContainerSize.x / 2f, 0f, -1f);
            _panelText.FontSize(30f, 15f);
            _panelText.text = Localization.Translate("PreviousVersion");
            // The collider is as large as the text box and is centred on it.
            _panelText.gameObj.AddComponent<BoxCollider>().size = new Vector3(_panelText.TextContainerSize.x, _panelText.TextContainerSize.y, 1f);
            _panelText.rectTransform.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, 0f);

            // Create Icon
            iconCtrl = LessonIconController.CreateInstance(_tr, additionalLesson, 0, Vector3.zero, false, false, false, true, false);
            Vector2 iconSize = iconCtrl.GetComponent<BoxCollider>().size;
            // The icon is scaled so that its collider width becomes 1.5 × panelHeight. For
            // example, panelHeight 128 gives 192, and a collider 64 wide then gives a scale
            // multiplier of 3.
            addIconHeight = panelHeight * 1.5f;
            float scaleMp = addIconHeight / iconSize.x;
            Vector3 newScale = iconCtrl.transform.localScale;
            newScale *= scaleMp;
            iconCtrl.transform.localScale = newScale;
            float addIconPosY = 0f;
            // The icon's centre x is circle width + padding + text width + half of addIconHeight,
            // so its right edge falls at circle + padding + text + addIconHeight.
            iconCtrl.transform.localPosition = new Vector3(circleSlicedSpriteDimensions.x + padding + _panelText.TextContainerSize.x + addIconHeight / 2f, addIconPosY, -250f);

			// addIconPosY is reused here as the panel's y: the bottom of the screen, raised by the
			// navigation bar height, the panel height and one padding.
			addIconPosY = - ScreenHeight / 2 + GetNaviBarHeight() + panelHeight + padding;
			// The hidden x is the circle width left of ScreenWidth/2. The shown x moves the panel
			// further left by the whole row up to the icon's right edge, so in the shown state
			// that edge sits at ScreenWidth/2.
			hiddenPanelPos = new Vector2(ScreenWidth/2 - circleSlicedSpriteDimensions.x, addIconPosY);
			shownPanelPos = new Vector2(ScreenWidth/2 - (circleSlicedSpriteDimensions.x + padding + _panelText.TextContainerSize.x + addIconHeight), addIconPosY);
			SetDragProperties(shownPanelPos, hiddenPanelPos, DirectionMode.Horizontal, 0, 0, new Vector4());
			_tr.localPosition = new Vector3(hiddenPanelPos.x, hiddenPanelPos.y, transform.localPosition.z);			
		}
		
        /// <summary>
        /// Copies the panel's current y into both drag positions and passes them to
        /// SetDragProperties again, so after the panel is moved vertically, dragging keeps that
        /// height while the x values stay unchanged.
        /// </summary>
        public void AnimPositionUpdate() {
            hiddenPanelPos = new Vector2(hiddenPanelPos.x, _tr.localPosition.y);
            shownPanelPos = new Vector2(shownPanelPos.x, _tr.localPosition.y);
            SetDragProperties(shownPanelPos, hiddenPanelPos, DirectionMode.Horizontal, 0, 0, new Vector4());
        }

        /// <summary>
        /// This is the scaled icon width (1.5 × panelHeight), not the panel height.
        /// </summary>
        public float Height { get { return addIconHeight; } }

        public void ProcessAdditionalLessonIconClick()
        {
            iconCtrl.UpdateClickIcon();
        }
	}
}
