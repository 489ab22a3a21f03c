/*
 * Lays out a speech bubble built from child objects: a sliced body sprite, two tails and two text
 * meshes. bubbleCreate finds and caches those children, chooses and places a tail, then calls
 * bubbleUpdate, so it must run before any later bubbleUpdate call. bubbleUpdate sets the body
 * width from the fit rectangle and calls setTexts. setTexts fits the title and answer into the
 * height limit by shrinking both text scales 1% per recursive pass. It then sizes the body and
 * stacks the texts from its top edge. The text scales are captured once and reused as the base for
 * every later shrink.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class Bubble_Script : CyvibexController
    {
        /// <summary>
        /// Applied to the title's local scale in bubbleCreate; the first SetTextTitle call captures
        /// that scale as defScaleQ, so it becomes the base for later shrinking.
        /// </summary>
        public float titleScale = .7f;
        private GameObject oBubble;
        /// <summary>
        /// bubbleHightMax is the height limit the padded text must fit in; bubbleWidthText is 90%
        /// of the fit width, e.g. 500 gives 450.
        /// </summary>
        private float bubbleHightMax, bubbleWidthText;
        /// <summary>
        /// Combined shrink factor for both texts, reset to 1 on every bubbleUpdate and multiplied
        /// by 0.99 on each overflowing pass.
        /// </summary>
        private float  fSumScale;
        private ISunText objTextMesh;
        private ISunText objAnswerTextMesh;
        private tk2dSlicedSprite slicedSprBubble;

        private Transform oAnswerText, oTitleText, oBubbleBody, oBubbleTail;

        /// <summary>
        /// 0 means no tail, 1 means the top tail "tailT" and 2 means the bottom tail "tailB";
        /// bubbleUpdate reads it to place the tail vertically.
        /// </summary>
        private int _isTailTop;

        public GameObject bubbleCreate(string titleText, Rect fitRect, string name, Transform parent, float posZ, int isTailTop, float tailXpos, 
                                       string sSpriteName = "", float alfa = -1f)
        {
            oBubble = gameObject;            
            oBubble.name = name;
            oBubble.transform.parent = parent;

            oBubbleBody = oBubble.transform.Find("bubbleSprite");

            // An empty sprite name keeps the prefab's sprite, and any alfa of 0 or below, such as
            // the default -1, keeps its colour.
            if (sSpriteName.Length > 0)
                oBubbleBody.GetComponent<tk2dSlicedSprite>().SetSprite(sSpriteName);
            if (alfa > 0)
                oBubbleBody.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, alfa);
            // With a centred anchor, the height set later grows evenly up and down, which the text
            // positions computed from dimensions.y / 2 depend on.
            oBubbleBody.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.MiddleCenter;

            _isTailTop = isTailTop;
            // Defaults to the top tail; mode 2 swaps in the bottom one, and mode 0 hides both and
            // never uses this reference again.
            oBubbleTail = oBubble.transform.Find("tailT");
            if (isTailTop == 0)
            {
                oBubble.transform.Find("tailB").gameObject.SetActive(false);
                oBubble.transform.Find("tailT").gameObject.SetActive(false);
            }
            else if (isTailTop == 1)
            {
                oBubble.transform.Find("tailB").gameObject.SetActive(false);
            }
            else if (isTailTop == 2)
            {
                oBubbleTail = oBubble.transform.Find("tailB");
                oBubble.transform.Find("tailT").gameObject.SetActive(false);
            }
            if (_isTailTop != 0)
            {
                // A positive x mirrors the tail by setting its sprite x scale to -1, so the tail
                // points the other way.
                if (tailXpos > 0)                // inverse tail
                {
                    Vector3 s = oBubbleTail.GetComponent<tk2dSlicedSprite>().scale;
                    s.x = -1;
                    oBubbleTail.GetComponent<tk2dSlicedSprite>().scale = s; 
                }
                oBubbleTail.localPosition = new Vector3(tailXpos, oBubbleTail.localPosition.y, -1);
            }

            oTitleText = oBubble.transform.Find("titleText");
            objTextMesh = oTitleText.GetComponent<ISunText>();
            objTextMesh.rectTransform.localScale = new Vector3(titleScale, titleScale, 1);

            oAnswerText = oBubble.transform.Find("answerText");
            objAnswerTextMesh = oAnswerText.GetComponent<ISunText>();

            // Only z is taken from posZ here; bubbleUpdate later resets x and y to 0 and keeps
            // this z.
            Vector3 shift = oBubble.transform.localPosition;
            shift.z = posZ;
            oBubble.transform.localPosition = shift;

           // The first layout has only the title and an empty answer.
           bubbleUpdate(titleText, "", fitRect);
            
            return oBubble;
        }

        /// <summary>
        /// A zero vector means the default scale has not been captured yet; each text's first
        /// SetText call stores it.
        /// </summary>
        private Vector3 defScaleQ = Vector3.zero;
        private Vector3 defScaleA = Vector3.zero;

        /// <summary>
        /// работаем только с шиной объекта и фрэймом
        /// </summary>
        public void bubbleUpdate(string titleText, string answerText, Rect fitRect)
        {
            // The width is scaled to exactly fitRect.width, e.g. a 250 wide sprite with a 500 wide
            // rect gets factor 2 and becomes 500.
            slicedSprBubble = oBubbleBody.GetComponent<tk2dSlicedSprite>();

            bubbleWidthText = fitRect.width - fitRect.width / 10;
            float nScaleWidth = fitRect.width / slicedSprBubble.dimensions.x;
            slicedSprBubble.dimensions = new Vector2(slicedSprBubble.dimensions.x * nScaleWidth, slicedSprBubble.dimensions.y);
            bubbleHightMax = fitRect.height;

            // Resetting the factor here stops a shrink from an earlier update carrying over to new
            // texts.
            fSumScale = 1f;
            float hText = setTexts(titleText, answerText, fSumScale);
            oBubble.transform.localPosition = new Vector3(0, 0, oBubble.transform.localPosition.z);
            // The tail is pinned relative to the new body height, e.g. a height of 200 puts a top
            // tail at y 95 and a bottom tail at y -99.
            if (_isTailTop == 1)
                oBubbleTail.localPosition = new Vector3(oBubbleTail.localPosition.x, hText / 2 - 5, -1);
            else if (_isTailTop == 2)
                oBubbleTail.localPosition = new Vector3(oBubbleTail.localPosition.x, -hText / 2 + 1, -1);
        }

        private string _answerText = "";
        /// <summary>
        /// Holds the answer as stored by the latest setTexts pass; a shrinking pass re-stores it
        /// after its leading newline was removed.
        /// </summary>
        public string GetAnswerText
        {
            get
            {
                return _answerText;
            }
        }

        /// <summary>
        /// Returns the final body height, which is never less than 90.
        /// </summary>
        private float setTexts(string titleText, string answerText, float fScale)
        {
            float hTitle = SetTextTitle(titleText, fScale);
            _answerText = answerText;
            float hAnswer = 0;
            // An empty answer still goes to SetTextAnswer so that old answer text is replaced, but
            // its height counts as 0.
            if (answerText.Length > 0)
            {
                // Only one leading newline is removed.
                if (answerText[0] == '\n') answerText = answerText.Substring(1);
                hAnswer = SetTextAnswer(answerText, fScale);   
            }
            else SetTextAnswer(answerText, fScale); 


            float allText = hTitle + hAnswer;
            // Pads the text by one fifteenth of its height above and below, e.g. 150 of text gives
            // 10 + 150 + 10 = 170.
            float fulHeight = allText / 15 + allText + allText / 15;

            // The recursion keeps going until the padded height fits; e.g. ten passes leave a
            // scale of about 0.904.
            if (fulHeight > bubbleHightMax)
            {
                fSumScale *= 0.99f;
                return setTexts(titleText, answerText, fSumScale);
            }

            // The body keeps a minimum height of 90 even for short or empty texts.
            if (fulHeight < 90)                                 
                fulHeight = 90;

            slicedSprBubble.dimensions = new Vector2(slicedSprBubble.dimensions.x, fulHeight);

            Vector3 posT = oTitleText.localPosition;
            // The title's y is set one padding step below the body's top edge, and the answer
            // starts hTitle below the title.
            posT.y = slicedSprBubble.dimensions.y / 2 - allText / 15;
            oTitleText.localPosition = posT;
            oAnswerText.localPosition = new Vector3(oAnswerText.localPosition.x,
                                                    oTitleText.localPosition.y - hTitle,
                                                   oAnswerText.localPosition.z);

            return slicedSprBubble.dimensions.y;
        }

        /// <summary>
        /// Sets the container width, scales the text from its captured default, and rebuilds the
        /// mesh so renderedHeight is current. It returns renderedHeight plus lineSpacing, or 0 for
        /// an empty title.
        /// </summary>
        private float SetTextTitle(string sText, float fScale)
        {
            Vector2 containerSize = objTextMesh.TextContainerSize;
            containerSize.x = bubbleWidthText;
            objTextMesh.TextContainerSize = containerSize;

 

            if (defScaleQ == Vector3.zero)
                defScaleQ = objTextMesh.rectTransform.localScale;
            objTextMesh.text = sText;
            if (fScale != 1f)
            {
                objTextMesh.rectTransform.localScale = new Vector3(defScaleQ.x * fScale,
                                                              defScaleQ.y * fScale,
                                                             objTextMesh.rectTransform.localScale.z);
            }
            else
                objTextMesh.rectTransform.localScale = defScaleQ;

            // The mesh is rebuilt here so that renderedHeight reflects the new text and scale
            // before it is read.
            objTextMesh.ForceMeshUpdate();

            float fList = 0;
            if (objTextMesh.text.Length > 0)
                fList = objTextMesh.renderedHeight + objTextMesh.lineSpacing;
            return fList;
        }

        private float SetTextAnswer(string sText, float fScale)
        {
            Vector2 containerSize = objAnswerTextMesh.TextContainerSize;
            containerSize.x = bubbleWidthText;
            objAnswerTextMesh.TextContainerSize = containerSize;

            if (defScaleA == Vector3.zero)
                defScaleA = objAnswerTextMesh.rectTransform.localScale;
            objAnswerTextMesh.text = sText;
            if (fScale != 1f)
            {
                objAnswerTextMesh.rectTransform.localScale = new Vector3(defScaleA.x * fScale,
                                                              defScaleA.y * fScale,
                                                                 objAnswerTextMesh.rectTransform.localScale.z);
            }
            else
                objAnswerTextMesh.rectTransform.localScale = defScaleA;
            objAnswerTextMesh.ForceMeshUpdate();

            // Unlike the title, this adds lineSpacing even when the text is empty, so the caller
            // ignores the result for an empty answer.
            return objAnswerTextMesh.renderedHeight * 1f + objAnswerTextMesh.lineSpacing;
        }

    }
}
