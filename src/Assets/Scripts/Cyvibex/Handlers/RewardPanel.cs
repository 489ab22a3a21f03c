/*
 * Keeps one reward panel that shows the totals from Scores: stars on the left half and diamonds on
 * the right, each with an icon and a text. Instance builds it on first use under the lesson scene,
 * or else under the objects root, and places it above the screen. The DraggablePanel base moves it
 * between the hidden and shown positions, and each time it starts showing, OnStatePanel rewrites
 * both texts from Scores. DestroyInstance kills its tweens and removes it, so the next Instance
 * call builds it anew.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// Panel that slides down from the top of the screen on the transition screen and shows the player's stars and diamonds.
    /// </summary>
    public class RewardPanel : DraggablePanel
    {
        private static RewardPanel instance;

        private tk2dSlicedSprite panelSpr;
        private ISunText starsText;
        private ISunText diamondsText;

        private void Awake()
        {
            // A second RewardPanel destroys itself at once, so the static instance stays the only
            // one. When Instance adds the component, Awake runs while instance is still null, so
            // that panel is kept.
            if (instance)
            {
                DestroyImmediate(gameObject);
                return;
            }
            instance = this;
        }

        public static bool IsInstance
        {
            get { return instance != null; }
        }

        public static RewardPanel Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("RewardPanelObj");
                    instance = go.AddComponent<RewardPanel>();
                    // The parent is the lesson scene if there is one, otherwise the objects root,
                    // otherwise none (the scene root).
                    instance.CreateObj(CyvibexController._LessonScene != null ? CyvibexController._LessonScene.transform : (CyvibexController.oObjects != null ? CyvibexController.oObjects.transform : null));
                }
                return instance;
            }
        }

        public static void DestroyInstance()
        {
            if (instance != null)
            {
                instance.transform.DOKill();
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        private void CreateObj(Transform parentTrf)
        {
            Vector2 size = new Vector2(ScreenWidth * 0.6f, padding * 8f);
            // _size must be set before the score texts are made, because CreateScoreText sizes and
            // places them by it.
            _size = size;
            panelSpr = CreateBaseTk2dObj("128xPanel", size, Color.white, parentTrf, "RewardPanelSpr", true, false, tk2dBaseSprite.Anchor.MiddleCenter, size.y * 0.3f);

            starsText = CreateScoreText("Stars", "prefStar", new Vector3(-size.x / 4f, 0f, -1f), Scores.TotalScores);
            diamondsText = CreateScoreText("Diamonds", "prefScoreDiamond", new Vector3(size.x / 4f, 0f, -1f), Scores.TotalAdditionalScores);

            float posZ = donePanelPosZ - padding;
            // When hidden, the panel's bottom edge is one padding above the top of the screen;
            // when shown, its top edge is two paddings below that top. With ScreenHeight 1000 and
            // padding 10 the panel is 80 high, hidden at y 550 and shown at y 440.
            hiddenPos = new Vector3(0f, ScreenHeight / 2f + size.y / 2f + padding, posZ);
            shownPos = new Vector3(0f, ScreenHeight / 2f - size.y / 2f - padding * 2f, posZ);
            SetDragProperties(shownPos, hiddenPos, DirectionMode.Vertical, 0f, padding / 2f, default(Vector4));
            SetAnimProp(0.5f, Ease.OutQuart);
            transform.localPosition = hiddenPos;
            SubscribeOnChangeStatePanelEvent(OnStatePanel);
        }

        private ISunText CreateScoreText(string name, string prefName, Vector3 lpos, int value)
        {
            GameObject icon = null;
            var pref = Resources.Load("Prefabs/Tasks/Common/" + prefName) as GameObject;
            if (pref != null)
            {
                icon = Instantiate(pref);
                icon.name = name + "Icon";
                icon.transform.SetParent(panelSpr.transform);
                icon.transform.localPosition = new Vector3(lpos.x - padding * 2f, lpos.y, lpos.z);
            }
            ISunText text = UTextCreate.CreateUiTextGO(panelSpr.gameObject, name + "Text");
            text.alignment = TextAnchor.MiddleLeft;
            text.TextContainerSize = new Vector2(_size.x / 4f, _size.y * 0.8f);
            text.transf.localPosition = new Vector3(lpos.x + _size.x / 16f, lpos.y, lpos.z);
            text.color = defaultBlackColor;
            text.FontSize(35f, 15f);
            text.text = value.ToString();
            return text;
        }

        private void OnStatePanel(DraggingHandler.StateOfShow state)
        {
            if (state == DraggingHandler.StateOfShow.Showing)
            {
                starsText.text = Scores.TotalScores.ToString();
                diamondsText.text = Scores.TotalAdditionalScores.ToString();
            }
        }
    }
}
